// Stand-in for the CAD host's API (RevitAPI.dll): extensible storage — schemas with fields, entities holding values per element.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public, Vendor, Application }

    public class SchemaBuilder
    {
        private readonly Guid m_guid;
        private readonly List<string> m_fields = new List<string>();
        public SchemaBuilder(Guid guid) { m_guid = guid; }
        public SchemaBuilder SetSchemaName(string name) => this;
        public SchemaBuilder SetReadAccessLevel(AccessLevel l) => this;
        public SchemaBuilder SetWriteAccessLevel(AccessLevel l) => this;
        public void AddSimpleField(string name, Type type) => m_fields.Add(name);
        /// <summary>Registers the schema in the session; a second build of the same GUID throws, as the host does.</summary>
        public Schema Finish()
        {
            if (Schema.Lookup(m_guid) != null) throw new Autodesk.Revit.Exceptions.ArgumentException("A schema with this GUID already exists.");
            var s = new Schema(m_guid);
            s.m_fields.AddRange(m_fields);
            lock (Schema.s_all) Schema.s_all[m_guid] = s;
            return s;
        }
    }

    public class Schema
    {
        internal static readonly Dictionary<Guid, Schema> s_all = new Dictionary<Guid, Schema>();
        internal readonly List<string> m_fields = new List<string>();
        internal Schema(Guid g) { GUID = g; }
        internal Guid GUID { get; }
        public static Schema Lookup(Guid guid) { lock (s_all) return s_all.TryGetValue(guid, out var s) ? s : null; }
        /// <summary>The field's name when the schema has that field, else null.</summary>
        internal string GetField(string name) => m_fields.FirstOrDefault(f => f == name);
    }

    /// <summary>Field values of one schema; an element keeps a copy made by SetEntity.</summary>
    public class Entity
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
        internal Entity() { }
        public Entity(Schema schema) { Schema = schema; }
        internal Entity(Entity other) { Schema = other.Schema; foreach (var kv in other.m_values) m_values[kv.Key] = kv.Value; }
        internal Schema Schema { get; }
        public bool IsValid() => Schema != null;
        public T Get<T>(string field)
        {
            var name = Schema?.GetField(field);
            return name != null && m_values.TryGetValue(name, out var v) ? (T)v : default(T);
        }
        public void Set<T>(string field, T value)
        {
            var name = Schema?.GetField(field);
            if (name == null) throw new Autodesk.Revit.Exceptions.ArgumentException("The field is not in the entity's schema.");
            m_values[name] = value;
        }
    }
}
