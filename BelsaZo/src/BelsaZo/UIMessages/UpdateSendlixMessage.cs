namespace BelsaZo.UIMessages
{
    /// <summary>
    /// Links were sent or uploaded; the links list refreshes.
    /// </summary>
    public class UpdateSendlixMessage
    {
    }
}
