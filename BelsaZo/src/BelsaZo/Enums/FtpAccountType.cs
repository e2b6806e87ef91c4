/*
 * Two account kinds, Ftp and Recipient, numbered 0 and 1.
 */
namespace BelsaZo.Enums
{
    public enum FtpAccountType
    {
        Ftp,
        Recipient
    }
}
