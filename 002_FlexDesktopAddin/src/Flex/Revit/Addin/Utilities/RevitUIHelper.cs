using System.Linq;
using Autodesk.Revit.UI;
using Flex.Desktop.Addin.Applications;

namespace Flex.Revit.Addin.Utilities
{
    public static class RevitUIHelper
    {
        /// <summary>
        /// The item of that name on the add-in's ribbon tab, or null.
        /// </summary>
        public static RibbonItem GetRibbonItemByName(this UIApplication uiApp, string name)
        {
            try
            {
                return uiApp.GetRibbonPanels(FlexApplication.TabName)
                    .SelectMany(p => p.GetItems())
                    .FirstOrDefault(i => i.Name == name);
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
                return null;
            }
        }
    }
}
