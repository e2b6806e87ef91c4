/*
 * Share link actions Add and Remove, numbered 0 and 1.
 */
namespace BelsaZo.UIMessages
{
    public enum ShareLinkAction
    {
        Add,
        Remove
    }
}
