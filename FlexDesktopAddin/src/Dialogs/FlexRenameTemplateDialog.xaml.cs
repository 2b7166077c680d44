/*
 * Modal dialog that renames the currently selected message template. NewName starts as the current
 * name and is bound through DataContext. On OK, a blank name, or one that any template in
 * TemplateViews already uses, is rejected with a notice. Otherwise the name is written directly
 * onto the selected template and the dialog closes with a true result.
 */
using System.Linq;
using System.Windows;
using Autodesk.Revit.UI;
using Flex.Desktop.Addin.ViewModels;
using Flex.Revit.Addin.ViewModels;

namespace Flex.Desktop.Addin.Dialogs
{
    /// <summary>
    /// Interaction logic for FlexRenameTemplateDialog.xaml
    /// </summary>
    public partial class FlexRenameTemplateDialog
    {
        private MessageViewModel _messageData;
        public FlexRenameTemplateDialog(MessageViewModel mvm)
        {
            InitializeComponent();
            _messageData = mvm;
            NewName = mvm.TemplateView.TemplateName;
            DataContext = this;
        }

        public string NewName { get; set; }

        private void btnDialogOk_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(NewName))
            {
                TaskDialog.Show("Flex Template Name", "Please specify a template name");
                return;
            }
            var templates = _messageData.TemplateViews.Cast<FlexTemplateSettings>();
            // The comparison is an exact, case-sensitive string match.
            if (templates.Any(v => v.TemplateName == NewName))
            {
                TaskDialog.Show("Flex Template Name", "Template name is already used, it must be unique");
                return;
            }
            _messageData.TemplateView.TemplateName = NewName;
            DialogResult = true;
            Close();
        }
    }
}
