/*
 * User-control code-behind that only loads the layout from its XAML.
 */
using System.Windows.Controls;

namespace BelsaZo.Views.SettingsSubViews
{
    public partial class FtpView : UserControl
    {
        public FtpView()
        {
            InitializeComponent();
        }
    }
}
