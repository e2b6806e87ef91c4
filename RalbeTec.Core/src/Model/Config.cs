/*
 * Holds every saved setting: the FTP hosts and recipients, the service accounts and the one signed
 * in, the shared links, the sender and attachment rules, flags, and the link-block layouts.
 * RalbeTecAccountService reads RalbeTecAccount for the credentials of calls that get none and to
 * find the user after a restart, and it matches names from RalbeTecAccounts. SyncService merges
 * Accounts and Recipients with the service's FTP accounts and then saves this object. Flags
 * without an initializer start false; NotifyOnDownload, CanCheckUpdate and
 * IsFileDetectionRuleEnabled start true.
 */
using RalbeTec.Core.DTO;
using RalbeTec.Core.DTO.ESR;
using RalbeTec.Core.DTO.FDR;
using RalbeTec.Core.Model.Settings;
using System;
using System.Collections.Generic;

namespace RalbeTec.Core.Model
{
    /// <summary>
    /// The settings saved in config.json. Collections start empty because PopulateObject appends
    /// the loaded items to them.
    /// </summary>
    public class Config
    {
        public List<Ftp> Accounts { get; set; } = new List<Ftp>();
        public List<FtpRecipient> Recipients { get; set; } = new List<FtpRecipient>();
        public List<RalbeTecAccount> RalbeTecAccounts { get; set; } = new List<RalbeTecAccount>();
        /// <summary>
        /// The signed-in account. SyncService reads its credentials without a null check, so
        /// syncing needs it set.
        /// </summary>
        public RalbeTecAccount RalbeTecAccount { get; set; }
        public List<UploadedFileInfo> FtpLinks { get; set; } = new List<UploadedFileInfo>();
        public List<UploadedFileInfo> RalbetecLinks { get; set; } = new List<UploadedFileInfo>();
        /// <summary>
        /// Link id to the download time already notified.
        /// </summary>
        public Dictionary<int, DateTime?> RalbetecDictionary { get; set; } = new Dictionary<int, DateTime?>();
        public List<EmailSenderRule> EmailSenderRules { get; set; } = new List<EmailSenderRule>();
        public List<FileDetectionInfo> FileAttachmentRules { get; set; } = new List<FileDetectionInfo>();
        /// <summary>
        /// Account email to password.
        /// </summary>
        public Dictionary<string, string> AccountsCredentials { get; set; } = new Dictionary<string, string>();

        public bool IsSyncEnabled { get; set; }
        public bool NotifyOnDownload { get; set; } = true;
        public bool CanCheckUpdate { get; set; } = true;
        public bool IsFileDownloaded { get; set; }
        public bool IsFileDetectionRuleEnabled { get; set; } = true;
        public HostType DefaultHost { get; set; }
        public string DefaultRalbetecAccountName { get; set; }

        /// <summary>
        /// The defaults differ per position: Top writes header, links and footer, Bottom links and
        /// footer, Cursor links only.
        /// </summary>
        public LinkOption Top { get; set; } = new LinkOption { IsHeader = true, IsLinks = true, IsFooter = true };
        public LinkOption Bottom { get; set; } = new LinkOption { IsHeader = false, IsLinks = true, IsFooter = true };
        public LinkOption Cursor { get; set; } = new LinkOption { IsHeader = false, IsLinks = true, IsFooter = false };
        public AttachmentOption Attachment { get; set; } = new AttachmentOption();
    }
}
