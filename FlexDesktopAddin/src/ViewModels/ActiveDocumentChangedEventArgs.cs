/*
 * Carries the document being left, the document becoming active and whether changes to the current
 * one should be saved. All three are fixed at construction because the setters are private.
 */
using Autodesk.Revit.DB;
using System;

namespace Flex.Desktop.Addin.ViewModels
{
    public class ActiveDocumentChangedEventArgs : EventArgs
    {
        public ActiveDocumentChangedEventArgs(Document current, Document next, bool saveChanges)
        {
            this.CurrentDocument = current;
            this.NextDocument = next;
            this.SaveChanges = saveChanges;
        }

        public Document CurrentDocument { get; private set; }
        public Document NextDocument { get; private set; }
        public bool SaveChanges { get; private set; }

    }
}
