/*
 * Resolves a dockable pane in the running Revit application from the shared docking GUID in
 * Constants.
 */
using Autodesk.Revit.UI;
using Flex.Desktop.Addin.ViewModels;
using Flex.Desktop.Common;

namespace Flex.Desktop.Addin.Services
{
    public class MessageSettingsService
    {
        public static MessageViewModel MessageViewModel(UIApplication application)
        {
            // The id wraps the GUID that the pane is looked up by.
            DockablePaneId dockableId = new DockablePaneId(Constants.DockingGuid);
            var dockablePane = application.GetDockablePane(dockableId);

            return null;
        }
    }
}
