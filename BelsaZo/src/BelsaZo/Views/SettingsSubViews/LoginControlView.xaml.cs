/*
 * User-control code-behind whose only work is loading the layout declared in XAML.
 */
using System.Windows.Controls;

namespace BelsaZo.Views.SettingsSubViews
{
    public partial class LoginControlView : UserControl
    {
        public LoginControlView()
        {
            InitializeComponent();
        }
    }
}
