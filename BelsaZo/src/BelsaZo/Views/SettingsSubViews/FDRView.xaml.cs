/*
 * Window code-behind whose only work is loading its XAML layout.
 */
using System.Windows;

namespace BelsaZo.Views.SettingsSubViews
{
    public partial class FDRView : Window
    {
        public FDRView()
        {
            InitializeComponent();
        }
    }
}
