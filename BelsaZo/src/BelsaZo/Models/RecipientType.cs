/*
 * Recipient kinds numbered from 1: To is 1, Cc 2, Bcc 3; zero is no member.
 */
namespace BelsaZo.Models
{
    public enum RecipientType
    {
        To = 1,
        Cc,
        Bcc
    }
}
