/*
 * Modal dialog that copies the currently selected message template under a new, unique name. The
 * name box is bound through DataContext to NewName, which is prefilled and fully selected on load
 * so typing replaces it. On OK the name is checked for blank and duplicate values. The copy takes
 * the same 3D view id and its own list of view ids, is added to the template settings and becomes
 * the selected template, and then the templates view is refreshed so it lists the new entry.
 */
using System;
using System.Linq;
using System.Windows;
using Flex.Desktop.Addin.ViewModels;
using Autodesk.Revit.UI;
using Flex.Revit.Addin.ViewModels;

namespace Flex.Desktop.Addin.Dialogs
{
    /// <summary>
    /// Interaction logic for FlexDuplicateTemplateDialog.xaml
    /// </summary>
    public partial class FlexDuplicateTemplateDialog
    {
        private readonly MessageViewModel _messageData;

        public FlexDuplicateTemplateDialog(MessageViewModel mvm)
        {
            InitializeComponent();
            _messageData = mvm;
            // For example, a template named Level 1 is offered as Level 1_Copy.
            NewName = mvm.TemplateView.TemplateName + "_Copy";
            DataContext = this;
            Loaded += FlexDuplicateTemplateDialog_Loaded;
        }

        void FlexDuplicateTemplateDialog_Loaded(object sender, RoutedEventArgs e)
        {
            NewNameBox.SelectAll();
            NewNameBox.Focus();
        }

        public string NewName{get; set;}

        private void btnDialogOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(NewName))
                {
                    TaskDialog.Show("Flex Template Name", "Please specify a template name");
                    return;
                }
                var templates = _messageData.TemplateViews.Cast<FlexTemplateSettings>();
                // The comparison is an exact, case-sensitive string match, so Level 1 and level 1
                // count as different names.
                if (templates.Any(v => v.TemplateName == NewName))
                {
                    TaskDialog.Show("Flex Template Name", "Template name is already used, it must be unique");
                    return;
                }
                var newTemplate = new FlexTemplateSettings
                {
                    View3dUniqueId = _messageData.TemplateView.View3dUniqueId,
                    TemplateName = NewName,
                    ViewUniqueIds = _messageData.TemplateView.ViewUniqueIds.ToList()

                };
                _messageData.TemplateSettings.Add(newTemplate);
                _messageData.TemplateView = newTemplate;
                _messageData.TemplateViews.Refresh();

                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                // Any exception, including a failed cast of a TemplateViews item to
                // FlexTemplateSettings, is shown to the user and the dialog stays open.
                TaskDialog.Show("Flex Template Name", ex.Message);
            }
        }
    }
}
