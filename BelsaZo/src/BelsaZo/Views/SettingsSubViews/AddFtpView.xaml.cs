/*
 * Shows the masked password only while a button is held down. On load the masked box takes the
 * view model's password. Press copies it into a plain text box and shows that box. Release copies
 * edits back and masks it again.
 */
using System.Windows;
using System.Windows.Input;
using ValmeMex.ViewModel;

namespace BelsaZo.Views.SettingsSubViews
{
    public partial class AddFtpView
    {
        public AddFtpView()
        {
            InitializeComponent();
            Loaded += AddFtpView_Loaded;
        }

        private void AddFtpView_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as AddFtpViewModel;
            // The masked box is filled in code because PasswordBox.Password is not a dependency
            // property and cannot be bound.
            passwordText.Password = vm.Password;
        }

        private void Button_MouseDown(object sender, MouseButtonEventArgs e)
        {
            passwordTxtBox.Text = passwordText.Password;
            passwordText.Visibility = Visibility.Hidden;
            passwordTxtBox.Visibility = Visibility.Visible;
        }

        private void Button_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Copying back keeps any edits typed while the password was revealed.
            passwordText.Password = passwordTxtBox.Text;
            passwordTxtBox.Visibility = Visibility.Hidden;
            passwordText.Visibility = Visibility.Visible;
        }
    }
}
