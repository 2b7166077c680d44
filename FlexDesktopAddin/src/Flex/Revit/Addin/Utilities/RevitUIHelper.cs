using System.Linq;
using Autodesk.Revit.UI;

namespace Flex.Revit.Addin.Utilities
{
    public static class RevitUIHelper
    {
        /// <summary>
        /// The tab that FlexApplication creates (FlexApplication.TabName), named here so that
        /// looking up an item does not load the application class and its WPF fields.
        /// </summary>
        private const string TabName = "Flex";

        /// <summary>
        /// The item of that name on the add-in's ribbon tab, or null.
        /// </summary>
        public static RibbonItem GetRibbonItemByName(this UIApplication uiApp, string name)
        {
            return uiApp.GetRibbonPanels(TabName)
                .SelectMany(p => p.GetItems())
                .FirstOrDefault(i => i.Name == name);
        }
    }
}
