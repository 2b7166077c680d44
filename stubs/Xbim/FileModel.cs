// Stand-in of the IFC toolkit's file model (Xbim.IO.FileModel): reads a plain STEP text of the
// stand-in's own entities and saves edits back to the file it opened. See README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xbim.Common;
using Xbim.Common.Step21;
using Xbim.Ifc4.Interfaces;

namespace Xbim.IO.FileModel
{
    /// <summary>A model read from, and saved back to, one STEP file.</summary>
    public class FileModel : IModel
    {
        private readonly EntityCollection instances;
        private int openTransactions;

        /// <summary>Opens the file, or starts an empty model when it does not exist.</summary>
        public FileModel(string path)
        {
            FileName = path;
            instances = new EntityCollection { InTransaction = () => openTransactions > 0 };
            if (File.Exists(path))
                StepText.Read(File.ReadAllText(path), instances);
        }

        public string FileName { get; }
        public IEntityCollection Instances => instances;
        /// <summary>
        /// The schema is always IFC4 here, even for a file that names another; xbim models report
        /// the schema read from the file header.
        /// </summary>
        public XbimSchemaVersion SchemaVersion => XbimSchemaVersion.Ifc4;

        /// <summary>Given to every new IfcRoot entity when set.</summary>
        public IIfcOwnerHistory OwnerHistoryAddObject
        {
            set => instances.EntityNew = e => { if (e is IIfcRoot r && r.OwnerHistory == null) r.OwnerHistory = value; };
        }

        public ITransaction BeginTransaction(string name) => new FileTransaction(this);

        /// <summary>Keeps the entities in memory while it is open (they always are, here).</summary>
        public IDisposable BeginEntityCaching() => new EntityCache();

        private class EntityCache : IDisposable
        {
            public void Dispose() { }
        }

        /// <summary>Writes the model to its file.</summary>
        public void Save() => File.WriteAllText(FileName, StepText.Write(instances));

        public void Dispose() { }

        private class FileTransaction : ITransaction
        {
            private readonly FileModel model;
            private readonly string before;
            private bool done;

            public FileTransaction(FileModel model)
            {
                this.model = model;
                before = StepText.Write(model.instances);
                model.openTransactions++;
            }

            public void Commit()
            {
                done = true;
                model.openTransactions--;
                // Each commit writes the whole file in this stub; in xbim a commit only ends the
                // transaction in memory, and the file changes only when the model is saved.
                model.Save();
            }

            public void Dispose()
            {
                if (done)
                    return;
                done = true;
                model.openTransactions--;
                // Not committed: the entities are read back as they were when it began.
                foreach (var e in model.instances.ToList())
                    model.instances.Remove(e);
                // A rollback builds new entity objects from the saved text, so objects held from
                // before the transaction no longer belong to the model; xbim rolls back the
                // changes on the same objects.
                StepText.Read(before, model.instances);
            }
        }
    }

    /// <summary>Helpers for models saved by the stand-in.</summary>
    public static class FileModelUtils
    {
        /// <summary>Creates the owner history that every entity added from now on is given.</summary>
        public static IIfcOwnerHistory SetUpOwnerHistory(FileModel model)
        {
            var history = model.Instances.FirstOrDefault<IIfcOwnerHistory>();
            if (history == null)
            {
                using (var txn = model.BeginTransaction("Owner history"))
                {
                    history = model.Instances.New<Xbim.Ifc4.UtilityResource.IfcOwnerHistory>();
                    txn.Commit();
                }
            }
            model.OwnerHistoryAddObject = history;
            return history;
        }
    }

    /// <summary>Writes and reads entities as STEP lines: #label=TYPE(attribute,...);</summary>
    internal static class StepText
    {
        private static readonly Dictionary<string, Type> types = typeof(PersistEntity).Assembly.GetTypes()
            .Where(t => typeof(PersistEntity).IsAssignableFrom(t) && !t.IsAbstract)
            .ToDictionary(t => t.Name.ToUpperInvariant());

        private static readonly Dictionary<string, Type> valueTypes = typeof(PersistEntity).Assembly.GetTypes()
            .Where(t => t.IsValueType && typeof(IIfcValue).IsAssignableFrom(t))
            .ToDictionary(t => t.Name.ToUpperInvariant());

