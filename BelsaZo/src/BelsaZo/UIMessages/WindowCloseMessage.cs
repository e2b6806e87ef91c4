namespace BelsaZo.UIMessages
{
    /// <summary>
    /// Asks the compose window's wrapper to close or forget its settings or upload view.
    /// </summary>
    public class WindowCloseMessage
    {
        public CloseCommand InvokedBy { get; set; }
        public ViewType Type { get; set; }
    }
}
