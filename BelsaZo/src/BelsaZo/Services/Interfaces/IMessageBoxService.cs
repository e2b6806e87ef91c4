/*
 * Dialog contract with typed messages returning bool?, a text prompt, a three-way Update, Ignore
 * or Cancel choice, and a dialog keyed by CloudType.
 */
using BelsaZo.Filters;

namespace BelsaZo.Services.Interfaces
{

    public enum FileDetectionAction
    {
        Update,
        Ignore,
        Cancel
    }
    public interface IMessageBoxService
    {
        bool? ShowMessage(string text, string caption, MessageBoxType type);
        string Prompt(string text);
        FileDetectionAction ShowFileDetectionRuleDialog(string text);
        void ShowRalbetecDialog(string text, CloudType cloudType);
    }
}
