// Stand-in for the Revit host (RevitAPI): written from this repository's callers; not Autodesk code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// A shared parameter file: a tab-separated text file (META / GROUP / PARAM lines), read when opened and
    /// written back at once when a group or definition is created.
    /// </summary>
    public class DefinitionFile
    {
        internal DefinitionFile(string filename)
        {
            Filename = filename;
            Groups = new DefinitionGroups(this);
            Read();
        }
        public string Filename { get; }
        public DefinitionGroups Groups { get; }

        private static readonly Dictionary<string, ForgeTypeId> sm_oldNames = new Dictionary<string, ForgeTypeId>(StringComparer.OrdinalIgnoreCase)
        {
            { "TEXT", SpecTypeId.String.Text }, { "URL", SpecTypeId.String.Url }, { "INTEGER", SpecTypeId.Int.Integer }, { "YESNO", SpecTypeId.Boolean.YesNo },
            { "NUMBER", SpecTypeId.Number }, { "LENGTH", SpecTypeId.Length }, { "AREA", SpecTypeId.Area }, { "VOLUME", SpecTypeId.Volume }, { "ANGLE", SpecTypeId.Angle },
        };

        private void Read()
        {
            var groupIds = new Dictionary<string, DefinitionGroup>();
            foreach (var raw in File.ReadAllLines(Filename, Encoding.UTF8))
            {
                var line = raw.TrimEnd('\r');
                if (line.Length == 0 || line.StartsWith("#") || line.StartsWith("*")) continue;
                var f = line.Split('\t');
                if (f[0] == "GROUP" && f.Length >= 3)
                {
                    var g = new DefinitionGroup(this, f[2]);
                    Groups.m_groups.Add(g); groupIds[f[1]] = g;
                }
                else if (f[0] == "PARAM" && f.Length >= 6)
                {
                    if (!groupIds.TryGetValue(f[5], out var g)) continue;
                    var spec = sm_oldNames.TryGetValue(f[3], out var s) ? s : new ForgeTypeId(f[3]);
                    var d = new ExternalDefinition(g, f[2], spec, new Guid(f[1]));
                    if (f.Length > 6) d.Visible = f[6] != "0";
                    if (f.Length > 7) d.Description = f[7];
                    if (f.Length > 8) d.UserModifiable = f[8] != "0";
                    if (f.Length > 9) d.HideWhenNoValue = f[9] == "1";
                    g.Definitions.m_defs.Add(d);
                }
            }
        }

        internal void Write()
        {
            var sb = new StringBuilder();
            sb.Append("# This is a shared parameter file.\r\n# Do not edit manually.\r\n");
            sb.Append("*META\tVERSION\tMINVERSION\r\nMETA\t2\t1\r\n");
            sb.Append("*GROUP\tID\tNAME\r\n");
            for (int i = 0; i < Groups.m_groups.Count; i++) sb.Append("GROUP\t" + (i + 1) + "\t" + Groups.m_groups[i].Name + "\r\n");
            sb.Append("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\tHIDEWHENNOVALUE\r\n");
            for (int i = 0; i < Groups.m_groups.Count; i++)
                foreach (ExternalDefinition d in Groups.m_groups[i].Definitions.m_defs)
                    sb.Append("PARAM\t" + d.GUID.ToString("D") + "\t" + d.Name + "\t" + d.GetDataType().TypeId + "\t\t" + (i + 1) + "\t" + (d.Visible ? 1 : 0) + "\t" + d.Description + "\t" + (d.UserModifiable ? 1 : 0) + "\t" + (d.HideWhenNoValue ? 1 : 0) + "\r\n");
            File.WriteAllText(Filename, sb.ToString(), Encoding.UTF8);
        }
    }

    public class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        internal readonly List<DefinitionGroup> m_groups = new List<DefinitionGroup>();
        private readonly DefinitionFile m_file;
        internal DefinitionGroups(DefinitionFile file) { m_file = file; }
        /// <summary>The group of that name, or null.</summary>
        public DefinitionGroup get_Item(string name) => m_groups.FirstOrDefault(g => g.Name == name);
        [System.Runtime.CompilerServices.IndexerName("Indexer")]
        public DefinitionGroup this[string name] => get_Item(name);
        public DefinitionGroup Create(string name)
        {
            if (string.IsNullOrEmpty(name) || name.Contains("\t")) throw new Autodesk.Revit.Exceptions.ArgumentException("Invalid group name.");
            if (get_Item(name) != null) throw new Autodesk.Revit.Exceptions.ArgumentException("A group with this name already exists.");
            var g = new DefinitionGroup(m_file, name); m_groups.Add(g); m_file.Write(); return g;
        }
        public IEnumerator<DefinitionGroup> GetEnumerator() => m_groups.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(DefinitionFile file, string name) { OwnerFile = file; Name = name; Definitions = new Definitions(this); }
        public string Name { get; }
        public DefinitionFile OwnerFile { get; }
        public Definitions Definitions { get; }
    }

    public class Definitions : IEnumerable<Definition>
    {
        internal readonly List<Definition> m_defs = new List<Definition>();
        private readonly DefinitionGroup m_group;
        internal Definitions(DefinitionGroup group) { m_group = group; }
        /// <summary>The definition of that name, or null.</summary>
        public Definition get_Item(string name) => m_defs.FirstOrDefault(d => d.Name == name);
        [System.Runtime.CompilerServices.IndexerName("Indexer")]
        public Definition this[string name] => get_Item(name);
        /// <summary>Creates a shared definition and appends it to the file (a new GUID unless one is given).</summary>
        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (options == null || string.IsNullOrEmpty(options.Name) || options.Name.Contains("\t"))
                throw new Autodesk.Revit.Exceptions.ArgumentException("Invalid parameter name.");
            if (options.Type == null || options.Type.TypeId == "")
                throw new Autodesk.Revit.Exceptions.ArgumentException("Invalid data type.");
            if (get_Item(options.Name) != null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("A definition with this name already exists in the group.");
            var guid = options.GUID == Guid.Empty ? Guid.NewGuid() : options.GUID;
            foreach (var g in m_group.OwnerFile.Groups)
                if (g.Definitions.m_defs.OfType<ExternalDefinition>().Any(x => x.GUID == guid))
                    throw new Autodesk.Revit.Exceptions.ArgumentException("A definition with this GUID already exists in the file.");
            var d = new ExternalDefinition(m_group, options.Name, options.Type, guid)
            {
                Visible = options.Visible, UserModifiable = options.UserModifiable, Description = options.Description ?? "", HideWhenNoValue = options.HideWhenNoValue,
            };
            m_defs.Add(d);
            m_group.OwnerFile.Write();
            return d;
        }
        public IEnumerator<Definition> GetEnumerator() => m_defs.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // ---- bindings ----
    public abstract class Binding
    {
        internal abstract Binding Copy();
    }
    public abstract class ElementBinding : Binding
    {
        protected ElementBinding() { Categories = new CategorySet(); }
        protected ElementBinding(CategorySet categories) { Categories = categories ?? new CategorySet(); }
        public CategorySet Categories { get; set; }
    }
    public class InstanceBinding : ElementBinding
    {
        public InstanceBinding(CategorySet categorySet) : base(categorySet) { }
        internal override Binding Copy() => new InstanceBinding(Categories.Copy());
    }
    public class TypeBinding : ElementBinding
    {
        public TypeBinding(CategorySet categorySet) : base(categorySet) { }
        internal override Binding Copy() => new TypeBinding(Categories.Copy());
    }

    public class CategorySet : IEnumerable<Category>
    {
        private readonly List<Category> m_list = new List<Category>();
        public bool Insert(Category c) { if (c == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("category"); if (Contains(c)) return false; m_list.Add(c); return true; }
        public bool Contains(Category c) => c != null && m_list.Any(x => x.Id == c.Id);
        internal CategorySet Copy() { var s = new CategorySet(); s.m_list.AddRange(m_list); return s; }
        public IEnumerator<Category> GetEnumerator() => m_list.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Parameter bindings of a document. get_Item hands out a copy of the binding: changing its categories
    /// takes effect only through ReInsert. Bound parameters appear on the elements of the bound categories.
    /// </summary>
    public class BindingMap : IEnumerable<Binding>
    {
        internal class Entry
        {
            public Definition Definition;   // as inserted (ExternalDefinition or InternalDefinition)
            public InternalDefinition Key;  // the document's own definition of the bound parameter
            public Binding Binding;         // private copy
            public ForgeTypeId Group;
        }
        private readonly Document m_doc;
        private readonly List<Entry> m_entries = new List<Entry>();
        private readonly Dictionary<string, ElementId> m_ids = new Dictionary<string, ElementId>();
        internal BindingMap(Document doc) { m_doc = doc; }
        internal IEnumerable<Entry> Entries => m_entries;

        private static bool Same(Definition a, Definition b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is ExternalDefinition ea && b is ExternalDefinition eb) return ea.GUID == eb.GUID;
            return false;
        }
        private Entry Find(Definition def) => def == null ? null : m_entries.FirstOrDefault(e => Same(e.Definition, def) || ReferenceEquals(e.Key, def));

        public bool Contains(Definition key) => Find(key) != null;
        public Binding get_Item(Definition key) => Find(key)?.Binding.Copy();
        [System.Runtime.CompilerServices.IndexerName("Indexer")]
        public Binding this[Definition key] => get_Item(key);

        public bool Insert(Definition key, Binding item) => Insert(key, item, GroupTypeId.Data);
        public bool Insert(Definition key, Binding item, ForgeTypeId parameterGroup)
        {
            Check(key, item);
            if (Find(key) != null) return false;
            m_doc.Modify(null);
            var idKey = key is ExternalDefinition ed ? ed.GUID.ToString() : key.Name;
            if (!m_ids.TryGetValue(idKey, out var id)) { id = key.m_id ?? new ElementId(m_doc.NextId()); m_ids[idKey] = id; }
            if (key is ExternalDefinition) key.m_id = id;
            var k = new InternalDefinition(key.Name, BuiltInParameter.INVALID, key.GetDataType()) { m_groupTypeId = parameterGroup ?? GroupTypeId.Data };
            k.m_id = id;
            var entry = new Entry { Definition = key, Key = k, Binding = item.Copy(), Group = parameterGroup };
            m_entries.Add(entry);
            m_doc.Modify(() => m_entries.Remove(entry));
            return true;
        }
        public bool ReInsert(Definition key, Binding item, ForgeTypeId parameterGroup)
        {
            Check(key, item);
            var e = Find(key);
            if (e == null) return Insert(key, item, parameterGroup ?? GroupTypeId.Data);
            m_doc.Modify(null);
            var oldB = e.Binding; var oldG = e.Group;
            e.Binding = item.Copy();
            if (parameterGroup != null) { e.Group = parameterGroup; e.Key.m_groupTypeId = parameterGroup; }
            m_doc.Modify(() => { e.Binding = oldB; e.Group = oldG; });
            return true;
        }
        private void Check(Definition key, Binding item)
        {
            if (key == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("key");
            if (!(item is ElementBinding eb)) throw new Autodesk.Revit.Exceptions.ArgumentNullException("item");
            foreach (var c in eb.Categories)
                if (!c.AllowsBoundParameters) throw new Autodesk.Revit.Exceptions.ArgumentException("The category " + c.Name + " does not allow bound parameters.");
        }

        public DefinitionBindingMapIterator ForwardIterator() => new DefinitionBindingMapIterator(m_entries.ToList());
        public IEnumerator<Binding> GetEnumerator() => m_entries.Select(e => e.Binding.Copy()).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DefinitionBindingMapIterator
    {
        private readonly List<BindingMap.Entry> m_items; private int m_pos = -1;
        internal DefinitionBindingMapIterator(List<BindingMap.Entry> items) { m_items = items; }
        public bool MoveNext() => ++m_pos < m_items.Count;
        /// <summary>The bound definition as the document holds it (an InternalDefinition).</summary>
        public Definition Key => m_items[m_pos].Key;
    }
}
