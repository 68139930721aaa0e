// Stand-in for the Revit host (RevitAPI): written from this repository's callers; not Autodesk code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Analysis
{
    public enum AnalysisDisplayStyleColorSettingsType { GradientColor = 0, SolidColorRanges = 1 }
    public enum AnalysisDisplayStyleDiagramFenceType { None = 0, Wall = 1, Arrows = 2 }

    public class AnalysisDisplayColorEntry
    {
        private Color m_color;
        public AnalysisDisplayColorEntry(Color color, double value) { m_color = Copy(color); Value = value; }
        /// <summary>A copy: changing the returned colour does not change the entry.</summary>
        public Color Color { get => Copy(m_color); set => m_color = Copy(value); }
        public double Value { get; set; }
        internal static Color Copy(Color c) => c == null ? null : new Color(c.Red, c.Green, c.Blue);
        internal AnalysisDisplayColorEntry Clone() => new AnalysisDisplayColorEntry(m_color, Value);
    }

    public class AnalysisDisplayColoredSurfaceSettings
    {
        public bool ShowGridLines { get; set; } = true;
        public bool ShowContourLines { get; set; }
        internal AnalysisDisplayColoredSurfaceSettings Clone() => (AnalysisDisplayColoredSurfaceSettings)MemberwiseClone();
    }

    public class AnalysisDisplayColorSettings
    {
        private List<AnalysisDisplayColorEntry> m_intermediate = new List<AnalysisDisplayColorEntry>();
        private Color m_min = new Color(0, 0, 255);
        private Color m_max = new Color(255, 0, 0);
        public AnalysisDisplayStyleColorSettingsType ColorSettingsType { get; set; } = AnalysisDisplayStyleColorSettingsType.GradientColor;
        public Color MinColor { get => AnalysisDisplayColorEntry.Copy(m_min); set => m_min = AnalysisDisplayColorEntry.Copy(value); }
        public Color MaxColor { get => AnalysisDisplayColorEntry.Copy(m_max); set => m_max = AnalysisDisplayColorEntry.Copy(value); }
        /// <summary>Colours must differ from each other (and values must too), as the host demands.</summary>
        public void SetIntermediateColors(IList<AnalysisDisplayColorEntry> map)
        {
            if (map == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("map");
            var list = map.ToList();
            for (int i = 0; i < list.Count; i++)
                for (int j = i + 1; j < list.Count; j++)
                    if (list[i].Color.Equals(list[j].Color) || list[i].Value == list[j].Value)
                        throw new Autodesk.Revit.Exceptions.ArgumentException("The intermediate colors contain duplicate colors or values.");
            m_intermediate = list.Select(e => e.Clone()).ToList();
        }
        internal AnalysisDisplayColorSettings Clone()
        {
            var c = (AnalysisDisplayColorSettings)MemberwiseClone();
            c.m_intermediate = m_intermediate.Select(e => e.Clone()).ToList();
            return c;
        }
    }

    public class AnalysisDisplayDiagramSettings
    {
        public AnalysisDisplayStyleDiagramFenceType FenceType { get; set; }
        public int Transparency { get; set; }
    }

    public class AnalysisDisplayLegendSettings
    {
        public bool ShowLegend { get; set; } = true;
        public double Rounding { get; set; } = 0.1;
        internal AnalysisDisplayLegendSettings Clone() => (AnalysisDisplayLegendSettings)MemberwiseClone();
    }

    /// <summary>A display style element of the document.</summary>
    public class AnalysisDisplayStyle : Element
    {
        private AnalysisDisplayColoredSurfaceSettings m_surface;
        private AnalysisDisplayColorSettings m_colors;
        private AnalysisDisplayLegendSettings m_legend;

        private AnalysisDisplayStyle() { }

        public static ElementId FindByName(Document document, string name)
        {
            var s = document.AllElements.OfType<AnalysisDisplayStyle>().FirstOrDefault(x => x.Name == name);
            return s?.Id ?? ElementId.InvalidElementId;
        }

        public static AnalysisDisplayStyle CreateAnalysisDisplayStyle(Document document, string name,
            AnalysisDisplayColoredSurfaceSettings coloredSurfaceSettings, AnalysisDisplayColorSettings colorSettings,
            AnalysisDisplayLegendSettings legendSettings)
        {
            if (string.IsNullOrEmpty(name)) throw new Autodesk.Revit.Exceptions.ArgumentException("The name is empty.");
            if (!FindByName(document, name).Equals(ElementId.InvalidElementId))
                throw new Autodesk.Revit.Exceptions.ArgumentException("A display style with this name already exists.");
            var s = new AnalysisDisplayStyle
            {
                m_surface = coloredSurfaceSettings.Clone(), m_colors = colorSettings.Clone(), m_legend = legendSettings.Clone()
            };
            s.SetName(name);
            document.AddInTransaction(s);
            return s;
        }

        public AnalysisDisplayColorSettings GetColorSettings() => m_colors.Clone();
        public void SetColoredSurfaceSettings(AnalysisDisplayColoredSurfaceSettings settings)
        {
            var old = m_surface; Modify(() => m_surface = old); m_surface = settings.Clone();
        }
        public void SetColorSettings(AnalysisDisplayColorSettings settings)
        {
            var old = m_colors; Modify(() => m_colors = old); m_colors = settings.Clone();
        }
        public void SetLegendSettings(AnalysisDisplayLegendSettings settings)
        {
            var old = m_legend; Modify(() => m_legend = old); m_legend = settings.Clone();
        }
    }

    public class AnalysisResultSchema
    {
        public AnalysisResultSchema(string name, string description) { Name = name; Description = description; }
        public string Name { get; set; }
        public string Description { get; set; }
        public ElementId AnalysisDisplayStyleId { get; set; } = ElementId.InvalidElementId;
        internal AnalysisResultSchema Clone() => (AnalysisResultSchema)MemberwiseClone();
    }

    public abstract class FieldDomainPoints { }

    public class FieldDomainPointsByUV : FieldDomainPoints
    {
        public FieldDomainPointsByUV(IList<UV> points) { Points = points.ToList(); }
        public IList<UV> Points { get; }
    }

    public class FieldDomainPointsByXYZ : FieldDomainPoints
    {
        /// <summary>
        /// This stub has no constructor that takes points and never sets Points, so Points stays
        /// null. Revit's FieldDomainPointsByXYZ takes its points in its constructor.
        /// </summary>
        public IList<XYZ> Points { get; }
    }

    public class ValueAtPoint
    {
        public ValueAtPoint(IList<double> values) { Values = values.ToList(); }
        public IList<double> Values { get; }
    }

    public class FieldValues
    {
        public FieldValues(IList<ValueAtPoint> values) { Values = values.ToList(); }
        public IList<ValueAtPoint> Values { get; }
    }

    /// <summary>One spatial field primitive: the face it lies on and the values written per result.</summary>
    public class SpatialFieldPrimitive
    {
        internal SpatialFieldPrimitive(int id, Face face, Transform transform) { Id = id; Face = face; Transform = transform; }
        public int Id { get; }
        public Face Face { get; }
        public Transform Transform { get; }
        /// <summary>Result index to (points, values) of the last update.</summary>
        public IDictionary<int, Tuple<FieldDomainPoints, FieldValues>> Results { get; } = new Dictionary<int, Tuple<FieldDomainPoints, FieldValues>>();
    }

    /// <summary>The analysis results of one view (an element owned by the view).</summary>
    public class SpatialFieldManager : Element
    {
        private SortedDictionary<int, AnalysisResultSchema> m_results = new SortedDictionary<int, AnalysisResultSchema>();
        private Dictionary<int, SpatialFieldPrimitive> m_primitives = new Dictionary<int, SpatialFieldPrimitive>();
        private int m_nextResult;
        private int m_nextPrimitive;

        private SpatialFieldManager() { }
        public int NumberOfMeasurements { get; private set; }

        public static SpatialFieldManager GetSpatialFieldManager(View view)
        {
            return view.Document.AllElements.OfType<SpatialFieldManager>().FirstOrDefault(m => m.OwnerViewId == view.Id);
        }

        public static SpatialFieldManager CreateSpatialFieldManager(View view, int numberOfMeasurements)
        {
            if (numberOfMeasurements < 1) throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("numberOfMeasurements");
            if (GetSpatialFieldManager(view) != null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The view already has a spatial field manager.");
            var m = new SpatialFieldManager { NumberOfMeasurements = numberOfMeasurements, OwnerViewId = view.Id };
            view.Document.AddInTransaction(m);
            return m;
        }

        private void Change()
        {
            var r = m_results.ToDictionary(k => k.Key, v => v.Value);
            var p = m_primitives.ToDictionary(k => k.Key, v => v.Value);
            int nr = m_nextResult, np = m_nextPrimitive;
            Modify(() =>
            {
                m_results = new SortedDictionary<int, AnalysisResultSchema>(r);
                m_primitives = p; m_nextResult = nr; m_nextPrimitive = np;
            });
        }

        public IList<int> GetRegisteredResults() => m_results.Keys.ToList();

        public AnalysisResultSchema GetResultSchema(int idx)
        {
            if (!m_results.TryGetValue(idx, out var s)) throw new Autodesk.Revit.Exceptions.ArgumentException("No result is registered with this index.");
            return s.Clone();
        }

        public void SetResultSchema(int idx, AnalysisResultSchema resultSchema)
        {
            if (!m_results.ContainsKey(idx)) throw new Autodesk.Revit.Exceptions.ArgumentException("No result is registered with this index.");
            if (m_results.Any(kv => kv.Key != idx && kv.Value.Name == resultSchema.Name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("Another result has this name.");
            Change();
            m_results[idx] = resultSchema.Clone();
        }

        public int RegisterResult(AnalysisResultSchema resultSchema)
        {
            if (m_results.Values.Any(s => s.Name == resultSchema.Name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("A result with this name is already registered.");
            Change();
            int idx = m_nextResult++;
            m_results[idx] = resultSchema.Clone();
            return idx;
        }

        public int AddSpatialFieldPrimitive(Face face, Transform trf)
        {
            if (face == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("face");
            Change();
            int id = m_nextPrimitive++;
            m_primitives[id] = new SpatialFieldPrimitive(id, face, trf);
            return id;
        }

        public void UpdateSpatialFieldPrimitive(int idx, FieldDomainPoints fieldDomainPoints, FieldValues fieldValues, int resultIndex)
        {
            if (!m_primitives.TryGetValue(idx, out var prim)) throw new Autodesk.Revit.Exceptions.ArgumentException("No primitive with this index.");
            if (!m_results.ContainsKey(resultIndex)) throw new Autodesk.Revit.Exceptions.ArgumentException("No result is registered with this index.");
            int points = fieldDomainPoints is FieldDomainPointsByUV uv ? uv.Points.Count : ((FieldDomainPointsByXYZ)fieldDomainPoints).Points.Count;
            if (points != fieldValues.Values.Count || fieldValues.Values.Any(v => v.Values.Count != NumberOfMeasurements))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The points and values do not match.");
            var old = new Dictionary<int, Tuple<FieldDomainPoints, FieldValues>>(prim.Results);
            Modify(() => { prim.Results.Clear(); foreach (var kv in old) prim.Results[kv.Key] = kv.Value; });
            prim.Results[resultIndex] = Tuple.Create(fieldDomainPoints, fieldValues);
        }

        /// <summary>Removes every primitive with its values; registered results stay.</summary>
        public void Clear()
        {
            Change();
            m_primitives.Clear();
        }

        public IList<int> GetSpatialFieldPrimitives() => m_primitives.Keys.OrderBy(k => k).ToList();
        /// <summary>Host/test read-back of a primitive and its values.</summary>
        public SpatialFieldPrimitive GetSpatialFieldPrimitive(int idx) => m_primitives.TryGetValue(idx, out var p) ? p : null;
    }
}
