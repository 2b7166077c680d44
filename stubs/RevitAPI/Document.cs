// Stand-in of the CAD host's API (Autodesk.Revit.DB documents and transactions): a plain
// replacement written from the add-in's calls, keeping a document in memory. See README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.DB
{
    /// <summary>An open model: its elements, units, transactions and events.</summary>
    public partial class Document
    {
        private readonly Dictionary<ElementId, Element> elements = new Dictionary<ElementId, Element>();
        private int nextId = 100000;
        private List<Action> undoLog;
        private readonly HashSet<ElementId> added = new HashSet<ElementId>();
        private readonly Dictionary<ElementId, Element> deleted = new Dictionary<ElementId, Element>();
        private readonly Dictionary<ElementId, HashSet<int>> modified = new Dictionary<ElementId, HashSet<int>>();
        private Units units = new Units(UnitSystem.Metric);
        private readonly Guid episode = Guid.NewGuid();

        public Document(ApplicationServices.Application application, string title)
        {
            Application = application;
            Title = title;
            PathName = "";
            AddElement(new ProjectInfo { Name = title });
            AddElement(new SiteLocation { PlaceName = "" });
            ActiveProjectLocation = AddElement(new ProjectLocation { Name = "Internal" });
        }

        public ApplicationServices.Application Application { get; }
        public string Title { get; set; }
        public string PathName { get; set; }
        public bool IsFamilyDocument { get; set; }
        public bool IsModifiable => undoLog != null;
        public ProjectInfo ProjectInformation => elements.Values.OfType<ProjectInfo>().First();
        public SiteLocation SiteLocation => elements.Values.OfType<SiteLocation>().First();
        public ProjectLocation ActiveProjectLocation { get; }
        public View ActiveView { get; set; }

        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        public Units GetUnits() => units;
        public void SetUnits(Units newUnits) => units = newUnits;

        public Element GetElement(ElementId id) => id != null && elements.TryGetValue(id, out var e) ? e : null;
        public Element GetElement(string uniqueId) => elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId);
        internal IEnumerable<Element> AllElements => elements.Values;

        /// <summary>Adds an element (the host's side of creation): inside a transaction it can be undone.</summary>
        public T AddElement<T>(T element) where T : Element
        {
            element.Document = this;
            element.Id = new ElementId(nextId++);
            element.UniqueId = $"{episode}-{element.Id.IntegerValue:x8}";
            elements[element.Id] = element;
            if (undoLog != null)
            {
                undoLog.Add(() => { elements.Remove(element.Id); added.Remove(element.Id); });
                added.Add(element.Id);
            }
            return element;
        }

        public ICollection<ElementId> Delete(ElementId id)
        {
            if (!elements.TryGetValue(id, out var element))
                throw new Exceptions.ArgumentException("The element does not exist in the document.");
            if (undoLog == null)
                throw new Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of a transaction.");
            elements.Remove(id);
            undoLog.Add(() => { elements[id] = element; deleted.Remove(id); });
            if (!added.Remove(id))
                deleted[id] = element;
            // Only the given id comes back and nothing that depends on the element goes with it,
            // unlike Revit, whose Delete also removes dependent elements and returns all of their
            // ids.
            return new List<ElementId> { id };
        }

        /// <summary>
        /// Only the event is raised here; saveModified is ignored and the document stays open and
        /// usable, unlike Revit, where Close closes the document and first saves it when
        /// saveModified is true.
        /// </summary>
        public void Close(bool saveModified = false)
        {
            DocumentClosing?.Invoke(this, new DocumentClosingEventArgs());
        }

        /// <summary>Keeps a way back for a change made inside the open transaction.</summary>
        internal void Record(Element element, Action undo)
        {
            if (element.Document != this || !elements.ContainsKey(element.Id))
                return;
            if (undoLog == null)
                throw new Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of a transaction.");
            undoLog.Add(undo);
        }

        internal void MarkModified(Element element, BuiltInParameter parameter)
        {
            if (undoLog == null || element.Document != this || added.Contains(element.Id))
                return;
            if (!modified.TryGetValue(element.Id, out var set))
                modified[element.Id] = set = new HashSet<int>();
            set.Add((int)parameter);
        }

        internal void Begin()
        {
            if (undoLog != null)
                throw new Exceptions.InvalidOperationException("A transaction is already open in this document.");
            undoLog = new List<Action>();
        }

        internal void End(bool commit, string name)
        {
            var log = undoLog;
            if (!commit)
            {
                for (int i = log.Count - 1; i >= 0; i--)
                    log[i]();
                undoLog = null;
                ClearChanges();
                return;
            }
            // Updaters run inside the closing transaction, so their own changes are kept with it.
            UpdaterRegistry.Run(this, added.ToList(), deleted.Keys.ToList(), modified.ToDictionary(k => k.Key, k => k.Value));
            var args = new DocumentChangedEventArgs(new[] { name }, UndoOperation.TransactionCommitted);
            undoLog = null;
            ClearChanges();
            Application?.RaiseDocumentChanged(args);
        }

        private void ClearChanges()
        {
            added.Clear();
            deleted.Clear();
            modified.Clear();
        }

        public override string ToString() => Title;
    }

    /// <summary>Groups changes to a document so that they are committed or rolled back together.</summary>
    public class Transaction : IDisposable
    {
        private readonly Document document;
        private string name;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private FailureHandlingOptions failureOptions = new FailureHandlingOptions();

        public Transaction(Document document, string name = null)
        {
            this.document = document;
            this.name = name;
        }

        public TransactionStatus Start()
        {
            if (string.IsNullOrEmpty(name))
                throw new Exceptions.ArgumentException("A transaction needs a name.");
            document.Begin();
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Start(string transactionName)
        {
            name = transactionName;
            return Start();
        }

        public TransactionStatus Commit()
        {
            CheckStarted();
            // Commit always reports Committed here, whereas in Revit failure handling during the
            // commit can roll the transaction back, and Commit then returns RolledBack.
            status = TransactionStatus.Committed;
            document.End(true, name);
            return status;
        }

        public TransactionStatus RollBack()
        {
            CheckStarted();
            status = TransactionStatus.RolledBack;
            document.End(false, name);
            return status;
        }

        public FailureHandlingOptions GetFailureHandlingOptions() => failureOptions;
        public void SetFailureHandlingOptions(FailureHandlingOptions options) => failureOptions = options;

        private void CheckStarted()
        {
            if (status != TransactionStatus.Started)
                throw new Exceptions.InvalidOperationException("The transaction has not been started.");
        }

        public void Dispose()
        {
            if (status == TransactionStatus.Started)
                RollBack();
        }
    }

    /// <summary>How a transaction treats failures.</summary>
    public class FailureHandlingOptions
    {
        /// <summary>
        /// The flag is ignored and nothing is stored, unlike Revit, where the options keep it for
        /// the transaction's rollback.
        /// </summary>
        public FailureHandlingOptions SetClearAfterRollback(bool clear) => this;
    }
}
