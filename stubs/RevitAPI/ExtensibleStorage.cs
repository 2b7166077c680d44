// Stand-in of the CAD host's API (Autodesk.Revit.DB.ExtensibleStorage): schemas and entities kept
// on elements in memory, written from the add-in's calls. See README.md.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    /// <summary>A named field of a schema.</summary>
    public class Field
    {
        internal Field(string name, Type valueType)
        {
            FieldName = name;
            ValueType = valueType;
        }

        public string FieldName { get; }
        public Type ValueType { get; }
    }

    /// <summary>A registered layout of data that elements can carry.</summary>
    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> registry = new Dictionary<Guid, Schema>();
        internal readonly List<Field> fields = new List<Field>();

        internal Schema(Guid guid)
        {
            GUID = guid;
        }

        public Guid GUID { get; }
        public static Schema Lookup(Guid guid) => registry.TryGetValue(guid, out var s) ? s : null;
        public Field GetField(string name) => fields.FirstOrDefault(f => f.FieldName == name);

        internal static Schema Register(Schema schema)
        {
            if (registry.ContainsKey(schema.GUID))
                throw new Exceptions.ArgumentException("A schema with this GUID already exists.");
            return registry[schema.GUID] = schema;
        }
    }

    /// <summary>Builds a schema.</summary>
    public class SchemaBuilder
    {
        private readonly Guid guid;
        private readonly List<(string name, Type type)> fields = new List<(string, Type)>();

        public SchemaBuilder(Guid guid)
        {
            this.guid = guid;
        }

        /// <summary>
        /// In this stub these four setters ignore their arguments and only return the builder,
        /// unlike Revit, which keeps the schema name, vendor id and read and write access levels on
        /// the finished schema and enforces the access levels when entities are read or written.
        /// </summary>
        public SchemaBuilder SetSchemaName(string schemaName) => this;
        public SchemaBuilder SetReadAccessLevel(AccessLevel level) => this;
        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) => this;
        public SchemaBuilder SetVendorId(string vendorId) => this;
        public FieldBuilder AddSimpleField(string fieldName, Type type) => Add(fieldName, type);
        public FieldBuilder AddArrayField(string fieldName, Type type) => Add(fieldName, typeof(IList<>).MakeGenericType(type));

        private FieldBuilder Add(string fieldName, Type type)
        {
            fields.Add((fieldName, type));
            return new FieldBuilder();
        }

        public Schema Finish()
        {
            var schema = new Schema(guid);
            schema.fields.AddRange(fields.Select(f => new Field(f.name, f.type)));
            return Schema.Register(schema);
        }
    }

    /// <summary>Returned when a field is added.</summary>
    public class FieldBuilder
    {
    }

    public enum AccessLevel { Public, Vendor }

    /// <summary>The data of one schema on one element.</summary>
    public class Entity
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Entity() { }

        public Entity(Schema schema)
        {
            Schema = schema;
        }

        public Schema Schema { get; }
        public bool IsValid() => Schema != null;

        public T Get<T>(string fieldName) => Get<T>(Schema.GetField(fieldName));

        private T Get<T>(Field field)
        {
            if (field == null)
                throw new Exceptions.ArgumentException("The field does not exist in the schema.");
            if (values.TryGetValue(field.FieldName, out var v))
                return v is IList<string> list ? (T)(object)list.ToList() : (T)v;
            if (typeof(T) == typeof(IList<string>))
                return (T)(object)new List<string>();
            return default;
        }

        public void Set<T>(Field field, T value)
        {
            if (field == null)
                throw new Exceptions.ArgumentException("The field does not exist in the schema.");
            if (!field.ValueType.IsAssignableFrom(typeof(T)) && field.ValueType != typeof(T))
                throw new Exceptions.ArgumentException("The value type does not match the field.");
            values[field.FieldName] = value is IList<string> list ? list.ToList() : (object)value;
        }

        internal Entity Copy()
        {
            var copy = new Entity(Schema);
            foreach (var kv in values)
                copy.values[kv.Key] = kv.Value is List<string> l ? l.ToList() : kv.Value;
            return copy;
        }
    }
}
