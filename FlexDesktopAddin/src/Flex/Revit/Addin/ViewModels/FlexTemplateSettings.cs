/*
 * Holds a message template's settings as bindable properties; each setter stores its value and
 * calls OnPropertyChanged, the two string setters only when the value differs.
 */
using System.Collections.Generic;
using Flex.Desktop.Addin.ViewModels;

namespace Flex.Revit.Addin.ViewModels
{
    /// <summary>
    /// A message template: its name, its 3D content view and the views, sheets and schedules it
    /// sends.
    /// </summary>
    public class FlexTemplateSettings : MvvmBase
    {
        private string templateName;
        private string view3dUniqueId;
        /// <summary>
        /// Starts empty rather than null, so it can be enumerated before any assignment.
        /// </summary>
        private List<string> viewUniqueIds = new List<string>();

        public string TemplateName
        {
            get { return templateName; }
            set { if (value != templateName) { templateName = value; OnPropertyChanged("TemplateName"); } }
        }

        public string View3dUniqueId
        {
            get { return view3dUniqueId; }
            set { if (value != view3dUniqueId) { view3dUniqueId = value; OnPropertyChanged("View3dUniqueId"); } }
        }

        public List<string> ViewUniqueIds
        {
            get { return viewUniqueIds; }
            // Raises a change even for the same list, while edits made inside the list raise none.
            set { viewUniqueIds = value; OnPropertyChanged("ViewUniqueIds"); }
        }
    }
}
