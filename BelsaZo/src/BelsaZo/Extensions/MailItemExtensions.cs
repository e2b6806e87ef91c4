/*
 * Extends Outlook mail items: reads and writes named MAPI properties and custom user properties,
 * lists recipients as addresses, names or typed entries, and writes a block of download links into
 * the body through the Word editor. AddLinks owns that block: the caller keeps two boxed positions
 * marking it and passes them back on each call, so the old block is removed before the new one is
 * written, and InsertLinks fills in the bulleted links and detail lines. Property helpers log and
 * swallow failures, so callers see only a missing value.
 */
using BelsaZo.Enums;
using BelsaZo.Helpers;
using BelsaZo.Models;
using RalbeTec.Core.DTO;
using RalbeTec.Core.Model;
using RalbeTec.Core.Helpers;
using System;
using System.Collections.Generic;
using Outlook = Microsoft.Office.Interop.Outlook;
using Word = Microsoft.Office.Interop.Word;
using RalbeTec.Core;

namespace BelsaZo.Extensions
{
    public static class MailItemExtensions
    {
        /// <summary>
        /// A named property is addressed by this prefix followed by the property name, the
        /// string-named form PropertyAccessor takes.
        /// </summary>
        public const string PROPERTY_URL = "http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-C000-000000000046}/";

        /// <summary>
        /// The last line of a link block whose option has a footer.
        /// </summary>
        public const string FOOTER_TEXT = "These files are shared as download links instead of attachments.";

        /// <summary>
        /// Failures are logged and swallowed; the caller gets no sign that the value was not set.
        /// </summary>
        public static void AddUserDefinedProperty(this Outlook.MailItem mailItem, string propertyName, object propertyValue)
        {
            try
            {
                mailItem.PropertyAccessor.SetProperty(PROPERTY_URL + propertyName, propertyValue);
            }
            catch (System.Exception ex)
            {
                Logger.LogError("ERROR: AddUserDefinedProperty", ex);
            }
        }

        public static string GetUserDefinedProperty(this Outlook.MailItem mailItem, string propertyName)
        {
            try
            {
                // Any failure is logged and gives null, the same result GetCustomProperty gives
                // for an absent property.
                return Convert.ToString(mailItem.PropertyAccessor.GetProperty(PROPERTY_URL + propertyName));
            }
            catch (System.Exception ex)
            {
                Logger.LogError("ERROR: GetUserDefinedProperty", ex);
                return null;
            }
        }

        public static void AddCustomProperty(this Outlook.MailItem mailItem, string propertyName, object propertyValue)
        {
            try
            {
                // The property is added as text, not to the folder's fields, and its value is set
                // in the same step; errors are only logged.
                mailItem.UserProperties.Add(propertyName, Outlook.OlUserPropertyType.olText, false, 1).Value = propertyValue;
            }
            catch (System.Exception ex)
            {
                Logger.LogError("ERROR: AddCustomProperty", ex);
            }

        }

        public static string GetCustomProperty(this Outlook.MailItem mailItem, string propertyName)
        {
            try
            {
                // Find gives null for an unknown name, which is returned as null without an error.
                Outlook.UserProperty property = mailItem.UserProperties.Find(propertyName);
                if (property != null)
                {
                    return Convert.ToString(property.Value);
                }
                return null;
            }
            catch (System.Exception ex)
            {
                Logger.LogError("ERROR: GetCustomProperty", ex);
                return null;
            }
        }

        public static List<string> GetRecipientsAddress(this Outlook.MailItem mailItem)
        {
            List<string> recipients = new List<string>();
            foreach (Outlook.Recipient recipient in mailItem.Recipients)
            {
                // A recipient with a blank address adds an empty string, so the list keeps one
                // entry per recipient.
                recipients.Add(recipient.GetSmtpAddress());
            }

            return recipients;
        }

        public static List<RecipientInfo> GetRecipientsDetail(this Outlook.MailItem mailItem)
        {
            var recipients = new List<RecipientInfo>();
            foreach (Outlook.Recipient rec in mailItem.Recipients)
            {
                RecipientInfo recipient = new RecipientInfo
                {
                    Email = rec.GetSmtpAddress(),
                };

                // Any type other than CC or BCC is treated as To.
                if (rec.Type == (int)Outlook.OlMailRecipientType.olCC)
                    recipient.Type = RecipientType.Cc;
                else if (rec.Type == (int)Outlook.OlMailRecipientType.olBCC)
                    recipient.Type = RecipientType.Bcc;
                else
                    recipient.Type = RecipientType.To;

                recipients.Add(recipient);
            }

            return recipients;
        }

