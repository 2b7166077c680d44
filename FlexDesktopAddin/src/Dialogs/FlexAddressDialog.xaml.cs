/*
 * A WPF window for entering an address, with its text box prefilled from the constructor argument
 * and read back through Address.
 */
using System.Windows;

namespace Flex.Desktop.Addin.Dialogs
{
    /// <summary>
    /// Interaction logic for FlexAddressDialog.xaml
    /// </summary>
    public partial class FlexAddressDialog : Window
    {
        public FlexAddressDialog(string address = null)
        {
            InitializeComponent();
            this.Address = address;
        }


        public string Address
        {
            get => addressTxt.Text;
            set => addressTxt.Text = value;
        }

        /// <summary>
        /// Setting DialogResult to true makes ShowDialog report true, so callers can tell OK from a
        /// plain close.
        /// </summary>
        private void btnDialogOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }

      
    }
}
