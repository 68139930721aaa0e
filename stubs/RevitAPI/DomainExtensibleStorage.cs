// Stand-in for the Revit host (RevitAPI): written from this repository's callers; not Autodesk code.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    /// <summary>A finished schema; the registry is per process, as in the host.</summary>
    public class Schema
    {
        private static readonly List<Schema> sm_registry = new List<Schema>();
        internal readonly List<Field> m_fields = new List<Field>();

        internal Schema(Guid guid) { GUID = guid; }
        public Guid GUID { get; }
        public string SchemaName { get; internal set; } = "";
        public string VendorId { get; internal set; } = "";
        public Guid ApplicationGUID { get; internal set; }

        public static IList<Schema> ListSchemas() { lock (sm_registry) return sm_registry.ToList(); }
        public Field GetField(string fieldName) => m_fields.FirstOrDefault(f => f.FieldName == fieldName);

        internal static Schema Register(Schema s)
        {
            lock (sm_registry)
            {
                var old = sm_registry.FirstOrDefault(x => x.GUID == s.GUID);
                if (old != null) return old;
                sm_registry.Add(s);
                return s;
            }
        }
    }

    public class Field
    {
        internal Field(Schema schema, string name, Type valueType) { Schema = schema; FieldName = name; ValueType = valueType; }
        public Schema Schema { get; }
        public string FieldName { get; }
        public Type ValueType { get; }
    }

    public class FieldBuilder
    {
        internal FieldBuilder(string name, Type valueType) { Name = name; ValueType = valueType; }
        internal string Name { get; }
        internal Type ValueType { get; }
    }

    public class SchemaBuilder
    {
        private static readonly Type[] sm_simpleTypes =
        {
            typeof(bool), typeof(byte), typeof(short), typeof(int), typeof(float), typeof(double), typeof(string),
            typeof(Guid), typeof(ElementId), typeof(XYZ), typeof(UV), typeof(Entity)
        };
        private readonly Guid m_guid;
        private readonly List<FieldBuilder> m_fields = new List<FieldBuilder>();
        private string m_name = "";
        private string m_vendor = "";
        private Guid m_app;
        private bool m_finished;

        public SchemaBuilder(Guid guid) { m_guid = guid; }
        public SchemaBuilder SetApplicationGUID(Guid applicationGUID) { m_app = applicationGUID; return this; }
        public SchemaBuilder SetSchemaName(string schemaName)
        {
            if (string.IsNullOrEmpty(schemaName) || !char.IsLetter(schemaName[0]) || !schemaName.All(c => char.IsLetterOrDigit(c) || c == '_'))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The schema name is not valid.");
            m_name = schemaName; return this;
        }
        public SchemaBuilder SetVendorId(string vendorId) { m_vendor = vendorId ?? ""; return this; }
        /// <summary>
        /// This stub accepts double, float, XYZ and UV fields without any unit or spec, and Get and
        /// Set take no unit. Revit requires a spec on such fields before Finish and a unit when
        /// reading or writing them.
        /// </summary>
        public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
        {
            if (!sm_simpleTypes.Contains(fieldType))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The type is not a supported simple field type.");
            if (m_fields.Any(f => f.Name == fieldName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("A field with this name already exists.");
            var fb = new FieldBuilder(fieldName, fieldType);
            m_fields.Add(fb);
            return fb;
        }
        /// <summary>Registers the schema; a schema with the same GUID that is already registered is returned instead.</summary>
        public Schema Finish()
        {
            if (m_finished) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The builder has already finished.");
            m_finished = true;
            var s = new Schema(m_guid) { SchemaName = m_name, VendorId = m_vendor, ApplicationGUID = m_app };
            foreach (var fb in m_fields) s.m_fields.Add(new Field(s, fb.Name, fb.ValueType));
            return Schema.Register(s);
        }
    }

    /// <summary>Field values of one schema; an element keeps a copy (see Element.SetEntity).</summary>
    public class Entity
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        public Entity() { }
        public Entity(Schema schema)
        {
            Schema = schema ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("schema");
        }

        public Schema Schema { get; private set; }
        public bool IsValid() => Schema != null;

        private Field FieldOf(string name)
        {
            if (Schema == null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The entity is not valid.");
            return Schema.GetField(name) ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The schema has no field named " + name + ".");
        }

        public FieldType Get<FieldType>(string fieldName)
        {
            var f = FieldOf(fieldName);
            if (f.ValueType != typeof(FieldType)) throw new Autodesk.Revit.Exceptions.ArgumentException("The type does not match the field's type.");
            if (m_values.TryGetValue(fieldName, out var v)) return (FieldType)v;
            if (typeof(FieldType) == typeof(string)) return (FieldType)(object)"";
            if (typeof(FieldType) == typeof(ElementId)) return (FieldType)(object)ElementId.InvalidElementId;
            return default(FieldType);
        }

        public void Set<FieldType>(string fieldName, FieldType value)
        {
            var f = FieldOf(fieldName);
            if (f.ValueType != typeof(FieldType)) throw new Autodesk.Revit.Exceptions.ArgumentException("The type does not match the field's type.");
            if (value == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("value");
            m_values[fieldName] = value;
        }

        internal Entity Copy()
        {
            var e = new Entity { Schema = Schema };
            foreach (var kv in m_values) e.m_values[kv.Key] = kv.Value;
            return e;
        }
    }
}

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        private readonly Dictionary<Guid, Entity> m_entities = new Dictionary<Guid, Entity>();

        /// <summary>A copy of the stored entity of that schema, or an invalid entity.</summary>
        public Entity GetEntity(Schema schema)
        {
            if (schema == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("schema");
            return m_entities.TryGetValue(schema.GUID, out var e) ? e.Copy() : new Entity();
        }

        public void SetEntity(Entity entity)
        {
            if (entity == null || !entity.IsValid()) throw new Autodesk.Revit.Exceptions.ArgumentException("The entity is not valid.");
            var key = entity.Schema.GUID;
            m_entities.TryGetValue(key, out var old);
            Modify(() => { if (old == null) m_entities.Remove(key); else m_entities[key] = old; });
            m_entities[key] = entity.Copy();
        }

        public bool DeleteEntity(Schema schema)
        {
            if (schema == null) throw new Autodesk.Revit.Exceptions.ArgumentNullException("schema");
            if (!m_entities.TryGetValue(schema.GUID, out var old)) return false;
            Modify(() => m_entities[schema.GUID] = old);
            m_entities.Remove(schema.GUID);
            return true;
        }
    }
}
