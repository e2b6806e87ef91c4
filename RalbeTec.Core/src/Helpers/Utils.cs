/*
 * Static helpers used across the core library: Windows-style paths under the install, Documents
 * and AppData folders, e-mail address checks, size and file-name formatting, HTML mail templates,
 * and pipe-separated error-log writers. The AppData paths all start from GetAppDataFolder and add
 * backslash segments by string concatenation. Some getters create their folder or file on demand,
 * while others only build the string, so callers of GetConfigFile and GetLogFolder cannot assume
 * the folder exists. The string overload of ValidEmails splits a list of addresses and hands the
 * pieces to the list overload, which tests each one against a single regex.
 */
using RalbeTec.Core.DTO.ESR;
using RalbeTec.Core.DTO.FDR;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace RalbeTec.Core.Helpers
{
    public class Utils
    {
        public static string GetInstallFolder()
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                // CodeBase is a file URI; LocalPath turns it into a plain path, and any failure
                // along the way yields null instead of an exception.
                var uri = new Uri(assembly.CodeBase);
                return Path.GetDirectoryName(uri.LocalPath);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Creates the Documents\Ralbetec\Downloads folder on first use, so callers always get an
        /// existing path.
        /// </summary>
        public static string GetDefaultDownloadPath()
        {
            // Personal is the user's Documents folder; the segments are joined with literal
            // backslashes, so the path is Windows-style.
            string downloadPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Ralbetec\\Downloads";

            if (!Directory.Exists(downloadPath))
                Directory.CreateDirectory(downloadPath);

            return downloadPath;
        }

        internal static string GetLogFile()
        {
            Logger.LogInfo("GetConfigFile");
            // Builds the path of log.config beside the running assembly; if the install folder
            // comes back null, the result is just \log.config.
            return GetInstallFolder() + "\\log.config";
        }

        internal static string GetConfigFile()
        {
            Logger.LogInfo("GetConfigFile");
            // Only builds the path; neither the Ralbetec folder nor config.json is created here.
            return GetAppDataFolder() + "\\Ralbetec\\config.json";
        }

        public static string GetLogFolder()
        {
            Logger.LogInfo("GetLogFolder");
            // Like GetConfigFile, this does not create the Logs folder.
            return GetAppDataFolder() + "\\Ralbetec" + "\\Logs";
        }

        /// <summary>
        /// Returns null on failure, so callers that append to it build paths starting with
        /// "\Ralbetec".
        /// </summary>
        private static string GetAppDataFolder()
        {
            Logger.LogInfo("GetAppDataFolder");
            try
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
            catch (Exception ex)
            {
                Logger.LogError("GetAppDataFolder", ex);
                return null;
            }
        }
               

        /// <summary>
        /// With canUploadImage, the template uses {0} as the image source, {1} as the text shown
        /// before a colon, and {2} as both link target and link text. The other template uses {0}
        /// as the background of both cells, {1} and {2} the same way, {3} as the password and {4}
        /// as the expiration date. string.Format ignores arguments a template does not reference,
        /// so callers can pass all five either way.
        /// </summary>
        public static string GetDefaultFileUploadTemplate(bool canUploadImage = false)
        {    
            
            // Meant for string.Format, so any literal brace in these templates must stay doubled.
            if(canUploadImage)
                return "<html><head><meta http-equiv=Content-Type content=\"text/html; " +
            "charset=us-ascii\"><meta name=Generator content=\"Microsoft Word 15" +
            "(filtered)\"><style></style></head><body lang=NL link=\"#0563C1\" vlink=\"#954F72\"><div class=WordSection1><p class=MsoNormal><span lang=EN-GB></span></p>" +
            "<table class=MsoTableGrid border=0 cellspacing=0 cellpadding=0 style='border-collapse:collapse;border:none'>" +
            "<tr><td width=132 rowspan=2 valign=top style='width:98.85pt;padding:0cm 5.4pt 0cm 5.4pt'>" +
            "<p class=MsoNormal><span style='position:absolute;" +
            "z-index:251658240; margin-left:0px;margin-top:10px;width:130px;height:130px'>" +
            "<a href=\"https://www.vendor.example/\"><img width=130 height=130 src=\"{0}\"></a></span></p>" +
            "</td><td width=472 valign=top style='width:354.25pt;padding: 0cm 5.4pt 0cm 5.4pt'><p class=MsoNormal><span class=main-text><span lang=EN-GB style='font-family: \"Calibri\",sans-serif;"             
            +"'></span></span></p><p class=MsoNormal><span " +
            "class=main-text><span lang=EN-GB " +
            "style='font-family: \"Calibri\",sans-serif;'><br>"
            +"{1}:<br><br>" +
            "</span></span></p>" +
            "</td></tr><tr><td width=472 valign=top style='width:354.25pt;" +
            "padding: 0cm 5.4pt 0cm 5.4pt'>" +
            "<p class=MsoNormal><span class=download-text><b><span " +
            "lang=EN-GB style='font-family:\"Calibri\",sans-serif;'></span></b></span></p>" +
            "<p class=MsoNormal><span class=download-text><b><span " +
            "lang=EN-GB style='font-family:\"Calibri\",sans-serif;'>"
            + "<a href=\"{2}\" style=\"text-decoration: none;\">{2}</a></span></b></span><span " +
            "class=download-text><span lang=EN-GB " +
            "style='font-family:\"Calibri\",sans-serif;'></span></span></p>" +
            "</td></tr></table><p class=MsoNormal><span " +
            "lang=EN-GB></span></p></div></body></html>";

            else

            return "<html><head><meta http-equiv=Content-Type content=\"text/html; " +
            "charset=us-ascii\"><meta name=Generator content=\"Microsoft Word 15 " +
            "(filtered)\"><style> <!-- /* Font Definitions */ @font-face {{font-family:\"Cambria Math\"; " +
            "panose-1:2 4 5 3 5 4 6 3 2 4;}} @font-face {{font-family:Calibri; " +
            "panose-1:2 15 5 2 2 2 4 3 2 4;}} /* Style Definitions */ p.MsoNormal, li.MsoNormal, " +
            "div.MsoNormal {{margin:0cm; margin-bottom:.0001pt; font-size:12.0pt; " +
            "font-family:\"Times New Roman\",serif;}} a:link, span.MsoHyperlink {{color:#0563C1; " +
            "text-decoration:underline;}} a:visited, span.MsoHyperlinkFollowed {{color:#954F72; " +
            "text-decoration:underline;}} span.main-text {{mso-style-name:main-text;}} " +
            "span.download-text {{mso-style-name:download-text;}} .MsoChpDefault {{font-size:10.0pt;}} " +
            "@page WordSection1 {{size:595.3pt 841.9pt; margin:70.85pt 70.85pt 70.85pt 70.85pt;}} " +
            "div.WordSection1 {{page:WordSection1;}} --> </style> </head> <body lang=NL " +
            "link=\"#0563C1\" vlink=\"#954F72\"> <div class=WordSection1> <p class=MsoNormal><span " +
            "lang=EN-GB> </span></p> <table class=MsoTableGrid border=0 " +
            "cellspacing=0 cellpadding=0 style='border-collapse:collapse;border:none'> <tr><td width=472 " +
            "valign=top style='width:354.25pt;background:{0};padding: " +
            "0cm 5.4pt 0cm 5.4pt'> <p class=MsoNormal><span class=main-text><span " +
            "lang=EN-GB style='font-family: \"Calibri\",sans-serif;color:white'> </span></span></p> " +
            "<p class=MsoNormal><span class=main-text><span " +
            "lang=EN-GB style='font-family: \"Calibri\",sans-serif;color:white'><br>"
            +"{1}:<br><br>" +
            "</span></span></p> </td> </tr> <tr> <td width=472 valign=top style='width:354.25pt;background:{0};" +
            "padding: 0cm 5.4pt 0cm 5.4pt'> <p class=MsoNormal><span " +
            "class=download-text><b><span lang=EN-GB style='font-family:\"Calibri\",sans-serif;color:white'> " +
            "</span></b></span></p> <p class=MsoNormal><span " +
            "class=download-text><b><span " +
            "lang=EN-GB style='font-family:\"Calibri\",sans-serif;color:white'>" +
            "<a href=\"{2}\" STYLE=\"text-decoration: none;"
            +@" color: white"">{2}</a></span></b></span><span " +
            "class=download-text><span lang=EN-GB style='font-family:\"Calibri\",sans-serif; " +
            "color:white'> </span></span><span lang=EN-GB style='font-family:\"Calibri\",sans-serif; " +
            "color:white'><br> " +
            "<span class=download-text>Password:<b> "
            +"{3}" +
            " </b></span><br> "


            + "<span class=download-text>Expiration Date:<b> "+"{4}" +"</b></span></span></p> " +
            "<p class=MsoNormal><span class=main-text><span " +
            "lang=EN-GB style='font-family: \"Calibri\",sans-serif;color:white'> </span></span></p> " +
            "<p class=MsoNormal><span class=main-text><span " +
            "lang=EN-GB style='font-family: \"Calibri\",sans-serif;color:white'> </span></span></p><br> </td> </tr> " +
            "</table> <p class=MsoNormal><span lang=EN-GB></span></p></div></body></html>";
        }
        
        internal static string GetRandomAccountName()
        {
            // A new Random per call and Next(1000) give a suffix from 0 to 999, such as "RalbeTec
            // Account42", so names can repeat.
            Random random = new Random();
            return string.Format("RalbeTec Account{0}", random.Next(1000));
        }
        
        public static string GetAttachmentTempPath()
        {
            string tempPath = GetAppDataFolder() + "\\Ralbetec" + "\\TempAttachments";

            // Creates TempAttachments under the Ralbetec AppData folder when missing, together
            // with any missing parent folders.
            if (!Directory.Exists(tempPath))
                Directory.CreateDirectory(tempPath);

            return tempPath;
        }

        /// <summary>
        /// Name has millisecond resolution on a 24-hour clock, so zips made one after another get
        /// their own names.
        /// </summary>
        public static string GetZippedFileName()
        {
            return System.IO.Path.Combine(GetAppDataFolder() + "\\Ralbetec", DateTime.Now.ToString("MM-dd-yyyy_HH-mm_ss_fff") + ".zip");
        }
        /// <summary>
        /// Deletes every zip directly in the Ralbetec AppData folder; a file that cannot be deleted
        /// is logged and skipped so the rest are still tried.
        /// </summary>
        public static void DelteZippedFiles()
        {
            // Searches only the top level of the Ralbetec folder, so zips inside Downloads or
            // TempAttachments are left alone.
            string[] filePaths = Directory.GetFiles(GetAppDataFolder() + "\\Ralbetec", "*.zip");
            foreach (var item in filePaths)
            {
                try
                {
                    System.IO.File.Delete(item);
                }
                catch (Exception ex)
                {

                    Logger.LogError("Unable to delete file: " + item, ex);
                }
            }
        }

        public static string GetTempFilePath(string fileName)
        {
            // This Downloads folder sits under AppData, unlike the Documents one returned by
            // GetDefaultDownloadPath.
            string tempPath = GetAppDataFolder() + "\\Ralbetec" + "\\Downloads";
            if(!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }
            string tempFile = Path.Combine(tempPath, fileName);
            if(!System.IO.File.Exists(tempFile))
            {
                // File.Create returns an open stream, which is closed at once so the new empty
                // file is not left locked; an existing file is left as it is.
                System.IO.File.Create(tempFile).Close();
            }
            return tempFile;
        }        

        public static string ConvertFileToByteSize(long number)
        {
            string size;
            // Thresholds are 1024^3, 1024^2 and 1024, and the 1024.0 divisor forces floating-point
            // division so F1 keeps one decimal: 1536 gives "1.5 KB", 1048576 gives "1.0 MB", and
            // 500 gives "500 Bytes". The decimal separator follows the current culture, and a
            // negative number falls to the Bytes branch.
            if (number >= 1073741824) //gb
            {
                size = (number / 1024.0 / 1024 / 1024).ToString("F1") + " GB";
            }
            else if (number >= 1048576) //mb
            {
                size = (number / 1024.0 / 1024).ToString("F1") + " MB";
            }
            else if (number >= 1024) //kb
            {
                size = (number / 1024.0).ToString("F1") + " KB";
            }
            else //bytes
            {
                size = number + " Bytes";
            }

            return size;
        }

        public static string GetUniqueFileName(string directory, string fileName)
        {
            // The counter starts at 1 and rises until no file exists: with report.pdf and
            // report(1).pdf present, the result is the full path of report(2).pdf. When the plain
            // name is free, it is returned unchanged.
            var i = 1;
            var fileNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(fileName);
            var extension = System.IO.Path.GetExtension(fileName);
            var location = directory;

            var fileNameFinal = System.IO.Path.Combine(location, fileNameWithoutExtension + extension);

            while (System.IO.File.Exists(fileNameFinal))
            {
                var tempFileName = string.Format("{0}({1})", fileNameWithoutExtension, i++);
                fileNameFinal = System.IO.Path.Combine(location, tempFileName + extension);
            }

            return fileNameFinal;
        }

        public static bool ValidEmails(string emails)
        {
            return ValidEmails(emails.Split(new string[] { ",", ";", "\r\n", " " }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList());
        }

        public static bool ValidEmails(List<string> emails)
        {
            // Stops at the first failure, and an empty list returns true; double quotes at either
            // end are trimmed, so an address written with its quotes is still accepted.
            foreach (var email in emails)
            {
                if (!IsValidEmail(email.Trim('"')))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool IsValidEmail(string email)
        {
            email = email.Trim();

            return Regex.IsMatch(email, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);
        }

        internal static string GetComputerName()
        {
            return Environment.MachineName;
        }

        public static void WriteRulesOnErrorLog(List<FileDetectionInfo> rulesNotFoundList, string errorFileName, bool append = false)
        {
            // Append defaults to false, which overwrites the file; each line holds the line
            // number, the rule's ToString, the type name and a fixed message, separated by pipes.
            using (TextWriter tw = new StreamWriter(errorFileName, append))
            {
                foreach (FileDetectionInfo item in rulesNotFoundList)
                {
                    tw.WriteLine($"{item.LineNumber}|{item.ToString()}|FileDetectionInfo|You cannot import rules with the ID field populated if a rule with that ID does not currently exist. To import, clear the value in the ID field.");
                }
            }
        }

        public static void WriteEmailSenderRulesOnErrorLog(List<EmailSenderRule> rulesNotFoundList, string errorFileName, bool append = false)
        {
            // Same pipe-separated layout as WriteRulesOnErrorLog, tagged EmailSenderRule.
            using (TextWriter tw = new StreamWriter(errorFileName, append))
            {
                foreach (EmailSenderRule item in rulesNotFoundList)
                {
                    tw.WriteLine($"{item.LineNumber}|{item.ToString()}|EmailSenderRule|You cannot import rules with the ID field populated if a rule with that ID does not currently exist. To import, clear the value in the ID field.");
                }
            }
        }

        /// <summary>
        /// Checks only HResult, so any exception type carrying one of the two codes counts as a
        /// full disk.
        /// </summary>
        public static bool IsDiskFull(Exception ex)
        {
            // HRESULTs of ERROR_HANDLE_DISK_FULL and ERROR_DISK_FULL
            return ex.HResult == -2147024857 || ex.HResult == -2147024784;
        }
    }
}
