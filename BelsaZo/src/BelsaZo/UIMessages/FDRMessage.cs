namespace BelsaZo.UIMessages
{
    /// <summary>
    /// Loads the file attachment rules before their manager opens.
    /// </summary>
    public class FDRMessage
    {
    }
}
