// Stand-in of the CAD host's API (application, events, attributes and exceptions): a plain
// replacement written from the add-in's calls. See README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>The host application: its open documents and application-wide events.</summary>
    public class Application
    {
        private static readonly Dictionary<string, Document> saved = new Dictionary<string, Document>();

        public List<Document> Documents { get; } = new List<Document>();

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;

        internal void RaiseDocumentChanged(DocumentChangedEventArgs args) => DocumentChanged?.Invoke(this, args);

        /// <summary>Opens a document: raises DocumentOpened, as the host does.</summary>
        public void Open(Document document)
        {
            if (!Documents.Contains(document))
                Documents.Add(document);
            DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document));
        }

        /// <summary>Writes a document's file: a stand-in's key that OpenDocumentFile reads back.</summary>
        public static void SaveAs(Document document, string path)
        {
            var key = Guid.NewGuid().ToString();
            saved[key] = document;
            document.PathName = path;
            File.WriteAllText(path, key);
        }

        public Document OpenDocumentFile(string path)
        {
            if (!File.Exists(path) || !saved.TryGetValue(File.ReadAllText(path).Trim(), out var document))
                throw new Exceptions.FileNotFoundException("The file cannot be opened: " + path);
            if (!Documents.Contains(document))
                Documents.Add(document);
            return document;
        }

        public Document OpenIFCDocument(string path) => OpenDocumentFile(path);
    }
}

namespace Autodesk.Revit.DB.Events
{
    /// <summary>Raised when a transaction, an undo or a redo changes a document.</summary>
    public class DocumentChangedEventArgs : EventArgs
    {
        private readonly IList<string> names;
        private readonly ICollection<ElementId> added, deleted, modified;

        public DocumentChangedEventArgs(Document document, IList<string> names, ICollection<ElementId> added, ICollection<ElementId> deleted, ICollection<ElementId> modified, UndoOperation operation)
        {
            Document = document;
            this.names = names;
            this.added = added;
            this.deleted = deleted;
            this.modified = modified;
            Operation = operation;
        }

        public Document Document { get; }
        public UndoOperation Operation { get; }
        public Document GetDocument() => Document;
        public IList<string> GetTransactionNames() => names.ToList();
        public ICollection<ElementId> GetAddedElementIds() => added;
        public ICollection<ElementId> GetDeletedElementIds() => deleted;
        public ICollection<ElementId> GetModifiedElementIds() => modified;
    }

    /// <summary>Raised after a document is opened.</summary>
    public class DocumentOpenedEventArgs : EventArgs
    {
        public DocumentOpenedEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }

    /// <summary>Raised before a document closes.</summary>
    public class DocumentClosingEventArgs : EventArgs
    {
        public DocumentClosingEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Automatic, Manual, ReadOnly }
    public enum RegenerationOption { Automatic, Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
            Mode = mode;
        }

        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option)
        {
            Option = option;
        }

        public RegenerationOption Option { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    /// <summary>Base of the host's exceptions.</summary>
    public class ApplicationException : System.Exception
    {
        public ApplicationException(string message) : base(message) { }
    }

    public class ArgumentException : ApplicationException
    {
        public ArgumentException(string message) : base(message) { }
    }

    public class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }

    public class ModificationOutsideTransactionException : InvalidOperationException
    {
        public ModificationOutsideTransactionException(string message) : base(message) { }
    }

    public class FileNotFoundException : ApplicationException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    public class InternalException : ApplicationException
    {
        public InternalException(string message) : base(message) { }
    }
}
