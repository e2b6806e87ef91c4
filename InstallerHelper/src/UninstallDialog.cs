/*
 * A WPF dialog that asks how much to remove and stores the choice in RemovalOption, which the
 * caller reads after the window closes.
 */
using System.Windows;
using System.Windows.Controls;

namespace InstallerHelper
{
    public enum RemovalConfig
    {
        Complete,
        Partial
    }

    /// <summary>
    /// Interaction logic for UninstallDialog.xaml
    /// </summary>
    public partial class UninstallDialog : Window
    {
        public RemovalConfig RemovalOption { get; set; }

        public UninstallDialog()
        {
            InitializeComponent();
            // Partial stays the result if the window closes without OK.
            RemovalOption = RemovalConfig.Partial;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // A checked onlyPluginRb gives Partial; anything else gives Complete.
            RemovalOption = onlyPluginRb.IsChecked.Value ?
                RemovalConfig.Partial :
                RemovalConfig.Complete;
            Close();
        }
    }
}
