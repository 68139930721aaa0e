// Stand-in for the Revit host (RevitAPI): written from this repository's callers; not Autodesk code.
using System;
using System.Collections.Generic;
using System.Text;

namespace Autodesk.Revit.DB
{
    /// <summary>Built-in parameters named by the code (values chosen by the stand-in; ElementId value == enum value).</summary>
    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_MARK = -1000101,
        ELEM_CATEGORY_PARAM_MT = -1000102,
        FAMILY_HEIGHT_PARAM = -1000103,
        FAMILY_WIDTH_PARAM = -1000104,
        FUNCTION_PARAM = -1000105,
        ID_PARAM = -1000106,
        INSTANCE_ELEVATION_PARAM = -1000107,
        INSTANCE_HEAD_HEIGHT_PARAM = -1000108,
        INSTANCE_SILL_HEIGHT_PARAM = -1000109,
        LEVEL_IS_BUILDING_STORY = -1000110,
        PHASE_CREATED = -1000111,
        PHASE_NAME = -1000112,
        PHASE_SEQUENCE_NUMBER = -1000113,
        RBS_CTC_SYSTEM_CLASSIFICATION_PARAM = -1000114,
        RBS_SYSTEM_NAME_PARAM = -1000115,
        REF_TABLE_ELEM_NAME = -1000116,
        ROOM_PHASE = -1000117,
        ROOM_PHASE_ID = -1000118,
        WALL_TOP_ELEV = -1000119,
        ROOM_NAME = -1000120,
        ROOM_NUMBER = -1000121,
        ROOM_AREA = -1000122,
        WALL_ATTR_WIDTH_PARAM = -1000125,
        VIEW_NAME = -1000126,
    }

    /// <summary>Built-in categories named by the code and the model (values chosen by the stand-in; ElementId value == enum value).</summary>
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_AreaSchemes = -3000101,
        OST_Areas = -3000102,
        OST_Casework = -3000103,
        OST_Doors = -3000104,
        OST_Floors = -3000105,
        OST_Furniture = -3000106,
        OST_Planting = -3000107,
        OST_Rooms = -3000108,
        OST_RvtLinks = -3000109,
        OST_Stairs = -3000110,
        OST_StructuralColumns = -3000111,
        OST_TitleBlocks = -3000112,
        OST_Topography = -3000113,
        OST_Walls = -3000114,
        OST_Windows = -3000115,
        OST_Levels = -2000240,
        OST_ProjectInformation = -3000117,
        OST_Views = -3000118,
        OST_Phases = -3000120,
        OST_AreaSchemeLines = -3000121,
        OST_AreaTags = -3000122,
        OST_MEPSpaces = -3000124,
        OST_MEPSpaceTags = -3000125,
        OST_DuctSystem = -3000128,
        OST_PipingSystem = -3000129,
        OST_AnalysisDisplayStyle = -3000130,
    }

    /// <summary>Parameter groups (ForgeTypeIds).</summary>
    public static class GroupTypeId
    {
        public static ForgeTypeId IdentityData { get; } = new ForgeTypeId("autodesk.parameter.group:identityData");
        public static ForgeTypeId Data { get; } = new ForgeTypeId("autodesk.parameter.group:data");
    }

    /// <summary>Readable names of enum members and type ids.</summary>
    public static class LabelUtils
    {
        /// <summary>Label, storage type and data type of each built-in parameter.</summary>
        internal static readonly Dictionary<BuiltInParameter, Tuple<string, StorageType, ForgeTypeId>> sm_params = new Dictionary<BuiltInParameter, Tuple<string, StorageType, ForgeTypeId>>
        {
            { BuiltInParameter.ALL_MODEL_MARK, Tuple.Create("Mark", StorageType.String, SpecTypeId.String.Text) },
            { BuiltInParameter.ELEM_CATEGORY_PARAM_MT, Tuple.Create("Category", StorageType.ElementId, SpecTypeId.Reference.Material) },
            { BuiltInParameter.FAMILY_HEIGHT_PARAM, Tuple.Create("Height", StorageType.Double, SpecTypeId.Length) },
            { BuiltInParameter.FAMILY_WIDTH_PARAM, Tuple.Create("Width", StorageType.Double, SpecTypeId.Length) },
            { BuiltInParameter.FUNCTION_PARAM, Tuple.Create("Function", StorageType.Integer, SpecTypeId.Int.Integer) },
            { BuiltInParameter.ID_PARAM, Tuple.Create("Id", StorageType.ElementId, SpecTypeId.Reference.Material) },
            { BuiltInParameter.INSTANCE_ELEVATION_PARAM, Tuple.Create("Elevation from Level", StorageType.Double, SpecTypeId.Length) },
            { BuiltInParameter.INSTANCE_HEAD_HEIGHT_PARAM, Tuple.Create("Head Height", StorageType.Double, SpecTypeId.Length) },
            { BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM, Tuple.Create("Sill Height", StorageType.Double, SpecTypeId.Length) },
            { BuiltInParameter.LEVEL_IS_BUILDING_STORY, Tuple.Create("Building Story", StorageType.Integer, SpecTypeId.Boolean.YesNo) },
            { BuiltInParameter.PHASE_CREATED, Tuple.Create("Phase Created", StorageType.ElementId, SpecTypeId.Reference.Material) },
            { BuiltInParameter.PHASE_NAME, Tuple.Create("Name", StorageType.String, SpecTypeId.String.Text) },
            { BuiltInParameter.PHASE_SEQUENCE_NUMBER, Tuple.Create("Sequence Number", StorageType.Integer, SpecTypeId.Int.Integer) },
            { BuiltInParameter.RBS_CTC_SYSTEM_CLASSIFICATION_PARAM, Tuple.Create("System Classification", StorageType.String, SpecTypeId.String.Text) },
            { BuiltInParameter.RBS_SYSTEM_NAME_PARAM, Tuple.Create("System Name", StorageType.String, SpecTypeId.String.Text) },
            { BuiltInParameter.REF_TABLE_ELEM_NAME, Tuple.Create("Name", StorageType.String, SpecTypeId.String.Text) },
            { BuiltInParameter.ROOM_PHASE, Tuple.Create("Phase", StorageType.ElementId, SpecTypeId.Reference.Material) },
            { BuiltInParameter.ROOM_PHASE_ID, Tuple.Create("Phase Id", StorageType.ElementId, SpecTypeId.Reference.Material) },
            { BuiltInParameter.WALL_TOP_ELEV, Tuple.Create("Top Elevation", StorageType.Double, SpecTypeId.Length) },
            { BuiltInParameter.ROOM_NAME, Tuple.Create("Name", StorageType.String, SpecTypeId.String.Text) },
            { BuiltInParameter.ROOM_NUMBER, Tuple.Create("Number", StorageType.String, SpecTypeId.String.Text) },
            { BuiltInParameter.ROOM_AREA, Tuple.Create("Area", StorageType.Double, SpecTypeId.Area) },
            { BuiltInParameter.WALL_ATTR_WIDTH_PARAM, Tuple.Create("Width", StorageType.Double, SpecTypeId.Length) },
            { BuiltInParameter.VIEW_NAME, Tuple.Create("View Name", StorageType.String, SpecTypeId.String.Text) },
        };

        /// <summary>
        /// The label is fixed English text from sm_params. A value outside that table gets a label
        /// made from its member name: lower-cased, split at underscores, any "param" part dropped,
        /// and each word capitalised. Revit's own LabelUtils returns the label in the language of
        /// the running session.
        /// </summary>
        public static string GetLabelFor(BuiltInParameter p)
        {
            if (sm_params.TryGetValue(p, out var s)) return s.Item1;
            if (p == BuiltInParameter.INVALID) throw new Autodesk.Revit.Exceptions.ArgumentException("There is no label for an invalid parameter.");
            return Readable(p.ToString());
        }
        /// <summary>
        /// Names are in English. Ten members map to fixed text, and the rest come from the member
        /// name without "OST_", split before each capital that follows a lowercase letter
        /// (OST_AnalysisDisplayStyle gives "Analysis Display Style"). Revit returns the localized
        /// category name of the session instead.
        /// </summary>
        public static string GetLabelFor(BuiltInCategory c)
        {
            if (c == BuiltInCategory.INVALID) throw new Autodesk.Revit.Exceptions.ArgumentException("There is no label for an invalid category.");
            string n = c.ToString();
            if (n.StartsWith("OST_")) n = n.Substring(4);
            switch (c)
            {
                case BuiltInCategory.OST_AreaSchemes: return "Area Schemes";
                case BuiltInCategory.OST_RvtLinks: return "RVT Links";
                case BuiltInCategory.OST_StructuralColumns: return "Structural Columns";
                case BuiltInCategory.OST_TitleBlocks: return "Title Blocks";
                case BuiltInCategory.OST_ProjectInformation: return "Project Information";
                case BuiltInCategory.OST_AreaSchemeLines: return "Area Boundary";
                case BuiltInCategory.OST_MEPSpaces: return "Spaces";
                case BuiltInCategory.OST_MEPSpaceTags: return "Space Tags";
                case BuiltInCategory.OST_DuctSystem: return "Duct Systems";
                case BuiltInCategory.OST_PipingSystem: return "Piping Systems";
            }
            return SplitCamel(n);
        }

        private static string Readable(string n)
        {
            var parts = n.ToLowerInvariant().Split('_');
            var sb = new StringBuilder();
            foreach (var part in parts)
            {
                if (part.Length == 0 || part == "param") continue;
                if (sb.Length > 0) sb.Append(' ');
                sb.Append(char.ToUpperInvariant(part[0])).Append(part.Substring(1));
            }
            return sb.ToString();
        }
        internal static string SplitCamel(string n)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < n.Length; i++)
            {
                if (i > 0 && char.IsUpper(n[i]) && char.IsLower(n[i - 1])) sb.Append(' ');
                sb.Append(n[i]);
            }
            return sb.ToString();
        }
    }
}
