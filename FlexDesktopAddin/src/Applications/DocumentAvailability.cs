/*
 * Enables a command only when Revit has an active UI document whose document is a project; with no
 * active UI document, no document, or a family document open, it returns false.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Flex.Desktop.Addin.Applications
{
    public class DocumentAvailability : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication application, CategorySet selectedCategories)
        {
            if (application.ActiveUIDocument == null)
            {
                return false;
            }
            if (application.ActiveUIDocument.Document == null)
            {
                return false;
            }

            // Family documents are refused even when they are open and active, so the command can
            // only be run from a project file.
            if (application.ActiveUIDocument.Document.IsFamilyDocument)
            {               
                return false;
            }
            

            return true;
        }
    }
}
