using System.Windows;
using BelsaZo.Helpers;

namespace BelsaZo.Views.HelperViews
{
    /// <summary>
    /// Asks for a masked value, e.g. an account password to confirm a deletion.
    /// </summary>
    public partial class PromptDialog : Window
    {
        public PromptDialog(string text)
        {
            InitializeComponent();
            promptText.Text = text;
        }

        /// <summary>
        /// Returns the typed value, or null when the dialog is cancelled or closed.
        /// </summary>
        public static string Prompt(string text)
        {
            var dialog = new PromptDialog(text) { Owner = WindowHelper.GetCurrentParent() };
            return dialog.ShowDialog() == true ? dialog.inputBox.Password : null;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
