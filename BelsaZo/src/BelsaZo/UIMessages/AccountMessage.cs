namespace BelsaZo.UIMessages
{
    /// <summary>
    /// Whether the service account of the settings window is signed in.
    /// </summary>
    public class AccountMessage
    {
        public bool IsActive { get; set; }
    }
}
