using BelsaZo.Enums;
using RalbeTec.Core.Model;
using System.Collections.Generic;

namespace BelsaZo.UIMessages
{
    /// <summary>
    /// Sent to a new upload view with its files and the link position of the compose window.
    /// </summary>
    public class ViewLoadMessage
    {
        public List<UploadMetadata> Attachments { get; set; }
        public LinkInsertPosition LinkPosition { get; set; }
        public bool IsPositionLocked { get; set; }
    }
}
