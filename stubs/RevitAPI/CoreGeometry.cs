// Stand-in for the Revit host (RevitAPI): written from this repository's callers; not Autodesk code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public static readonly XYZ Zero = new XYZ(0, 0, 0);
        public static readonly XYZ BasisX = new XYZ(1, 0, 0);
        public static readonly XYZ BasisY = new XYZ(0, 1, 0);
        public static readonly XYZ BasisZ = new XYZ(0, 0, 1);
        public XYZ() { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public bool IsZeroLength() => GetLength() < 1e-9;
        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public XYZ Normalize() { double l = GetLength(); return l < 1e-12 ? Zero : new XYZ(X / l, Y / l, Z / l); }
        public XYZ Add(XYZ o) => new XYZ(X + o.X, Y + o.Y, Z + o.Z);
        public XYZ Subtract(XYZ o) => new XYZ(X - o.X, Y - o.Y, Z - o.Z);
        public XYZ Multiply(double f) => new XYZ(X * f, Y * f, Z * f);
        public XYZ Divide(double f) => new XYZ(X / f, Y / f, Z / f);
        public XYZ Negate() => new XYZ(-X, -Y, -Z);
        public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public double DistanceTo(XYZ o) => Subtract(o).GetLength();
        public bool IsAlmostEqualTo(XYZ o) => IsAlmostEqualTo(o, 1e-9);
        public bool IsAlmostEqualTo(XYZ o, double tolerance) => o != null && DistanceTo(o) <= tolerance * Math.Max(1.0, Math.Max(GetLength(), o.GetLength()));
        public static XYZ operator +(XYZ a, XYZ b) => a.Add(b);
        public static XYZ operator -(XYZ a, XYZ b) => a.Subtract(b);
        public static XYZ operator -(XYZ a) => a.Negate();
        public static XYZ operator *(XYZ a, double f) => a.Multiply(f);
        public static XYZ operator /(XYZ a, double f) => a.Divide(f);
        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.000000000}, {1:0.000000000}, {2:0.000000000})", X, Y, Z);
    }

    public class UV
    {
        public static readonly UV Zero = new UV(0, 0);
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.000000000}, {1:0.000000000})", U, V);
    }

    public class Transform
    {
        public Transform(Transform source) { Origin = source.Origin; BasisX = source.BasisX; BasisY = source.BasisY; BasisZ = source.BasisZ; }
        private Transform() { }
        public static Transform Identity => new Transform { Origin = XYZ.Zero, BasisX = XYZ.BasisX, BasisY = XYZ.BasisY, BasisZ = XYZ.BasisZ };
        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }
        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);
    }

    public class BoundingBoxXYZ
    {
        public BoundingBoxXYZ() { }
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
        public Transform Transform { get; set; } = Transform.Identity;
        public bool Enabled { get; set; } = true;
        internal BoundingBoxXYZ Copy() => new BoundingBoxXYZ { Min = Min, Max = Max, Transform = new Transform(Transform), Enabled = Enabled };
    }

    public class BoundingBoxUV
    {
        public BoundingBoxUV(double minU, double minV, double maxU, double maxV) { Min = new UV(minU, minV); Max = new UV(maxU, maxV); }
        public UV Min { get; set; } = UV.Zero;
        public UV Max { get; set; } = UV.Zero;
    }

    public class Plane : GeometryObject
    {
        private Plane() { }
        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            var n = normal.Normalize();
            if (n.IsZeroLength()) throw new Autodesk.Revit.Exceptions.ArgumentException("The normal is zero.");
            var x = Math.Abs(n.Z) < 0.9 ? XYZ.BasisZ.CrossProduct(n).Normalize() : XYZ.BasisY.CrossProduct(n).Normalize();
            if (Math.Abs(n.Z) >= 0.9) x = n.Z > 0 ? XYZ.BasisX : -XYZ.BasisX;
            return new Plane { Normal = n, Origin = origin, XVec = x, YVec = n.CrossProduct(x) };
        }
        public XYZ Normal { get; private set; }
        public XYZ Origin { get; private set; }
        public XYZ XVec { get; private set; }
        public XYZ YVec { get; private set; }
    }

    // ---- geometry objects ----
    public abstract class GeometryObject
    {
    }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
        /// <summary>Point at a parameter (normalized: 0..1 between the ends).</summary>
        public abstract XYZ Evaluate(double parameter, bool normalized);
        public bool IsBound { get; protected set; } = true;
        public abstract IList<XYZ> Tessellate();
        public abstract Curve CreateReversed();
        public abstract Curve CreateOffset(double offsetDist, XYZ referenceVector);
    }

    public class Line : Curve
    {
        private XYZ m_p0, m_p1;
        private Line() { }
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            if (endpoint1.DistanceTo(endpoint2) < 0.0026041666666666665)
                throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("The points are too close together.");
            return new Line { m_p0 = endpoint1, m_p1 = endpoint2 };
        }
        public XYZ Direction => (m_p1 - m_p0).Normalize();
        public override XYZ GetEndPoint(int index)
        {
            if (!IsBound) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The line is unbound.");
            if (index != 0 && index != 1) throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("index");
            return index == 0 ? m_p0 : m_p1;
        }
        public override XYZ Evaluate(double parameter, bool normalized) => normalized ? m_p0 + (m_p1 - m_p0) * parameter : m_p0 + Direction * parameter;
        public override IList<XYZ> Tessellate() => new List<XYZ> { m_p0, m_p1 };
        public override Curve CreateReversed() => new Line { m_p0 = m_p1, m_p1 = m_p0, IsBound = IsBound };
        /// <summary>Moves the line by offsetDist along Direction x referenceVector.</summary>
        public override Curve CreateOffset(double offsetDist, XYZ referenceVector)
        {
            var perp = Direction.CrossProduct(referenceVector);
            if (perp.IsZeroLength()) throw new Autodesk.Revit.Exceptions.InvalidOperationException("Failed to create the offset.");
            var v = perp * offsetDist;
            return new Line { m_p0 = m_p0 + v, m_p1 = m_p1 + v, IsBound = IsBound };
        }
    }

    /// <summary>A circular arc through three points.</summary>
    public class Arc : Curve
    {
        private XYZ m_center, m_x, m_y; private double m_r, m_a0, m_a1;
        private Arc() { }
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            var a = end0; var b = pointOnArc; var c = end1;
            var ab = b - a; var ac = c - a; var n = ab.CrossProduct(ac);
            double n2 = n.DotProduct(n);
            if (n2 < 1e-18) throw new Autodesk.Revit.Exceptions.ArgumentException("The points are collinear.");
            var center = a + (n.CrossProduct(ab) * ac.DotProduct(ac) + ac.CrossProduct(n) * ab.DotProduct(ab)) / (2 * n2);
            var arc = new Arc { m_center = center, m_r = center.DistanceTo(a) };
            var z = n.Normalize();
            arc.m_x = (a - center).Normalize(); arc.m_y = z.CrossProduct(arc.m_x);
            arc.m_a0 = 0; arc.m_a1 = arc.Angle(c); if (arc.m_a1 <= 0) arc.m_a1 += 2 * Math.PI;
            return arc;
        }
        private double Angle(XYZ p) { var v = p - m_center; return Math.Atan2(v.DotProduct(m_y), v.DotProduct(m_x)); }
        private XYZ At(double ang) => m_center + m_x * (m_r * Math.Cos(ang)) + m_y * (m_r * Math.Sin(ang));
        public XYZ Normal => m_x.CrossProduct(m_y);
        /// <summary>
        /// Any index other than 0 gives the second end, and no range check is made. Revit's
        /// GetEndPoint throws for an index other than 0 or 1, as this stub's Line does.
        /// </summary>
        public override XYZ GetEndPoint(int index) => index == 0 ? At(m_a0) : At(m_a1);
        public override XYZ Evaluate(double parameter, bool normalized) => At(normalized ? m_a0 + (m_a1 - m_a0) * parameter : m_a0 + parameter / m_r);
        /// <summary>
        /// Always gives 17 points, taken at 16 equal angular steps from end 0 to end 1, whereas
        /// Revit chooses the number of points from its tessellation tolerance.
        /// </summary>
        public override IList<XYZ> Tessellate() { var l = new List<XYZ>(); for (int i = 0; i <= 16; i++) l.Add(Evaluate(i / 16.0, true)); return l; }
        public override Curve CreateReversed() => Create(GetEndPoint(1), GetEndPoint(0), Evaluate(0.5, true));
        public override Curve CreateOffset(double offsetDist, XYZ referenceVector)
        {
            double s = referenceVector.DotProduct(Normal);
            if (Math.Abs(s) < 1e-12) throw new Autodesk.Revit.Exceptions.InvalidOperationException("Failed to create the offset.");
            double r = m_r + (s > 0 ? offsetDist : -offsetDist);
            return new Arc { m_center = m_center, m_x = m_x, m_y = m_y, m_r = r, m_a0 = m_a0, m_a1 = m_a1 };
        }
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> m_curves = new List<Curve>();
        public CurveLoop() { }
        /// <summary>Appends a curve; it must start where the loop ends.</summary>
        public void Append(Curve curve)
        {
            if (m_curves.Count > 0 && !m_curves.Last().GetEndPoint(1).IsAlmostEqualTo(curve.GetEndPoint(0), 1e-6))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The curve is not contiguous with the loop.");
            m_curves.Add(curve);
        }
        public bool IsOpen() => m_curves.Count == 0 || !m_curves.Last().GetEndPoint(1).IsAlmostEqualTo(m_curves[0].GetEndPoint(0), 1e-6);
        public IEnumerator<Curve> GetEnumerator() => m_curves.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        internal List<XYZ> Polygon() { var pts = new List<XYZ>(); foreach (var c in m_curves) { var t = c.Tessellate(); pts.AddRange(t.Take(t.Count - 1)); } return pts; }
    }

    // ---- locations ----
    public abstract class Location
    {
        internal Element m_owner;
    }
    public class LocationPoint : Location
    {
        /// <summary>
        /// The rotation is stored but not exposed, unlike Revit's LocationPoint, which offers a
        /// Rotation property.
        /// </summary>
        private XYZ m_point; private double m_rotation;
        public LocationPoint(XYZ point, double rotation = 0) { m_point = point; m_rotation = rotation; }
        public XYZ Point
        {
            get => m_point;
            set { var old = m_point; m_owner?.Modify(() => m_point = old); m_point = value; }
        }
    }
    public class LocationCurve : Location
    {
        private Curve m_curve;
        public LocationCurve(Curve curve) { m_curve = curve; }
        public Curve Curve
        {
            get => m_curve;
            set { var old = m_curve; m_owner?.Modify(() => m_curve = old); m_curve = value; }
        }
    }

    // ---- solids (straight prisms: a planar polygon loop swept along a direction) ----

    public class Solid : GeometryObject
    {
        internal List<List<XYZ>> m_loops = new List<List<XYZ>>();   // base loops (first = outer)
        internal XYZ m_dir = XYZ.BasisZ;                            // unit extrusion direction
        internal double m_height;
        internal Solid() { }
        internal static Solid CreateBox(XYZ min, XYZ max)
        {
            var s = new Solid { m_height = max.Z - min.Z };
            s.m_loops.Add(new List<XYZ> { min, new XYZ(max.X, min.Y, min.Z), new XYZ(max.X, max.Y, min.Z), new XYZ(min.X, max.Y, min.Z) });
            return s;
        }
        private static double Area2D(List<XYZ> loop, XYZ n)
        {
            var sum = XYZ.Zero;
            for (int i = 0; i < loop.Count; i++) sum += loop[i].CrossProduct(loop[(i + 1) % loop.Count]);
            return Math.Abs(sum.DotProduct(n)) / 2;
        }
        private double BaseArea => m_loops.Count == 0 ? 0 : Area2D(m_loops[0], m_dir) - m_loops.Skip(1).Sum(l => Area2D(l, m_dir));
        private static double Perimeter(List<XYZ> l) { double p = 0; for (int i = 0; i < l.Count; i++) p += l[i].DistanceTo(l[(i + 1) % l.Count]); return p; }
        private IEnumerable<XYZ> AllPoints => m_loops.SelectMany(l => l.Concat(l.Select(p => p + m_dir * m_height)));
        public BoundingBoxXYZ GetBoundingBox()
        {
            var pts = AllPoints.ToList();
            if (pts.Count == 0) return new BoundingBoxXYZ();
            return new BoundingBoxXYZ { Min = new XYZ(pts.Min(p => p.X), pts.Min(p => p.Y), pts.Min(p => p.Z)), Max = new XYZ(pts.Max(p => p.X), pts.Max(p => p.Y), pts.Max(p => p.Z)) };
        }
        public EdgeArray Edges
        {
            get
            {
                var a = new EdgeArray();
                var top = m_dir * m_height;
                foreach (var l in m_loops)
                    for (int i = 0; i < l.Count; i++)
                    {
                        var p = l[i]; var q = l[(i + 1) % l.Count];
                        a.Append(new Edge(p, q)); a.Append(new Edge(p + top, q + top)); a.Append(new Edge(p, p + top));
                    }
                return a;
            }
        }
        public FaceArray Faces
        {
            get
            {
                var a = new FaceArray();
                if (m_loops.Count == 0) return a;
                var top = m_dir * m_height;
                a.Append(new PlanarFace(m_loops[0].AsEnumerable().Reverse().ToList(), -m_dir));
                a.Append(new PlanarFace(m_loops[0].Select(p => p + top).ToList(), m_dir));
                foreach (var l in m_loops)
                    for (int i = 0; i < l.Count; i++)
                    {
                        var p = l[i]; var q = l[(i + 1) % l.Count];
                        a.Append(new PlanarFace(new List<XYZ> { p, q, q + top, p + top }, (q - p).CrossProduct(m_dir).Normalize()));
                    }
                return a;
            }
        }

        /// <summary>The parts of a straight curve inside the solid.</summary>
        public SolidCurveIntersection IntersectWithCurve(Curve curve, SolidCurveIntersectionOptions options)
        {
            var res = new SolidCurveIntersection();
            if (m_loops.Count == 0 || m_height <= 0) return res;
            // The options are ignored, so only the parts inside the solid are ever returned. An
            // arc is cut as its 16 chords, so every result is a Line, whereas Revit returns pieces
            // of the given curve and can be asked for the parts outside.
            var pts = curve.Tessellate();
            for (int k = 0; k + 1 < pts.Count; k++)
                foreach (var seg in Clip(pts[k], pts[k + 1])) res.m_segments.Add(seg);
            return res;
        }
        private IEnumerable<Line> Clip(XYZ a, XYZ b)
        {
            var o = m_loops[0][0];
            var u = (Math.Abs(m_dir.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX).CrossProduct(m_dir).Normalize();
            var v = m_dir.CrossProduct(u);
            UV P(XYZ p) => new UV((p - o).DotProduct(u), (p - o).DotProduct(v));
            var ts = new List<double> { 0, 1 };
            double sa = (a - o).DotProduct(m_dir), sb = (b - o).DotProduct(m_dir);
            if (Math.Abs(sb - sa) > 1e-12) { foreach (var s in new[] { 0.0, m_height }) { double t = (s - sa) / (sb - sa); if (t > 0 && t < 1) ts.Add(t); } }
            UV A = P(a), B = P(b);
            foreach (var l in m_loops)
                for (int i = 0; i < l.Count; i++)
                {
                    UV C = P(l[i]), D = P(l[(i + 1) % l.Count]);
                    double den = (B.U - A.U) * (D.V - C.V) - (B.V - A.V) * (D.U - C.U);
                    if (Math.Abs(den) < 1e-15) continue;
                    double t = ((C.U - A.U) * (D.V - C.V) - (C.V - A.V) * (D.U - C.U)) / den;
                    double w = ((C.U - A.U) * (B.V - A.V) - (C.V - A.V) * (B.U - A.U)) / den;
                    if (t > 0 && t < 1 && w >= 0 && w <= 1) ts.Add(t);
                }
            ts.Sort();
            double? start = null; double end = 0;
            for (int i = 0; i + 1 < ts.Count; i++)
            {
                if (ts[i + 1] - ts[i] < 1e-12) continue;
                double tm = (ts[i] + ts[i + 1]) / 2;
                var pm = a + (b - a) * tm;
                double sm = (pm - o).DotProduct(m_dir);
                bool inside = sm >= 0 && sm <= m_height && Inside(P(pm), P);
                if (inside) { if (start == null) start = ts[i]; end = ts[i + 1]; }
                else if (start != null) { var seg = Seg(a, b, start.Value, end); if (seg != null) yield return seg; start = null; }
            }
            if (start != null) { var seg = Seg(a, b, start.Value, end); if (seg != null) yield return seg; }
        }
        private static Line Seg(XYZ a, XYZ b, double t0, double t1)
        {
            var p = a + (b - a) * t0; var q = a + (b - a) * t1;
            return p.DistanceTo(q) < 1e-9 ? null : Line.CreateBound(p, q);
        }
        private bool Inside(UV p, Func<XYZ, UV> proj)
        {
            bool inside = false;
            foreach (var l in m_loops)
                for (int i = 0, j = l.Count - 1; i < l.Count; j = i++)
                {
                    UV pi = proj(l[i]), pj = proj(l[j]);
                    if ((pi.V > p.V) != (pj.V > p.V) && p.U < (pj.U - pi.U) * (p.V - pi.V) / (pj.V - pi.V) + pi.U) inside = !inside;
                }
            return inside;
        }
    }

    /// <summary>
    /// Holds no settings in this stub, unlike Revit's class, which carries a result type choosing
    /// inside or outside segments, with inside as the default.
    /// </summary>
    public class SolidCurveIntersectionOptions
    {
    }
    public class SolidCurveIntersection : IEnumerable<Curve>
    {
        internal readonly List<Curve> m_segments = new List<Curve>();
        /// <summary>
        /// Segments are read here only by enumerating. This stub lacks Revit's
        /// GetCurveSegment(index).
        /// </summary>
        public int SegmentCount => m_segments.Count;
        public IEnumerator<Curve> GetEnumerator() => m_segments.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Edge : GeometryObject
    {
        private readonly XYZ m_a, m_b;
        internal Edge(XYZ a, XYZ b) { m_a = a; m_b = b; }
        public Curve AsCurve() => Line.CreateBound(m_a, m_b);
    }
    public class EdgeArray : IEnumerable<Edge>
    {
        private readonly List<Edge> m_list = new List<Edge>();
        public void Append(Edge e) => m_list.Add(e);
        public IEnumerator<Edge> GetEnumerator() => m_list.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class Face : GeometryObject
    {
        public abstract BoundingBoxUV GetBoundingBox();
    }
    public class PlanarFace : Face
    {
        private readonly List<XYZ> m_pts;
        internal PlanarFace(List<XYZ> pts, XYZ normal)
        {
            m_pts = pts; FaceNormal = normal; Origin = pts[0];
            XVector = (pts[1] - pts[0]).Normalize(); YVector = normal.CrossProduct(XVector);
        }
        public XYZ FaceNormal { get; }
        public XYZ Origin { get; }
        public XYZ XVector { get; }
        public XYZ YVector { get; }
        private UV Param(XYZ p) => new UV((p - Origin).DotProduct(XVector), (p - Origin).DotProduct(YVector));
        public override BoundingBoxUV GetBoundingBox()
        {
            var uv = m_pts.Select(Param).ToList();
            return new BoundingBoxUV(uv.Min(x => x.U), uv.Min(x => x.V), uv.Max(x => x.U), uv.Max(x => x.V));
        }
    }
    public class FaceArray : IEnumerable<Face>
    {
        private readonly List<Face> m_list = new List<Face>();
        public void Append(Face f) => m_list.Add(f);
        public IEnumerator<Face> GetEnumerator() => m_list.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class GeometryCreationUtilities
    {
        /// <summary>Extrudes planar loops (first = outer, others = holes) along a direction.</summary>
        public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist)
        {
            if (profileLoops == null || profileLoops.Count == 0) throw new Autodesk.Revit.Exceptions.ArgumentException("No profile loops.");
            if (extrusionDist <= 0) throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("extrusionDist");
            var s = new Solid { m_dir = extrusionDir.Normalize(), m_height = extrusionDist };
            foreach (var l in profileLoops)
            {
                if (l.IsOpen()) throw new Autodesk.Revit.Exceptions.ArgumentException("A profile loop is open.");
                var poly = l.Polygon();
                if (poly.Count < 3) throw new Autodesk.Revit.Exceptions.ArgumentException("A profile loop is degenerate.");
                s.m_loops.Add(poly);
            }
            return s;
        }
    }

    public static class SolidUtils
    {
        public static Solid CreateTransformed(Solid solid, Transform transform)
        {
            var s = new Solid { m_dir = transform.OfVector(solid.m_dir).Normalize(), m_height = solid.m_height };
            foreach (var l in solid.m_loops) s.m_loops.Add(l.Select(transform.OfPoint).ToList());
            return s;
        }
    }
}
