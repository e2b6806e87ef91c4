/*
 * Window code-behind that only loads the layout declared in its XAML.
 */
using System.Windows;

namespace BelsaZo.Views.SettingsSubViews
{
    public partial class EmailSenderRuleView : Window
    {
        public EmailSenderRuleView()
        {
            InitializeComponent();
        }
    }
}
