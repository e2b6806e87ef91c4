/*
 * Message kinds Error, Information and Question, used by the message service.
 */
namespace BelsaZo.Services.Interfaces
{
    public enum MessageBoxType
    {
        Error,
        Information,
        Question
    }
}
