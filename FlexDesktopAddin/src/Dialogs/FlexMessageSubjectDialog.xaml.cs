/*
 * Modal dialog that asks for a message subject, prefilled with an optional default, and exposes
 * the text as NewName. OK is refused with a notice while the subject is empty or only whitespace;
 * otherwise the dialog closes with a true result.
 */
using System.Collections.Generic;
using Autodesk.Revit.UI;
using Xbim.Common;

namespace Flex.Desktop.Addin.Dialogs
{
    /// <summary>
    /// Interaction logic for FlexMessageSubjectDialog.xaml
    /// </summary>
    public partial class FlexMessageSubjectDialog 
    {
        private HashSet<string> existingNames = new HashSet<string>();

        public FlexMessageSubjectDialog(string defaultName = null)
        {
            InitializeComponent();
            subject.Text = defaultName;

        }

        public string NewName
        {
            get { return subject.Text; }
            set { subject.Text = value; }
        }

        private void btnDialogOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(subject.Text))
            {
                TaskDialog.Show("Enter Subject", "Subject is empty");
                return;
            }
            DialogResult = true;
            Close();
        }
    }
}
