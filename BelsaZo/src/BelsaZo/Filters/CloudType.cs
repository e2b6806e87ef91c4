/*
 * Cloud storage types, each carrying a Description label; FTP's label is "Ftp", and GoogleDrive's
 * label has a space.
 */
using System.ComponentModel;


namespace BelsaZo.Filters
{
    public enum CloudType
    {
        [Description("Ftp")]
        FTP,
        [Description("Ralbetec")]
        Ralbetec,
        [Description("Google Drive")]
        GoogleDrive,
        [Description("OneDrive")]
        OneDrive,
        [Description("DropBox")]
        DropBox
    }
}