        /// <summary>The attributes in order: base class first, then declaration order.</summary>
        private static List<PropertyInfo> Attributes(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != typeof(PersistEntity); t = t.BaseType)
                chain.Insert(0, t);
            return chain.SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                .OrderBy(p => p.MetadataToken)).ToList();
        }

        public static string Write(EntityCollection instances)
        {
            // The header holds only FILE_SCHEMA, whereas ISO 10303-21 also requires
            // FILE_DESCRIPTION and FILE_NAME, which xbim writes.
            var sb = new StringBuilder("ISO-10303-21;\nHEADER;\nFILE_SCHEMA(('IFC4'));\nENDSEC;\nDATA;\n");
            foreach (var e in instances)
                sb.Append('#').Append(e.EntityLabel).Append('=').Append(e.GetType().Name.ToUpperInvariant()).Append('(')
                  .Append(string.Join(",", Attributes(e.GetType()).Select(p => Value(p.GetValue(e), p.PropertyType)))).Append(");\n");
            return sb.Append("ENDSEC;\nEND-ISO-10303-21;\n").ToString();
        }

        /// <summary>A value; a measure is written with its type only where the attribute does not fix it.</summary>
        private static string Value(object v, Type declared)
        {
            switch (v)
            {
                case null: return "$";
                case IPersistEntity e: return "#" + e.EntityLabel;
                case string s: return "'" + s.Replace("'", "''") + "'";
                case Enum en: return "." + en + ".";
                case bool b: return b ? ".T." : ".F.";
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case long l: return l.ToString(CultureInfo.InvariantCulture);
                case int i: return i.ToString(CultureInfo.InvariantCulture);
                case IIfcValue m:
                    var inner = Value(m.Value, typeof(object));
                    return declared.IsInterface ? m.GetType().Name.ToUpperInvariant() + "(" + inner + ")" : inner;
                case IEnumerable list:
                    var item = declared.IsGenericType ? declared.GetGenericArguments()[0] : typeof(object);
                    return "(" + string.Join(",", list.Cast<object>().Select(x => Value(x, item))) + ")";
                default: return Value(v.ToString(), declared);
            }
        }

        public static void Read(string text, EntityCollection instances)
        {
            var pending = new List<(PersistEntity entity, List<object> args)>();
            // Each entity must sit whole on one line starting with '#'; a STEP file as xbim reads
            // it may break an entity across lines.
            foreach (var line in text.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("#")))
            {
                int eq = line.IndexOf('='), open = line.IndexOf('(');
                var entity = (PersistEntity)Activator.CreateInstance(types[line.Substring(eq + 1, open - eq - 1)]);
                int pos = open;
                var args = (List<object>)Parse(line, ref pos);
                instances.Add(entity, int.Parse(line.Substring(1, eq - 1)));
                pending.Add((entity, args));
            }
            // Entities may refer to later ones, so references are set once all exist.
            foreach (var (entity, args) in pending)
            {
                var attributes = Attributes(entity.GetType());
                for (int i = 0; i < attributes.Count && i < args.Count; i++)
                {
                    var p = attributes[i];
                    if (p.CanWrite)
                        p.SetValue(entity, Convert(args[i], p.PropertyType, instances));
                    else if (p.GetValue(entity) is IList list && args[i] is List<object> items)
                    {
                        var itemType = p.PropertyType.GetGenericArguments()[0];
                        foreach (var item in items)
                            list.Add(Convert(item, itemType, instances));
                    }
                }
                entity.Store = instances;
            }
        }

        private sealed class Reference
        {
            public int Label;
        }

        private sealed class Typed
        {
            public string Name;
            public object Value;
        }

        private sealed class EnumValue
        {
            public string Name;
        }

        private static object Convert(object raw, Type type, EntityCollection instances)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            switch (raw)
            {
                case null: return null;
                case Reference r: return instances[r.Label];
                case Typed t:
                    var vt = valueTypes[t.Name];
                    return Activator.CreateInstance(vt, Convert(t.Value, vt.GetConstructors()[0].GetParameters()[0].ParameterType, instances));
                case EnumValue e:
                    return target == typeof(bool) ? (object)(e.Name == "T") : Enum.Parse(target, e.Name);
                case string s:
                    return target == typeof(string) ? s : Activator.CreateInstance(target, s);
                case double d:
                    if (target == typeof(double)) return d;
                    if (target == typeof(long)) return (long)d;
                    if (target == typeof(int)) return (int)d;
                    var ctor = target.GetConstructors().First();
                    var arg = ctor.GetParameters()[0].ParameterType == typeof(long) ? (object)(long)d : d;
                    return ctor.Invoke(new[] { arg });
                default: return raw;
            }
        }

        private static object Parse(string s, ref int pos)
        {
            char c = s[pos];
            if (c == '(')
            {
                var list = new List<object>();
                pos++;
                while (s[pos] != ')')
                {
                    list.Add(Parse(s, ref pos));
                    if (s[pos] == ',')
                        pos++;
                }
                pos++;
                return list;
            }
            if (c == '$')
            {
                pos++;
                return null;
            }
            if (c == '#')
            {
                int start = ++pos;
                while (char.IsDigit(s[pos])) pos++;
                return new Reference { Label = int.Parse(s.Substring(start, pos - start)) };
            }
            if (c == '\'')
            {
                var sb = new StringBuilder();
                pos++;
                while (true)
                {
                    if (s[pos] == '\'')
                    {
                        if (s[pos + 1] == '\'') { sb.Append('\''); pos += 2; continue; }
                        pos++;
                        return sb.ToString();
                    }
                    sb.Append(s[pos++]);
                }
            }
            if (c == '.')
            {
                int end = s.IndexOf('.', pos + 1);
                var name = s.Substring(pos + 1, end - pos - 1);
                pos = end + 1;
                return new EnumValue { Name = name };
            }
            if (char.IsLetter(c))
            {
                int start = pos;
                while (char.IsLetterOrDigit(s[pos]) || s[pos] == '_') pos++;
                var name = s.Substring(start, pos - start);
                pos++; // (
                var value = Parse(s, ref pos);
                pos++; // )
                return new Typed { Name = name, Value = value };
            }
            int numStart = pos;
            while ("+-.0123456789eE".IndexOf(s[pos]) >= 0) pos++;
            return double.Parse(s.Substring(numStart, pos - numStart), CultureInfo.InvariantCulture);
        }
    }
}
