/*
 * Collects and reshapes data from a Revit document: phases, views, rooms, spaces, areas, walls,
 * doors, windows, stairs, linked models, parameters, categories and ribbon buttons. Most queries
 * run a FilteredElementCollector, log any exception to the console and return an empty list or
 * false. Room and spatial-element boundaries are read as BoundarySegment loops and flattened into
 * point lists, which feed the DXF-style and CAD_DATA text writers, polygonArea and the
 * area-boundary builders. The border-line methods load every segment into a DataTable and count
 * near-equal curves, which separates segments shared by two rooms from outer ones. The Create*
 * methods and FilterElements add elements to the document, so Revit needs an open transaction
 * around them.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.Linq;
using System.Reflection.Emit;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using PlatformUtilsMgd;
using static PlatformUtilsMgd.ScheduleCreationUtility;
using Document = Autodesk.Revit.DB.Document;
using Parameter = Autodesk.Revit.DB.Parameter;
using View = Autodesk.Revit.DB.View;
using ViewSheet = Autodesk.Revit.DB.ViewSheet;
using Space = Autodesk.Revit.DB.Mechanical.Space;
using RibbonButton = Autodesk.Windows.RibbonButton;
using RibbonItem = Autodesk.Windows.RibbonItem;
using RibbonPanel = Autodesk.Windows.RibbonPanel;


namespace PlatformUtilsMgd
{
/// <summary>
/// Holds only static helpers and two nested types, with no static or instance fields, so no state
/// carries over between calls and each method works only from the document or elements passed to
/// it.
/// </summary>
public class BIMCollectors
{
    // General Revit Variables -----------------------------------

    private class ParameterComparer : IEqualityComparer<Parameter>
    {
        /// <summary>
        /// Two parameters are equal only when both are non-null and both their Id and their
        /// definition name match.
        /// </summary>
        public bool Equals(Parameter x, Parameter y)
        {
            // A null on either side returns false before any member is read, so a null is never
            // equal to anything, not even another null, and never throws here.
            if (x == null || y == null)
                return false;

            return x.Id.Equals(y.Id) && x.Definition.Name.Equals(y.Definition.Name);
        }

        /// <summary>
        /// Every non-null parameter gets the comparer's own object hash, so all of them share one
        /// bucket and Equals alone decides equality; a null parameter hashes to 0.
        /// </summary>
        public int GetHashCode(Parameter e)
        {
            if (e == null) return 0;
            return this.GetHashCode();
        }
    }

    /// <summary>
    /// Rule kinds shared by SelectPhasesWhereSequenceNumber and CreateFilterRule. Each member has
    /// an explicit number, so a cast between int and this enum gives the same member wherever it is
    /// done, and Enum.GetName of a member becomes part of the filter name built in FilterElements.
    /// </summary>
    public enum ParameterFilterRuleType
    {
        BEGINSWITH = 0,
        CONTAINS = 1,
        ENDSWITH = 2,
        EQUALS = 3,
        GREATEROREQUAL = 4,
        GREATER = 5,
        LESSOREQUAL = 6,
        LESS = 7,
        NOTBEGINSWITH = 8,
        NOTCONTAINS = 9,
        NOTENDSWITH = 10,
        NOTEQUALS = 11
    }

    /// <summary>
    /// Fills the one out value that matches p.StorageType and leaves the others at sentinels: NaN,
    /// InvalidElementId, int.MinValue and the empty string. A StorageType.None parameter keeps all
    /// four sentinels and still returns true. Any exception, such as one from a null p, returns
    /// false. Callers must check StorageType themselves to know which out value is real, because a
    /// sentinel such as int.MinValue can also be a genuine stored value.
    /// </summary>
    public static bool getParameterValue(Parameter p, out double asDouble, out ElementId asElementId, out int asInteger, out string asString)
    {
        asDouble = double.NaN;
        asElementId = ElementId.InvalidElementId;
        asInteger = int.MinValue;
        asString = string.Empty;
        try
        {
            string valueAsString = string.Empty;
            // No default branch: a storage type without a case falls through with every out value
            // still at its sentinel.
            switch (p.StorageType)
            {
                case StorageType.Double:
                    asDouble = p.AsDouble();
                    break;
                case StorageType.ElementId:
                    asElementId = p.AsElementId();
                    break;
                case StorageType.Integer:
                    asInteger = p.AsInteger();
                    break;
                case StorageType.String:
                    // AsString can return null for a string parameter with no value, so asString
                    // may be null even when the method returns true.
                    asString = p.AsString();
                    break;
            }

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Renders a parameter as text by storage type: doubles in Revit's internal units, formatted
    /// with the current culture; element ids as their integer text; integers as they are; strings
    /// as stored. StorageType.None gives the empty string. A null p throws NullReferenceException,
    /// because StorageType is read with no check.
    /// </summary>
    public static string getParameterValueAsString(Parameter p)
    {
        string valueAsString = string.Empty;
        switch (p.StorageType)
        {
            case StorageType.Double:
                valueAsString = p.AsDouble().ToString();
                break;
            case StorageType.ElementId:
                valueAsString = p.AsElementId().ToString();
                break;
            case StorageType.Integer:
                valueAsString = p.AsInteger().ToString();
                break;
            case StorageType.String:
                valueAsString = p.AsString();
                break;
        }

        return valueAsString;
    }

    /// <summary>
    /// Builds a three-column table with one row per phase: its element id, its
    /// PHASE_SEQUENCE_NUMBER and its PHASE_NAME. The result is returned sorted in ascending order
    /// by sequence number.
    /// </summary>
    public static DataTable GetPhases(Document doc)
    {
        DataTable ret = new DataTable("Phases");
        ret.Columns.Add("ElementId", typeof(ElementId));
        ret.Columns.Add("PHASE_SEQUENCE_NUMBER", typeof(int));
        ret.Columns.Add("PHASE_NAME", typeof(string));

        double asDouble = double.NaN;
        ElementId asElementId = ElementId.InvalidElementId;
        int asInteger = int.MinValue;
        string asString = string.Empty;

        // Rows are added in doc.Phases order; the sort at the end sets the final order.
        foreach (Phase phase in doc.Phases)
        {
            DataRow row = ret.NewRow();
            row["ElementId"] = phase.Id;
            // Each phase must carry PHASE_SEQUENCE_NUMBER. The integer becomes text in
            // getParameterValueAsString and is parsed back here, so a missing parameter throws
            // from getParameterValueAsString.
            row["PHASE_SEQUENCE_NUMBER"] =
                int.Parse(
                    getParameterValueAsString(phase.get_Parameter(BuiltInParameter.PHASE_SEQUENCE_NUMBER)));
            row["PHASE_NAME"] =
                getParameterValueAsString(phase.get_Parameter(BuiltInParameter.PHASE_NAME));
            ret.Rows.Add(row);
        }

        // Setting Sort changes only the DefaultView. ToTable copies the rows in that view's order
        // into a new table, and that copy is what puts the returned rows in sequence order.
        ret.DefaultView.Sort = "PHASE_SEQUENCE_NUMBER";
        ret = ret.DefaultView.ToTable();

        return ret;
    }

    /// <summary>
    /// Filters GetPhases by sequence number. With inRange false, rule compares against
    /// sequence_number alone. Only EQUALS, LESS, LESSOREQUAL, GREATER and GREATEROREQUAL filter;
    /// any other rule returns every phase. With inRange true, rule must be GREATEROREQUAL or
    /// GREATER for the lower bound and max_rule must be LESSOREQUAL or LESS for the upper bound
    /// max_number; any other pairing returns an empty table. Example: phases 1 to 4, rule GREATER,
    /// sequence_number 1, inRange true, max_number 3 and max_rule LESSOREQUAL keep phases 2 and 3.
    /// </summary>
    public static DataTable SelectPhasesWhereSequenceNumber(Document doc, int sequence_number,
        ParameterFilterRuleType rule, bool inRange = false, int max_number = int.MinValue,
        ParameterFilterRuleType max_rule = ParameterFilterRuleType.LESSOREQUAL)
    {
        DataTable ret = GetPhases(doc);
        // max_number defaults to int.MinValue. A range call that does not pass it matches nothing
        // with LESS, and with LESSOREQUAL matches only a phase numbered int.MinValue.
        if (inRange)
        {
            switch (rule)
            {
                case ParameterFilterRuleType.GREATEROREQUAL:
                    switch (max_rule)
                    {
                        case ParameterFilterRuleType.LESSOREQUAL:
                            // Each branch rebuilds ret from the filtered rows. AsDataView wraps
                            // the filtered sequence, and ToTable copies the matches into a fresh
                            // table with the same three columns, so a filter with no matches still
                            // yields a table with all columns.
                            ret = ret.AsEnumerable()
                                .Where(r => r.Field<int>("PHASE_SEQUENCE_NUMBER") >= sequence_number &&
                                            r.Field<int>("PHASE_SEQUENCE_NUMBER") <= max_number)
                                .AsDataView()
                                .ToTable();
                            break;
                        case ParameterFilterRuleType.LESS:
                            ret = ret.AsEnumerable()
                                .Where(r => r.Field<int>("PHASE_SEQUENCE_NUMBER") >= sequence_number &&
                                            r.Field<int>("PHASE_SEQUENCE_NUMBER") < max_number)
                                .AsDataView()
                                .ToTable();
                            break;
                        default:
                            // Clearing the rows, rather than returning null, keeps the column
                            // layout, so every path hands the caller a table.
                            ret.Rows.Clear();
                            break;
                    }

                    break;
                case ParameterFilterRuleType.GREATER:
                    switch (max_rule)
                    {
                        case ParameterFilterRuleType.LESSOREQUAL:
                            ret = ret.AsEnumerable()
                                .Where(r => r.Field<int>("PHASE_SEQUENCE_NUMBER") > sequence_number &&
                                            r.Field<int>("PHASE_SEQUENCE_NUMBER") <= max_number)
                                .AsDataView()
                                .ToTable();
                            break;
                        case ParameterFilterRuleType.LESS:
                            ret = ret.AsEnumerable()
                                .Where(r => r.Field<int>("PHASE_SEQUENCE_NUMBER") > sequence_number &&
                                            r.Field<int>("PHASE_SEQUENCE_NUMBER") < max_number)
                                .AsDataView()
                                .ToTable();
                            break;
                        default:
                            ret.Rows.Clear();
                            break;
                    }

                    break;
                default:
                    ret.Rows.Clear();
                    break;
            }
        }
        else
        {
            switch (rule)
            {
                case ParameterFilterRuleType.EQUALS:
                    ret = ret.AsEnumerable()
                        .Where(r => r.Field<int>("PHASE_SEQUENCE_NUMBER") == sequence_number)
                        .AsDataView()
                        .ToTable();
                    break;
                case ParameterFilterRuleType.LESS:
                    ret = ret.AsEnumerable().Where(r => r.Field<int>("PHASE_SEQUENCE_NUMBER") < sequence_number)
                        .AsDataView()
                        .ToTable();
                    break;
                case ParameterFilterRuleType.LESSOREQUAL:
                    ret = ret.AsEnumerable().Where(r => r.Field<int>("PHASE_SEQUENCE_NUMBER") <= sequence_number)
                        .AsDataView()
                        .ToTable();
                    break;
                case ParameterFilterRuleType.GREATER:
                    ret = ret.AsEnumerable().Where(r => r.Field<int>("PHASE_SEQUENCE_NUMBER") > sequence_number)
                        .AsDataView()
                        .ToTable();
                    break;
                case ParameterFilterRuleType.GREATEROREQUAL:
                    ret = ret.AsEnumerable().Where(r => r.Field<int>("PHASE_SEQUENCE_NUMBER") >= sequence_number)
                        .AsDataView()
                        .ToTable();
                    break;
            }
        }

        // Sorting again leaves every returned table, filtered or not, in ascending order by
        // sequence number.
        ret.DefaultView.Sort = "PHASE_SEQUENCE_NUMBER";
        ret = ret.DefaultView.ToTable();

        return ret;
    }

    /// <summary>
    /// Returns every View whose type resolves to an ElementType not named exactly "Drawing Sheet".
    /// </summary>
    public static ViewSet GetAllViews(Document doc)
    {
        ViewSet ret = new ViewSet();

        FilteredElementCollector col =
            new FilteredElementCollector(doc).WherePasses(new ElementClassFilter(typeof(View)));

        List<Element> eleElements = col.ToElements() as List<Element>;

        foreach (Element ele in eleElements)
        {
            if (ele is View v)
            {
                // A view whose GetTypeId does not lead to an ElementType, for example because the
                // id is invalid and GetElement returns null, fails the pattern match and is left
                // out as well.
                if (doc.GetElement(v.GetTypeId()) is ElementType viewFamilyType)
                {
                    // The exclusion goes by the type's name string, so only that exact,
                    // case-sensitive name is filtered.
                    if (!viewFamilyType.Name.Equals("Drawing Sheet"))
                    {
                        ret.Insert(v);
                    }
                }
            }
        }

        return ret;
    }

    public static ViewType GetActiveViewType(Document doc)
    {
        return doc.ActiveView.ViewType;
    }

    /// <summary>
    /// Counts every element in the document that is not an element type, of any category, including
    /// views and other non-model elements.
    /// </summary>
    public static int CountElements(Document doc)
    {
        FilteredElementCollector instances = new FilteredElementCollector(doc);

        return instances.WhereElementIsNotElementType().Count();
    }

    /// <summary>
    /// Scans all views in collector order. floorplan receives the first floor plan that meets all
    /// three conditions: it is not of the "Drawing Sheet" type, the room is not hidden in it, and
    /// its name equals the name of the room's level. The match is by view name, not by the view's
    /// own level, so a plan renamed away from its level name is not found. Returns false with
    /// floorplan null when no view matches.
    /// </summary>
    public static bool GetFloorPlanContainingRoom(Document doc, Room ele, out View floorplan)
    {
        List<View> ret = new List<View>();

        FilteredElementCollector col =
            new FilteredElementCollector(doc).WherePasses(new ElementClassFilter(typeof(View)));

        List<Element> eleElements = col.ToElements() as List<Element>;
        foreach (Element ele2 in eleElements)
        {
            View view = ele2 as View;
            if (view == null)
            {
                continue;
            }

            if (doc.GetElement(view.GetTypeId()) is ElementType viewFamilyType)
            {
                if (!viewFamilyType.Name.Equals("Drawing Sheet"))
                {
                    // ViewType.FloorPlan leaves out ceiling, structural and area plans, although
                    // they are also ViewPlan objects.
                    if (view.ViewType.Equals(ViewType.FloorPlan))
                    {
                        ViewPlan viewPlan = view as ViewPlan;

                        // The ViewPlan cast is checked here, after the ViewType test, so a
                        // floor-plan view that is not a ViewPlan is skipped before viewPlan.Name
                        // is read below.
                        if (ele.IsHidden(view) || viewPlan == null)
                        {
                            continue;
                        }

                        // The room must be on a resolvable level, because level.Name is read
                        // directly.
                        Level level = doc.GetElement(ele.LevelId) as Level;
                        if (viewPlan.Name.Equals(level.Name))
                        {
                            floorplan = view;
                            ret.Add(view);
                            return true;
                        }
                    }
                }
            }
        }

        floorplan = null;
        return false;
    }

    /// <summary>
    /// Turns a room's boundary, measured at boundaryLine, into a flat vertex list. Each boundary
    /// segment contributes its start point, loop after loop, with no separator between loops and
    /// without repeating the first point at the end. Segments bounded by a structural column are
    /// left out, so the list jumps past any column notch. With inDisplayUnits, each point goes
    /// through UnitConversions.FootToMPoint; otherwise it stays in Revit's internal units.
    /// </summary>
    public static List<XYZ> roomPolygon(Room room, SpatialElementBoundaryLocation boundaryLine, bool inDisplayUnits)
    {
        SpatialElementBoundaryOptions spatialElementBoundaryOptions = new SpatialElementBoundaryOptions();
        spatialElementBoundaryOptions.SpatialElementBoundaryLocation = boundaryLine;
        // GetBoundarySegments returns one list per boundary loop, so a room with an island or hole
        // yields more than one loop. All loops end up in the same flat list.
        IList<IList<BoundarySegment>> boundarySegments = room.GetBoundarySegments(spatialElementBoundaryOptions);

        List<XYZ> pts = new List<XYZ>();

        foreach (IList<BoundarySegment> boundarySegment in boundarySegments)
        {
            XYZ fp = null;

            XYZ p0, p1 = null;

            foreach (BoundarySegment b in boundarySegment)
            {
                // GetElement gives null for a segment whose ElementId does not resolve in this
                // document, for example an invalid id. Such segments are always kept.
                Element connectedEle = room.Document.GetElement(b.ElementId);
                Curve p = b.GetCurve();

                bool skipline = false;

                if (connectedEle != null)
                {
                    Type eleType = connectedEle.GetType();
                    Category eleCat = connectedEle.Category;

                    // The category alone decides: a segment is dropped when its bounding element's
                    // category id equals OST_StructuralColumns, while walls and elements of every
                    // other category stay.
                    skipline = eleCat.Id.Equals(new ElementId(BuiltInCategory.OST_StructuralColumns));
                }


                if (!skipline)
                {
                    // Speicherung der ersten/Letzten Koordinate

                    p0 = p.GetEndPoint(0);
                    // Only the segment start is stored. Within a loop, each segment starts where
                    // the previous one ended, so the next start supplies this segment's end.
                    // Example: a 4 by 3 rectangular room with no columns yields four points, its
                    // corners, in the order Revit returns the loop.
                    if (inDisplayUnits)
                    {
                        pts.Add(UnitConversions.FootToMPoint(p0));
                    }
                    else
                    {
                        pts.Add(p0);
                    }

                    p1 = p.GetEndPoint(1);
                    if (fp == null)
                    {
                        fp = p0;
                    }
                }
            }
        }

        return pts;
    }
    
    /// <summary>
    /// Extracts vertices the same way as roomPolygon, for a Room, a mechanical Space or an Area.
    /// The element is tried as each type in that order, and the first match reads its boundary.
    /// Bounding elements are looked up in rvtDoc rather than in the element's own document. Any
    /// other spatial element returns an empty list.
    /// </summary>
    public static List<XYZ> spatialElementPolygon(Document rvtDoc, SpatialElement spatialElement, SpatialElementBoundaryLocation boundaryLine, bool inDisplayUnits)
    {
        Room room = spatialElement as Room;
        Space space = spatialElement as Space;
        Area area = spatialElement as Area;

        List<XYZ> pts = new List<XYZ>();
        if (room != null)
        {
            // Options are created separately in each branch. Only the boundary location is set;
            // every other option keeps its default.
            SpatialElementBoundaryOptions spatialElementBoundaryOptions = new SpatialElementBoundaryOptions();
            spatialElementBoundaryOptions.SpatialElementBoundaryLocation = boundaryLine;
            IList<IList<BoundarySegment>> boundarySegments = room.GetBoundarySegments(spatialElementBoundaryOptions);

            pts = new List<XYZ>();

            foreach (IList<BoundarySegment> boundarySegment in boundarySegments)
            {
                XYZ fp = null;

                XYZ p0, p1 = null;

                foreach (BoundarySegment b in boundarySegment)
                {
                    // Because the lookup uses rvtDoc, a caller passing a document other than the
                    // element's own gets null here, and then no segment is treated as a column.
                    Element connectedEle = rvtDoc.GetElement(b.ElementId);
                    Curve p = b.GetCurve();
                    ElementId connectedElementId = b.ElementId;

                    bool skipline = false;

                    if (connectedEle != null)
                    {
                        Type eleType = connectedEle.GetType();
                        Category eleCat = connectedEle.Category;

                        skipline = eleCat.Id.Equals(new ElementId(BuiltInCategory.OST_StructuralColumns));
                    }

                    if (!skipline)
                    {
                        // Speicherung der ersten/Letzten Koordinate

                        p0 = p.GetEndPoint(0);
                        if (inDisplayUnits)
                        {
                            pts.Add(UnitConversions.FootToMPoint(p0));
                        }
                        else
                        {
                            pts.Add(p0);
                        }

                        p1 = p.GetEndPoint(1);
                        if (fp == null)
                        {
                            fp = p0;
                        }
                    }
                }
            }

            return pts;
        }
        else if (space != null)
        {
            SpatialElementBoundaryOptions spatialElementBoundaryOptions = new SpatialElementBoundaryOptions();
            spatialElementBoundaryOptions.SpatialElementBoundaryLocation = boundaryLine;
            IList<IList<BoundarySegment>> boundarySegments = space.GetBoundarySegments(spatialElementBoundaryOptions);

            foreach (IList<BoundarySegment> boundarySegment in boundarySegments)
            {
                XYZ fp = null;

                XYZ p0, p1 = null;

                foreach (BoundarySegment b in boundarySegment)
                {
                    Element connectedEle = rvtDoc.GetElement(b.ElementId);
                    Curve p = b.GetCurve();
                    ElementId connectedElementId = b.ElementId;

                    bool skipline = false;

                    if (connectedEle != null)
                    {
                        Type eleType = connectedEle.GetType();
                        Category eleCat = connectedEle.Category;

                        skipline = eleCat.Id.Equals(new ElementId(BuiltInCategory.OST_StructuralColumns));
                    }

                    if (!skipline)
                    {
                        // Speicherung der ersten/Letzten Koordinate

                        p0 = p.GetEndPoint(0);
                        if (inDisplayUnits)
                        {
                            pts.Add(UnitConversions.FootToMPoint(p0));
                        }
                        else
                        {
                            pts.Add(p0);
                        }

                        p1 = p.GetEndPoint(1);
                        if (fp == null)
                        {
                            fp = p0;
                        }
                    }
                }
            }

            return pts;
        }
        else if (area != null)
        {
            SpatialElementBoundaryOptions spatialElementBoundaryOptions = new SpatialElementBoundaryOptions();
            spatialElementBoundaryOptions.SpatialElementBoundaryLocation = boundaryLine;
            IList<IList<BoundarySegment>> boundarySegments = area.GetBoundarySegments(spatialElementBoundaryOptions);
            pts = new List<XYZ>();

            foreach (IList<BoundarySegment> boundarySegment in boundarySegments)
            {
                XYZ fp = null;

                XYZ p0, p1 = null;

                foreach (BoundarySegment b in boundarySegment)
                {
                    Element connectedEle = rvtDoc.GetElement(b.ElementId);
                    Curve p = b.GetCurve();
                    ElementId connectedElementId = b.ElementId;

                    bool skipline = false;

                    if (connectedEle != null)
                    {
                        Type eleType = connectedEle.GetType();
                        Category eleCat = connectedEle.Category;

                        skipline = eleCat.Id.Equals(new ElementId(BuiltInCategory.OST_StructuralColumns));
                    }

                    if (!skipline)
                    {
                        // Speicherung der ersten/Letzten Koordinate

                        p0 = p.GetEndPoint(0);
                        if (inDisplayUnits)
                        {
                            pts.Add(UnitConversions.FootToMPoint(p0));
                        }
                        else
                        {
                            pts.Add(p0);
                        }

                        p1 = p.GetEndPoint(1);
                        if (fp == null)
                        {
                            fp = p0;
                        }
                    }
                }
            }

            return pts;
        }

        return pts;
    }

    /// <summary>
    /// Builds a predicate for rows of the border-line tables. A row matches when its BoundaryCurve
    /// has the same runtime type as checkCurve and the same two end points, within
    /// XYZ.IsAlmostEqualTo's tolerance, in either direction. Only end points and type are compared,
    /// so two arcs with shared ends but different bulges also match. Example: the line from (0,0,0)
    /// to (5,0,0) matches a row holding the line from (5,0,0) to (0,0,0), which is how a wall
    /// segment reported by both adjoining rooms is paired.
    /// </summary>
    public static Func<DataRow, bool> CurveIsAlmostEqualTo(Curve checkCurve)
    {
        // Field<Curve> reads the curve object stored in the row's BoundaryCurve column. All three
        // border-line tables use that column name, and that shared name is what lets them use this
        // predicate.
        return curve => ((curve.Field<Curve>("BoundaryCurve")
                            .GetEndPoint(0)
                            .IsAlmostEqualTo(checkCurve
                                .GetEndPoint(0))
                         &&
                         curve.Field<Curve>("BoundaryCurve")
                             .GetEndPoint(1)
                             .IsAlmostEqualTo(checkCurve
                                 .GetEndPoint(1)))
                        || (curve.Field<Curve>("BoundaryCurve")
                                .GetEndPoint(1)
                                .IsAlmostEqualTo(checkCurve
                                    .GetEndPoint(0))
                            &&
                            curve.Field<Curve>("BoundaryCurve")
                                .GetEndPoint(0)
                                .IsAlmostEqualTo(checkCurve
                                    .GetEndPoint(1))))
                        && curve.Field<Curve>("BoundaryCurve")
                            .GetType()
                            .Equals(checkCurve
                                .GetType());
    }

    /// <summary>
    /// Finds the outer outline of a level: the straight boundary segments, measured at wall centre
    /// lines, that belong to exactly one of the level's rooms. Every segment of every room becomes
    /// one table row. A segment shared by two rooms appears twice, is counted twice and is dropped.
    /// Only Line curves are returned; arc segments never reach the result.
    /// </summary>
    public static List<Line> levelBorderLines(Level level, bool inDisplayUnits)
    {
        List<Room> rooms = getRoomsInLevel(level.Document, level.Id);

        // RoomCount and ElementCount record how many earlier rows share the room or the bounding
        // element. Only BoundaryCurveCount and the curve type drive the filtering below.
        DataTable borderLinesTable = new DataTable("RoomElementBoundaryLink");

        borderLinesTable.Columns.Add("RoomId", typeof(ElementId));
        borderLinesTable.Columns.Add("RoomCount", typeof(int));
        borderLinesTable.Columns.Add("ElementId", typeof(ElementId));
        borderLinesTable.Columns.Add("ElementCount", typeof(int));
        borderLinesTable.Columns.Add("BoundaryCurve", typeof(Curve));
        borderLinesTable.Columns.Add("BoundaryCurveCount", typeof(int));

        foreach (Room room in rooms)
        {
            SpatialElementBoundaryOptions spatialElementBoundaryOptions = new SpatialElementBoundaryOptions();
            // Center measures boundaries along wall centre lines, so the two rooms on either side
            // of a wall report the same segment, and the near-equality test can pair the two
            // copies.
            spatialElementBoundaryOptions.SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Center;
            IList<IList<BoundarySegment>> boundarySegments = room.GetBoundarySegments(spatialElementBoundaryOptions);

            foreach (IList<BoundarySegment> boundarySegment in boundarySegments)
            {
                foreach (BoundarySegment b in boundarySegment)
                {
                    Element connectedEle = room.Document.GetElement(b.ElementId);
                    Curve boundaryCurve = b.GetCurve();
                    ElementId segElementId = b.ElementId;

                    DataRow newBorderlinesRow = borderLinesTable.NewRow();
                    newBorderlinesRow["RoomId"] = room.Id;
                    // Counts are running counts: each row stores the number of earlier matching
                    // rows plus one, so the first occurrence gets 1, the second 2, and so on.
                    // Every count scans the whole table, so the work grows with the square of the
                    // number of segments.
                    var c0 = borderLinesTable.AsEnumerable().Count(row => row.Field<ElementId>("RoomId").Equals(room.Id));

                    newBorderlinesRow["RoomCount"] = c0 + 1;

                    if (connectedEle != null)
                    {
                        newBorderlinesRow["ElementId"] = segElementId;
                        var c1 = borderLinesTable.AsEnumerable().Count(row => row.Field<ElementId>("ElementId").Equals(segElementId));
                        newBorderlinesRow["ElementCount"] = c1 + 1;
                    }
                    else
                    {
                        // Segments with no bounding element in this document share
                        // InvalidElementId and a count of 0, so they are not counted against each
                        // other.
                        newBorderlinesRow["ElementId"] = ElementId.InvalidElementId;
                        newBorderlinesRow["ElementCount"] = 0;
                    }

                    newBorderlinesRow["BoundaryCurve"] = boundaryCurve;
                    // Example: rooms A and B share a wall segment. A's row is added first and gets
                    // BoundaryCurveCount 1. B's matching row then sees A's row and gets 2.
                    var c2 = borderLinesTable.AsEnumerable().Count(CurveIsAlmostEqualTo(boundaryCurve));
                    newBorderlinesRow["BoundaryCurveCount"] = c2 + 1;
                    borderLinesTable.Rows.Add(newBorderlinesRow);
                }
            }
        }

        //filter curveArray containing boundary curves of type line, appearing 1 time only and is preserved once 
        List<DataRow> reducedBorderLinesTable = borderLinesTable.AsEnumerable()
            .Where(row => row.Field<int>("BoundaryCurveCount") == 1
                          && row.Field<Curve>("BoundaryCurve")
                              .GetType()
                              .Equals(typeof(Line)))
            .ToList();

        //reducedRoomBorderLines contain all Curves of the Rooms which only appears once and are Lines

        XYZ endPoint0 = null;
        XYZ endPoint1 = null;
        List<Line> levelBorderLines = new List<Line>();
        foreach (DataRow dr in reducedBorderLinesTable)
        {
            Line testCurve = dr["BoundaryCurve"] as Line;
            if (null != testCurve)
            {
                // A running count of 1 only means no earlier row matched, so the whole table is
                // counted again. In the A and B example, A's row passed the first filter with 1,
                // but the recount finds 2 rows and the segment is left out. A segment that belongs
                // to one room only gets 1 and is kept.
                int c0 = borderLinesTable.AsEnumerable()
                    .Count(CurveIsAlmostEqualTo(testCurve));

                if (c0 == 1)
                {
                    levelBorderLines.Add(testCurve);
                }
            }
        }
        return levelBorderLines;
    }

    public static List<XYZ> levelPolygon(Level level, bool inDisplayUnits)
    {
        List<XYZ> pts = new List<XYZ>();
        FilteredElementCollector fcol = new FilteredElementCollector(level.Document);
        List<Floor> levelFloors = fcol.OfCategory(BuiltInCategory.OST_Floors).WhereElementIsNotElementType()
            .ToElements().Cast<Floor>().ToList();
        levelFloors = levelFloors.Where(f => f.LevelId == level.Id).ToList();

        return pts;
    }

    /// <summary>
    /// Collects every straight boundary segment, at wall centre lines, of every room in rooms, with
    /// no check for sharing. A wall between two listed rooms is therefore returned twice, once per
    /// room. roomsToTag receives each room id once, in first-seen order, for every room that
    /// contributed at least one line. Returns true on every path that returns; exceptions from
    /// Revit calls propagate.
    /// </summary>
    public static bool RoomBorderLines(List<Room> rooms, bool inDisplayUnits, out List<Curve> borderLines, out List<ElementId> roomsToTag)
    {
        borderLines = new List<Curve>();
        roomsToTag = new List<ElementId>();
        DataTable borderLinesTable = new DataTable("RoomElementBoundaryLink");
        borderLinesTable.Columns.Add("RoomId", typeof(ElementId));
        borderLinesTable.Columns.Add("RoomCount", typeof(int));
        borderLinesTable.Columns.Add("ElementId", typeof(ElementId));
        borderLinesTable.Columns.Add("ElementCount", typeof(int));
        borderLinesTable.Columns.Add("BoundaryCurve", typeof(Curve));
        borderLinesTable.Columns.Add("BoundaryCurveCount", typeof(int));

        foreach (Room room in rooms)
        {
            SpatialElementBoundaryOptions spatialElementBoundaryOptions = new SpatialElementBoundaryOptions();
            // Centre lines again make segments shared by two listed rooms coincide, but this
            // method keeps both copies.
            spatialElementBoundaryOptions.SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Center;
            IList<IList<BoundarySegment>> boundarySegments = room.GetBoundarySegments(spatialElementBoundaryOptions);

            foreach (IList<BoundarySegment> boundarySegment in boundarySegments)
            {
                foreach (BoundarySegment b in boundarySegment)
                {
                    Element connectedEle = room.Document.GetElement(b.ElementId);
                    Curve boundaryCurve = b.GetCurve();
                    ElementId segElementId = b.ElementId;

                    DataRow newBorderlinesRow = borderLinesTable.NewRow();
                    newBorderlinesRow["RoomId"] = room.Id;
                    // The count columns are filled as in levelBorderLines, but the filter below
                    // looks only at the curve type, so they have no effect on this method's
                    // result.
                    var c0 = borderLinesTable.AsEnumerable().Count(row => row.Field<ElementId>("RoomId").Equals(room.Id));

                    newBorderlinesRow["RoomCount"] = c0 + 1;

                    if (connectedEle != null)
                    {
                        newBorderlinesRow["ElementId"] = segElementId;
                        var c1 = borderLinesTable.AsEnumerable()
                            .Count(row => row.Field<ElementId>("ElementId").Equals(segElementId));
                        newBorderlinesRow["ElementCount"] = c1 + 1;
                    }
                    else
                    {
                        newBorderlinesRow["ElementId"] = ElementId.InvalidElementId;
                        newBorderlinesRow["ElementCount"] = 0;
                    }

                    newBorderlinesRow["BoundaryCurve"] = boundaryCurve;
                    var c2 = borderLinesTable.AsEnumerable().Count(CurveIsAlmostEqualTo(boundaryCurve));
                    newBorderlinesRow["BoundaryCurveCount"] = c2 + 1;
                    borderLinesTable.Rows.Add(newBorderlinesRow);
                }
            }
        }
        //filter curveArray containing boundary curves of type line
        List<DataRow> reducedBorderLinesTable = borderLinesTable.AsEnumerable()
            .Where(row => row.Field<Curve>("BoundaryCurve")
                              .GetType()
                              .Equals(typeof(Line)))
            .ToList();

        XYZ endPoint0 = null;
        XYZ endPoint1 = null;
        // Rows are visited in table order, room by room, so borderLines keeps each room's loops
        // together in the order Revit returned them.
        foreach (DataRow dr in reducedBorderLinesTable)
        {
            Line testCurve = dr["BoundaryCurve"] as Line;
            // RoomId is read back as the ElementId stored for the row. List.Contains compares ids
            // by value through ElementId.Equals, so each room is listed once.
            ElementId testId = dr["RoomId"] as ElementId;
            if (null != testCurve)
            {
                borderLines.Add(testCurve);
                if (!roomsToTag.Contains(testId))
                {
                    roomsToTag.Add(testId);
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Outlines a group of rooms in the same way as levelBorderLines, but over the rooms passed in,
    /// with bounding elements looked up in rvtDoc. A straight centre-line segment is kept only if
    /// it matches exactly one row in the whole table, so walls between two rooms of the group drop
    /// out and the group's outer edge remains. roomsToTag lists, once each, the rooms that own at
    /// least one kept line; a room surrounded entirely by other group rooms is not in it. Returns
    /// true on every path that returns.
    /// </summary>
    public static bool RoomgroupBorderLines(Document rvtDoc, List<Room> rooms, bool inDisplayUnits,
        out List<Curve> borderLines, out List<ElementId> roomsToTag)
    {
        borderLines = new List<Curve>();
        roomsToTag = new List<ElementId>();
        DataTable borderLinesTable = new DataTable("RoomElementBoundaryLink");
        borderLinesTable.Columns.Add("RoomId", typeof(ElementId));
        borderLinesTable.Columns.Add("RoomCount", typeof(int));
        borderLinesTable.Columns.Add("ElementId", typeof(ElementId));
        borderLinesTable.Columns.Add("ElementCount", typeof(int));
        borderLinesTable.Columns.Add("BoundaryCurve", typeof(Curve));
        borderLinesTable.Columns.Add("BoundaryCurveCount", typeof(int));

        foreach (Room room in rooms)
        {
            SpatialElementBoundaryOptions spatialElementBoundaryOptions = new SpatialElementBoundaryOptions();
            spatialElementBoundaryOptions.SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Center;
            IList<IList<BoundarySegment>> boundarySegments = room.GetBoundarySegments(spatialElementBoundaryOptions);

            foreach (IList<BoundarySegment> boundarySegment in boundarySegments)
            {
                foreach (BoundarySegment b in boundarySegment)
                {
                    DataRow newBorderlinesRow = borderLinesTable.NewRow();
                    newBorderlinesRow["RoomId"] = room.Id;
                    var c0 = borderLinesTable.AsEnumerable().Count(row => row.Field<ElementId>("RoomId").Equals(room.Id));

                    newBorderlinesRow["RoomCount"] = c0 + 1;

                    // The ElementId columns depend on this lookup, but they take no part in the
                    // filtering, so rvtDoc does not change which lines are returned.
                    Element connectedEle = rvtDoc.GetElement(b.ElementId);
                    Curve boundaryCurve = b.GetCurve();
                    ElementId segElementId = b.ElementId;

                    if (connectedEle != null)
                    {
                        newBorderlinesRow["ElementId"] = segElementId;
                        var c1 = borderLinesTable.AsEnumerable()
                            .Count(row => row.Field<ElementId>("ElementId").Equals(segElementId));
                        newBorderlinesRow["ElementCount"] = c1 + 1;
                    }
                    else
                    {
                        newBorderlinesRow["ElementId"] = ElementId.InvalidElementId;
                        newBorderlinesRow["ElementCount"] = 0;
                    }

                    newBorderlinesRow["BoundaryCurve"] = boundaryCurve;
                    var c2 = borderLinesTable.AsEnumerable().Count(CurveIsAlmostEqualTo(boundaryCurve));
                    newBorderlinesRow["BoundaryCurveCount"] = c2 + 1;
                    borderLinesTable.Rows.Add(newBorderlinesRow);
                }
            }
        }
        //filter curveArray containing boundary curves of type line, appearing 1 time only and is preserved once 
        List<DataRow> reducedBorderLinesTable = borderLinesTable.AsEnumerable()
            .Where(row => row.Field<int>("BoundaryCurveCount") == 1
                          && row.Field<Curve>("BoundaryCurve")
                              .GetType()
                              .Equals(typeof(Line)))
            .ToList();

        XYZ endPoint0 = null;
        XYZ endPoint1 = null;
        foreach (DataRow dr in reducedBorderLinesTable)
        {
            Line testCurve = dr["BoundaryCurve"] as Line;
            ElementId testId = dr["RoomId"] as ElementId;
            if (null != testCurve)
            {
                // The full table is counted again, as in levelBorderLines: a segment seen in one
                // room and again in another totals 2 and is dropped from both.
                var c0 = borderLinesTable.AsEnumerable().Count(CurveIsAlmostEqualTo(testCurve));
                if (c0 == 1)
                {
                    borderLines.Add(testCurve);
                    if (!roomsToTag.Contains(testId))
                    {
                        roomsToTag.Add(testId);
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Writes one point as group-code text for an AcDbPoint, with each code and each value on its
    /// own line. The result begins with a newline, so it can be appended straight after a label.
    /// Example: (1.5, 2, 0) without conversion gives the lines AcDbPoint, 10, 1.5, 20, 2, 30, 0, 39
    /// and 1, each code preceded by a space.
    /// </summary>
    public static string dxfPoint(XYZ point, bool inDisplayUnits)
    {
        // Environment.NewLine separates every code and value; on Windows, where Revit runs, that
        // is CR LF.
        string dxfNewline = System.Environment.NewLine;
        string ret = "";

        // inDisplayUnits passes the point through UnitConversions.FootToMPoint before writing;
        // every call to this method in this class passes true.
        if (inDisplayUnits)
        {
            point = UnitConversions.FootToMPoint(point);
        }

        ret += dxfNewline + "AcDbPoint";
        // Group codes 10, 20 and 30 carry X, Y and Z, and 39 carries a thickness of 1. Numbers
        // are written with a '.' decimal separator, whatever the machine's culture.
        ret += dxfNewline + " 10" + dxfNewline + point.X.ToString(CultureInfo.InvariantCulture);
        ret += dxfNewline + " 20" + dxfNewline + point.Y.ToString(CultureInfo.InvariantCulture);
        ret += dxfNewline + " 30" + dxfNewline + point.Z.ToString(CultureInfo.InvariantCulture);
        ret += dxfNewline + " 39" + dxfNewline + "1";

        return ret;
    }

    /// <summary>
    /// Formats a point as x;y;z with no brackets, for embedding in the CAD_DATA records. Example:
    /// (1.5, 2, 0) gives 1.5;2;0. Every call to this method in this class passes true for
    /// inDisplayUnits.
    /// </summary>
    public static string CAD_DataPoint(XYZ point, bool inDisplayUnits)
    {
        string ret = "";

        if (inDisplayUnits)
        {
            point = UnitConversions.FootToMPoint(point);
        }

        // Coordinates are separated by ';' and written with a '.' decimal separator, whatever the
        // machine's culture.
        ret += point.X.ToString(CultureInfo.InvariantCulture) + ";" + point.Y.ToString(CultureInfo.InvariantCulture) + ";" + point.Z.ToString(CultureInfo.InvariantCulture);

        return ret;
    }

    /// <summary>
    /// Writes a text block for an element in this order: the header word DXF; LOCATIONPOINT, or
    /// LOCATIONCURVE with its two end points; the bounding box in the active view with min, max and
    /// centre; and finally the 0/ENDSEC pair. A section with no data is left out, so an element
    /// with neither a location nor a box yields only the header and ENDSEC. Every point goes
    /// through dxfPoint with conversion.
    /// </summary>
    public static string elementDxf(Element ele)
    {
        string dxfNewline = System.Environment.NewLine;

        string dxf = "DXF";

        LocationPoint locp = ele.Location as LocationPoint;

        if (locp != null)
        {
            dxf += dxfNewline + "LOCATIONPOINT:";
            // No label line comes before the point here, whereas roomDxfPolygon writes an extra
            // POINT: label at this place.
            dxf += dxfPoint(locp.Point, true);
        }

        LocationCurve locc = ele.Location as LocationCurve;

        if (locc != null)
        {
            dxf += dxfNewline + "LOCATIONCURVE:";
            dxf += dxfNewline + "  ENDPOINT_0:";
            dxf += dxfPoint(locc.Curve.GetEndPoint(0), true);
            dxf += dxfNewline + "  ENDPOINT_1:";
            dxf += dxfPoint(locc.Curve.GetEndPoint(1), true);
        }

        // The box is taken for the document's active view, so the output can change with whichever
        // view is active when this runs. get_BoundingBox gives null when the element has no box in
        // that view, and the section is then skipped.
        BoundingBoxXYZ bb = ele.get_BoundingBox(ele.Document.ActiveView);

        if (bb != null)
        {
            dxf += dxfNewline + "BOUNDINGBOX:";
            dxf += dxfNewline + "  MIN:";
            dxf += dxfPoint(bb.Min, true);
            dxf += dxfNewline + "  MAX:";
            dxf += dxfPoint(bb.Max, true);
            dxf += dxfNewline + "  CENTRE:";

            // The centre is min plus half the span on each axis. Example: min (0,0,0) and max
            // (2,4,6) give (1,2,3).
            double cx = bb.Min.X + ((bb.Max.X - bb.Min.X) / 2);
            double cy = bb.Min.Y + ((bb.Max.Y - bb.Min.Y) / 2);
            double cz = bb.Min.Z + ((bb.Max.Z - bb.Min.Z) / 2);

            dxf += dxfPoint(new XYZ(cx, cy, cz), true);
        }

        dxf += dxfNewline + " 0" + dxfNewline + "ENDSEC";

        return dxf;
    }

    /// <summary>
    /// Writes a CAD_DATA block in this order: CAD_DATA_START; LOCATIONPOINT(x;y;z) or
    /// LOCATIONCURVE(start;mid;end); BOUNDINGBOX(min;centre;max); additional_line if it is not
    /// empty; then CAD_DATA_END. Each record line ends with a newline, but CAD_DATA_END has none
    /// after it.
    /// </summary>
    public static String elementCAD_Data(Element ele, string additional_line = "")
    {
        string lb = System.Environment.NewLine;
        string ret = "CAD_DATA_START" + lb;

        LocationPoint locp = ele.Location as LocationPoint;

        if (locp != null)
        {
            // An element's Location is a single object, so it can be a LocationPoint or a
            // LocationCurve but not both, and at most one of these two records is written.
            ret += "LOCATIONPOINT(" + CAD_DataPoint(locp.Point, true) + ")" + lb;
        }

        LocationCurve locc = ele.Location as LocationCurve;

        if (locc != null)
        {
            // The middle point is the midpoint of the chord between the two curve ends, not a
            // point on the curve, so for an arc it lies off the arc. Example: ends (0,0,0) and
            // (4,2,0) give (2,1,0).
            XYZ endpoint0 = locc.Curve.GetEndPoint(0);
            XYZ endpoint2 = locc.Curve.GetEndPoint(1);
            double cx = endpoint0.X + ((endpoint2.X - endpoint0.X) / 2);
            double cy = endpoint0.Y + ((endpoint2.Y - endpoint0.Y) / 2);
            double cz = endpoint0.Z + ((endpoint2.Z - endpoint0.Z) / 2);

            ret += "LOCATIONCURVE(" + CAD_DataPoint(endpoint0, true) + ";" + CAD_DataPoint(new XYZ(cx, cy, cz), true)
                                    + ";" + CAD_DataPoint(endpoint2, true) + ")" + lb;
        }

        BoundingBoxXYZ bb = ele.get_BoundingBox(ele.Document.ActiveView);

        if (bb != null)
        {
            double cx = bb.Min.X + ((bb.Max.X - bb.Min.X) / 2);
            double cy = bb.Min.Y + ((bb.Max.Y - bb.Min.Y) / 2);
            double cz = bb.Min.Z + ((bb.Max.Z - bb.Min.Z) / 2);
            ret += "BOUNDINGBOX(" + CAD_DataPoint(bb.Min, true) + ";" + CAD_DataPoint(new XYZ(cx, cy, cz), true) + ";" +
                   CAD_DataPoint(bb.Max, true)
                   + ")" + lb;
        }

        // Calling Equals on additional_line means it must not be null; the default empty string
        // leaves the line out.
        if (!additional_line.Equals(""))
        {
            ret += additional_line + lb;
        }

        ret += "CAD_DATA_END";

        return ret;
    }


    /// <summary>
    /// Writes the same sections as elementDxf for a room, with an extra POINT: label under
    /// LOCATIONPOINT, and adds a BOUNDARY section holding an AcDbPolyline. That section has code 90
    /// with the vertex count, 70 with flag 0, 43 with width 0.0, then 10/20/30 for each vertex. The
    /// vertices come from roomPolygon already converted, so they are written directly rather than
    /// through dxfPoint. The block ends with 0/ENDSEC and a trailing newline.
    /// </summary>
    public static string roomDxfPolygon(Room room, SpatialElementBoundaryLocation boundaryLine)
    {
        List<XYZ> roomBoundaryPolyline = roomPolygon(room, boundaryLine, true);

        string dxfNewline = System.Environment.NewLine;

        string dxf = "DXF";

        LocationPoint locp = room.Location as LocationPoint;

        if (locp != null)
        {
            dxf += dxfNewline + "LOCATIONPOINT:";
            dxf += dxfNewline + "  POINT:";
            dxf += dxfPoint(locp.Point, true);
        }

        LocationCurve locc = room.Location as LocationCurve;

        if (locc != null)
        {
            dxf += dxfNewline + "LOCATIONCURVE:";
            dxf += dxfNewline + "  ENDPOINT_0:";
            dxf += dxfPoint(locc.Curve.GetEndPoint(0), true);
            dxf += dxfNewline + "  ENDPOINT_1:";
            dxf += dxfPoint(locc.Curve.GetEndPoint(1), true);
        }

        BoundingBoxXYZ bb = room.get_BoundingBox(room.Document.ActiveView);

        if (bb != null)
        {
            dxf += dxfNewline + "BOUNDINGBOX:";
            dxf += dxfNewline + "  MIN:";
            dxf += dxfPoint(bb.Min, true);
            dxf += dxfNewline + "  MAX:";
            dxf += dxfPoint(bb.Max, true);
            dxf += dxfNewline + "  CENTRE:";

            double cx = bb.Min.X + ((bb.Max.X - bb.Min.X) / 2);
            double cy = bb.Min.Y + ((bb.Max.Y - bb.Min.Y) / 2);
            double cz = bb.Min.Z + ((bb.Max.Z - bb.Min.Z) / 2);

            dxf += dxfPoint(new XYZ(cx, cy, cz), true);
        }

        dxf += dxfNewline + "BOUNDARY:";
        //Create a boundary as polyline
        //write custom boundary entity with 90 = number of vertices

        dxf += dxfNewline + "  POLYLINE:";
        dxf += dxfNewline + "AcDbPolyline";
        // Example: a rectangular room with no columns writes 4 under code 90 and then four
        // 10/20/30 triples. The closing edge is left implicit, because roomPolygon does not repeat
        // the first vertex.
        dxf += dxfNewline + " 90" + dxfNewline + roomBoundaryPolyline.Count().ToString();
        dxf += dxfNewline + " 70" + dxfNewline + "0";
        dxf += dxfNewline + " 43" + dxfNewline + "0.0";
        foreach (XYZ p in roomBoundaryPolyline)
        {
            dxf += dxfNewline + " 10" + dxfNewline + p.X.ToString(CultureInfo.InvariantCulture);
            dxf += dxfNewline + " 20" + dxfNewline + p.Y.ToString(CultureInfo.InvariantCulture);
            dxf += dxfNewline + " 30" + dxfNewline + p.Z.ToString(CultureInfo.InvariantCulture);
        }

        dxf += dxfNewline + " 0" + dxfNewline + "ENDSEC";

        dxf += dxfNewline;

        return dxf;
    }

    /// <summary>
    /// Writes a CAD_DATA block for a room like elementCAD_Data, without the extra line, and adds
    /// POLYLINE(count;x;y;z;...) built from roomPolygon. The vertices are fetched unconverted and
    /// converted once, when CAD_DataPoint formats each of them with true. Example: two vertices
    /// give POLYLINE(2;x0;y0;z0;x1;y1;z1).
    /// </summary>
    public static string roomCAD_Data(Room room, SpatialElementBoundaryLocation boundaryLine)
    {
        List<XYZ> roomBoundaryPolyline = roomPolygon(room, boundaryLine, false);

        string lb = System.Environment.NewLine;

        string ret = "CAD_DATA_START" + lb;

        LocationPoint locp = room.Location as LocationPoint;

        if (locp != null)
        {
            ret += "LOCATIONPOINT(" + CAD_DataPoint(locp.Point, true) + ")" + lb;
        }

        LocationCurve locc = room.Location as LocationCurve;

        if (locc != null)
        {
            XYZ endpoint0 = locc.Curve.GetEndPoint(0);
            XYZ endpoint2 = locc.Curve.GetEndPoint(1);
            double cx = endpoint0.X + ((endpoint2.X - endpoint0.X) / 2);
            double cy = endpoint0.Y + ((endpoint2.Y - endpoint0.Y) / 2);
            double cz = endpoint0.Z + ((endpoint2.Z - endpoint0.Z) / 2);

            ret += "LOCATIONCURVE(" + CAD_DataPoint(endpoint0, true) + ";" + CAD_DataPoint(new XYZ(cx, cy, cz), true)
                                    + ";" + CAD_DataPoint(endpoint2, true) + ")"
                   + lb;
        }

        BoundingBoxXYZ bb = room.get_BoundingBox(room.Document.ActiveView);

        if (bb != null)
        {
            double cx = bb.Min.X + ((bb.Max.X - bb.Min.X) / 2);
            double cy = bb.Min.Y + ((bb.Max.Y - bb.Min.Y) / 2);
            double cz = bb.Min.Z + ((bb.Max.Z - bb.Min.Z) / 2);
            ret += "BOUNDINGBOX(" + CAD_DataPoint(bb.Min, true) + ";" + CAD_DataPoint(new XYZ(cx, cy, cz), true) + ";" +
                   CAD_DataPoint(bb.Max, true)
                   + ")" + lb;
        }

        ret += "POLYLINE(";
        ret += roomBoundaryPolyline.Count().ToString() + ";";

        // Each vertex except the last is followed by ';'. The last is followed by ')', which
        // closes the record.
        for (int i = 0; i < roomBoundaryPolyline.Count(); i++)
        {
            ret += CAD_DataPoint(roomBoundaryPolyline[i], true);
            if (i == roomBoundaryPolyline.Count() - 1)
            {
                ret += ")";
            }
            else
            {
                ret += ";";
            }
        }

        ret += lb + "CAD_DATA_END";

        return ret;
    }

    /// <summary>
    /// Gives the same output as the two-argument roomCAD_Data, plus one line STAIRRUIDS(...)
    /// holding stairRUIDs verbatim before CAD_DATA_END when it is not empty. stairRUIDs must not be
    /// null, because Equals is called on it.
    /// </summary>
    public static String roomCAD_Data(Room room, SpatialElementBoundaryLocation boundaryLine, string stairRUIDs)
    {
        List<XYZ> roomBoundaryPolyline = roomPolygon(room, boundaryLine, false);

        string lb = System.Environment.NewLine;

        string ret = "CAD_DATA_START" + lb;

        LocationPoint locp = room.Location as LocationPoint;

        if (locp != null)
        {
            ret += "LOCATIONPOINT(" + CAD_DataPoint(locp.Point, true) + ")" + lb;
        }

        LocationCurve locc = room.Location as LocationCurve;

        if (locc != null)
        {
            XYZ endpoint0 = locc.Curve.GetEndPoint(0);
            XYZ endpoint2 = locc.Curve.GetEndPoint(1);
            double cx = endpoint0.X + ((endpoint2.X - endpoint0.X) / 2);
            double cy = endpoint0.Y + ((endpoint2.Y - endpoint0.Y) / 2);
            double cz = endpoint0.Z + ((endpoint2.Z - endpoint0.Z) / 2);

            ret += "LOCATIONCURVE(" + CAD_DataPoint(endpoint0, true) + ";" + CAD_DataPoint(new XYZ(cx, cy, cz), true)
                                    + ";" + CAD_DataPoint(endpoint2, true) + ")"
                   + lb;
        }

        BoundingBoxXYZ bb = room.get_BoundingBox(room.Document.ActiveView);

        if (bb != null)
        {
            double cx = bb.Min.X + ((bb.Max.X - bb.Min.X) / 2);
            double cy = bb.Min.Y + ((bb.Max.Y - bb.Min.Y) / 2);
            double cz = bb.Min.Z + ((bb.Max.Z - bb.Min.Z) / 2);
            ret += "BOUNDINGBOX(" + CAD_DataPoint(bb.Min, true) + ";" + CAD_DataPoint(new XYZ(cx, cy, cz), true) + ";" +
                   CAD_DataPoint(bb.Max, true)
                   + ")" + lb;
        }

        ret += "POLYLINE(";
        ret += roomBoundaryPolyline.Count().ToString() + ";";

        for (int i = 0; i < roomBoundaryPolyline.Count(); i++)
        {
            ret += CAD_DataPoint(roomBoundaryPolyline[i], true);
            if (i == roomBoundaryPolyline.Count() - 1)
            {
                ret += ")";
            }
            else
            {
                ret += ";";
            }
        }

        if (!stairRUIDs.Equals(""))
        {
            ret += lb;
            ret += "STAIRRUIDS(" + stairRUIDs + ")";
        }

        ret += lb + "CAD_DATA_END";

        return ret;
    }

    /// <summary>
    /// Computes a polygon's area in the XY plane with the trapezoid form of the shoelace formula:
    /// each edge adds (x_a + x_b)(y_a - y_b), and half the absolute sum is the area. Z is ignored,
    /// and the result is in the square of the points' units. Example: (0,0), (1,0), (1,1), (0,1)
    /// sum to -2, giving 1. An empty list throws in First.
    /// </summary>
    public static double polygonArea(List<XYZ> polygon)
    {
        double area = 0;
        XYZ first = polygon.First();
        XYZ last = polygon.Last();
        int pCount = polygon.Count - 1;
        
        // When the first and last points coincide, the loop below already covers every edge, and a
        // closing term would add close to nothing.
        if (!first.IsAlmostEqualTo(last))
        {
            // Add X of the starting point.
            area += (last.X + first.X) * (last.Y - first.Y);
        }

        // pCount is Count - 1, so the loop runs over the edges between consecutive points. With a
        // single point the loop does nothing and the result is 0.
        for (var a = 0; a < pCount; a++)
        {
            // Add X of every middle point.
            area += (polygon[a].X + polygon[ a+1].X) * (polygon[a].Y - polygon[a+1].Y);
        }

        // Halving turns the doubled signed sum into an area, and Abs gives the same result for
        // clockwise and counter-clockwise vertex order.
        return Math.Abs(area / 2);
    }
    /// <summary>
    /// Returns the area scheme named name. When no scheme has that exact name, it returns the first
    /// scheme the collector finds; no new scheme is made here. With no area schemes in the
    /// document, First throws InvalidOperationException.
    /// </summary>
    public static AreaScheme getOrCreateAreaScheme(Document rvtDoc, string name)
    {
        List<AreaScheme> areaSchemes = getElementsByCategoryId(rvtDoc, new ElementId(BuiltInCategory.OST_AreaSchemes))
            .Cast<AreaScheme>().ToList();
        AreaScheme ret = null;
        // The name match is exact and case-sensitive.
        if (areaSchemes.Where(a => a.Name.Equals(name)).Count() == 0)
        {
            ret = areaSchemes.First();
        }
        else
        {
            ret = areaSchemes.Where(a => a.Name.Equals(name)).First();
        }
        
        return ret;
    }
    
    /// <summary>
    /// Redraws a spatial element's boundary as area boundary lines in areaPlan and places a new
    /// Area at the polygon's centroid. Each consecutive pair of vertices becomes one line, and a
    /// closing line from the last vertex to the first is added when the list is open. The centroid
    /// sums are collected while drawing and then divided by six times the polygon area.
    /// NewAreaBoundaryLine and NewArea change the document, so the caller must hold an open
    /// transaction.
    /// </summary>
    public static void createAreaSegementLines(Document rvtDoc, SpatialElement spatialElement, SpatialElementBoundaryLocation boundaryLine, ViewPlan areaPlan)
    {
        // false keeps the vertices in internal units, which the new lines and the area point are
        // built from directly.
        List<XYZ> spatialElementBoundaryPolyline = spatialElementPolygon(rvtDoc, spatialElement, boundaryLine, false);

        // polygonArea gives the unsigned area, which divides both centroid sums below.
        double polyArea = polygonArea(spatialElementBoundaryPolyline);

        // The plane passes through the view origin, normal to the view direction, so the boundary
        // lines lie in the plan's plane.
        Plane plane = Plane
            .CreateByNormalAndOrigin(areaPlan.ViewDirection, areaPlan.Origin);

        // Each call creates a new SketchPlane element in the document.
        var sketchPlane = SketchPlane.Create(spatialElement.Document, plane);

        XYZ first = spatialElementBoundaryPolyline.First();
        XYZ last = spatialElementBoundaryPolyline.Last();
        int pCount = spatialElementBoundaryPolyline.Count - 1;
        
        ModelCurveArray mlArray = new ModelCurveArray();

        double cX= 0.0, cY= 0.0;

        // spatialElementPolygon does not append the first vertex again at the end, so this closing
        // line is normally drawn.
        if (!first.IsAlmostEqualTo(last))
        {
            // The closing line runs from last to first, so it continues the chain that the loop
            // below draws from vertex 0 onward.
            Line line = Line.CreateBound(last, first);
            
            ModelCurve lineCurve = spatialElement.Document.Create.NewAreaBoundaryLine(sketchPlane, line, areaPlan);
            
            mlArray.Append(lineCurve);
            
            // The centroid terms use each edge's cross product x_i*y_(i+1) - x_(i+1)*y_i, here for
            // the edge from last to first.
            cX += (last.X + first.X) * (last.X * first.Y - first.X * last.Y);
            cY += (last.Y + first.Y) * (last.X * first.Y - first.X * last.Y);
        }

        for (int i = 0; i < pCount; i++)
        {
            // Line.CreateBound throws for two points closer than Revit's short-curve tolerance, so
            // a polygon with near-duplicate vertices stops here.
            Line line = Line.CreateBound(spatialElementBoundaryPolyline[i], spatialElementBoundaryPolyline[i + 1]);
            
            ModelCurve lineCurve = spatialElement.Document.Create.NewAreaBoundaryLine(sketchPlane, line, areaPlan);
            
            mlArray.Append(lineCurve);
            
            cX += (spatialElementBoundaryPolyline[i].X + spatialElementBoundaryPolyline[i + 1].X) *
                  (spatialElementBoundaryPolyline[i].X * spatialElementBoundaryPolyline[i + 1].Y -
                   spatialElementBoundaryPolyline[i + 1].X * spatialElementBoundaryPolyline[i].Y);
            
            cY += (spatialElementBoundaryPolyline[i].Y + spatialElementBoundaryPolyline[i + 1].Y) *
                  (spatialElementBoundaryPolyline[i].X * spatialElementBoundaryPolyline[i + 1].Y -
                   spatialElementBoundaryPolyline[i + 1].X * spatialElementBoundaryPolyline[i].Y);
        }
       

        // Example: for (0,0), (1,0), (1,1), (0,1), the sums are cX = 3 and cY = 3 and the area is
        // 1, so the new Area goes at (0.5, 0.5). The UV is built directly from the X and Y of the
        // model points.
        cX /= (6 * polyArea);
        cY /= (6 * polyArea);
        UV cPoint = new UV(cX, cY);

        Area newArea = spatialElement.Document.Create.NewArea(areaPlan, cPoint);

        if (newArea.ParametersMap.Contains("Area Type"))
        {
            Parameter wce_area =
                newArea.ParametersMap["Area Type"];
        }
    }

    /// <summary>
    /// Draws a level's outer outline, from levelBorderLines, as area boundary lines in areaPlan, on
    /// a sketch plane through the plan's origin. No Area element is created. The caller must hold
    /// an open transaction.
    /// </summary>
    public static void CreateLevelBorderLines(Level level, ViewPlan areaPlan)
    {
        List<Line> levelBorderLines = BIMCollectors.levelBorderLines(level, false);

        Plane plane = Plane
            .CreateByNormalAndOrigin(areaPlan.ViewDirection, areaPlan.Origin);

        var sketchPlane = SketchPlane.Create(level.Document, plane);

        // Lines are drawn in the order levelBorderLines returns them, room by room.
        foreach (Line line in levelBorderLines)
        {
            ModelCurve lineCurve = level.Document.Create.NewAreaBoundaryLine(sketchPlane, line, areaPlan);
        }
    }

    /// <summary>
    /// Draws a room group's outline as area boundary lines. Then, for each room in roomsToTag, it
    /// creates an Area at the room's location point, names the Area parameterValue and tags it at
    /// the same point without a leader. Rooms without a LocationPoint are skipped. The caller must
    /// hold an open transaction.
    /// </summary>
    public static void CreateRoomgroupBorderLines(Document rvtDoc, List<Room> rooms, ViewPlan areaPlan,
        string parameterKey, string parameterValue)
    {
        List<Curve> borderlines = new List<Curve>();
        List<ElementId> areas = new List<ElementId>();

        // RoomgroupBorderLines returns true on every path that returns, so this block runs
        // whenever that call does not throw.
        if (RoomgroupBorderLines(rvtDoc, rooms, false, out borderlines, out areas))
        {
            Plane plane = Plane
                .CreateByNormalAndOrigin(areaPlan.ViewDirection, areaPlan.Origin);

            // The sketch plane and all new elements are created in areaPlan.Document, and room ids
            // are resolved there too, so the rooms should come from that document.
            var sketchPlane = SketchPlane.Create(areaPlan.Document, plane);

            // Create Room Borders ...

            foreach (Curve line in borderlines)
            {
                ModelCurve lineCurve = areaPlan.Document.Create.NewAreaBoundaryLine(sketchPlane, line, areaPlan);
            }
            
            Dictionary<ElementId, IList<IList<BoundarySegment>>> areaBoundaries =
                new Dictionary<ElementId, IList<IList<BoundarySegment>>>();

            SpatialElementBoundaryOptions spatialElementBoundaryOptions =
                new SpatialElementBoundaryOptions();

            spatialElementBoundaryOptions.SpatialElementBoundaryLocation =
                SpatialElementBoundaryLocation.Center;

            foreach (ElementId area in areas)
            {
                Room adjRoom = areaPlan.Document.GetElement(area) as Room;

                if (adjRoom != null)
                {
                    LocationPoint lp = adjRoom.Location as LocationPoint;

                    if (lp != null)
                    {
                        // The Area is placed at the room's location point in X and Y, so it takes
                        // the region that the boundary lines enclose around that point.
                        Area spatialElement = areaPlan.Document.Create.NewArea(areaPlan,
                            new UV(lp.Point.X, lp.Point.Y));
                        // Area names are not made unique: every Area created in this call gets the
                        // same name, parameterValue.
                        spatialElement.Name = parameterValue;


                        AreaTag newAreaTag = areaPlan.Document.Create.NewAreaTag(areaPlan, spatialElement,
                            new UV(lp.Point.X, lp.Point.Y));

                        newAreaTag.HasLeader = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Follows the same steps as CreateRoomgroupBorderLines but takes its lines from
    /// RoomBorderLines. Every straight centre-line segment of each room is therefore drawn, shared
    /// walls once per room, and every room that contributed a line gets an Area and a tag. Room ids
    /// are looked up in areaPlan.Document. The caller must hold an open transaction.
    /// </summary>
    public static void CreateRoomBorderLines(List<Room> rooms, ViewPlan areaPlan, string parameterKey,
        string parameterValue)
    {
        List<Curve> borderlines = new List<Curve>();
        List<ElementId> areas = new List<ElementId>();

        if (RoomBorderLines(rooms, false, out borderlines, out areas))
        {
            Plane plane = Plane
                .CreateByNormalAndOrigin(areaPlan.ViewDirection, areaPlan.Origin);

            var sketchPlane = SketchPlane.Create(areaPlan.Document, plane);

            // Create Room Borders ...

            foreach (Curve line in borderlines)
            {
                ModelCurve lineCurve = areaPlan.Document.Create.NewAreaBoundaryLine(sketchPlane, line, areaPlan);
            }

            Dictionary<ElementId, IList<IList<BoundarySegment>>> areaBoundaries =
                new Dictionary<ElementId, IList<IList<BoundarySegment>>>();

            SpatialElementBoundaryOptions spatialElementBoundaryOptions =
                new SpatialElementBoundaryOptions();

            spatialElementBoundaryOptions.SpatialElementBoundaryLocation =
                SpatialElementBoundaryLocation.Center;

            foreach (ElementId area in areas)
            {
                Room adjRoom = areaPlan.Document.GetElement(area) as Room;

                if (adjRoom != null)
                {
                    LocationPoint lp = adjRoom.Location as LocationPoint;

                    if (lp != null)
                    {
                        Area spatialElement = areaPlan.Document.Create.NewArea(areaPlan,
                            new UV(lp.Point.X, lp.Point.Y));
                        spatialElement.Name = parameterValue;


                        AreaTag newAreaTag = areaPlan.Document.Create.NewAreaTag(areaPlan, spatialElement,
                            new UV(lp.Point.X, lp.Point.Y));

                        newAreaTag.HasLeader = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Lists the start point of each boundary segment at the finish face, loop after loop, with
    /// every point passed through UnitConversions.FootToMPoint. Unlike roomPolygon, it keeps
    /// segments along structural columns and has no option to skip the conversion.
    /// </summary>
    public static List<XYZ> roomWallsurface(Room room)
    {
        SpatialElementBoundaryOptions spatialElementBoundaryOptions = new SpatialElementBoundaryOptions();
        // Finish measures along the wall finish faces, so the points lie on the room's interior
        // surfaces rather than on wall centre lines.
        spatialElementBoundaryOptions.SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish;
        IList<IList<BoundarySegment>> boundarySegments = room.GetBoundarySegments(spatialElementBoundaryOptions);

        List<XYZ> pts = new List<XYZ>();

        foreach (IList<BoundarySegment> boundarySegment in boundarySegments)
        {
            XYZ fp = null;

            XYZ p0, p1 = null;

            foreach (BoundarySegment b in boundarySegment)
            {
                Curve p = b.GetCurve();

                // Speicherung der ersten/Letzten Koordinate

                p0 = p.GetEndPoint(0);
                pts.Add(UnitConversions.FootToMPoint(p0));

                p1 = p.GetEndPoint(1);
                if (fp == null)
                {
                    fp = p0;
                }
            }
        }

        return pts;
    }

    // General Revit Utility -----------------------------------

    public static List<Wall> getWallsByFunction(Document rvtDoc, WallFunction function)
    {
        List<Wall> walls = new List<Wall>();
        try
        {
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            collector = collector.OfClass(typeof(Wall));
            // OfClass(typeof(Wall)) yields wall instances, and the function test on each wall's
            // WallType runs afterwards in LINQ. On an exception the message goes to the console
            // and the list is returned as it was when the exception occurred.
            walls = collector.OfType<Wall>().Where(w => w.WallType.Function.Equals(function)).ToList();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Exception in List<Wall> getExteriorWalls(Document rvtDoc): " + ex.Message);
        }

        return walls;
    }

    public static List<Area> getAreas(Document rvtDoc)
    {
        List<Area> spatialElements = new List<Area>();
        try
        {
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            // OfClass narrows this collector in place, so its return value need not be assigned.
            // OfType then keeps the Area objects among all the spatial elements.
            collector.OfClass(typeof(SpatialElement));
            spatialElements = collector.OfType<Area>().ToList();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Exception in Toolbox.getAreas(rvtDoc:Document):List<Area>: " + ex.Message);
        }

        return spatialElements;
    }

    public static List<Level> getLevels(Document rvtDoc)
    {
        List<Level> levels = new List<Level>();
        try
        {
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            collector.OfClass(typeof(Level));
            levels = collector.OfType<Level>().ToList();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Exception in Toolbox.getLevels(rvtDoc:Document):List<Level>: " + ex.Message);
        }

        return levels;
    }

    /// <summary>
    /// Fills linkedTypes with the document's Revit link types. Returns false when the list is
    /// empty, which also covers a query that threw.
    /// </summary>
    public static bool getRevitLinkTypes(Document rvtDoc, out List<RevitLinkType> linkedTypes)
    {
        linkedTypes = new List<RevitLinkType>();
        try
        {
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            collector = collector.OfCategory(BuiltInCategory.OST_RvtLinks).OfClass(typeof(RevitLinkType));
            linkedTypes = collector.OfType<RevitLinkType>().ToList();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Exception in Toolbox.getRevitLinkTypes(rvtDoc:Document):List<RevitLinkType>: "
                + ex.Message);
        }

        if (linkedTypes.Count == 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Lists every value of the ViewScheduleType enum with its name; rvtDoc is not read. If two
    /// names shared one value, Add would throw on the duplicate key, and the catch would keep the
    /// entries gathered up to then. Returns false only when the dictionary ends up empty.
    /// </summary>
    public static bool getScheduleTypes(Document rvtDoc, out Dictionary<ViewScheduleType, string> viewScheduleTypes)
    {
        viewScheduleTypes = new Dictionary<ViewScheduleType, string>();

        try
        {
            foreach (ViewScheduleType scheduleTypeEnum in Enum.GetValues(typeof(ViewScheduleType)))
            {
                viewScheduleTypes.Add(scheduleTypeEnum, Enum.GetName(typeof(ViewScheduleType), scheduleTypeEnum));
            }
        }
        catch (Exception ex)
        {
            System.Console.WriteLine(" getScheduleTypes(Document rvtDoc, out Dictionary<ScheduleCreationUtility.ViewScheduleType, string>" +
                                     " viewScheduleTypes): "
                                     + ex.Message);
        }

        if (viewScheduleTypes.Count == 0)
        {
            return false;
        }

        return true;
    }


    /// <summary>
    /// Maps each Revit link type to the open documents whose Title equals the link type's Name,
    /// exactly and case-sensitively. A document matched by two link types is added twice. Returns
    /// false when nothing matched or an exception occurred.
    /// </summary>
    public static bool getLinkedDocuments(Document rvtDoc, out List<Document> linkedDocs)
    {
        linkedDocs = new List<Document>();

        try
        {
            List<RevitLinkType> linkedTypes = new List<RevitLinkType>();
            if (getRevitLinkTypes(rvtDoc, out linkedTypes))
            {
                foreach (RevitLinkType linkedType in linkedTypes)
                {
                    // Application.Documents covers every document open in the session, the host
                    // included, so any open document whose title equals a link type name is taken.
                    foreach (Document doc in rvtDoc.Application.Documents)
                    {
                        if (doc.Title.Equals(linkedType.Name))
                        {
                            linkedDocs.Add(doc);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            System.Console.WriteLine(
                "Exception in Toolbox.getLinkedDocuments(rvtDoc:Document):List<RevitLinkType>: " + ex.Message);
        }

        if (linkedDocs.Count == 0)
        {
            return false;
        }

        return true;
    }

    public static bool getRevitLinkInstances(Document rvtDoc, out List<RevitLinkInstance> linkedInstances)
    {
        linkedInstances = new List<RevitLinkInstance>();
        try
        {
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            collector = collector.OfClass(typeof(RevitLinkInstance));
            linkedInstances = collector.OfType<RevitLinkInstance>().ToList();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Exception in Toolbox.getRevitLinkInstances(rvtDoc:Document):List<RevitLinkInstance>: "
                + ex.Message);
        }

        if (linkedInstances.Count == 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Gathers every Room from each document found by getLinkedDocuments, with no placement filter,
    /// so unplaced and unenclosed rooms are included. The rooms stay in their linked documents'
    /// coordinates.
    /// </summary>
    public static bool getLinkedRooms(Document rvtDoc, out List<Room> linkedRooms)
    {
        linkedRooms = new List<Room>();
        try
        {
            List<Document> linkedDocs = new List<Document>();
            if (getLinkedDocuments(rvtDoc, out linkedDocs))
            {
                foreach (Document linkedDoc in linkedDocs)
                {
                    FilteredElementCollector collector = new FilteredElementCollector(linkedDoc);
                    collector = collector.OfCategory(BuiltInCategory.OST_Rooms);
                    // OfType<Room> drops elements of the rooms category that are not Room objects.
                    linkedRooms.AddRange(collector.OfType<Room>().ToList());
                }
            }
        }
        catch (Exception ex)
        {
            System.Console.WriteLine(
                "Exception in Toolbox.getLinkedRooms(rvtDoc:Document):List<RevitLinkType>: " + ex.Message);
        }

        if (linkedRooms.Count == 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Finds the linked rooms that contain an element. getElementLocationCube builds a tiny cube
    /// around the element's location. Each linked room's solid is moved into host coordinates with
    /// its link instance's transform, and the room is taken when any cube edge crosses that solid.
    /// Each room is added once. Returns false when no room is found, when the cube cannot be built,
    /// or when any step throws.
    /// </summary>
    public static bool getLinkedRoomsContainsElement(Element ele, out List<Room> linkedRoomsContainsElement)
    {
        linkedRoomsContainsElement = new List<Room>();
        try
        {
            Solid solid = null;
            // The cube's half-side is the application's ShortCurveTolerance, so the cube is tiny
            // and stands for the location point, not for the element's full geometry.
            if (getElementLocationCube(ele, ele.Document.Application.ShortCurveTolerance, out solid))
            {
                SpatialElementBoundaryOptions spatialElementBoundaryOptions = new SpatialElementBoundaryOptions();
                spatialElementBoundaryOptions.SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Center;
                List<Document> linkedDocs = new List<Document>();
                if (getLinkedDocuments(ele.Document, out linkedDocs))
                {
                    foreach (Document linkedDoc in linkedDocs)
                    {
                        FilteredElementCollector collector = new FilteredElementCollector(linkedDoc);
                        // This list includes unplaced rooms; CanCalculateGeometry filters them out
                        // before any solid is built.
                        List<Room> rooms = collector.OfCategory(BuiltInCategory.OST_Rooms).OfType<Room>().ToList();
                        List<RevitLinkInstance> linkedInstances = new List<RevitLinkInstance>();
                        if (getRevitLinkInstances(ele.Document, out linkedInstances))
                        {
                            // The link instance is matched to the linked document by title. With
                            // several instances of one link, only the first instance's transform
                            // is used.
                            RevitLinkInstance instance =
                                linkedInstances.Where(i => i.GetLinkDocument().Title.Equals(linkedDoc.Title))
                                    .FirstOrDefault();
                            if (instance != null)
                            {
                                // GetTransform maps coordinates of the linked model into the host
                                // model, where the cube lies.
                                Transform transform = instance.GetTransform();
                                foreach (Room room in rooms)
                                {
                                    // An unplaced or unenclosed room has no solid and is skipped.
                                    if (!SpatialElementGeometryCalculator.CanCalculateGeometry(room)) continue;
                                    // The calculator is made for the linked document that holds
                                    // the room, with the centre-line boundary options set above.
                                    SpatialElementGeometryCalculator calculator =
                                        new SpatialElementGeometryCalculator(room.Document,
                                            spatialElementBoundaryOptions);

                                    SpatialElementGeometryResults results =
                                        calculator.CalculateSpatialElementGeometry(room);

                                    Solid roomSolid = results.GetGeometry();
                                    // Without this transform, the room solid would stay in the
                                    // linked model's coordinates and be compared with a cube
                                    // placed in host coordinates.
                                    roomSolid = SolidUtils.CreateTransformed(roomSolid, transform);
                                    foreach (Edge iEdge in solid.Edges)
                                    {
                                        // null options take the default intersection settings. A
                                        // SegmentCount above zero means part of that cube edge
                                        // lies inside the room solid.
                                        if (roomSolid.IntersectWithCurve(iEdge.AsCurve(), null).SegmentCount > 0 &&
                                            !linkedRoomsContainsElement.Contains(room))
                                        {
                                            linkedRoomsContainsElement.Add(room);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Exception in Toolbox.getLinkedRooms(rvtDoc:Document):List<RevitLinkType>: " +
                                     ex.Message);
        }

        if (linkedRoomsContainsElement.Count == 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Builds an axis-aligned cube of side 2 * extrusionDist, centred on the element's location.
    /// The centre is the LocationPoint, or the chord midpoint of a LocationCurve, or the model
    /// origin when the element has neither. Example: origin (5,5,5) and extrusionDist 1 give a cube
    /// from (4,4,4) to (6,6,6). Any failure, such as a side too short for Line.CreateBound, leaves
    /// solid null and returns false.
    /// </summary>
    public static bool getElementLocationCube(Element ele, double extrusionDist, out Solid solid)
    {
        solid = null;

        try
        {
            List<CurveLoop> loopList = new List<CurveLoop>();
            // The origin stays at (0,0,0) for an element with neither a location point nor a
            // location curve, so the cube then sits at the model origin.
            XYZ extrusionDirection = XYZ.BasisZ;
            XYZ origin = XYZ.Zero;


            LocationPoint locp = ele.Location as LocationPoint;

            if (locp != null)
            {
                origin = locp.Point;
            }
            else
            {
                LocationCurve locc = ele.Location as LocationCurve;

                if (locc != null)
                {
                    XYZ endpoint0 = locc.Curve.GetEndPoint(0);
                    XYZ endpoint2 = locc.Curve.GetEndPoint(1);
                    double cx = endpoint0.X + ((endpoint2.X - endpoint0.X) / 2);
                    double cy = endpoint0.Y + ((endpoint2.Y - endpoint0.Y) / 2);
                    double cz = endpoint0.Z + ((endpoint2.Z - endpoint0.Z) / 2);
                    origin = new XYZ(cx, cy, cz);
                }
            }

            // p0 to p3 walk the bottom square's corners, at (-,-), (-,+), (+,+) and (+,-) relative
            // to the origin, so l0 to l3 join end to start into the single closed loop that
            // CurveLoop requires.
            XYZ p0 = new XYZ(origin.X - extrusionDist, origin.Y - extrusionDist, origin.Z - extrusionDist);

            XYZ p1 = new XYZ(origin.X - extrusionDist, origin.Y + extrusionDist, origin.Z - extrusionDist);
            Line l0 = Line.CreateBound(p0, p1);

            XYZ p2 = new XYZ(origin.X + extrusionDist, origin.Y + extrusionDist, origin.Z - extrusionDist);
            Line l1 = Line.CreateBound(p1, p2);

            XYZ p3 = new XYZ(origin.X + extrusionDist, origin.Y - extrusionDist, origin.Z - extrusionDist);
            Line l2 = Line.CreateBound(p2, p3);

            Line l3 = Line.CreateBound(p3, p0);

            CurveLoop loop = new CurveLoop();
            loop.Append(l0);
            loop.Append(l1);
            loop.Append(l2);
            loop.Append(l3);

            loopList.Add(loop);

            // The loop lies at origin.Z - extrusionDist and is extruded along BasisZ by twice that
            // distance, so the solid ends at origin.Z + extrusionDist.
            solid = GeometryCreationUtilities.CreateExtrusionGeometry(loopList, extrusionDirection,
                2 * extrusionDist);
        }
        catch (Exception)
        {
        }

        if (null == solid)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// OfClass(MEPSystem) narrows the collector in place, and OfType keeps the MEPSystem objects,
    /// including duct, piping and electrical systems, whose classes derive from MEPSystem.
    /// </summary>
    public static List<MEPSystem> getSystems(Document rvtDoc)
    {
        List<MEPSystem> eleSystems = new List<MEPSystem>();
        try
        {
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            collector.OfClass(typeof(MEPSystem));
            eleSystems = collector.OfType<MEPSystem>().ToList();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Exception in Toolbox.getSystems(rvtDoc:Document):List<MEPSystem>: " + ex.Message);
        }

        return eleSystems;
    }
    
    public static ProjectInfo getProjectInfo(Document rvtDoc)
    {
        return rvtDoc.ProjectInformation; 
    }

    /// <summary>
    /// A null rvtEle returns null. This is also how the recursion stops when an element's type
    /// cannot be found, because GetElement then gives null and the next call receives it.
    /// </summary>
    public static Parameter getParameterFromElementOrSymbol(Element rvtEle, string parameterName)
    {
        Parameter ret = null;

        if (!parameterName.Equals("") && rvtEle != null)
        {
            // The lookup order is: the element itself, then for a FamilyInstance its symbol,
            // otherwise its type element. An empty name returns null without any lookup, and so
            // does a name that neither the element nor its type carries.
            if (!rvtEle.ParametersMap.Contains(parameterName)
                && rvtEle.GetType().Equals(typeof(FamilyInstance)))
            {
                // The test uses the exact runtime type, so only objects whose class is
                // FamilyInstance itself go on to their Symbol; every other element goes through
                // GetTypeId.
                FamilyInstance fi = rvtEle as FamilyInstance;
                return getParameterFromElementOrSymbol(fi.Symbol, parameterName);
            }
            else if (!rvtEle.ParametersMap.Contains(parameterName))
            {
                // An element type has no type of its own, so GetElement returns null here and the
                // recursive call returns null, ending the search.
                ElementType el = rvtEle.Document.GetElement(rvtEle.GetTypeId()) as ElementType;
                return getParameterFromElementOrSymbol(el, parameterName);
            }
            else
            {
                return rvtEle.ParametersMap[parameterName];
            }
        }

        return ret;
    }

    /// <summary>
    /// Finds a parameter by name on the element or its type and returns its value as text: doubles
    /// in internal units with the current culture, ids and integers as integer text, strings as
    /// stored. For the wall function parameter on a WallType, the integer is replaced by the name
    /// of the WallFunction member with that value. Returns null for an empty name, a null element,
    /// a name that is not found, or StorageType.None.
    /// </summary>
    public static string getParameterValueString(Element rvtEle, string parameterName)
    {
        string ret = null;

        if (!parameterName.Equals("") && rvtEle != null)
        {
            Parameter p;
            // Uses the same lookup order as getParameterFromElementOrSymbol: the element first,
            // then a FamilyInstance's symbol, otherwise the element's type.
            if (!rvtEle.ParametersMap.Contains(parameterName)
                && rvtEle.GetType().Equals(typeof(FamilyInstance)))
            {
                FamilyInstance fi = rvtEle as FamilyInstance;
                return getParameterValueString(fi.Symbol, parameterName);
            }
            else if (!rvtEle.ParametersMap.Contains(parameterName))
            {
                ElementType el = rvtEle.Document.GetElement(rvtEle.GetTypeId()) as ElementType;

                return getParameterValueString(el, parameterName);
            }

            p = rvtEle.get_Parameter(rvtEle.ParametersMap[parameterName].Definition);

            switch (p.StorageType)
            {
                case StorageType.Double:
                    ret = p.AsDouble().ToString();
                    break;
                case StorageType.ElementId:
                    ret = p.AsElementId().ToString();
                    break;
                case StorageType.Integer:
                    ret = p.AsInteger().ToString();
                    break;
                case StorageType.String:
                    ret = p.AsString();
                    break;
            }

            // The test checks the exact WallType class, so the name replacement applies only when
            // the search has reached a wall type. Example: a stored value 1 becomes the name of
            // the WallFunction member whose value is 1.
            if (p.Id.Equals(new ElementId(BuiltInParameter.FUNCTION_PARAM))
                && rvtEle.GetType().Equals(typeof(WallType)))
            {
                // int.Parse reads the integer text written just above. Enum.GetName returns null
                // when no WallFunction member has that value.
                ret = Enum.GetName(typeof(WallFunction), int.Parse(ret));
            }
        }

        return ret;
    }

    /// <summary>
    /// Copies the set into a list in enumeration order so that LINQ set operations can run on it.
    /// </summary>
    public static List<Parameter> ParametersToList(ParameterSet set)
    {
        List<Parameter> ret = new List<Parameter>();

        foreach (Parameter p in set)
        {
            ret.Add(p);
        }

        return ret;
    }

    /// <summary>
    /// Copies the map's parameters into a list in enumeration order, for the same LINQ use as
    /// ParametersToList.
    /// </summary>
    public static List<Parameter> ParametersMapToList(ParameterMap map)
    {
        List<Parameter> ret = new List<Parameter>();

        foreach (Parameter p in map)
        {
            ret.Add(p);
        }

        return ret;
    }

    /// <summary>
    /// Merges the element's Parameters and ParametersMap into one list. Union first drops entries
    /// that are equal under Parameter's default equality, then Distinct with RevitParameterComparer
    /// removes whatever that comparer treats as duplicates.
    /// </summary>
    public static List<Parameter> allParameter(Element ele)
    {
        List<Parameter> ret = ParametersToList(ele.Parameters)
            .Union(ParametersMapToList(ele.ParametersMap))
            .Distinct(new RevitParameterComparer()).ToList();

        return ret;
    }

    /// <summary>
    /// Returns every Room among the spatial elements, placed or not; Areas and Spaces, which are
    /// also spatial elements, are dropped by OfType.
    /// </summary>
    public static List<Room> getRooms(Document rvtDoc)
    {
        List<Room> spatialElements = new List<Room>();
        try
        {
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            collector.OfClass(typeof(SpatialElement));
            spatialElements = collector.OfType<Room>().ToList();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Exception in Toolbox.getRooms(rvtDoc:Document):List<Room>:" + ex.Message);
        }

        return spatialElements;
    }

    /// <summary>
    /// type must be a class that OfClass accepts. A class it does not accept throws, the exception
    /// is logged, and the list stays empty. Element types are excluded, so only instances come
    /// back.
    /// </summary>
    public static List<Element> getElementsByType(Document rvtDoc, Type type)
    {
        List<Element> elements = new List<Element>();
        try
        {
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            collector = collector.OfClass(type);
            collector = collector.WhereElementIsNotElementType();
            elements = collector.ToList();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine(
                "Exception in List<Element> getElementsByType(Document rvtDoc, ElementId categoryId):" + ex.Message);
        }

        return elements;
    }

    /// <summary>
    /// Lists the document's top-level categories plus the subcategories whose BuiltInCategory
    /// equals one fixed value. Duplicates are removed with RevitCategoryComparer, and the list is
    /// sorted by Name with string.CompareTo, which is culture-aware. An exception leaves whatever
    /// was collected up to that point, possibly unsorted.
    /// </summary>
    public static List<Category> getCategoryList(Document rvtDoc)
    {
        List<Category> categories = new List<Category>();
        try
        {
            Categories cats = rvtDoc.Settings.Categories;
            foreach (Category c in cats)
            {
                categories.Add(c);
                CategoryNameMap catSubs = c.SubCategories;
                foreach (Category cSub in catSubs)
                {
                    // The subcategory test compares against a single hard-coded BuiltInCategory
                    // number; every other subcategory is left out.
                    if ((long) cSub.BuiltInCategory == -2001265)
                    {
                        categories.Add(cSub);
                    }
                }
            }

            categories = categories.Distinct(new RevitCategoryComparer())
                .ToList();
            categories.Sort(Comparer<Category>.Create((x, y) => x.Name.CompareTo(y.Name)));
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Exception in List<Category> getCategoryList(Document rvtDoc):" + ex.Message);
        }

        return categories;
    }
    
    /// <summary>
    /// Returns instances only, no element types; getOrCreateAreaScheme reads its area schemes
    /// through this method.
    /// </summary>
    public static List<Element> getElementsByCategoryId(Document rvtDoc, ElementId categoryId)
    {
        List<Element> elements = new List<Element>();
        try
        {
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            elements = collector.OfCategoryId(categoryId).WhereElementIsNotElementType().ToList();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine(
                "Exception in List<Element> getElementsByCategoryId(Document rvtDoc, ElementId categoryId):" +
                ex.Message);
        }

        return elements;
    }

    /// <summary>
    /// Counterpart of getElementsByCategoryId that returns only the element types in a category,
    /// for example wall types for the walls category.
    /// </summary>
    public static List<Element> getElementTypesByCategoryId(Document rvtDoc, ElementId categoryId)
    {
        List<Element> elements = new List<Element>();
        try
        {
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            collector = collector.OfCategoryId(categoryId);
            collector = collector.WhereElementIsElementType();
            elements = collector.ToList();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine(
                "Exception in List<Element> getElementsByCategoryId(Document rvtDoc, ElementId categoryId):" +
                ex.Message);
        }

        return elements;
    }

    /// <summary>
    /// Keeps rooms whose LevelId has the same numeric Value as levelId. levelBorderLines calls this
    /// with the level's own document and id.
    /// </summary>
    public static List<Room> getRoomsInLevel(Document rvtDoc, ElementId levelId)
    {
        List<Room> spatialElements = new List<Room>();
        try
        {
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            collector.OfClass(typeof(SpatialElement));
            IEnumerable<Room> listOfRooms =
                new List<Room>(collector.OfType<Room>()).Where(room => room.LevelId.Value == levelId.Value);
            spatialElements = listOfRooms.ToList();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Exception in Toolbox.getRooms(rvtDoc:Document):List<Room>:" + ex.Message);
        }

        return spatialElements;
    }

    public static List<Wall> getWalls(Document rvtDoc)
    {
        List<Wall> walls = new List<Wall>();
        try
        {
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            ElementCategoryFilter categoryFilter = new ElementCategoryFilter(BuiltInCategory.OST_Walls);
            // Cast<Wall> expects every non-type element in the walls category to be a Wall. If one
            // is not, the cast throws and the catch returns the empty list.
            walls = collector.WherePasses(categoryFilter).WhereElementIsNotElementType().ToElements().Cast<Wall>()
                .ToList();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Exception in Toolbox.getWalls(rvtDoc:Document):List<Wall>:" + ex.Message);
        }

        return walls;
    }

    /// <summary>
    /// Returns the non-type elements of the stairs category as plain Elements, with no cast, so
    /// elements of any class in that category come back.
    /// </summary>
    public static List<Element> getStairs(Document rvtDoc)
    {
        List<Element> stairs = new List<Element>();
        try
        {
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            ElementCategoryFilter categoryFilter = new ElementCategoryFilter(BuiltInCategory.OST_Stairs);
            collector = collector.WherePasses(categoryFilter).WhereElementIsNotElementType();
            stairs = collector.ToElements().ToList();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Exception in Toolbox.getStairs(rvtDoc:Document):List<Stairs>:" + ex.Message);
        }

        return stairs;
    }

    /// <summary>
    /// Lists the walls bounding a room, one entry per boundary segment, so a wall that bounds the
    /// room along two segments appears twice. Only elements whose class is exactly Wall are kept;
    /// other bounding elements are skipped. The boundary options keep all their defaults.
    /// </summary>
    public static List<Wall> getRoomWallBoundaries(Document rvtDoc, ElementId roomId)
    {
        List<Wall> walls = new List<Wall>();
        try
        {
            Room room = rvtDoc.GetElement(roomId) as Room;
            // OfType<IList<BoundarySegment>>() drops any null loop entries before the scan.
            List<IList<BoundarySegment>> boundarySegments = room.GetBoundarySegments(new SpatialElementBoundaryOptions())
                .OfType<IList<BoundarySegment>>().ToList();
            foreach (IList<BoundarySegment> boundarySegment in boundarySegments)
            {
                foreach (BoundarySegment b in boundarySegment)
                {
                    Element e = rvtDoc.GetElement(b.ElementId);
                    if (e.GetType() == typeof(Wall))
                    {
                        walls.Add(e as Wall);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            System.Console.WriteLine("Exception in Toolbox.getRoomWallBoundaries(rvtDoc:Document):List<Wall>:" +
                                     ex.Message);
        }

        return walls;
    }

    /// <summary>
    /// No element-type filter is needed, because door types are family symbols, not FamilyInstance
    /// objects, and OfType&lt;FamilyInstance&gt; leaves them out.
    /// </summary>
    public static List<FamilyInstance> getDoors(Document rvtDoc)
    {
        FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
        ElementCategoryFilter categoryFilter = new ElementCategoryFilter(BuiltInCategory.OST_Doors);

        return collector.WherePasses(categoryFilter).OfType<FamilyInstance>().ToList();
    }

    /// <summary>
    /// Keeps doors whose FromRoom has the same id value as roomId. For a door without a FromRoom,
    /// the null-conditional yields null, the comparison is false, and the door is skipped without
    /// throwing.
    /// </summary>
    public static List<FamilyInstance> getDoorFromRoom(List<FamilyInstance> doors, ElementId roomId)
    {
        List<FamilyInstance> retDoors = new List<FamilyInstance>();
        try
        {
            IEnumerable<FamilyInstance> query =
                from door in doors
                where door.FromRoom?.Id.Value == roomId.Value
                select door;

            retDoors = query.ToList();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine(
                "Exception in Toolbox.getDoorFromRoom(rvtDoc:Document, roomId:ElementId):List<FamilyInstance>:" +
                ex.Message);
        }

        return retDoors;
    }

    /// <summary>
    /// Same filtering as getDoorFromRoom, on ToRoom instead of FromRoom.
    /// </summary>
    public static List<FamilyInstance> getDoorToRoom(List<FamilyInstance> doors, ElementId roomId)
    {
        List<FamilyInstance> retDoors = new List<FamilyInstance>();
        try
        {
            IEnumerable<FamilyInstance> query =
                from door in doors
                where door.ToRoom?.Id.Value == roomId.Value
                select door;

            retDoors = query.ToList();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine(
                "Exception in Toolbox.getDoorFromRoom(rvtDoc:Document, roomId:ElementId):List<FamilyInstance>:" +
                ex.Message);
        }

        return retDoors;
    }

    public static List<FamilyInstance> getWindows(Document rvtDoc)
    {
        FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
        ElementCategoryFilter categoryFilter = new ElementCategoryFilter(BuiltInCategory.OST_Windows);

        return collector.WherePasses(categoryFilter).OfType<FamilyInstance>().ToList();
    }

    /// <summary>
    /// A window matches when its ToRoom, its FromRoom or its Room points at the room. Each window
    /// is tested once, so one that matches several of these still appears only once.
    /// </summary>
    public static List<FamilyInstance> getWindowsOfRoom(List<FamilyInstance> windows, ElementId roomId)
    {
        List<FamilyInstance> retwindows = new List<FamilyInstance>();
        try
        {
            IEnumerable<FamilyInstance> query =
                from window in windows
                where window.ToRoom?.Id.Value == roomId.Value
                      || window.FromRoom?.Id.Value == roomId.Value
                      || window.Room?.Id.Value == roomId.Value
                select window;

            retwindows = query.ToList();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine(
                "Exception in Toolbox.getWindowsOfRoom(rvtDoc:Document, roomId:ElementId):List<FamilyInstance>:" +
                ex.Message);
        }

        return retwindows;
    }

    /// <summary>
    /// Returns the family instances of one category whose Host is the given element, for example
    /// the windows hosted by one wall. Unhosted instances fail the null check and are skipped.
    /// </summary>
    public static List<FamilyInstance> getFamilyInstanceFromHostByCategory(Document rvtDoc, ElementId hostId,
        BuiltInCategory category)
    {
        List<FamilyInstance> familyInstances = new List<FamilyInstance>();
        try
        {
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            ElementCategoryFilter categoryFilter = new ElementCategoryFilter(category);
            List<FamilyInstance> tmp = collector.WherePasses(categoryFilter).OfType<FamilyInstance>().ToList();
            IEnumerable<FamilyInstance> query = from instance in tmp
                where instance.Host != null && instance.Host.Id == hostId
                select instance;
            familyInstances = query.ToList();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine(
                "Exception in Toolbox.getFamilyInstanceFromHostByCategory(rvtDoc:Document, hostId:ElementId, category:BuiltInCategory):List<FamilyInstance>:" +
                ex.Message);
        }

        return familyInstances;
    }

    /// <summary>
    /// Takes the room's solid from SpatialElementGeometryCalculator with default boundary options
    /// and returns every FamilyInstance of any category whose geometry intersects that solid. If
    /// the id is not a room, or the room's geometry cannot be calculated, the exception is caught
    /// and the list stays empty.
    /// </summary>
    public static List<FamilyInstance> getFamilyInstancesInRoom(Document rvtDoc, ElementId roomId)
    {
        List<FamilyInstance> familyInstances = new List<FamilyInstance>();
        try
        {
            Room room = rvtDoc.GetElement(roomId) as Room;
            SpatialElementGeometryCalculator calculator = new SpatialElementGeometryCalculator(rvtDoc);

            SpatialElementGeometryResults results = calculator.CalculateSpatialElementGeometry(room);

            Solid roomSolid = results.GetGeometry();

            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            ElementIntersectsSolidFilter filter = new ElementIntersectsSolidFilter(roomSolid);
            // OfType<FamilyInstance> runs after the solid filter, so walls, floors and other
            // intersecting elements that are not family instances are dropped.
            familyInstances = collector.WherePasses(filter).OfType<FamilyInstance>().ToList();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine(
                "Exception in Toolbox.getFamilyInstancesInRoom(rvtDoc:Document):List<FamilyInstance>:" + ex.Message);
        }

        return familyInstances;
    }

    /// <summary>
    /// Uses the same solid test as getFamilyInstancesInRoom, narrowed to non-type elements of the
    /// furniture category. Cast&lt;FamilyInstance&gt; throws if a matching furniture element is not
    /// a FamilyInstance, and the catch then returns the empty list.
    /// </summary>
    public static List<FamilyInstance> getFurnitureInRoom(Document rvtDoc, ElementId roomId)
    {
        List<FamilyInstance> familyInstances = new List<FamilyInstance>();
        try
        {
            Room room = rvtDoc.GetElement(roomId) as Room;
            SpatialElementGeometryCalculator calculator = new SpatialElementGeometryCalculator(rvtDoc);

            SpatialElementGeometryResults results = calculator.CalculateSpatialElementGeometry(room);

            Solid roomSolid = results.GetGeometry();

            ElementCategoryFilter CategoryFilter = new ElementCategoryFilter(BuiltInCategory.OST_Furniture);
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            ElementIntersectsSolidFilter filter = new ElementIntersectsSolidFilter(roomSolid);
            collector = collector.WherePasses(CategoryFilter).WhereElementIsNotElementType();
            collector = collector.WherePasses(filter);

            if (collector.Count() > 0)
            {
                familyInstances = collector.ToElements().Cast<FamilyInstance>().ToList();
            }
        }
        catch (Exception ex)
        {
            System.Console.WriteLine(
                "Exception in Toolbox.getFamilyInstancesInRoom(rvtDoc:Document):List<FamilyInstance>:" + ex.Message);
        }

        return familyInstances;
    }

    /// <summary>
    /// Same as getFurnitureInRoom but for any category cat; the two-argument overload instead
    /// accepts every category.
    /// </summary>
    public static List<FamilyInstance> getFamilyInstancesInRoom(Document rvtDoc, ElementId roomId,
        BuiltInCategory cat)
    {
        List<FamilyInstance> familyInstances = new List<FamilyInstance>();
        try
        {
            Room room = rvtDoc.GetElement(roomId) as Room;
            SpatialElementGeometryCalculator calculator = new SpatialElementGeometryCalculator(rvtDoc);

            SpatialElementGeometryResults results = calculator.CalculateSpatialElementGeometry(room);

            Solid roomSolid = results.GetGeometry();

            ElementCategoryFilter CategoryFilter = new ElementCategoryFilter(cat);
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            ElementIntersectsSolidFilter filter = new ElementIntersectsSolidFilter(roomSolid);
            collector = collector.WherePasses(CategoryFilter).WhereElementIsNotElementType();
            collector = collector.WherePasses(filter);

            if (collector.Count() > 0)
            {
                familyInstances = collector.ToElements().Cast<FamilyInstance>().ToList();
            }
        }
        catch (Exception ex)
        {
            System.Console.WriteLine(
                "Exception in Toolbox.getFamilyInstancesInRoom(rvtDoc:Document):List<FamilyInstance>:" + ex.Message);
        }

        return familyInstances;
    }

    /// <summary>
    /// Returns the stairs that intersect a room's volume, widened or narrowed by offset. The room
    /// solid is computed at wall centre lines. Its straight bottom edges are offset sideways,
    /// chained into one loop with sortCurves and extruded upward by the room height plus the
    /// absolute offset. If any step of this reshaping throws, the plain room solid is used instead.
    /// A stair touching the final solid anywhere counts.
    /// </summary>
    public static List<Element> getStairsInRoom(Document rvtDoc, ElementId roomId, double offset)
    {
        List<Element> elements = new List<Element>();
        try
        {
            Room room = rvtDoc.GetElement(roomId) as Room;
            SpatialElementBoundaryOptions boundaryLines = new SpatialElementBoundaryOptions();
            boundaryLines.SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Center;
            // Centre-line boundaries make the room solid reach the wall centres rather than stop
            // at the finish faces.
            SpatialElementGeometryCalculator calculator = new SpatialElementGeometryCalculator(rvtDoc, boundaryLines);

            SpatialElementGeometryResults results = calculator.CalculateSpatialElementGeometry(room);

            Solid roomSolid = results.GetGeometry();
            try
            {
                //Room Transform in Raumkoordinaten --->>> Verrückt
                Transform transform = roomSolid.GetBoundingBox().Transform;
                // The edges are compared against zmin below, so zmin and zmax are shifted by the
                // bounding box transform's origin Z to put them in the same frame as the edge
                // points.
                double zmin = roomSolid.GetBoundingBox().Min.Z + transform.Origin.Z;
                double zmax = roomSolid.GetBoundingBox().Max.Z + transform.Origin.Z;

                List<Curve> borders = new List<Curve>();
                List<CurveLoop> openingList = new List<CurveLoop>();
                CurveLoop loop = new CurveLoop();

                // All edges of the solid are walked, floor, walls and ceiling alike; the test
                // below keeps only the horizontal ones at the bottom.
                foreach (Edge iEdge in roomSolid.Edges)
                {
                    Curve c = iEdge.AsCurve();
                    XYZ p0 = c.GetEndPoint(0);
                    XYZ p1 = c.GetEndPoint(1);

                    // Z is compared for exact equality, so only edges lying at exactly the lowest
                    // height count as floor edges. Vertical wall edges and ceiling edges fail the
                    // test.
                    if (p0.Z == p1.Z && p0.Z == zmin)
                    {
                        Line locc = c as Line;

                        // Only Line edges are offset and collected; curved floor edges are not
                        // added to borders.
                        if (null != locc)
                        {
                            // The offset runs in the plane of the floor, along the edge direction
                            // crossed with Z, so the sign of offset decides whether the outline
                            // grows or shrinks. That depends on which way the solid's edges run.
                            Curve offsetCurve = locc.CreateOffset(offset, XYZ.BasisZ);
                            borders.Add(offsetCurve);
                        }
                    }
                }

                // sortCurves reads borders[0], so when no floor edge was found it throws, and the
                // catch falls back to the room solid.
                loop = sortCurves(borders);
                // A loop with at least one curve replaces the room solid with the extrusion; an
                // empty loop keeps the calculated room solid.
                if (loop.Count() > 0)
                {
                    openingList.Add(loop);
                    XYZ extrusionDirection = XYZ.BasisZ;
                    // Example: a room from z 0 to z 3 with offset -0.5 has its loop extruded 3.5
                    // upward from z 0.
                    double extrusionDist = zmax - zmin + System.Math.Abs(offset);
                    roomSolid = GeometryCreationUtilities.CreateExtrusionGeometry(openingList, extrusionDirection,
                        extrusionDist);
                }
            }
            catch (Exception ex)
            {
                // The fallback takes GetGeometry again from the same results, so the stair query
                // below still has the plain room solid to test against.
                roomSolid = results.GetGeometry();
                System.Console.WriteLine(
                    "InnerException in Toolbox.getStairsInRoom(rvtDoc:Document):List<FamilyInstance>:" + ex.Message);
            }


            ElementCategoryFilter CategoryFilter = new ElementCategoryFilter(BuiltInCategory.OST_Stairs);
            FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
            ElementIntersectsSolidFilter filter = new ElementIntersectsSolidFilter(roomSolid);
            collector = collector.WherePasses(CategoryFilter).WhereElementIsNotElementType();
            collector = collector.WherePasses(filter);

            // Count runs the collector once and ToElements runs it again; an empty result keeps
            // the initial empty list.
            if (collector.Count() > 0)
            {
                elements = collector.ToElements().ToList();
            }
        }
        catch (Exception ex)
        {
            System.Console.WriteLine(
                "Exception in Toolbox.getStairsInRoom(rvtDoc:Document):List<FamilyInstance>:" + ex.Message);
        }

        return elements;
    }

    /// <summary>
    /// Chains curves into a CurveLoop by following end points. Starting from the first curve, each
    /// round looks for a curve whose start meets the current end, or failing that one whose end
    /// meets it, which is then reversed. The current curve is appended and the curve found becomes
    /// current. Example: a closed square a, b, c, d takes four rounds and appends a, b, c and d,
    /// the last round finding a again after d. An empty list throws on profileCurves[0], and
    /// CurveLoop.Append throws when a curve does not continue the loop.
    /// </summary>
    public static CurveLoop sortCurves(List<Curve> profileCurves)
    {
        CurveLoop loops = new CurveLoop();
        Curve currentCurve = profileCurves[0];

        // There is one round per input curve, which is just enough to walk a closed chain of that
        // many curves back to its start. A round that finds no successor appends nothing, and the
        // next round tries the same curve again.
        for (int i = 0; i < profileCurves.Count; i++)
        {
            Curve aCurve = findNextCurve(currentCurve, profileCurves, 0);
            if (null == aCurve)
            {
                // A curve that meets the current end with its own end runs the other way, so it is
                // reversed before it can continue the chain.
                aCurve = findNextCurve(currentCurve, profileCurves, 1);

                if (null != aCurve)
                {
                    // CreateReversed returns a new curve; the original stays in profileCurves and
                    // can still be found in later rounds.
                    aCurve = aCurve.CreateReversed();
                }
            }

            if (null != aCurve)
            {
                loops.Append(currentCurve);
                currentCurve = aCurve;
            }
        }

        return loops;
    }

    /// <summary>
    /// The method returns the first curve whose endpoint number point coincides with the end of c0.
    /// Pass 0 for a curve that continues forward, or 1 for one that runs backwards and must be
    /// reversed. c0 itself, or its reversed copy, is never returned.
    /// </summary>
    public static Curve findNextCurve(Curve c0, List<Curve> profileCurves, int point)
    {
        // Only c0's end is matched, so the search always continues forward from c0, and the first
        // match in list order wins.
        XYZ p0 = c0.GetEndPoint(1);

        foreach (Curve b in profileCurves)
        {
            XYZ p1 = b.GetEndPoint(point);
            // The second test skips any curve whose far end is c0's start, so c0 run backwards, or
            // a curve doubling straight back onto it, is not taken.
            if (p1.IsAlmostEqualTo(p0) && !b.GetEndPoint(1 - point).IsAlmostEqualTo(c0.GetEndPoint(0)))
            {
                return b;
            }
        }

        return null;
    }

    private static Curve CreateReversedCurve(Curve orig)
    {
        try
        {
            if (orig is Line)
            {
                return Line.CreateBound(orig.GetEndPoint(1), orig.GetEndPoint(0));
            }
            else if (orig is Arc)
            {
                return Arc.Create(orig.GetEndPoint(1), orig.GetEndPoint(0), orig.Evaluate(0.5, true));
            }
            throw new Exception("CreateReversedCurve - Unreachable");
        }
        catch (Exception ex)
        {
            return orig;
        }
    }

    /// <summary>
    /// Looks up a button in the application ribbon. It finds the tab whose Name equals tabName,
    /// then panels whose Source.Name equals panelName, then items whose AutomationName matches and
    /// whose exact type is RibbonButton. It also looks one level into the items of each
    /// RibbonSplitButton. The first match in ribbon order is returned. Returns null when nothing
    /// matches or when anything throws.
    /// </summary>
    public static RibbonButton getRibbonButton(Document rvtDoc, string tabName, string panelName,
        string automationName)
    {
        try
        {
            List<RibbonTab> Tabs = ComponentManager.Ribbon.Tabs.ToList();
            // Tabs with a null Name are filtered out before Equals is called. First throws when no
            // tab matches, and the catch returns null.
            RibbonTab tab = Tabs.Where(t => t.Name != null).Where(t => t.Name.Equals(tabName)).First();
            foreach (RibbonPanel panel in tab.Panels)
            {
                if (panel.Source.Name.Equals(panelName))
                {
                    foreach (RibbonItem item in panel.Source.Items)
                    {
                        // The exact-type test returns only plain RibbonButton items; split buttons
                        // themselves and other item types are not returned.
                        if (item.AutomationName.Equals(automationName) && item.GetType().Equals(typeof(RibbonButton)))
                        {
                            return item as RibbonButton;
                        }

                        // Only one level of nesting is searched: items inside a split button are
                        // checked, but containers nested inside those items are not.
                        if (item.GetType().Equals(typeof(RibbonSplitButton)))
                        {
                            RibbonSplitButton splitButton = item as RibbonSplitButton;
                            foreach (RibbonItem rItem in splitButton.Items)
                            {
                                if (rItem.AutomationName.Equals(automationName)
                                    && rItem.GetType().Equals(typeof(RibbonButton)))
                                {
                                    return rItem as RibbonButton;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }
        catch (Exception ex)
        {
            return null;
        }
    }

    public static bool ColorRoom(Room r, Color c)
    {
        try
        {
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Builds a Revit FilterRule for one rule kind. The text kinds, BEGINSWITH, CONTAINS, ENDSWITH
    /// and their NOT forms, take filtervalue as a string whatever the storage type. The comparison
    /// kinds parse filtervalue by storetype: doubles and integers with the current culture, element
    /// ids as a long that must not give InvalidElementId, strings as they are. Returns false, with
    /// filterRule null, when parsing fails, when storetype has no case, or when Revit throws.
    /// </summary>
    public static bool CreateFilterRule(ParameterFilterRuleType ruleType, ElementId parameterId,
        StorageType storetype, ForgeTypeId unitType, string filtervalue, out FilterRule filterRule
    )
    {
        filterRule = null;

        // For the three metric length units, the factor is the value UnitConversions returns for 1
        // of that unit, and only double values are multiplied by it. Any other unit, or a null
        // unitType, keeps the factor at 1, so the number is used as it is. Example: Millimeters
        // and text 2500 give 2500 times UnitConversions.MmToFoot(1.0).
        double unitConvertFactor = 1.0;

        if (unitType == UnitTypeId.Centimeters)
        {
            unitConvertFactor = UnitConversions.CmToFoot(unitConvertFactor);
        }
        else if (unitType == UnitTypeId.Meters)
        {
            unitConvertFactor = UnitConversions.MToFoot(unitConvertFactor);
        }
        else if (unitType == UnitTypeId.Millimeters)
        {
            unitConvertFactor = UnitConversions.MmToFoot(unitConvertFactor);
        }

        try
        {
            switch (ruleType)
            {
                case ParameterFilterRuleType.BEGINSWITH:
                    filterRule = ParameterFilterRuleFactory.CreateBeginsWithRule(parameterId, filtervalue);
                    return true;
                case ParameterFilterRuleType.CONTAINS:
                    filterRule = ParameterFilterRuleFactory.CreateContainsRule(parameterId, filtervalue);
                    return true;
                case ParameterFilterRuleType.ENDSWITH:
                    filterRule = ParameterFilterRuleFactory.CreateEndsWithRule(parameterId, filtervalue);
                    return true;
                case ParameterFilterRuleType.EQUALS:
                    switch (storetype)
                    {
                        case StorageType.Double:
                            double equalsDouble;
                            // TryParse reads the text with the machine's current culture, so the
                            // expected decimal separator depends on that culture, unlike the text
                            // writers in this class, which use the invariant culture. The
                            // tolerance 1e-11 is applied after the unit scaling.
                            if (double.TryParse(filtervalue, out equalsDouble))
                            {
                                filterRule = ParameterFilterRuleFactory.CreateEqualsRule(parameterId,
                                    equalsDouble * unitConvertFactor, 0.00000000001);
                                return true;
                            }
                            else
                            {
                                return false;
                            }

                        case StorageType.ElementId:
                            long equalsId;
                            // Ids are parsed as long to build the ElementId. A value that gives
                            // InvalidElementId is refused and the method returns false.
                            if (long.TryParse(filtervalue, out equalsId))
                            {
                                ElementId fId = new ElementId(equalsId);
                                if (!fId.Equals(ElementId.InvalidElementId))
                                {
                                    filterRule = ParameterFilterRuleFactory.CreateEqualsRule(parameterId, fId);
                                    return true;
                                }
                            }

                            return false;

                        case StorageType.Integer:
                            int equalsInt;
                            if (int.TryParse(filtervalue, out equalsInt))
                            {
                                filterRule = ParameterFilterRuleFactory.CreateEqualsRule(parameterId, equalsInt);
                                return true;
                            }
                            else
                            {
                                return false;
                            }

                        case StorageType.String:
                            filterRule = ParameterFilterRuleFactory.CreateEqualsRule(parameterId, filtervalue);
                            return true;
                    }

                    break;
                case ParameterFilterRuleType.GREATEROREQUAL:
                    switch (storetype)
                    {
                        case StorageType.Double:
                            double greatOrEqualValue;
                            if (double.TryParse(filtervalue, out greatOrEqualValue))
                            {
                                filterRule = ParameterFilterRuleFactory.CreateGreaterOrEqualRule(parameterId,
                                    greatOrEqualValue * unitConvertFactor, 0.00000000001);
                                return true;
                            }
                            else
                            {
                                return false;
                            }

                        case StorageType.ElementId:
                            long greatOrEqualId;
                            if (long.TryParse(filtervalue, out greatOrEqualId))
                            {
                                ElementId fId = new ElementId(greatOrEqualId);
                                if (!fId.Equals(ElementId.InvalidElementId))
                                {
                                    filterRule = ParameterFilterRuleFactory.CreateGreaterOrEqualRule(parameterId, fId);
                                    return true;
                                }
                            }

                            return false;

                        case StorageType.Integer:
                            int greatOrEqualInt;
                            if (int.TryParse(filtervalue, out greatOrEqualInt))
                            {
                                filterRule =
                                    ParameterFilterRuleFactory.CreateGreaterOrEqualRule(parameterId,
                                        greatOrEqualInt);
                                return true;
                            }
                            else
                            {
                                return false;
                            }

                        case StorageType.String:
                            filterRule =
                                ParameterFilterRuleFactory.CreateGreaterOrEqualRule(parameterId, filtervalue);
                            return true;
                    }

                    break;
                case ParameterFilterRuleType.GREATER:
                    switch (storetype)
                    {
                        case StorageType.Double:
                            double greaterValue;
                            if (double.TryParse(filtervalue, out greaterValue))
                            {
                                filterRule =
                                    ParameterFilterRuleFactory.CreateGreaterRule(parameterId,
                                        greaterValue * unitConvertFactor, 0.00000000001);
                                return true;
                            }
                            else
                            {
                                return false;
                            }

                        case StorageType.ElementId:
                            long greaterId;
                            if (long.TryParse(filtervalue, out greaterId))
                            {
                                ElementId fId = new ElementId(greaterId);
                                if (!fId.Equals(ElementId.InvalidElementId))
                                {
                                    filterRule = ParameterFilterRuleFactory.CreateGreaterRule(parameterId, fId);
                                    return true;
                                }
                            }

                            return false;

                        case StorageType.Integer:
                            int greaterInt;
                            if (int.TryParse(filtervalue, out greaterInt))
                            {
                                filterRule =
                                    ParameterFilterRuleFactory.CreateGreaterRule(parameterId, greaterInt);
                                return true;
                            }
                            else
                            {
                                return false;
                            }

                        case StorageType.String:
                            filterRule =
                                ParameterFilterRuleFactory.CreateGreaterRule(parameterId, filtervalue);
                            return true;
                    }

                    break;
                case ParameterFilterRuleType.LESSOREQUAL:
                    switch (storetype)
                    {
                        case StorageType.Double:
                            double lessOrEqualValue;
                            if (double.TryParse(filtervalue, out lessOrEqualValue))
                            {
                                filterRule = ParameterFilterRuleFactory.CreateLessOrEqualRule(parameterId,
                                    lessOrEqualValue * unitConvertFactor, 0.00000000001);
                                return true;
                            }
                            else
                            {
                                return false;
                            }

                        case StorageType.ElementId:
                            long lessOrEqualId;
                            if (long.TryParse(filtervalue, out lessOrEqualId))
                            {
                                ElementId fId = new ElementId(lessOrEqualId);
                                if (!fId.Equals(ElementId.InvalidElementId))
                                {
                                    filterRule = ParameterFilterRuleFactory.CreateLessOrEqualRule(parameterId, fId);
                                    return true;
                                }
                            }

                            return false;

                        case StorageType.Integer:
                            int lessOrEqualInt;
                            if (int.TryParse(filtervalue, out lessOrEqualInt))
                            {
                                filterRule =
                                    ParameterFilterRuleFactory.CreateLessOrEqualRule(parameterId, lessOrEqualInt);
                                return true;
                            }
                            else
                            {
                                return false;
                            }

                        case StorageType.String:
                            filterRule =
                                ParameterFilterRuleFactory.CreateLessOrEqualRule(parameterId, filtervalue);
                            return true;
                    }

                    break;
                case ParameterFilterRuleType.LESS:
                    switch (storetype)
                    {
                        case StorageType.Double:
                            double lessValue;
                            if (double.TryParse(filtervalue, out lessValue))
                            {
                                filterRule = ParameterFilterRuleFactory.CreateLessRule(parameterId,
                                    lessValue * unitConvertFactor, 0.00000000001);
                                return true;
                            }
                            else
                            {
                                return false;
                            }

                        case StorageType.ElementId:
                            long lessId;
                            if (long.TryParse(filtervalue, out lessId))
                            {
                                ElementId fId = new ElementId(lessId);
                                if (!fId.Equals(ElementId.InvalidElementId))
                                {
                                    filterRule = ParameterFilterRuleFactory.CreateLessRule(parameterId, fId);
                                    return true;
                                }
                            }

                            return false;

                        case StorageType.Integer:
                            int lessInt;
                            if (int.TryParse(filtervalue, out lessInt))
                            {
                                filterRule = ParameterFilterRuleFactory.CreateLessRule(parameterId, lessInt);
                                return true;
                            }
                            else
                            {
                                return false;
                            }

                        case StorageType.String:
                            filterRule = ParameterFilterRuleFactory.CreateLessRule(parameterId, filtervalue);
                            return true;
                    }

                    break;
                case ParameterFilterRuleType.NOTBEGINSWITH:
                    filterRule = ParameterFilterRuleFactory.CreateNotBeginsWithRule(parameterId, filtervalue);
                    return true;
                case ParameterFilterRuleType.NOTCONTAINS:
                    filterRule = ParameterFilterRuleFactory.CreateNotContainsRule(parameterId, filtervalue);
                    return true;
                case ParameterFilterRuleType.NOTENDSWITH:
                    filterRule = ParameterFilterRuleFactory.CreateNotEndsWithRule(parameterId, filtervalue);
                    return true;
                case ParameterFilterRuleType.NOTEQUALS:
                    switch (storetype)
                    {
                        case StorageType.Double:
                            double notEqualValue;
                            if (double.TryParse(filtervalue, out notEqualValue))
                            {
                                filterRule = ParameterFilterRuleFactory.CreateNotEqualsRule(parameterId,
                                    notEqualValue * unitConvertFactor, 0.00000000001);
                                return true;
                            }
                            else
                            {
                                return false;
                            }

                        case StorageType.ElementId:
                            long notEqualId;
                            if (long.TryParse(filtervalue, out notEqualId))
                            {
                                ElementId fId = new ElementId(notEqualId);
                                if (!fId.Equals(ElementId.InvalidElementId))
                                {
                                    filterRule = ParameterFilterRuleFactory.CreateNotEqualsRule(parameterId, fId);
                                    return true;
                                }
                            }

                            return false;

                        case StorageType.Integer:
                            int notEqualInt;
                            if (int.TryParse(filtervalue, out notEqualInt))
                            {
                                filterRule = ParameterFilterRuleFactory.CreateNotEqualsRule(parameterId, notEqualInt);
                                return true;
                            }
                            else
                            {
                                return false;
                            }

                        case StorageType.String:
                            filterRule = ParameterFilterRuleFactory.CreateNotEqualsRule(parameterId, filtervalue);
                            return true;
                    }

                    break;
            }
        }
        catch (Exception ex)
        {
            return false;
        }

        // Reached for StorageType.None, or any other storage type the inner switches have no case
        // for, with filterRule still null.
        return false;
    }

    /// <summary>
    /// Finds the elements of firstWhatever's category that pass one parameter rule, and keeps a
    /// matching ParameterFilterElement in the document. The parameter is looked up by name on
    /// firstWhatever or its type, and its storage type and unit drive CreateFilterRule. An existing
    /// filter with the same generated name is reused and its rule replaced; otherwise a new filter
    /// is created for that category. The caller must hold an open transaction, because filters are
    /// created and changed here.
    /// </summary>
    public static List<Element> FilterElements(Element firstWhatever, string parameterkey, string filtervalue,
        ParameterFilterRuleType ruleType, bool advancedSettings)
    {
        Document rvtDoc = firstWhatever.Document;
        FilteredElementCollector collector = new FilteredElementCollector(rvtDoc);
        List<Element> retVal = null;
        List<ElementId> categories = new List<ElementId>();
        // Only firstWhatever's category is used, both for the filter element and for the
        // collector, so elements of other categories never come back even if they carry the
        // parameter.
        categories.Add(firstWhatever.Category.Id);

        Parameter parameter = getParameterFromElementOrSymbol(firstWhatever, parameterkey);

        if (parameter != null
            && parameter.Id.Equals(new ElementId(BuiltInParameter.FUNCTION_PARAM))
            && firstWhatever.GetType().Equals(typeof(Wall))
           )
        {
            // For the wall function parameter on a Wall, filtervalue must be a WallFunction member
            // name. It is turned into its integer text, so the rule compares against the stored
            // integer. An unknown name makes Enum.Parse throw out of this method.
            filtervalue = ((int)Enum.Parse(typeof(WallFunction), filtervalue)).ToString();
        }

        if (parameter != null)
        {
            StorageType storage = parameter.StorageType;

            ForgeTypeId unitType = null;
            try
            {
                // GetUnitTypeId throws InvalidOperationException for a parameter that has no unit;
                // unitType then stays null, and CreateFilterRule uses a factor of 1.
                unitType = parameter.GetUnitTypeId();
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
            {
            }


            List<FilterRule> rules = new List<FilterRule>();
            FilterRule filterRule;
            // When CreateFilterRule returns false, nothing is created in the document and the
            // method returns null.
            if (CreateFilterRule(ruleType, parameter.Id, storage, unitType, filtervalue, out filterRule))
            {
                rules.Add(filterRule);
                // The name joins the category name, the parameter key, the rule name and the
                // value, for example Walls.Comments.CONTAINS(abc), so the same inputs find the
                // same filter element again. For a wall function rule, the value in the name is
                // the converted integer text.
                string filterName = firstWhatever.Category.Name + "." + parameterkey + "."
                                                                 + Enum.GetName(typeof(ParameterFilterRuleType), ruleType)
                                                                 + "(" + filtervalue + ")";
                FilteredElementCollector collector2 = new FilteredElementCollector(rvtDoc);
                collector2 = collector2.OfClass(typeof(ParameterFilterElement));
                List<ParameterFilterElement> paraFilters = collector2.ToElements().Cast<ParameterFilterElement>().ToList();
                ParameterFilterElement paraFilter = null;
                
                if (paraFilters.Count() > 0)
                {
                    // Names are compared exactly. A filter with this name is reused as it is,
                    // keeping whatever categories it already has.
                    List<ParameterFilterElement> pfs = paraFilters.Where(f => f.Name.Equals(filterName)).ToList();
                    if (pfs.Count() > 0)
                    {
                        paraFilter = pfs.First();
                    }
                }

                if (paraFilter == null)
                {
                    // The new filter gets only firstWhatever's category and needs an open
                    // transaction.
                    paraFilter = ParameterFilterElement.Create(firstWhatever.Document, filterName, categories);
                }

                if (paraFilter != null)
                {
                    // The element filter is a LogicalAndFilter with one ElementParameterFilter per
                    // rule; with the single rule built here, it applies the same test as the
                    // collector query below.
                    paraFilter.SetElementFilter(
                        new LogicalAndFilter(rules.Select(o => new ElementParameterFilter(o)).Cast<ElementFilter>()
                            .ToList())
                    );

                    if (advancedSettings)
                    {
                        // FilterDialog opens on this filter element. After it closes, the element
                        // filter is set again from the rules built in this method.
                        FilterDialog fd = new FilterDialog(firstWhatever.Document, paraFilter.Id);
                        fd.Show();
                        paraFilter.SetElementFilter(
                            new LogicalAndFilter(rules.Select(o => new ElementParameterFilter(o)).Cast<ElementFilter>()
                                .ToList())
                        );
                    }

                    // The returned list comes from a new collector on the first category with the
                    // same rule, not from the filter element, so it does not depend on what the
                    // dialog did.
                    collector = new FilteredElementCollector(rvtDoc);
                    collector = collector.OfCategoryId(categories[0]);
                    ElementParameterFilter rulefilter =
                        new ElementParameterFilter(rules);
                    // WhereElementIsNotElementType keeps instances only, so no types of the
                    // category appear in the result.
                    collector = collector.WherePasses(rulefilter).WhereElementIsNotElementType();
                    retVal = collector.ToElements().ToList();
                }
            }
        }

        // null, rather than an empty list, means no rule was applied, because the parameter was
        // missing or the rule could not be built. An empty list means the rule ran and matched
        // nothing.
        return retVal;
    }
}
}