        public static List<string> GetRecipientsName(this Outlook.MailItem mailItem)
        {
            List<string> recipients = new List<string>();
            foreach (var item in mailItem.Recipients)
            {
                // Names that are addresses come back empty and are left out, so this list can be
                // shorter than the recipients.
                string name = (item as Outlook.Recipient).GetRecipientName();
                if (!string.IsNullOrEmpty(name))
                    recipients.Add(name);
            }

            return recipients;
        }
        /// <summary>
        /// Writes the whole link block again: the block written before, between the two markers,
        /// is deleted and the block is written at its start, or at the position when there is no
        /// block yet, starting a new paragraph. The option says which of header, links and footer
        /// the block has. With no links left the block is only deleted and the markers cleared.
        /// </summary>
        public static void AddLinks(this Outlook.MailItem mailItem, List<UploadedFileInfo> links, ref object endOfLinkRange, ref object startOfLinkRange, LinkInsertPosition position, LinkOption option)
        {
            try
            {
                var document = (Word.Document)mailItem.GetInspector.WordEditor;
                object missing = System.Reflection.Missing.Value;
                object collapseStart = Word.WdCollapseDirection.wdCollapseStart;
                object collapseEnd = Word.WdCollapseDirection.wdCollapseEnd;
                Word.Range range;
                // With a remembered block, its text is removed and the now empty range marks where
                // the new block goes, so the block keeps its place whatever the position setting.
                if (startOfLinkRange != null)
                {
                    range = document.Range(ref startOfLinkRange, ref endOfLinkRange);
                    if (range.End > range.Start)
                    {
                        range.Delete(ref missing, ref missing);
                    }
                }
                else if (position == LinkInsertPosition.Cursor)
                {
                    range = document.Application.Selection.Range;
                }
                else
                {
                    // Any position other than Top uses Content.End - 1, just before the final
                    // paragraph mark that ends every Word document.
                    object at = position == LinkInsertPosition.Top ? 0 : document.Content.End - 1;
                    range = document.Range(ref at, ref at);
                }
                // The markers are cleared before the empty check, so with no links the caller is
                // left holding no block.
                startOfLinkRange = endOfLinkRange = null;
                if (links.Count == 0)
                {
                    return;
                }

                // If the character before the start is not a paragraph mark, a paragraph is added
                // and the range moved past it so the block starts its own line: at 10 after a
                // letter, the block starts at 11.
                range.Collapse(ref collapseStart);
                object before = range.Start - 1;
                object start = range.Start;
                if (range.Start > 0 && document.Range(ref before, ref start).Text != "\r")
                {
                    range.InsertParagraphAfter();
                    range.Collapse(ref collapseEnd);
                }
                // The length before writing lets the end marker come from the growth: start 50,
                // length 200 before and 320 after give end 170.
                int length = document.Content.End;
                startOfLinkRange = range.Start;
                if (option.IsHeader)
                {
                    range.InsertBefore(Constant.UPLOAD_TEXT + "\r");
                    range.Collapse(ref collapseEnd);
                }
                if (option.IsLinks)
                {
                    // The first link alone decides whether expiry, account and zip password lines
                    // are written, and InsertLinks takes their values from it too.
                    InsertLinks(document, ref range, links, links[0].Expiry.HasValue, links[0].Recipient != null, !string.IsNullOrEmpty(links[0].ZipPassword));
                }
                object end = (int)startOfLinkRange + document.Content.End - length;
                if (option.IsFooter)
                {
                    // The footer goes at the end marker, which then moves by its length plus the
                    // paragraph mark, 64 + 1, so 170 becomes 235.
                    document.Range(ref end, ref end).InsertBefore(FOOTER_TEXT + "\r");
                    end = (int)end + FOOTER_TEXT.Length + 1;
                }
                endOfLinkRange = end;
            }
            catch (System.Exception ex)
            {
                // Errors are logged and not rethrown; the markers keep whatever values they held
                // when the failure happened.
                Logger.LogError("ERROR: AddLinks", ex);
            }
        }

