/*
 * Carries the id of the sheet just exported and the id of the sheet to export next, both fixed at
 * construction.
 */
using System;

namespace Flex.Desktop.Addin.ViewModels
{
    public class SheetExportedEventArgs : EventArgs
    {
        public SheetExportedEventArgs(string exportedSheetId, string nextSheetId)
        {
            this.ExportedSheetId = exportedSheetId;
            this.NextSheetId = nextSheetId;
        }

        public string ExportedSheetId { get; private set; }
        public string NextSheetId { get; private set; }
    }
}
