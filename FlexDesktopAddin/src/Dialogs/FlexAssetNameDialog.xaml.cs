/*
 * Small modal dialog that shows and edits an asset name held in the assetName text box; the OK
 * button closes it with a true dialog result so the caller can read AssetName afterwards.
 */
namespace Flex.Desktop.Addin.Dialogs
{
    /// <summary>
    /// Interaction logic for FlexAssetNameDialog.xaml
    /// </summary>
    public partial class FlexAssetNameDialog
    {
        public FlexAssetNameDialog(string assetName = null)
        {
            InitializeComponent();
            AssetName = assetName;
        }

        public string AssetName
        {
            get
            { 
                return assetName.Text;
            }
            set
            {
                assetName.Text = value;
            }
            
        }

        private void btnDialogOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
