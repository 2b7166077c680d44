// Stand-in of the CAD host's API (Autodesk.Revit.DB collectors, filters and updaters): a plain
// replacement written from the add-in's calls. See README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>Finds the elements of a document, or of those visible in a view.</summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> elements;

        /// <summary>
        /// This stub lets a collector be enumerated with no filter applied, whereas Revit throws
        /// InvalidOperationException when a collector without any filter is iterated.
        /// </summary>
        public FilteredElementCollector(Document document)
        {
            elements = document.AllElements.ToList();
        }

        public FilteredElementCollector(Document document, ElementId viewId)
        {
            var view = document.GetElement(viewId) as View
                ?? throw new Exceptions.ArgumentException("viewId is not a view.");
            // For a view that is not a schedule, the stub takes every element that has a category
            // and is neither a type nor a view, without checking what the view shows. Revit
            // instead collects only the elements visible in that view.
            elements = view is ViewSchedule schedule
                ? schedule.GetListedElements().ToList()
                : document.AllElements.Where(e => !(e is ElementType) && !(e is View) && e.Category != null).ToList();
        }

        public FilteredElementCollector OfClass(Type type)
        {
            elements = elements.Where(type.IsInstanceOfType);
            return this;
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            elements = elements.Where(e => e.Category?.Id.IntegerValue == (int)category);
            return this;
        }

        public FilteredElementCollector WhereElementIsNotElementType()
        {
            elements = elements.Where(e => !(e is ElementType));
            return this;
        }

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            elements = elements.Where(filter.PassesFilter);
            return this;
        }

        public ICollection<ElementId> ToElementIds() => elements.Select(e => e.Id).ToList();
        public IEnumerator<Element> GetEnumerator() => elements.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Base of element filters.</summary>
    public abstract class ElementFilter
    {
        public abstract bool PassesFilter(Element element);
    }

    /// <summary>Passes elements of a class.</summary>
    public class ElementClassFilter : ElementFilter
    {
        private readonly Type type;

        public ElementClassFilter(Type type)
        {
            this.type = type;
        }

        public override bool PassesFilter(Element element) => type.IsInstanceOfType(element);
    }

    internal enum ChangeKinds
    {
        Any,
        Addition,
        Deletion,
        Parameter,
        Combined
    }

    /// <summary>A kind of change that triggers an updater.</summary>
    public class ChangeType
    {
        private readonly ChangeType[] parts;

        internal ChangeType(ChangeKinds kind, int parameterId = 0, params ChangeType[] parts)
        {
            Kind = kind;
            ParameterId = parameterId;
            this.parts = parts;
        }

        internal ChangeKinds Kind { get; }
        internal int ParameterId { get; }

        public static ChangeType ConcatenateChangeTypes(ChangeType first, ChangeType second) =>
            new ChangeType(ChangeKinds.Combined, 0, first, second);

        internal bool Matches(ChangeKinds kind, ISet<int> changedParameters)
        {
            switch (Kind)
            {
                case ChangeKinds.Any: return true;
                case ChangeKinds.Combined: return parts.Any(p => p.Matches(kind, changedParameters));
                case ChangeKinds.Parameter: return kind == ChangeKinds.Parameter && changedParameters.Contains(ParameterId);
                default: return Kind == kind;
            }
        }
    }

    /// <summary>Identifies an add-in.</summary>
    public class AddInId
    {
        /// <summary>
        /// The GUID is dropped in this stub, unlike Revit's AddInId, which keeps it for GetGUID.
        /// </summary>
        public AddInId(Guid value)
        {
        }
    }

    /// <summary>Identifies an updater.</summary>
    public class UpdaterId
    {
        public UpdaterId(AddInId addInId, Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }
        public override bool Equals(object obj) => obj is UpdaterId o && o.Guid == Guid;
        public override int GetHashCode() => Guid.GetHashCode();
    }

    /// <summary>Handed to an updater: the document and the elements that changed.</summary>
    public class UpdaterData
    {
        private readonly Document document;
        private readonly ICollection<ElementId> added, deleted, modified;

        internal UpdaterData(Document document, ICollection<ElementId> added, ICollection<ElementId> deleted, ICollection<ElementId> modified)
        {
            this.document = document;
            this.added = added;
            this.deleted = deleted;
            this.modified = modified;
        }

        public Document GetDocument() => document;
        public ICollection<ElementId> GetAddedElementIds() => added;
        public ICollection<ElementId> GetDeletedElementIds() => deleted;
        public ICollection<ElementId> GetModifiedElementIds() => modified;
    }

    /// <summary>Code that the host runs when a transaction changes elements that it watches.</summary>
    public interface IUpdater
    {
        void Execute(UpdaterData data);
        string GetAdditionalInformation();
        ChangePriority GetChangePriority();
        UpdaterId GetUpdaterId();
        string GetUpdaterName();
    }

    /// <summary>The registered updaters and their triggers.</summary>
    public static class UpdaterRegistry
    {
        private static readonly Dictionary<UpdaterId, IUpdater> updaters = new Dictionary<UpdaterId, IUpdater>();
        private static readonly List<(UpdaterId id, ElementFilter filter, ChangeType change)> triggers = new List<(UpdaterId, ElementFilter, ChangeType)>();

        public static void RegisterUpdater(IUpdater updater)
        {
            if (updaters.ContainsKey(updater.GetUpdaterId()))
                throw new Exceptions.ArgumentException("The updater is already registered.");
            updaters[updater.GetUpdaterId()] = updater;
        }

        public static void UnregisterUpdater(UpdaterId id)
        {
            updaters.Remove(id);
            triggers.RemoveAll(t => t.id.Equals(id));
        }

        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change)
        {
            if (!updaters.ContainsKey(id))
                throw new Exceptions.ArgumentException("The updater is not registered.");
            triggers.Add((id, filter, change));
        }

        internal static void Run(Document document, IList<ElementId> added, IList<ElementId> deleted, IDictionary<ElementId, HashSet<int>> modified)
        {
            // GetChangePriority is never called here, so updaters run in the dictionary's order.
            // Revit instead orders updaters by their change priority.
            foreach (var pair in updaters.ToList())
            {
                var mine = triggers.Where(t => t.id.Equals(pair.Key)).ToList();
                bool Triggered(Element e, ChangeKinds kind, ISet<int> parameters) =>
                    e != null && mine.Any(t => t.filter.PassesFilter(e) && t.change.Matches(kind, parameters));
                var none = new HashSet<int>();
                var a = added.Where(id => Triggered(document.GetElement(id), ChangeKinds.Addition, none)).ToList();
                var d = deleted.Where(id => mine.Any(t => t.change.Matches(ChangeKinds.Deletion, none))).ToList();
                var m = modified.Where(kv => Triggered(document.GetElement(kv.Key), ChangeKinds.Parameter, kv.Value)).Select(kv => kv.Key).ToList();
                if (a.Count + d.Count + m.Count > 0)
                    pair.Value.Execute(new UpdaterData(document, a, d, m));
            }
        }
    }
}
