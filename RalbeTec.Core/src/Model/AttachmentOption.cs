namespace RalbeTec.Core.Model
{
    public class AttachmentOption
    {
        /// <summary>
        /// Largest total in MB that may be attached instead of uploaded.
        /// </summary>
        public int Size { get; set; } = 10;
    }
}
