/*
 * User-control code-behind that only loads the layout declared in XAML.
 */
using System.Windows.Controls;

namespace BelsaZo.Views.SettingsSubViews
{
    public partial class RalbeTecView : UserControl
    {
        public RalbeTecView()
        {
            InitializeComponent();
        }
    }
}
