/*
 * Turns Outlook recipients into plain SMTP addresses and display names, resolving Exchange-style
 * addresses through the Exchange user.
 */
using System;
using System.Linq;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace BelsaZo.Extensions
{
    public static class RecipientExtension
    {
        public static string GetSmtpAddress(this Outlook.Recipient recipient)
        {
            string address = recipient.Address;

            // A blank address gives an empty string, not null.
            if (string.IsNullOrWhiteSpace(address))
            {
                return "";
            }

            // Exchange adress: modify the adress to an SMTP address
            if (!address.Contains("@"))
            {
                Outlook.ExchangeUser user = recipient.AddressEntry.GetExchangeUser();
                // Prefers the primary SMTP address, then a name holding "@"; if neither applies,
                // the Exchange-form address is returned unchanged.
                if (user != null)
                {
                    if (!string.IsNullOrWhiteSpace(user.PrimarySmtpAddress))
                    {
                        address = user.PrimarySmtpAddress;
                    }
                    else if (!string.IsNullOrWhiteSpace(user.Name) && user.Name.Contains("@"))
                    {
                        address = user.Name;
                    }
                }
            }
            return address;
        }

        public static string GetRecipientName(this Outlook.Recipient recipient)
        {
            // A name that is itself an address gives an empty string, which GetRecipientsName
            // skips.
            if (recipient.Name.Contains("@"))
                return "";

            return recipient.Name;
        }
    }
}
