namespace BelsaZo.UIMessages
{
    /// <summary>
    /// Loads the email sender rules before their manager opens.
    /// </summary>
    public class EmailSenderRuleMessage
    {
    }
}
