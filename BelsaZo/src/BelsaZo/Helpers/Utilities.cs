/*
 * Gathers static helpers for the mail and upload flow: building the upload notice HTML for a
 * message body, checking server URLs and release versions, converting cloud folder trees into
 * bindable models, and summing attachment and file sizes. The methods keep no state of their own,
 * but ReadRecipients changes the list it is given.
 */
using BelsaZo.Models;
using RalbeTec.Core.Model;
using HtmlAgilityPack;
using Outlook = Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using System.Security.Cryptography;
using System.IO;
using RalbeTec.Core.Helpers;
using HtmlDocument = HtmlAgilityPack.HtmlDocument;
using RalbeTec.Core.DTO;
using WinForms = System.Windows.Forms;
using System.Text.RegularExpressions;

namespace BelsaZo.Helpers
{
    public class Utilities
    {
        internal static string InjectHtmlInBody(string ftpLink,string htmlBody, string imagePropertyId, string imagePath)
        {
            string defaultHtml = Utils.GetDefaultFileUploadTemplate(true);
            HtmlDocument htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(defaultHtml);
            string tableString = "";

            string finalHtml = "";

            // SelectNodes yields null rather than an empty collection when nothing matches. The
            // null check therefore chooses between formatting only the first grid table's inner
            // HTML and formatting the whole template.
            var tableTag = htmlDoc.DocumentNode.SelectNodes("//*[@class=\"MsoTableGrid\"]");

            if(tableTag != null)
            {
                string td = tableTag[0].InnerHtml;
                // The argument order is tied to the template's placeholders: with an image on
                // disk, {0} is the image id, {1} the upload text and {2} the link; without one,
                // the text and link shift to {0} and {1}. string.Format throws FormatException on
                // an index that has no argument or on unescaped braces.
                if (!string.IsNullOrEmpty(imagePath) && File.Exists(imagePath))
                {
                    tableString = string.Format(td, imagePropertyId, Constant.UPLOAD_TEXT, ftpLink);
                }
                else
                {
                    tableString = string.Format(td, Constant.UPLOAD_TEXT, ftpLink);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(imagePath) && File.Exists(imagePath))
                {
                    tableString = string.Format(defaultHtml, imagePropertyId, Constant.UPLOAD_TEXT, ftpLink);
                }
                else
                {
                    tableString = string.Format(defaultHtml, Constant.UPLOAD_TEXT, ftpLink);
                }
            }

            

            // The formatted rows are always wrapped in a fresh borderless grid table, even when no
            // table was found and the whole template was formatted.
            finalHtml = "<table class=MsoTableGrid border=0 cellspacing=0 cellpadding=0 style='border-collapse:collapse;border:none'>" + tableString + "</table>";

            // Every ${html} marker in the body is replaced; a body without one comes back
            // unchanged.
            return htmlBody.Replace("${html}", finalHtml);

            
        }
        internal static string GetDefaultImage()
        {
            return Path.Combine(Utils.GetInstallFolder(), "Images\\newiconlogowordwithtm.png");

        }
        internal static bool IsValidUrl(string server)
        {
            // Accepts the http, https, ftp and ftps schemes followed by a host that starts and
            // ends with a letter or digit. A null argument makes Regex.IsMatch throw.
            return Regex.IsMatch(server, @"^(ht|f)tp(s?)\:\/\/[0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*(:(0-9)*)*(\/?)([a-zA-Z0-9\-\.\?\,\'\/\\\+&%\$#_]*)?$");
        }
        internal static bool IsRecipientAlreadyExistInMailItem(List<UploadedFileInfoModel> items, List<string> emails)
        {
            // Returns true on the first address shared with emails, compared exactly and
            // case-sensitively. Empty inputs give false.
            foreach (var item in items)
            {
                foreach (var email in item.Emails)
                {
                    if (emails.Contains(email))
                    {
                        return true;
                    }
                }

            }
            return false;
        }
        internal static ObservableCollection<ItemModel> ConvertToObservableCollection(List<RalbeTec.Core.DTO.Item> folders, EventHandler handler)
        {
            ObservableCollection<ItemModel> model = new ObservableCollection<ItemModel>();
            foreach (var item in folders)
            {
                // Folders are converted recursively and kept only if at least one child survives,
                // so empty folders and folders holding only empty folders are dropped. Anything
                // that is not a CloudFolder is cast to CloudFile, which throws for any other Item
                // type.
                if (item is CloudFolder)
                {
                    var folder = new FolderModel()
                    {
                        Name = item.Name,
                        Path = item.Path,
                        IsFolder = true,
                        Modified = item.Modified,
                        IsExpanded = false,
                        Files = ConvertToObservableCollection((item as CloudFolder).Files, handler)
                    };

                    if(folder.Files.Count > 0)
                    {
                        model.Add(folder);
                    }
                }
                else
                {
                    var file = new FileModel()
                    {
                        Id = item.Id,
                        Name = item.Name,
                        IsFolder = false,
                        Path = item.Path,
                        SharePath = ((CloudFile)item).SharePath,
                        Hash = ((CloudFile)item).Hash,
                        Modified = item.Modified,
                        Size = item.Size,
                    };
                    file.OnSelectionChanged += handler;
                    model.Add(file);
                }
            }
            return model;
        }

        internal static bool IsNewerVersion(string version)
        {
            Logger.LogInfo("IsNewerVersion");
            Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;

            Version current = new Version(currentVersion.Major + "." + currentVersion.Minor + "." + currentVersion.Build);

            Version downloaded = new Version(version);

            Version availableVersion = new Version(downloaded.Major + "." + downloaded.Minor + "." + downloaded.Build);

            Logger.LogInfo("Current Version: " + current.ToString() + ", Downloaded Version: " + availableVersion.ToString());

            if (current.CompareTo(availableVersion) < 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        internal static double GetAttachmentSize(Outlook.Attachments attachments)
        {
            int size = 0;
            foreach (Outlook.Attachment attachment in attachments)
            {
                size += attachment.Size;
            }
            // The byte total is converted to megabytes and rounded to two places; for example,
            // 1,572,864 bytes gives 1.5.
            return Math.Round(size / 1024.00f / 1024.00f, 2);
        }

        internal static List<string> ReadRecipients(List<UploadedFileInfo> links, List<string> recipients)
        {
            List<string> emails = new List<string>();
            foreach (var link in links)
            {
                foreach (var email in link.Emails)
                {
                    // recipients is updated in place as addresses are seen, so an address repeated
                    // across links is returned once. With recipients [a] and emails a, b, b, the
                    // result is [b] and recipients becomes [a, b].
                    if (!recipients.Contains(email))
                    {
                        emails.Add(email);
                        recipients.Add(email);
                    }
                }
            }
            return emails;
        }

        internal static long GetFileSize(List<UploadMetadata> files)
        {
            long size = 0;
            foreach (var file in files)
            {
                // FileInfo.Length throws FileNotFoundException if a listed path does not exist,
                // which aborts the whole sum.
                var info = new FileInfo(file.Path);
                size += info.Length;
            }
            return size;
        }
    }
}
