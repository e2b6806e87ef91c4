/*
 * Shows a modal quota-exceeded message for an FTP or Ralbetec upload. ShowRalbetecDialog builds it
 * with the current parent window as owner. The portal link is visible only for Ralbetec and opens
 * in the default browser.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using BelsaZo.Filters;
using BelsaZo.Helpers;

namespace BelsaZo.Views.HelperViews
{
    /// <summary>
    /// Quota notice after a refused upload; only the Ralbetec variant links to the online account.
    /// </summary>
    public partial class RalbetecDialog : Window
    {
        public RalbetecDialog(string text, CloudType cloudType)
        {
            InitializeComponent();
            // Every CloudType other than FTP gets the Ralbetec title.
            Title = (cloudType == CloudType.FTP ? "FTP" : "Ralbetec") + " quota exceeded";
            messageText.Text = text;
            if (cloudType != CloudType.Ralbetec)
                portalText.Visibility = Visibility.Collapsed;
        }

        public static void ShowRalbetecDialog(string text, CloudType cloudType)
        {
            var dialog = new RalbetecDialog(text, cloudType) { Owner = WindowHelper.GetCurrentParent() };
            dialog.ShowDialog();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled stops WPF from trying to navigate the hyperlink itself
            // after the browser has been started.
            e.Handled = true;
        }
    }
}
