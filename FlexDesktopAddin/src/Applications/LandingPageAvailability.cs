/*
 * Availability check that always reports the command as available, regardless of application state
 * or selected categories.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Flex.Desktop.Addin.Applications
{
    public class LandingPageAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            return true;
        }
    }
}
