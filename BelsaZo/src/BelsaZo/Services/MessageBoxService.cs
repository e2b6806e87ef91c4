/*
 * Puts the application's prompts and notices behind an interface. Prompt, the file detection rule
 * dialog and the RalbeTec dialog hand their work to helper dialog classes. ShowMessage uses the
 * standard WPF message box and turns its result into a nullable bool.
 */
using System.Windows;
using BelsaZo.Filters;
using BelsaZo.Services.Interfaces;
using BelsaZo.Views.HelperViews;

namespace BelsaZo.Services
{
    public class MessageBoxService : IMessageBoxService
    {
        public string Prompt(string text)
        {
            return PromptDialog.Prompt(text);
        }
        
        public FileDetectionAction ShowFileDetectionRuleDialog(string text)
        {
            return FileDetectionRuleWarningDialog.ShowFileDetectionRuleDialog(text);
        }

        public bool? ShowMessage(string text, string caption, MessageBoxType type)
        {
            MessageBoxResult result = MessageBoxResult.None;
            // The type picks the buttons and icon. A type with no matching case shows no box and
            // leaves the result as None.
            switch (type)
            {
                case MessageBoxType.Error:
                    result = MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Hand);
                    break;
                case MessageBoxType.Information:
                    result = MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                case MessageBoxType.Question:
                    result = MessageBox.Show(text, caption, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    break;
            }

            // Only a Yes click gives true. OK, No, None and closing the box all give false, so
            // Error and Information boxes always return false.
            switch (result)
            {
                case MessageBoxResult.Yes:
                    return true;
                case MessageBoxResult.No:
                    return false;
                default:
                    return false;
            }
        }
        
        public void ShowRalbetecDialog(string text, CloudType cloudType)
        {
            RalbetecDialog.ShowRalbetecDialog(text, cloudType);
        }
    }
}
