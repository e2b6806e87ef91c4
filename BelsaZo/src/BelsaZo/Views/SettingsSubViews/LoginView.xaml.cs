/*
 * Window code-behind that only loads the layout from its XAML.
 */
using System.Windows;

namespace BelsaZo.Views.SettingsSubViews
{
    public partial class LoginView : Window
    {
        public LoginView()
        {
            InitializeComponent();
        }
    }
}
