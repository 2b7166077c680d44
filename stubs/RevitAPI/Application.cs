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

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;

        internal void RaiseDocumentChanged(DocumentChangedEventArgs args) => DocumentChanged?.Invoke(this, args);

        /// <summary>Opens a document: raises DocumentOpened, as the host does.</summary>
        public void Open(Document document) => DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs());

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

        public DocumentChangedEventArgs(IList<string> names, UndoOperation operation)
        {
            this.names = names;
            Operation = operation;
        }

        public UndoOperation Operation { get; }
        public IList<string> GetTransactionNames() => names.ToList();
    }

    /// <summary>Raised after a document is opened.</summary>
    public class DocumentOpenedEventArgs : EventArgs
    {
    }

    /// <summary>Raised before a document closes.</summary>
    public class DocumentClosingEventArgs : EventArgs
    {
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual }
    public enum RegenerationOption { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option)
        {
        }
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
