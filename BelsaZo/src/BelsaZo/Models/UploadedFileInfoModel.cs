/*
 * Bindable view model for one uploaded file or share. Most notified properties raise
 * PropertyChanged through ViewModelBase, but IsSelected fires OnSelectionChanged instead, and
 * Subject and the auto properties raise nothing. DestinationEmail, Attachments and ShareInfo are
 * computed on every read from Emails, Name, Host, Account and Path. ToUploadedFileInfo copies the
 * stored state into an UploadedFileInfo.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using RalbeTec.Core.DTO;
using RalbeTec.Core.Model.Settings;
using ShareInfo = RalbeTec.Core.Model.ShareInfo;

namespace BelsaZo.Models
{
    public class UploadedFileInfoModel : ViewModelBase
    {
        private HostType hostType;
        public HostType Host
        {
            get { return hostType; }
            set
            {
                hostType = value;
                RaisePropertyChanged(() => Host);
            }
        }

        public event EventHandler OnSelectionChanged;
        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                // Raises OnSelectionChanged on every set, even when the value is unchanged, and
                // raises no PropertyChanged.
                OnSelectionChanged?.Invoke(this, new EventArgs());
            }
        }

        private bool _isInEditMode;

        public bool IsInEditMode
        {
            get => _isInEditMode;
            set
            {
                _isInEditMode = value;
                RaisePropertyChanged(() => IsInEditMode);
            }
        }

        private string _senderEmail;
        public string SenderEmail
        {
            get => _senderEmail;
            set
            {
                _senderEmail = value;
                RaisePropertyChanged(() => SenderEmail);
            }
        }

        public string DestinationEmail
        {
            get { return string.Join(",", Emails); }
        }

        private DateTime _emailSent;
        public DateTime EmailSent
        {
            get => _emailSent;
            set
            {
                _emailSent = value;
                RaisePropertyChanged(() => EmailSent);
            }
        }

        public string Attachments
        {
            // Equals Name, read through a freshly built ShareInfo.
            get { return this.ShareInfo.Text; }
        }

        private DateTime? _expiry;
        public DateTime? Expiry
        {
            get => _expiry;
            set
            {
                _expiry = value;
                RaisePropertyChanged(nameof(Expiry));
            }
        }

        private string _subject;

        public string Subject
        {
            get { return _subject; }
            // Setting Subject raises no change notification, unlike the other editable fields.
            set { _subject = value; }
        }


        public ShareInfo ShareInfo
        {
            get
            {
                return new ShareInfo()
                {
                    Text = this.Name,
                    Address = this.Host == HostType.FTP ? $"ftp://{this.Account.Server}{this.Path}" : null
                };
            }
        }
        public string Name { get; set; }
        public DateTime Created { get; set; }
        public string Path { get; set; }
        public List<string> Emails { get; set; }
        public BaseAccount Account { get; set; }
        public FtpRecipient Recipient { get; set; }

        public string ZipPassword { get; set; }
        public bool IsPathChanged { get; set; }
        public int Id { get; set; }
        public int TransferId { get; set; }
        public string Hash { get; set; }
        private DateTime? _lastUpdate;

        public DateTime? LastUpdated
        {
            get { return _lastUpdate; }
            set
            {
                _lastUpdate = value;
                RaisePropertyChanged(() => LastUpdated);
            }
        }

        private DateTime? _lastDownloaded;

        public DateTime? LastDownloaded
        {
            get { return _lastDownloaded; }
            set
            {
                _lastDownloaded = value;
                RaisePropertyChanged(() => LastDownloaded);
            }
        }

        internal UploadedFileInfo ToUploadedFileInfo()
        {
            // Copies every stored field. It leaves out the computed DestinationEmail, Attachments
            // and ShareInfo, and the UI-only IsSelected and IsInEditMode.
            return new UploadedFileInfo()
            {
                Name = Name,
                Created = Created,
                EmailSent = EmailSent,
                Expiry = Expiry,
                Host = Host,
                Path = Path,
                SenderEmail = SenderEmail,
                Emails = Emails,
                Account = Account,
                Subject = Subject,
                Recipient = Recipient,
                ZipPassword = ZipPassword,
                IsPathChanged = IsPathChanged,
                Id = Id,
                Hash = Hash,
                LastUpdated = LastUpdated,
                LastDownloaded = LastDownloaded,
                TransferId = TransferId
            };
        }
    }
}
