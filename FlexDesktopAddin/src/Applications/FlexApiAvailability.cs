/*
 * Enables a command only while LogInService reports a signed-in user; the document, view and
 * selected categories are not consulted.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Flex.Desktop.Common;

namespace Flex.Desktop.Addin.Applications
{
    public class FlexApiAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication application, CategorySet selectedCategories)
        {
            return LogInService.IsLoggedIn;
        }
    }
}
