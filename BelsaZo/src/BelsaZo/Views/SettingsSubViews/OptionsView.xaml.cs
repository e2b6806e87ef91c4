/*
 * User-control code-behind whose only work is loading its XAML layout.
 */
using System.Windows.Controls;

namespace BelsaZo.Views.SettingsSubViews
{
    public partial class OptionsView : UserControl
    {
        public OptionsView()
        {
            InitializeComponent();
        }
    }
}
