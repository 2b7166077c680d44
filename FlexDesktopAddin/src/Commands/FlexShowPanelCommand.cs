/*
 * Shows the add-in's dockable pane, registered under Constants.DockingGuid, either from the ribbon
 * or from other code through the UIApplication overload. When Revit rejects the pane id with its
 * ArgumentException, the user is asked to close and reopen their models, and the command returns
 * Failed instead of throwing.
 */
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Flex.Desktop.Common;
using Serilog;
using Document = Autodesk.Revit.DB.Document;

namespace Flex.Desktop.Addin.Commands
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class FlexShowPanelCommand : IExternalCommand
    {
        Serilog.ILogger log;

        public FlexShowPanelCommand()
        {
            log = Log.ForContext<FlexShowPanelCommand>();
        }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The ribbon entry forwards to the overload, so both paths share one lookup and one
            // error branch.
            return Execute(commandData.Application);
        }

        public Result Execute(UIApplication uiapp)
        {
            var paneId = new DockablePaneId(Constants.DockingGuid);

            try
            {
                uiapp.GetDockablePane(paneId).Show();
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
                // Only Revit's ArgumentException is caught here; any other exception from the
                // lookup or from Show reaches the caller.
                TaskDialog.Show("Flex is still initialising", "Please close and re-open any models before sending your first message.", TaskDialogCommonButtons.Ok);               
                return Result.Failed;
            }

            return Result.Succeeded;
        }
    }

   
}
