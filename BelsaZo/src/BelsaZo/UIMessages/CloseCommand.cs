/*
 * Two close triggers: the close button or the cancel command.
 */
namespace BelsaZo.UIMessages
{
    public enum CloseCommand
    {
        InvokeByCloseButton,
        InvokeByCancelCommand
    }
}
