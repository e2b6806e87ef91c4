/*
 * Lists file-detection violations as a dialog; its Send button makes ShowDialog return true and
 * its Cancel button makes it return false.
 */
using BelsaZo.ViewModel;
using System.Collections.Generic;
using System.Windows;

namespace BelsaZo.Views
{
    /// <summary>
    /// Interaction logic for FDRViolationView.xaml
    /// </summary>
    public partial class FDRViolationView : Window
    {
        public FDRViolationView(List<Models.FileDetectionViolation> list, FarViewAction action)
        {
            this.InitializeComponent();
            // The list and the action reach the view model only when the DataContext is an
            // FDRViolationViewModel; otherwise both are ignored.
            if (this.DataContext is FDRViolationViewModel viewModel)
            {
                viewModel.RefreshCollection(list);
                viewModel.SetAction(action);
            }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SendBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
