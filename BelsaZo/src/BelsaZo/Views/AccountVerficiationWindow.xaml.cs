/*
 * Opens the account verification window, and when the embedded login control's DataContext is a
 * LoginControlViewModel, that view model handles the window's Closing event.
 */
using GalaSoft.MvvmLight;
using ValmeMex.ViewModel;
using System.Windows;

namespace BelsaZo.Views
{
    /// <summary>
    /// Interaction logic for AccountVerficiationWindow.xaml
    /// </summary>
    public partial class AccountVerficiationWindow : Window
    {
        public AccountVerficiationWindow()
        {
            this.InitializeComponent();
            if (loginControl.DataContext is ValmeMex.ViewModel.Settings.LoginControlViewModel viewModel)
            {
                Closing += viewModel.OnWindowClosing;
            }

        }
    }
}
