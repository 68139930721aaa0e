// Stand-in for the Revit host (RevitAPI): written from this repository's callers; not Autodesk code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.Creation
{
    /// <summary>doc.Create: API creation of model elements (needs an open transaction).</summary>
    public class Document
    {
        private readonly Autodesk.Revit.DB.Document m_doc;
        public Document(Autodesk.Revit.DB.Document document) { m_doc = document; }

        /// <summary>An unplaced room of the phase (no location, no boundary).</summary>
        public Room NewRoom(Phase phase)
        {
            if (phase == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("phase");
            var room = new Room();
            room.Init(m_doc, BuiltInCategory.OST_Rooms, null, "Room", NextNumber<Room>(), true);
            room.AddParameter(BuiltInParameter.ROOM_PHASE, StorageType.ElementId, phase.Id);
            return room;
        }

        private string NextNumber<T>() where T : SpatialElement
            => (m_doc.AllElements.OfType<T>().Count() + 1).ToString(CultureInfo.InvariantCulture);

        /// <summary>An area boundary line of the area plan; overlapping an existing one posts a warning.</summary>
        public ModelCurve NewAreaBoundaryLine(SketchPlane sketchPlane, Curve geometryCurve, ViewPlan areaView)
        {
            if (geometryCurve == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("geometryCurve");
            if (areaView == null || areaView.ViewType != ViewType.AreaPlan) throw new Autodesk.Revit.Exceptions.ArgumentException("areaView is not an area plan.");
            var line = new ModelCurve { OwnerViewId = areaView.Id, SketchPlane = sketchPlane };
            m_doc.AddInTransaction(line);
            line.SetCategory(BuiltInCategory.OST_AreaSchemeLines);
            line.SetLevelId(areaView.LevelId);
            line.SetLocation(new LocationCurve(geometryCurve));
            var overlapping = BoundaryLinesOf(areaView).Where(o => o != line && Regions.Overlap(o.GeometryCurve, geometryCurve)).Select(o => o.Id).ToList();
            if (overlapping.Count > 0)
            {
                overlapping.Add(line.Id);
                m_doc.PostFailure(new FailureMessage(BuiltInFailures.OverlapFailures.AreaBoundaryLinesOverlap).SetFailingElements(overlapping));
            }
            return line;
        }

        private IEnumerable<ModelCurve> BoundaryLinesOf(ViewPlan plan)
            => m_doc.AllElements.OfType<ModelCurve>().Where(c => c.OwnerViewId == plan.Id && c.GeometryCurve != null);

        /// <summary>
        /// An area at the point, bounded by the smallest region that the plan's area boundary lines enclose around it.
        /// Outside any region it stays unplaced in the boundary sense (warning); a region that already holds an area
        /// posts the same-region warning with all areas in it.
        /// </summary>
        public Autodesk.Revit.DB.Area NewArea(ViewPlan areaView, UV point)
        {
            if (areaView == null || areaView.ViewType != ViewType.AreaPlan) throw new Autodesk.Revit.Exceptions.ArgumentException("areaView is not an area plan.");
            var level = areaView.GenLevel;
            var area = new Autodesk.Revit.DB.Area { AreaSchemeId = areaView.AreaSchemeId };
            area.Init(m_doc, BuiltInCategory.OST_Areas, level, "Area", NextNumber<Autodesk.Revit.DB.Area>(), true);
            double z = level?.Elevation ?? 0.0;
            area.SetLocation(new LocationPoint(new XYZ(point.U, point.V, z)));
            // Only straight Line boundary curves count when this stub looks for the region, so
            // arcs and other curves enclose nothing here. In Revit, curved area boundary lines
            // also bound areas.
            var region = Regions.Find(BoundaryLinesOf(areaView).ToList(), point.U, point.V, z);
            if (region == null)
            {
                m_doc.PostFailure(new FailureMessage(BuiltInFailures.RoomFailures.AreaUnplaceWarning).SetFailingElement(area.Id));
                return area;
            }
            area.SetRegion(region.Item1, region.Item2, region.Item3);
            var same = m_doc.AllElements.OfType<Autodesk.Revit.DB.Area>()
                .Where(a => a != area && a.m_regionKey == region.Item3 && a.AreaSchemeId == area.AreaSchemeId && a.LevelId == area.LevelId)
                .Select(a => a.Id).ToList();
            if (same.Count > 0)
            {
                same.Add(area.Id);
                m_doc.PostFailure(new FailureMessage(BuiltInFailures.RoomFailures.RoomsInSameRegionAreas).SetFailingElements(same));
            }
            return area;
        }

        public AreaTag NewAreaTag(ViewPlan areaView, Autodesk.Revit.DB.Area area, UV point)
        {
            if (areaView == null || areaView.ViewType != ViewType.AreaPlan) throw new Autodesk.Revit.Exceptions.ArgumentException("areaView is not an area plan.");
            if (area == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("area");
            var tag = new AreaTag { OwnerViewId = areaView.Id, m_taggedId = area.Id };
            m_doc.AddInTransaction(tag);
            tag.SetCategory(BuiltInCategory.OST_AreaTags);
            tag.SetLevelId(areaView.LevelId);
            tag.SetLocation(new LocationPoint(new XYZ(point.U, point.V, areaView.GenLevel?.Elevation ?? 0.0)));
            tag.HasLeader = true;
            return tag;
        }
    }

    /// <summary>app.Create: creation of non-element objects.</summary>
    public class Application
    {
        internal Application() { }
        public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new InstanceBinding(categorySet);
    }

    /// <summary>Enclosed regions of straight boundary lines in plan (faces of the planar line graph).</summary>
    internal static class Regions
    {
        private const double Tol = 1e-6;

        internal static bool Overlap(Curve a, Curve b)
        {
            if (!(a is Line) || !(b is Line)) return false;
            XYZ p = a.GetEndPoint(0), q = a.GetEndPoint(1), r = b.GetEndPoint(0), s = b.GetEndPoint(1);
            var d = q - p; double len = d.GetLength();
            if (len < Tol) return false;
            double Cross(XYZ v) => (d.X * (v.Y - p.Y) - d.Y * (v.X - p.X)) / len;
            if (Math.Abs(Cross(r)) > 1e-4 || Math.Abs(Cross(s)) > 1e-4) return false;
            double t0 = ((r - p).DotProduct(d)) / (len * len), t1 = ((s - p).DotProduct(d)) / (len * len);
            return Math.Max(Math.Min(t0, t1), 0) < Math.Min(Math.Max(t0, t1), 1) - Tol;
        }

        private sealed class Edge { public int From, To; public ElementId Id; public bool Used; public double Angle; }

        /// <summary>(corners, element ids per segment, region key) of the smallest region around (x, y), or null.</summary>
        internal static Tuple<List<XYZ>, List<ElementId>, string> Find(IList<ModelCurve> lines, double x, double y, double z)
        {
            // 1. segments in plan, split where other segments' ends or crossings lie on them
            var segs = lines.Where(l => l.GeometryCurve is Line)
                .Select(l => Tuple.Create(l.GeometryCurve.GetEndPoint(0), l.GeometryCurve.GetEndPoint(1), l.Id))
                .Where(t => Dist(t.Item1, t.Item2) > Tol).ToList();
            var pts = new List<Tuple<double, double>>();
            int Vertex(double px, double py)
            {
                for (int i = 0; i < pts.Count; i++) if (Math.Abs(pts[i].Item1 - px) < 1e-5 && Math.Abs(pts[i].Item2 - py) < 1e-5) return i;
                pts.Add(Tuple.Create(px, py)); return pts.Count - 1;
            }
            var edges = new List<Edge>();
            foreach (var s in segs)
            {
                double ax = s.Item1.X, ay = s.Item1.Y, bx = s.Item2.X, by = s.Item2.Y;
                var ts = new List<double> { 0, 1 };
                foreach (var o in segs)
                {
                    if (ReferenceEquals(o, s)) continue;
                    foreach (var t in SplitParams(ax, ay, bx, by, o.Item1.X, o.Item1.Y, o.Item2.X, o.Item2.Y)) ts.Add(t);
                }
                ts = ts.Distinct().OrderBy(t => t).ToList();
                for (int i = 0; i + 1 < ts.Count; i++)
                {
                    if ((ts[i + 1] - ts[i]) * Math.Sqrt((bx - ax) * (bx - ax) + (by - ay) * (by - ay)) < 1e-5) continue;
                    int u = Vertex(ax + (bx - ax) * ts[i], ay + (by - ay) * ts[i]);
                    int v = Vertex(ax + (bx - ax) * ts[i + 1], ay + (by - ay) * ts[i + 1]);
                    if (u == v || edges.Any(e => e.From == u && e.To == v)) continue;
                    edges.Add(new Edge { From = u, To = v, Id = s.Item3 });
                    edges.Add(new Edge { From = v, To = u, Id = s.Item3 });
                }
            }
            foreach (var e in edges) e.Angle = Math.Atan2(pts[e.To].Item2 - pts[e.From].Item2, pts[e.To].Item1 - pts[e.From].Item1);

            // 2. trace faces: at each vertex turn to the next edge clockwise from the way back (face on the left)
            Tuple<List<XYZ>, List<ElementId>, string> best = null;
            double bestArea = double.MaxValue;
            foreach (var start in edges)
            {
                if (start.Used) continue;
                var faceEdges = new List<Edge>();
                var e = start;
                while (e != null && !e.Used)
                {
                    e.Used = true; faceEdges.Add(e);
                    double back = Math.Atan2(pts[e.From].Item2 - pts[e.To].Item2, pts[e.From].Item1 - pts[e.To].Item1);
                    Edge next = null; double bestTurn = double.MaxValue;
                    foreach (var c in edges.Where(c => c.From == e.To))
                    {
                        double turn = back - c.Angle;
                        while (turn <= Tol) turn += 2 * Math.PI;
                        if (turn < bestTurn) { bestTurn = turn; next = c; }
                    }
                    e = next;
                }
                if (e != start || faceEdges.Count < 3) continue;
                var corners = faceEdges.Select(f => new XYZ(pts[f.From].Item1, pts[f.From].Item2, z)).ToList();
                double area = SpatialElement.SignedArea(corners);
                if (area <= Tol || !SpatialElement.Contains(corners, x, y) || area >= bestArea) continue;
                bestArea = area;
                var key = string.Join(";", faceEdges.Select(f => f.From).OrderBy(i => i).Select(i => string.Format(CultureInfo.InvariantCulture, "{0:0.0000},{1:0.0000}", pts[i].Item1, pts[i].Item2)));
                best = Tuple.Create(corners, faceEdges.Select(f => f.Id).ToList(), key);
            }
            return best;
        }

        private static double Dist(XYZ a, XYZ b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

        /// <summary>Parameters on a-b where segment c-d touches or crosses it (ends on it, or a proper crossing).</summary>
        private static IEnumerable<double> SplitParams(double ax, double ay, double bx, double by, double cx, double cy, double dx, double dy)
        {
            double rx = bx - ax, ry = by - ay, len2 = rx * rx + ry * ry;
            foreach (var p in new[] { Tuple.Create(cx, cy), Tuple.Create(dx, dy) })
            {
                double t = ((p.Item1 - ax) * rx + (p.Item2 - ay) * ry) / len2;
                double px = ax + rx * t - p.Item1, py = ay + ry * t - p.Item2;
                if (t > 0 && t < 1 && Math.Sqrt(px * px + py * py) < 1e-5) yield return t;
            }
            double sx = dx - cx, sy = dy - cy, den = rx * sy - ry * sx;
            if (Math.Abs(den) < 1e-12) yield break;
            double tt = ((cx - ax) * sy - (cy - ay) * sx) / den, uu = ((cx - ax) * ry - (cy - ay) * rx) / den;
            if (tt > 0 && tt < 1 && uu > 0 && uu < 1) yield return tt;
        }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        private Autodesk.Revit.Creation.Application m_create;
        public Autodesk.Revit.Creation.Application Create => m_create ?? (m_create = new Autodesk.Revit.Creation.Application());
    }
}
