namespace BelsaZo.Models
{
    /// <summary>
    /// A recipient of the mail: its SMTP address and whether it is in To, Cc or Bcc.
    /// </summary>
    public class RecipientInfo
    {
        public string Email { get; set; }
        public RecipientType Type { get; set; }
    }
}
