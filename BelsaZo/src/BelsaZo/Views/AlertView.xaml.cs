/*
 * Shows the given expired upload links through its AlertViewModel and closes on either button. The
 * manage button first sets ShowManageLinks, which the caller can read after the window closes.
 */
using RalbeTec.Core.DTO;
using ValmeMex.ViewModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace BelsaZo.Views
{
    /// <summary>
    /// Interaction logic for AlertView.xaml
    /// </summary>
    public partial class AlertView : Window
    {
        public bool ShowManageLinks { get; set; }
        public AlertView(List<UploadedFileInfo> expiredLinks)
        {
            InitializeComponent();
            if(this.DataContext is AlertViewModel viewModel)
            {
                viewModel.RefreshCollection(expiredLinks);
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnManageButtonClick(object sender, RoutedEventArgs e)
        {
            // Set before Close so the flag is already true when the caller resumes.
            ShowManageLinks = true;
            Close();
        }
    }
}
