using Newtonsoft.Json;
using RalbeTec.Core.Model;
using RalbeTec.Core.Model.Settings;
using System;
using System.Collections.Generic;

namespace RalbeTec.Core.DTO
{
    /// <summary>
    /// One shared link. For FTP, Path is the remote path; for the service, the share URL.
    /// </summary>
    public class UploadedFileInfo
    {
        public int Id { get; set; }
        public int TransferId { get; set; }
        public string Name { get; set; }
        public HostType Host { get; set; }
        public string Path { get; set; }
        public string Hash { get; set; }
        public DateTime Created { get; set; }
        public DateTime EmailSent { get; set; }
        public string SenderEmail { get; set; }
        public List<string> Emails { get; set; } = new List<string>();
        public string Subject { get; set; }
        public DateTime? Expiry { get; set; }
        public DateTime? LastUpdated { get; set; }
        public DateTime? LastDownloaded { get; set; }
        public bool IsPathChanged { get; set; }
        public string ZipPassword { get; set; }
        /// <summary>
        /// The local file that was uploaded.
        /// </summary>
        public string FilePath { get; set; }
        /// <summary>
        /// Saved with its concrete type, so an FTP link keeps its port after a reload.
        /// </summary>
        [JsonProperty(TypeNameHandling = TypeNameHandling.Auto)]
        public BaseAccount Account { get; set; }
        public FtpRecipient Recipient { get; set; }

        [JsonIgnore]
        public ShareInfo ShareInfo
        {
            get
            {
                return new ShareInfo()
                {
                    Text = this.Name,
                    Address = this.Host == HostType.FTP ? $"ftp://{this.Account?.Server}{this.Path}" : this.Path
                };
            }
        }
    }
}
