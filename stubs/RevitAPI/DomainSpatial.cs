// Stand-in for the Revit host (RevitAPI): written from this repository's callers; not Autodesk code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
    public enum SpatialElementBoundaryLocation { Finish = 0, Center = 1, CoreBoundary = 2, CoreCenter = 3 }

    public class SpatialElementBoundaryOptions
    {
        public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; } = SpatialElementBoundaryLocation.Finish;
    }

    public class BoundarySegment
    {
        private readonly Curve m_curve;
        internal BoundarySegment(Curve curve, ElementId elementId) { m_curve = curve; ElementId = elementId ?? ElementId.InvalidElementId; }
        public ElementId ElementId { get; }
        public Curve GetCurve() => m_curve;
    }

    /// <summary>
    /// Rooms, spaces and areas: straight boundary loops (wall centre lines as given) on a level, with a height.
    /// The finish boundary lies half a wall width inside where a segment is bounded by a wall.
    /// </summary>
    public class SpatialElement : Element
    {
        internal readonly List<List<XYZ>> m_loops = new List<List<XYZ>>();
        internal readonly List<List<ElementId>> m_loopIds = new List<List<ElementId>>();
        internal string m_regionKey;

        internal SpatialElement() { }

        /// <summary>Host/test: adds the element to the document on a level with name and number.</summary>
        internal void Init(Document document, BuiltInCategory category, Level level, string name, string number, bool inTransaction)
        {
            if (inTransaction) document.AddInTransaction(this); else document.Add(this);
            SetCategory(category);
            if (level != null) SetLevelId(level.Id);
            AddParameter(BuiltInParameter.ROOM_NAME, StorageType.String, name ?? "");
            AddParameter(BuiltInParameter.ROOM_NUMBER, StorageType.String, number ?? "");
            AddParameter(BuiltInParameter.ROOM_AREA, StorageType.Double, 0.0, SpecTypeId.Area, true);
            ViewSchedule.AddKeyParameters(this);
        }

        public Level Level => Document?.GetElement(LevelId) as Level;
        public double Height { get; set; } = 10.0;
        public double BaseElevation => Level?.Elevation ?? 0.0;

        public override string Name
        {
            get { var n = get_Parameter(BuiltInParameter.ROOM_NAME)?.AsString() ?? ""; return this is Area || Number.Length == 0 ? n : (n + " " + Number).Trim(); }
            set { var p = get_Parameter(BuiltInParameter.ROOM_NAME); if (p != null) p.Set(value ?? ""); else base.Name = value; }
        }
        public string Number
        {
            get => get_Parameter(BuiltInParameter.ROOM_NUMBER)?.AsString() ?? "";
            set => get_Parameter(BuiltInParameter.ROOM_NUMBER)?.Set(value ?? "");
        }
        public double Area => m_loops.Count == 0 ? 0.0 : Math.Abs(SignedArea(FinishLoop(0))) - Enumerable.Range(1, m_loops.Count - 1).Sum(i => Math.Abs(SignedArea(FinishLoop(i))));
        public double Perimeter => m_loops.Sum(l => l.Select((p, i) => p.DistanceTo(l[(i + 1) % l.Count])).Sum());

        /// <summary>Host/test: adds a boundary loop (corners in order; first loop = outer). elementIds[i] bounds the segment corners[i]..corners[i+1].</summary>
        public void AddBoundaryLoop(IList<XYZ> corners, IList<ElementId> elementIds = null)
        {
            // Revit has no such method: it computes room boundaries from room-bounding elements
            // such as walls. Here the caller supplies straight loops, and their corners are
            // flattened onto the level's elevation.
            if (corners == null || corners.Count < 3) throw new Autodesk.Revit.Exceptions.ArgumentException("A loop needs at least three corners.");
            double z = BaseElevation;
            m_loops.Add(corners.Select(c => new XYZ(c.X, c.Y, z)).ToList());
            m_loopIds.Add(Enumerable.Range(0, corners.Count).Select(i => elementIds != null && i < elementIds.Count ? elementIds[i] ?? ElementId.InvalidElementId : ElementId.InvalidElementId).ToList());
            if (m_loops.Count == 1 && Location == null) SetLocation(new LocationPoint(InsidePoint(m_loops[0], z)));
            get_Parameter(BuiltInParameter.ROOM_AREA)?.SetRaw(Area);
        }

        internal void SetRegion(List<XYZ> corners, List<ElementId> ids, string key)
        {
            m_loops.Clear(); m_loopIds.Clear(); m_regionKey = key;
            if (corners != null) { m_loops.Add(corners); m_loopIds.Add(ids); }
            get_Parameter(BuiltInParameter.ROOM_AREA)?.SetRaw(Area);
        }

        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options)
        {
            var result = new List<IList<BoundarySegment>>();
            // CoreBoundary is treated like Finish and CoreCenter like Center. In Revit those two
            // follow the core layers of the bounding walls rather than their full width.
            bool finish = options == null || options.SpatialElementBoundaryLocation == SpatialElementBoundaryLocation.Finish
                          || options.SpatialElementBoundaryLocation == SpatialElementBoundaryLocation.CoreBoundary;
            for (int i = 0; i < m_loops.Count; i++)
            {
                var pts = finish ? FinishLoop(i) : m_loops[i];
                var segs = new List<BoundarySegment>();
                for (int j = 0; j < pts.Count; j++)
                {
                    var a = pts[j]; var b = pts[(j + 1) % pts.Count];
                    if (a.DistanceTo(b) < 1e-9) continue;
                    segs.Add(new BoundarySegment(Line.CreateBound(a, b), m_loopIds[i][j]));
                }
                result.Add(segs);
            }
            return result;
        }

        /// <summary>The loop moved inward by half the width of each bounding wall.</summary>
        internal List<XYZ> FinishLoop(int index)
        {
            var pts = m_loops[index];
            int n = pts.Count;
            var offs = new double[n];
            bool any = false;
            for (int j = 0; j < n; j++)
            {
                var w = Document?.GetElement(m_loopIds[index][j]) as Wall;
                offs[j] = w != null ? w.Width / 2 : 0.0;
                any |= offs[j] > 0;
            }
            if (!any) return pts.ToList();
            // inward = left of the direction for a counter-clockwise outer loop (right for inner loops).
            double sign = (SignedArea(pts) > 0 ? 1 : -1) * (index == 0 ? 1 : -1);
            var result = new List<XYZ>();
            for (int j = 0; j < n; j++)
            {
                int prev = (j + n - 1) % n;
                var l1 = OffsetSegment(pts[prev], pts[j], offs[prev] * sign);
                var l2 = OffsetSegment(pts[j], pts[(j + 1) % n], offs[j] * sign);
                result.Add(Intersect(l1.Item1, l1.Item2, l2.Item1, l2.Item2) ?? l2.Item1);
            }
            return result;
        }

        private static Tuple<XYZ, XYZ> OffsetSegment(XYZ a, XYZ b, double d)
        {
            var dir = (b - a).Normalize();
            var left = new XYZ(-dir.Y, dir.X, 0) * d;
            return Tuple.Create(a + left, b + left);
        }

        private static XYZ Intersect(XYZ a, XYZ b, XYZ c, XYZ d)
        {
            double r1x = b.X - a.X, r1y = b.Y - a.Y, r2x = d.X - c.X, r2y = d.Y - c.Y;
            double den = r1x * r2y - r1y * r2x;
            if (Math.Abs(den) < 1e-12) return null;
            double t = ((c.X - a.X) * r2y - (c.Y - a.Y) * r2x) / den;
            return new XYZ(a.X + r1x * t, a.Y + r1y * t, a.Z);
        }

        internal static double SignedArea(IList<XYZ> pts)
        {
            double s = 0;
            for (int i = 0; i < pts.Count; i++) { var a = pts[i]; var b = pts[(i + 1) % pts.Count]; s += a.X * b.Y - b.X * a.Y; }
            return s / 2;
        }

        internal static bool Contains(IList<XYZ> pts, double x, double y)
        {
            bool inside = false;
            for (int i = 0, j = pts.Count - 1; i < pts.Count; j = i++)
            {
                if ((pts[i].Y > y) != (pts[j].Y > y) && x < (pts[j].X - pts[i].X) * (y - pts[i].Y) / (pts[j].Y - pts[i].Y) + pts[i].X)
                    inside = !inside;
            }
            return inside;
        }

        internal static XYZ InsidePoint(IList<XYZ> pts, double z)
        {
            double a = SignedArea(pts), cx = 0, cy = 0;
            for (int i = 0; i < pts.Count; i++)
            {
                var p = pts[i]; var q = pts[(i + 1) % pts.Count]; double f = p.X * q.Y - q.X * p.Y;
                cx += (p.X + q.X) * f; cy += (p.Y + q.Y) * f;
            }
            if (Math.Abs(a) > 1e-12) { cx /= 6 * a; cy /= 6 * a; }
            if (!Contains(pts, cx, cy)) { cx = pts.Average(p => p.X); cy = pts.Average(p => p.Y); }
            return new XYZ(cx, cy, z);
        }

        /// <summary>Is the point inside the centre boundary (plan) and within the height?</summary>
        internal bool ContainsPoint(XYZ p)
        {
            if (m_loops.Count == 0) return false;
            if (p.Z < BaseElevation - 1e-6 || p.Z > BaseElevation + Height + 1e-6) return false;
            // Only the centre-line loops are tested, so a point inside a bounding wall's thickness
            // still counts as inside. Revit's Room.IsPointInRoom tests the room's computed volume,
            // which is bounded by the wall faces.
            if (!Contains(m_loops[0], p.X, p.Y)) return false;
            for (int i = 1; i < m_loops.Count; i++) if (Contains(m_loops[i], p.X, p.Y)) return false;
            return true;
        }

        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            if (m_loops.Count == 0) return base.get_BoundingBox(view);
            var all = m_loops[0];
            return new BoundingBoxXYZ
            {
                Min = new XYZ(all.Min(p => p.X), all.Min(p => p.Y), BaseElevation),
                Max = new XYZ(all.Max(p => p.X), all.Max(p => p.Y), BaseElevation + Height)
            };
        }

        internal Solid CreateSolid(bool finish)
        {
            var loops = new List<CurveLoop>();
            for (int i = 0; i < m_loops.Count; i++)
            {
                var pts = finish ? FinishLoop(i) : m_loops[i];
                var loop = new CurveLoop();
                for (int j = 0; j < pts.Count; j++) loop.Append(Line.CreateBound(pts[j], pts[(j + 1) % pts.Count]));
                loops.Add(loop);
            }
            return GeometryCreationUtilities.CreateExtrusionGeometry(loops, XYZ.BasisZ, Height);
        }

        internal static Room RoomAt(Document doc, XYZ point)
        {
            // Phase is not considered here: the first room in AllElements that contains the point
            // wins. Revit's Document.GetRoomAtPoint looks only at rooms of one phase, the last
            // phase unless one is given.
            return point == null ? null : doc.AllElements.OfType<Room>().FirstOrDefault(r => r.ContainsPoint(point));
        }
    }

    public class Area : SpatialElement
    {
        internal Area() { }

        public ElementId AreaSchemeId { get; internal set; } = ElementId.InvalidElementId;
        public AreaScheme AreaScheme => Document?.GetElement(AreaSchemeId) as AreaScheme;
    }

    public class AreaScheme : Element
    {
        /// <summary>Host/test creation (no transaction).</summary>
        public AreaScheme(Document document, string name, bool isGrossBuildingArea = false)
        {
            IsGrossBuildingArea = isGrossBuildingArea;
            document.Add(this);
            SetCategory(BuiltInCategory.OST_AreaSchemes);
            SetName(name);
        }
        public bool IsGrossBuildingArea { get; }
    }

    public class SpatialElementTag : Element
    {
        private bool m_hasLeader;
        internal ElementId m_taggedId = ElementId.InvalidElementId;
        internal SpatialElementTag() { }
        public bool HasLeader { get => m_hasLeader; set { var o = m_hasLeader; Modify(() => m_hasLeader = o); m_hasLeader = value; } }
        protected internal override bool DependsOn(Element other) => base.DependsOn(other) || other.Id == m_taggedId;
    }

    public class AreaTag : SpatialElementTag
    {
        internal AreaTag() { }
        public Area Area => Document?.GetElement(m_taggedId) as Area;
    }

    public class AreaTagType : FamilySymbol
    {
        internal AreaTagType() { }
    }

    public class Phase : Element
    {
        /// <summary>Host/test creation: the next phase in sequence (no transaction).</summary>
        public Phase(Document document, string name)
        {
            int seq = document.AllElements.OfType<Phase>().Count() + 1;
            document.Add(this);
            SetCategory(BuiltInCategory.OST_Phases);
            SetName(name);
            AddParameter(BuiltInParameter.PHASE_NAME, StorageType.String, name);
            AddParameter(BuiltInParameter.PHASE_SEQUENCE_NUMBER, StorageType.Integer, seq, null, true);
        }
        public override string Name
        {
            get => get_Parameter(BuiltInParameter.PHASE_NAME)?.AsString() ?? base.Name;
            set { var p = get_Parameter(BuiltInParameter.PHASE_NAME); if (p != null) p.Set(value ?? ""); else base.Name = value; }
        }
        internal int Sequence => get_Parameter(BuiltInParameter.PHASE_SEQUENCE_NUMBER)?.AsInteger() ?? 0;
    }

    public class PhaseArray : IEnumerable<Phase>
    {
        private readonly List<Phase> m_items;
        internal PhaseArray(IEnumerable<Phase> items) { m_items = items.ToList(); }
        public int Size => m_items.Count;
        public Phase this[int index]
        {
            get
            {
                if (index < 0 || index >= m_items.Count) throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("index");
                return m_items[index];
            }
        }
        public IEnumerator<Phase> GetEnumerator() => m_items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SpatialElementGeometryResults
    {
        private readonly Solid m_solid;
        internal SpatialElementGeometryResults(Solid solid) { m_solid = solid; }
        public Solid GetGeometry() => m_solid;
    }

    public class SpatialElementGeometryCalculator
    {
        private readonly Document m_doc;
        private readonly SpatialElementBoundaryOptions m_options;
        public SpatialElementGeometryCalculator(Document aDoc) : this(aDoc, new SpatialElementBoundaryOptions()) { }
        public SpatialElementGeometryCalculator(Document aDoc, SpatialElementBoundaryOptions options) { m_doc = aDoc; m_options = options; }

        public static bool IsRoomOrSpace(SpatialElement spatialElement) => spatialElement is Room || spatialElement is Mechanical.Space;
        public static bool CanCalculateGeometry(SpatialElement spatialElement) => IsRoomOrSpace(spatialElement) && spatialElement.m_loops.Count > 0 && spatialElement.Area > 0;

        /// <summary>The room or space extruded from its boundary (finish or centre, as the options say) by its height.</summary>
        public SpatialElementGeometryResults CalculateSpatialElementGeometry(SpatialElement spatialElement)
        {
            if (spatialElement == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("spatialElement");
            if (!CanCalculateGeometry(spatialElement))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The geometry of this element cannot be calculated.");
            var loc = m_options.SpatialElementBoundaryLocation;
            return new SpatialElementGeometryResults(spatialElement.CreateSolid(loc == SpatialElementBoundaryLocation.Finish || loc == SpatialElementBoundaryLocation.CoreBoundary));
        }
    }

    public partial class Document
    {
        private Autodesk.Revit.Creation.Document m_create;
        public Autodesk.Revit.Creation.Document Create => m_create ?? (m_create = new Autodesk.Revit.Creation.Document(this));
        /// <summary>The phases of the document in sequence order.</summary>
        public PhaseArray Phases => new PhaseArray(AllElements.OfType<Phase>().OrderBy(p => p.Sequence).ThenBy(p => p.Id.Value));
    }

    public partial class Element
    {
        /// <summary>Is the element hidden in the view (hidden itself or its category)?</summary>
        public bool IsHidden(View view)
        {
            if (view == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("view");
            return view.IsElementHidden(this);
        }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
        internal Room() { }

        /// <summary>
        /// Host/test creation of a placed room (no transaction): corners of the outer boundary (wall centre lines) in order;
        /// boundingElementIds[i] is the wall (or other element) along corners[i]..corners[i+1], or null.
        /// </summary>
        public Room(Document document, Level level, string name, string number, IList<XYZ> corners,
            IList<ElementId> boundingElementIds = null, double height = 10.0, Phase phase = null)
        {
            // Revit places rooms with Document.Create.NewRoom inside a transaction. This
            // constructor adds the room at once, on the given phase or else the last phase in
            // sequence.
            Height = height;
            Init(document, BuiltInCategory.OST_Rooms, level, name, number, false);
            AddParameter(BuiltInParameter.ROOM_PHASE, StorageType.ElementId, phase?.Id ?? document.Phases.LastOrDefault()?.Id ?? ElementId.InvalidElementId);
            if (corners != null && corners.Count > 0) AddBoundaryLoop(corners, boundingElementIds);
        }

        public double UnboundedHeight => Height;
        /// <summary>
        /// This is always Area times Height here. Revit computes volume from the room's 3D geometry
        /// and reports 0 unless volume computation is turned on.
        /// </summary>
        public double Volume => Area * Height;
    }

    public class RoomTag : SpatialElementTag
    {
        internal RoomTag() { }
    }

    public class RoomTagType : FamilySymbol
    {
        internal RoomTagType() { }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Space : SpatialElement
    {
        /// <summary>Host/test creation of a placed space (no transaction).</summary>
        public Space(Document document, Level level, string name, string number, IList<XYZ> corners,
            IList<ElementId> boundingElementIds = null, double height = 10.0)
        {
            // Revit creates spaces with Document.Create.NewSpace inside a transaction. This
            // constructor adds the space at once.
            Height = height;
            Init(document, BuiltInCategory.OST_MEPSpaces, level, name, number, false);
            if (corners != null && corners.Count > 0) AddBoundaryLoop(corners, boundingElementIds);
        }

        public Room Room => RoomAt(Document, (Location as LocationPoint)?.Point);
    }

    public class SpaceTag : SpatialElementTag
    {
        internal SpaceTag() { }
    }

    public class SpaceTagType : FamilySymbol
    {
        internal SpaceTagType() { }
    }
}
