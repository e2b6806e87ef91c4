using RalbeTec.Core.Model;
using System.Collections.Generic;

namespace BelsaZo.UIMessages
{
    /// <summary>
    /// Files to attach to the mail instead of uploading them.
    /// </summary>
    public class AttachmentMessage
    {
        public List<UploadMetadata> Attachments { get; set; }
    }
}
