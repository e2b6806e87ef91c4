/*
 * Lists sender-rule violations through its view model and works as a dialog: Send sets
 * DialogResult to true, while Cancel closes without setting it, so ShowDialog then returns false.
 */
using BelsaZo.ViewModel;
using System.Collections.Generic;
using System.Windows;

namespace BelsaZo.Views
{
    /// <summary>
    /// Interaction logic for EmailSenderRuleViolationView.xaml
    /// </summary>
    public partial class EmailSenderRuleViolationView : Window
    {
        public EmailSenderRuleViolationView(List<Models.EmailSenderRuleViolation> list)
        {
            this.InitializeComponent();
            if (this.DataContext is EmailSenderRuleViolationViewModel viewModel)
            {
                viewModel.RefreshCollection(list);
            }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SendBtn_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog already closes it.
            DialogResult = true;
            Close();
        }
    }
}
