using Flex.Desktop.Addin.Dialogs;
using Flex.Desktop.Addin.Utilities;
using Flex.Revit.Addin.Utilities;
using Flex.Desktop.Common;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System.Linq;


namespace Flex.Revit.Addin.Commands
{
    /// <summary>
    /// This command will open the tenant switching dialog, and then update the ribbon item
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    internal class FlexTenantSwitcherCommand : IExternalCommand
    {
        /// <summary>
        /// Main execute method
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The ribbon item is refreshed from Idling after the dialog closes. The handler
            // removes itself once tenant loading has finished.
            commandData.Application.Idling += IdlingHandler;

            var dialog = new FlexChooseTenantDialog(null);
            var windowHandle = new RevitHandle(commandData.Application);
            windowHandle.SetAsOwnerTo(dialog);
            // Modal and owned by the Revit main window, so Revit input is blocked until it closes.
            dialog.ShowDialog();

            UpdateIcon(commandData.Application);
            return Result.Succeeded;
        }

        /// <summary>
        /// This is a dirty hack to get the ribbon
        /// </summary>
        /// <param name="app"></param>
        public void UpdateIcon(UIApplication app)
        {
            // Nothing is changed on the ribbon here. The update happens on a later Idling event,
            // once TenantService has stopped loading.
            app.Idling += IdlingHandler;
        }

        /// <summary>
        /// Un-suscribe then call Update revit ribbon icon
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal static void IdlingHandler(object sender, IdlingEventArgs e)
        {
            // While tenants are still loading, the handler stays subscribed and tries again on the
            // next idle event.
            if (TenantService.IsLoading)
                return;

            (sender as UIApplication).Idling -= IdlingHandler;
            // The handler is removed just above, so each subscription updates the ribbon only
            // once.
            UpdateRibbonIcon(sender as UIApplication);
        }

        private static void UpdateRibbonIcon(UIApplication uiapp)
        {
            var ribbonItem = RevitUIHelper.GetRibbonItemByName(uiapp, "FlexTenant");
            if (ribbonItem == null)
                return;
            if (ribbonItem != null && TenantService.ActiveTenant != null)
            {
                ribbonItem.ItemText = TenantService.ActiveTenant.Name;
                ribbonItem.ToolTip = ribbonItem.ToolTip; // updates the tool tip
            }
            else
            {
                ribbonItem.ItemText = "No Tenant";
                ribbonItem.ToolTip = ribbonItem.ToolTip; // updates the tool tip
            }
            // Shown only when there are two or more tenants. A null Tenants list makes the
            // comparison false, which hides the item.
            ribbonItem.Visible = TenantService.Tenants?.Count() > 1;
        }
    }
}

namespace Flex.Revit.Addin.Applications
{
    /// <summary>
    /// This class is responsible to set the availability of the FlexTenantSwitcherCommand 
    /// </summary>
    public class FlexTenantSwitchAvailability : IExternalCommandAvailability
    {
        /// <summary>
        /// Command is available only if the user is logged in
        /// </summary>
        /// <param name="applicationData"></param>
        /// <param name="selectedCategories"></param>
        /// <returns></returns>

        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            // Revit asks this to enable or grey out the button, so the switcher is unavailable
            // while signed out.
            return LogInService.IsLoggedIn;
        }
    }
}
