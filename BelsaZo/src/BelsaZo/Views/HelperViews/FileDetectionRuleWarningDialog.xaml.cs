using System.Windows;
using BelsaZo.Helpers;
using BelsaZo.Services.Interfaces;

namespace BelsaZo.Views.HelperViews
{
    /// <summary>
    /// Asks whether a file attachment rule is updated, ignored or the action cancelled.
    /// </summary>
    public partial class FileDetectionRuleWarningDialog : Window
    {
        // Cancel, Esc and the close box leave the default.
        private FileDetectionAction _action = FileDetectionAction.Cancel;

        public FileDetectionRuleWarningDialog(string text)
        {
            InitializeComponent();
            messageText.Text = text;
        }

        public static FileDetectionAction ShowFileDetectionRuleDialog(string text)
        {
            var dialog = new FileDetectionRuleWarningDialog(text) { Owner = WindowHelper.GetCurrentParent() };
            dialog.ShowDialog();
            return dialog._action;
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            _action = FileDetectionAction.Update;
            Close();
        }

        private void btnIgnore_Click(object sender, RoutedEventArgs e)
        {
            _action = FileDetectionAction.Ignore;
            Close();
        }
    }
}
