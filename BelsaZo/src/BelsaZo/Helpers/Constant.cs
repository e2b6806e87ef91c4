/*
 * Holds shared string constants: a message about FTP uploads and two key names.
 */
using System.Linq;

namespace BelsaZo.Helpers
{
    public class Constant
    {
        public const string UPLOAD_TEXT = "Files are uploaded on FTP server. You can use below link to download uploaded files from FTP server";
        public const string CONTEXT_ID = "ContextId";
        public const string HIDDEN_MODE = "HiddenMode";
    }
}
