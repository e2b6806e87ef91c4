namespace BelsaZo.UIMessages
{
    /// <summary>
    /// Puts the links expiry view into its skip mode for sharing server files.
    /// </summary>
    public class ExpiryMessage
    {
    }
}
