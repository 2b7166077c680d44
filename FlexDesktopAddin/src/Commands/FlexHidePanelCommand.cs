/*
 * Hides the add-in's dockable pane, found through the GUID in Constants.DockingGuid, and reports
 * success once Hide returns; no document is read or changed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Flex.Desktop.Common;
using Serilog;

namespace Flex.Desktop.Addin.Commands
{   
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class FlexHidePanelCommand : IExternalCommand
    {
        Serilog.ILogger log;

        public FlexHidePanelCommand()
        {
            log = Log.ForContext<FlexHidePanelCommand>();              
        }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {            
            // FlexShowPanelCommand builds its pane id from the same GUID, so showing and hiding
            // both act on one pane.
            var paneId = new DockablePaneId(Constants.DockingGuid);
            commandData.Application.GetDockablePane(paneId).Hide();

            return Result.Succeeded;
        }

    }

   
}
