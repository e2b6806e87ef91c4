/*
 * Three actions, Send, Attach and Upload, numbered 0 to 2.
 */
namespace BelsaZo.ViewModel
{
    public enum FarViewAction
    {
        Send,
        Attach,
        Upload
    }
}
