/*
 * A text and address pair, kept on UploadMetadata.ShareInfo.
 */
namespace RalbeTec.Core.Model
{
    public class ShareInfo
    {
        public string Text { get; set; }
        public string Address { get; set; }
    }
}
