/*
 * Window code-behind whose only work is loading the layout defined in its XAML.
 */
using System.Windows;

namespace BelsaZo.Views.SettingsSubViews.Accounts
{
    public partial class AddRalbeTecAccountView : Window
    {
        public AddRalbeTecAccountView()
        {
            InitializeComponent();
        }
    }
}
