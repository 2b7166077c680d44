// Stand-in of the IFC toolkit's core (Xbim.Common): an in-memory entity store with labels, written
// from the add-in's calls. See README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Xbim.Common.Step21
{
    public enum XbimSchemaVersion { Ifc4, Ifc2X3 }
}

namespace Xbim.Common
{
    using Xbim.Common.Step21;

    /// <summary>An entity of a model, known by its label.</summary>
    public interface IPersistEntity
    {
        int EntityLabel { get; }
    }

    /// <summary>Base of the stand-in's entities.</summary>
    public abstract class PersistEntity : IPersistEntity
    {
        public int EntityLabel { get; internal set; }

        /// <summary>The store that holds the entity once it is made or read; a change then needs an open transaction.</summary>
        internal EntityCollection Store { get; set; }

        protected void Changing()
        {
            if (Store != null && !Store.InTransaction())
                throw new InvalidOperationException("A change needs an open transaction.");
        }
        public override string ToString() => $"#{EntityLabel}={GetType().Name.ToUpperInvariant()}";
    }

    /// <summary>A model: its entities and transactions.</summary>
    public interface IModel : IDisposable
    {
        IEntityCollection Instances { get; }
        XbimSchemaVersion SchemaVersion { get; }
        ITransaction BeginTransaction(string name);
    }

    /// <summary>An open transaction; edits made without a commit are undone when it is disposed.</summary>
    public interface ITransaction : IDisposable
    {
        void Commit();
    }

    /// <summary>The entities of a model.</summary>
    public interface IEntityCollection : IEnumerable<IPersistEntity>
    {
        IEnumerable<T> OfType<T>();
        T FirstOrDefault<T>(Func<T, bool> condition = null);
        T New<T>(Action<T> init = null) where T : IPersistEntity, new();
    }

    /// <summary>The stand-in's entity store.</summary>
    internal class EntityCollection : IEntityCollection
    {
        private readonly SortedDictionary<int, IPersistEntity> entities = new SortedDictionary<int, IPersistEntity>();
        private int nextLabel = 1;

        /// <summary>Called for every new entity, e.g. to give it the model's owner history.</summary>
        public Action<IPersistEntity> EntityNew { get; set; }

        /// <summary>Called before a change, while a transaction is open.</summary>
        public Func<bool> InTransaction { get; set; } = () => true;

        public IPersistEntity this[int label] => entities.TryGetValue(label, out var e) ? e : null;
        public IEnumerable<T> OfType<T>() => entities.Values.OfType<T>();
        public T FirstOrDefault<T>(Func<T, bool> condition = null) => OfType<T>().FirstOrDefault(condition ?? (_ => true));

        public T New<T>(Action<T> init = null) where T : IPersistEntity, new()
        {
            if (!InTransaction())
                throw new InvalidOperationException("A new entity needs an open transaction.");
            var entity = new T();
            Add(entity, nextLabel);
            ((PersistEntity)(IPersistEntity)entity).Store = this;
            EntityNew?.Invoke(entity);
            init?.Invoke(entity);
            return entity;
        }

        /// <summary>Adds an entity under a label (as read from a file).</summary>
        public void Add(IPersistEntity entity, int label)
        {
            var e = (PersistEntity)entity;
            e.EntityLabel = label;
            entities[label] = entity;
            nextLabel = Math.Max(nextLabel, label + 1);
        }

        public bool Remove(IPersistEntity entity) => entities.Remove(entity.EntityLabel);
        public IEnumerator<IPersistEntity> GetEnumerator() => entities.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
