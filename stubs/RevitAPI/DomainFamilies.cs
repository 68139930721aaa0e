// Stand-in for the Revit host (RevitAPI): written from this repository's callers; not Autodesk code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Revit has no public Family constructor: families enter a document through
    /// Document.LoadFamily, and the family file sets their category. This stub builds one directly
    /// and needs no transaction.
    /// </summary>
    public class Family : Element
    {
        /// <summary>Host/test creation of a loaded family of a category (no transaction).</summary>
        public Family(Document document, string name, BuiltInCategory category)
        {
            document.Add(this);
            SetName(name);
            SetCategory(category);
        }
    }

    public class FamilySymbol : ElementType
    {
        internal ElementId m_familyId = ElementId.InvalidElementId;
        internal FamilySymbol() { }

        /// <summary>Host/test creation of a type of a family (no transaction).</summary>
        public FamilySymbol(Family family, string name)
        {
            m_familyId = family.Id;
            family.Document.Add(this);
            SetName(name);
            SetCategory(family.Category);
        }
        public Family Family => Document?.GetElement(m_familyId) as Family;
        public override string FamilyName { get => Family?.Name ?? base.FamilyName; set => base.FamilyName = value; }
    }

    public class FamilyInstance : Element
    {
        private ElementId m_hostId = ElementId.InvalidElementId;
        private bool m_facingFlipped;
        internal FamilyInstance() { }
        internal FamilyInstance(FamilySymbol symbol) { SetTypeId(symbol.Id); }

        /// <summary>Host/test creation of a placed instance (no transaction); doors and windows take their wall as host.</summary>
        public FamilyInstance(Document document, FamilySymbol symbol, XYZ point, Level level = null, Element host = null)
        {
            // In Revit, instances are placed with Document.Create.NewFamilyInstance inside a
            // transaction. This constructor adds the instance at once, and when no level is given
            // it takes the host's level.
            document.Add(this);
            SetTypeId(symbol.Id);
            SetName(symbol.Name);
            SetCategory(symbol.Category);
            SetLocation(new LocationPoint(point));
            if (level != null) SetLevelId(level.Id);
            else if (host != null) SetLevelId(host.LevelId);
            if (host != null) m_hostId = host.Id;
        }

        public FamilySymbol Symbol => Document?.GetElement(GetTypeId()) as FamilySymbol;
        public Element Host => Document?.GetElement(m_hostId);
        /// <summary>
        /// This is always null in this stub, even for a nested shared component, where Revit
        /// returns the parent family instance.
        /// </summary>
        public Element SuperComponent => null;

        /// <summary>Left of the host wall's direction (or +Y without a wall); flipFacing turns it round.</summary>
        public XYZ FacingOrientation
        {
            get
            {
                XYZ f = new XYZ(0, 1, 0);
                if (Host?.Location is LocationCurve lc)
                {
                    var d = (lc.Curve.GetEndPoint(1) - lc.Curve.GetEndPoint(0)).Normalize();
                    f = new XYZ(-d.Y, d.X, 0);
                }
                return m_facingFlipped ? -f : f;
            }
        }

        private XYZ Point => (Location as LocationPoint)?.Point;
        private double Reach => (Host as Wall)?.Width / 2 + 0.25 ?? 0.25;

        /// <summary>The room that contains the instance's point (else the room it opens to or from).</summary>
        public Room Room => SpatialElement.RoomAt(Document, Point) ?? ToRoom ?? FromRoom;
        /// <summary>Rooms on the facing side and the other side of a hosted instance (doors, windows).</summary>
        public Room ToRoom => Host == null || Point == null ? null : SpatialElement.RoomAt(Document, Point + FacingOrientation * Reach);
        public Room FromRoom => Host == null || Point == null ? null : SpatialElement.RoomAt(Document, Point - FacingOrientation * Reach);
        public Mechanical.Space Space => Point == null ? null : Document.AllElements.OfType<Mechanical.Space>().FirstOrDefault(s => s.ContainsPoint(Point));

        protected internal override bool DependsOn(Element other) => base.DependsOn(other) || other.Id == m_hostId;
    }

    public class AnnotationSymbolType : FamilySymbol { internal AnnotationSymbolType() { } }
    public class AnnotationSymbol : FamilyInstance { internal AnnotationSymbol() { } }
    public class Mullion : FamilyInstance { internal Mullion() { } }
    public class Panel : FamilyInstance { internal Panel() { } }

    public abstract class CombinableElement : Element { internal CombinableElement() { } }
    public class ConnectorElement : Element { internal ConnectorElement() { } }

    public enum WallFunction { Interior = 0, Exterior = 1, Foundation = 2, Retaining = 3, Soffit = 4, CoreShaft = 5 }

    public class HostObject : Element
    {
        internal HostObject() { }
    }

    public class HostObjAttributes : ElementType
    {
        internal HostObjAttributes() { }
    }

    public class HostedSweep : HostObject { internal HostedSweep() { } }

    public class WallType : HostObjAttributes
    {
        /// <summary>Host/test creation of a wall type (no transaction).</summary>
        public WallType(Document document, string name, WallFunction function = WallFunction.Exterior, double width = 0.5)
        {
            document.Add(this);
            SetName(name);
            SetCategory(BuiltInCategory.OST_Walls);
            FamilyName = "Basic Wall";
            AddParameter(BuiltInParameter.FUNCTION_PARAM, StorageType.Integer, (int)function);
            AddParameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM, StorageType.Double, width, SpecTypeId.Length, true);
        }
        /// <summary>Read from and written to the type's Function parameter.</summary>
        public WallFunction Function
        {
            get => (WallFunction)(get_Parameter(BuiltInParameter.FUNCTION_PARAM)?.AsInteger() ?? 0);
            set => get_Parameter(BuiltInParameter.FUNCTION_PARAM).Set((int)value);
        }
        public double Width => get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM)?.AsDouble() ?? 0.0;
    }

    public class Wall : HostObject
    {
        /// <summary>Host/test creation of a straight wall on a level (no transaction).</summary>
        public Wall(Document document, WallType wallType, Level level, XYZ start, XYZ end, double height = 10.0)
        {
            // Revit creates walls with Wall.Create inside an open transaction. This constructor
            // adds the wall at once and lays its line at the level's elevation.
            document.Add(this);
            SetCategory(BuiltInCategory.OST_Walls);
            SetTypeId(wallType.Id);
            SetName(wallType.Name);
            SetLevelId(level.Id);
            double z = level.Elevation;
            SetLocation(new LocationCurve(Line.CreateBound(new XYZ(start.X, start.Y, z), new XYZ(end.X, end.Y, z))));
            Height = height;
        }
        public WallType WallType => Document?.GetElement(GetTypeId()) as WallType;
        public double Width => WallType?.Width ?? 0.0;
        public double Height { get; }

        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            if (HostBoundingBox != null || !(Location is LocationCurve lc)) return base.get_BoundingBox(view);
            XYZ a = lc.Curve.GetEndPoint(0), b = lc.Curve.GetEndPoint(1);
            double h = Width / 2;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(Math.Min(a.X, b.X) - h, Math.Min(a.Y, b.Y) - h, Math.Min(a.Z, b.Z)),
                Max = new XYZ(Math.Max(a.X, b.X) + h, Math.Max(a.Y, b.Y) + h, Math.Max(a.Z, b.Z) + Height)
            };
        }
    }

    public class Floor : HostObject
    {
    }

    public class MEPSystem : Element
    {
    }

    public class RevitLinkType : ElementType
    {
    }

    public class RevitLinkInstance : Element
    {
        private readonly Document m_linked;
        private readonly Transform m_transform;
        /// <summary>
        /// m_linked is never assigned, so this always gives null here. Revit returns the linked
        /// document while the link is loaded.
        /// </summary>
        public Document GetLinkDocument() => m_linked;
        public Transform GetTransform() => new Transform(m_transform);
    }

    public class CurveElement : Element
    {
        internal CurveElement() { }
        public Curve GeometryCurve => (Location as LocationCurve)?.Curve;
        public SketchPlane SketchPlane { get; internal set; }
    }

    public class ModelCurve : CurveElement
    {
        internal ModelCurve() { }
    }

    public class ModelCurveArray : IEnumerable<ModelCurve>
    {
        private readonly List<ModelCurve> m_items = new List<ModelCurve>();
        public void Append(ModelCurve item) => m_items.Add(item);
        public IEnumerator<ModelCurve> GetEnumerator() => m_items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public class AreaReinforcementType : ElementType { internal AreaReinforcementType() { } }
    public class PathReinforcementType : ElementType { internal PathReinforcementType() { } }
    public class TrussType : ElementType { internal TrussType() { } }
}
