using BelsaZo.Enums;
using RalbeTec.Core.DTO;
using System.Collections.Generic;

namespace BelsaZo.UIMessages
{
    /// <summary>
    /// Adds links to, or removes them from, the link block of the compose window.
    /// </summary>
    public class ShareLinkMessage
    {
        public List<UploadedFileInfo> Links { get; set; }
        public ShareLinkAction Action { get; set; }
        public bool CanUseRecipients { get; set; }
        public LinkInsertPosition LinkPosition { get; set; }
    }
}
