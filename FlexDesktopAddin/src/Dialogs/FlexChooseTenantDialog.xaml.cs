/*
 * Modal dialog that lists the tenants known to TenantService and preselects the active one. On OK
 * it makes the selected tenant active before closing with a true result.
 */
using System.Collections.ObjectModel;
using Flex.Desktop.Common;
using Xbim.Flex.Client;

namespace Flex.Desktop.Addin.Dialogs
{
    /// <summary>
    /// Interaction logic for FlexChooseTenantDialog.xaml
    /// </summary>
    public partial class FlexChooseTenantDialog 
    {
        public FlexChooseTenantDialog(string defaultName = null)
        {
            InitializeComponent();
            // The list is a new collection filled from TenantService.Tenants when the dialog is
            // built, so later changes to the service's list are not shown here.
            Tenants = new ObservableCollection<Tenant>(TenantService.Tenants);
            ActiveTenant = TenantService.ActiveTenant;
            tenantslist.ItemsSource = Tenants;
            tenantslist.SelectedItem = TenantService.ActiveTenant;
        }

       public  ObservableCollection<Tenant> Tenants { get; private set; }

        public Tenant ActiveTenant { get; set; }

        private void btnDialogOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            TenantService.SetActiveTenant((Tenant)tenantslist.SelectedItem);
            DialogResult = true;
            Close();
        }
    }
}