        /// <summary>
        /// Writes the link list after the range and moves the caller's range along: an empty
        /// paragraph, one bulleted paragraph per link numbered from 1, then indented lines for
        /// expiry, account email and password, and zip password as the flags ask, then a separator
        /// line.
        /// </summary>
        private static void InsertLinks(Word.Document document, ref Word.Range range, List<UploadedFileInfo> links, bool hasExpiry, bool hasFtp, bool hasPassword)
        {
            int cnt = 1;

            object missing = System.Reflection.Missing.Value;
            object collapseEnd = Word.WdCollapseDirection.wdCollapseEnd;

            // The range is replaced by each added paragraph, so later paragraphs follow the last
            // one written.
            range = range.Paragraphs.Add().Range;

            // Bullets are applied once, from here to the last link, after all links are written.
            object linksStart = range.Start;

            foreach (UploadedFileInfo link in links)
            {
                object textToDisplay = link.ShareInfo.Text;
                object address = link.ShareInfo.Address;

                range = range.Paragraphs.Add().Range;
                // Each link's paragraph gets its number label first: "Link 1: ", "Link 2: " and so
                // on.
                range.Text = $"Link {cnt}: ";

                // The link goes after the label, so its display text does not replace the label.
                range.Collapse(ref collapseEnd);
                range.Hyperlinks.Add(range, ref address, ref missing, ref missing, ref textToDisplay, ref missing);
                cnt++;
                // A new paragraph after each link keeps the next label off this line.
                range.InsertParagraphAfter();
            }
            object end = range.End;

            Word.Range linksRange = document.Range(ref linksStart, ref end);
            linksRange.ListFormat.ApplyBulletDefault(ref missing);

            if (hasExpiry)
            {
                var expiryParagraph = range.Paragraphs.Add();
                // The "g" format in en-US gives short date and short time, the same for every
                // reader.
                string expiryInfo = "Expiry: " + links[0].Expiry.Value.ToString("g", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                expiryParagraph.Range.InsertBefore(expiryInfo);

                // Bold italic covers the label up to but not including the colon: IndexOf gives 6
                // for "Expiry: ", so six characters.
                object expiryItalicBoldStartCharacter = expiryParagraph.Range.Start;
                object expiryItalicBoldEndCharacter = expiryParagraph.Range.Start + expiryInfo.IndexOf(":");

                Word.Range expiryItalicBoldRange =
                                    document.Range(ref expiryItalicBoldStartCharacter, ref expiryItalicBoldEndCharacter);
                expiryItalicBoldRange.Bold = 1;
                expiryItalicBoldRange.Font.Italic = 1;

                // Word measures indents in points; 36 points is half an inch.
                expiryParagraph.Range.ParagraphFormat.LeftIndent = 36;
            }

            if (hasFtp)
            {
                var ftpEmailParagraph = range.Paragraphs.Add();
                // Only the first link's recipient email and password are shown.
                string ftpEmail = "Email: " + links[0].Recipient.Email;
                ftpEmailParagraph.Range.InsertBefore(ftpEmail);

                object ftpEmailItalicBoldStartCharacter = ftpEmailParagraph.Range.Start;
                object ftpEmailItalicBoldEndCharacter = ftpEmailParagraph.Range.Start + ftpEmail.IndexOf(":");

                Word.Range ftpEmailItalicBoldRange = document.Range(ref ftpEmailItalicBoldStartCharacter, ref ftpEmailItalicBoldEndCharacter);
                ftpEmailItalicBoldRange.Bold = 1;
                ftpEmailItalicBoldRange.Font.Italic = 1;
                ftpEmailParagraph.Range.ParagraphFormat.LeftIndent = 36;

                var ftpPasswordParagraph = range.Paragraphs.Add();
                string ftpPassword = "Password: " + links[0].Recipient.Password;
                ftpPasswordParagraph.Range.InsertBefore(ftpPassword);

                object ftpPasswordItalicBoldStartCharacter = ftpPasswordParagraph.Range.Start;
                object ftpPasswordItalicBoldEndCharacter = ftpPasswordParagraph.Range.Start + ftpPassword.IndexOf(":");

                Word.Range ftpPasswordItalicBoldRange =
                                    document.Range(ref ftpPasswordItalicBoldStartCharacter, ref ftpPasswordItalicBoldEndCharacter);
                ftpPasswordItalicBoldRange.Bold = 1;
                ftpPasswordItalicBoldRange.Font.Italic = 1;
                ftpPasswordParagraph.Range.ParagraphFormat.LeftIndent = 36;
            }

            if (hasPassword)
            {
                var passwordParagraph = range.Paragraphs.Add();
                string passwordInfo = "Zip Password: " + links[0].ZipPassword;
                passwordParagraph.Range.InsertBefore(passwordInfo);

                object passwordItalicBoldStartCharacter = passwordParagraph.Range.Start;
                object passwordItalicBoldEndCharacter = passwordParagraph.Range.Start + passwordInfo.IndexOf(":");

                Word.Range passwordItalicBoldRange = document.Range(ref passwordItalicBoldStartCharacter, ref passwordItalicBoldEndCharacter);
                passwordItalicBoldRange.Bold = 1;
                passwordItalicBoldRange.Font.Italic = 1;
                passwordParagraph.Range.ParagraphFormat.LeftIndent = 36;
            }

            var separatorParagraph = range.Paragraphs.Add();
            // The separator closes the list whether or not any detail lines were written.
            separatorParagraph.Range.InsertBefore("__________________________________________________________\n");
        }
    }
}
