namespace BelsaZo.Models
{
    /// <summary>
    /// Attachments that break the file attachment rule Id for the listed recipients.
    /// </summary>
    public class FileDetectionViolation
    {
        public int Id { get; set; }
        public string Attachment { get; set; }
        public string Recipients { get; set; }
    }
}
