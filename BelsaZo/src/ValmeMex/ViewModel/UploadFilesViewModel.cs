/*
 * Runs a file upload dialog. The user picks files and folders, chooses an FTP host or a cloud
 * account (and, for FTP, a recipient), and the pending files are then uploaded as share links or
 * attached to the message. Control comes in through MVVM Light messages that UploadFileToken
 * registers: a ViewLoadMessage resets the state and seeds Files, and a SelectAccountMessage sets
 * the account or recipient. It also comes in through the RelayCommands bound to the view. Files is
 * the shared state, and each add or remove reruns CheckUpload, which recomputes the upload, zip
 * and size flags. An upload runs on a worker thread through rule checks, zipping, account
 * validation and upload, then broadcasts the resulting links under the view's token.
 * OnWindowClosing can cancel an active upload, deletes temporary archives and unregisters the
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using BelsaZo;
using BelsaZo.Enums;
using BelsaZo.Filters;
using BelsaZo.Helpers;
using BelsaZo.Models;
using BelsaZo.Properties;
using BelsaZo.Services;
using BelsaZo.Services.Interfaces;
using BelsaZo.UIMessages;
using BelsaZo.ViewModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using RalbeTec.Core.DTO;
using RalbeTec.Core.Exceptions;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Model;
using RalbeTec.Core.Model.Settings;
using RalbeTec.Core.Services.Interface;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Data;
using BelsaZo.Services.RalbetecApi;

namespace ValmeMex.ViewModel
{
    /// <summary>
    /// Config and ConfigService, used throughout, come from ConfigModelBase. The constructor
    /// assigns ConfigService before it first reads Config.
    /// </summary>
    public class UploadFilesViewModel : ConfigModelBase
    {
        #region private fields

        private IOpenFileDialogService _openFileDialogService;

        private IFtpClientService _ftpClientService;

        private IMessageBoxService _messageService;

        private IZipClientService _zipClientService;

        private IRalbeTecAccountService _ralbeTecService;

        private IShowViewService _selectAccountViewService;

        private string _token;

        /// <summary>
        /// Shared by upload and delete. It is set to null after each upload attempt and on every
        /// view load, and ExecuteUploadCommand and ExecuteDeleteCommand recreate it when it is
        /// null, so a null value means no source is live.
        /// </summary>
        private CancellationTokenSource _cancellationToken;

        /// <summary>
        /// True from Invalidate until the upload ends or is cancelled. OnWindowClosing uses it to
        /// decide whether to ask before closing.
        /// </summary>
        private bool _isActive;

        private bool _isEnabled;

        private bool _isServerSelected;

        private bool _isSetDefault;

        private BaseAccount _selectedAccount;

        private bool _isValidConnection;

        private bool _isFilesSelected;

        private List<FtpRecipient> _recipients;

        private FtpRecipient _selectedRecipient;

        private bool _showUploadPanel;

        private bool _canUpload;

        private bool _hasFiles;

        private string _openFileButtonContent;

        private bool _isControlsDisabled;

        private bool _isValidating;

        private string _validationText;

        private bool _isExpiryRequired;

        private bool _isZipped;

        private bool _canZip;

        private bool _disableZip;

        private bool _canSendZip;

        private DateTime? _expiryDatePart;

        private TimeSpan? _expiryTimePart;

        /// <summary>
        /// Filled from the PasswordBox by ExecutePasswordChange. It is used as the archive password
        /// in PrepareZip and, when sending it is enabled, passed along with the upload. It is reset
        /// to an empty string after each upload run.
        /// </summary>
        private string _password;

        private bool _hasRecipients;

        private CloudType _cloudType;

        private bool _isFtp;

        private bool _isCloudTypeSelected;

        private bool _isEnabledZipSendPassword;

        private bool _isSetDefaultHost;

        /// <summary>
        /// True only while the IsFTP setter runs UpdateControls. It keeps OnViewLoadMessageReceived
        /// from setting IsFTP again from Config.DefaultHost, which would recurse into the setter.
        /// </summary>
        private bool _invokedByRadiobutton;

        private string _zipText;

        /// <summary>
        /// Count and Total hold the file count and byte size that CheckUpload computes over every
        /// listed entry. Total gates AttachCommand.
        /// </summary>
        private int _count;

        private long _total;

        private bool _isTopChecked;

        private bool _isCursorChecked;

        private bool _isBottomChecked;

        private LinkInsertPosition _linkPosition;

        /// <summary>
        /// Set true after a failed upload and false when an upload starts or its links are
        /// broadcast. A ViewLoadMessage can overwrite it from IsPositionLocked.
        /// </summary>
        private bool _lockPostion;
        #endregion
        public ObservableCollection<UploadMetadata> Files { get; set; }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;
                RaisePropertyChanged(() => IsActive);
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                RaisePropertyChanged(() => IsEnabled);
            }
        }

        public bool IsServerSelected
        {
            get => _isServerSelected;
            set
            {
                _isServerSelected = value;
                RaisePropertyChanged(() => IsServerSelected);
            }
        }

        public bool IsSetDefault
        {
            get => _isSetDefault;
            set
            {
                _isSetDefault = value;
                RaisePropertyChanged(() => IsSetDefault);
            }
        }


        /// <summary>
        /// Selecting an account clears IsValidConnection. A non-null account turns on the server
        /// and upload-panel flags, mirrors its IsDefault flag, reruns CheckUpload because CanUpload
        /// depends on an account, and sets HasRecipients when any configured recipient names this
        /// account as its host. Setting null leaves IsServerSelected and ShowUploadPanel as they
        /// were, so callers reset those themselves. TestConnectionCommand is re-queried because
        /// CanExecute depends on this value.
        /// </summary>
        public BaseAccount SelectedAccount
        {
            get => _selectedAccount;
            set
            {
                _selectedAccount = value;
                IsValidConnection = false;

                if (_selectedAccount != null)
                {
                    IsServerSelected = true;
                    ShowUploadPanel = IsServerSelected;
                    IsSetDefault = SelectedAccount.IsDefault;
                    CheckUpload();
                    HasRecipients = Config.Recipients.Any(t => t.ReferencedHostName.Equals(_selectedAccount?.Name));


                }
                RaisePropertyChanged(() => SelectedAccount);
                TestConnectionCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsValidConnection
        {
            get => _isValidConnection;
            set
            {
                _isValidConnection = value;
                RaisePropertyChanged(() => IsValidConnection);
            }
        }

        public bool IsFilesSelected
        {
            get => _isFilesSelected;
            set
            {
                _isFilesSelected = value;
                RaisePropertyChanged(() => IsFilesSelected);
            }
        }

        public ListCollectionView RecipientsCollectionView { get; set; }



        public FtpRecipient SelectedRecipient
        {
            get => _selectedRecipient;
            set
            {
                _selectedRecipient = value;
                RaisePropertyChanged(() => SelectedRecipient);
            }
        }
        public bool ShowUploadPanel
        {
            get => _showUploadPanel;
            set
            {
                _showUploadPanel = value;
                RaisePropertyChanged(() => ShowUploadPanel);
            }
        }

        public bool CanUpload
        {
            get => _canUpload;
            set
            {
                _canUpload = value;
                RaisePropertyChanged(() => CanUpload);
            }
        }

        public bool HasFiles
        {
            get => _hasFiles;
            set
            {
                _hasFiles = value;
                RaisePropertyChanged(() => HasFiles);
            }
        }

        public string OpenFileButtonContent
        {
            get => _openFileButtonContent;
            set
            {
                _openFileButtonContent = value;
                RaisePropertyChanged(() => OpenFileButtonContent);
            }
        }

        public bool IsControlsDisabled
        {
            get => _isControlsDisabled;
            set
            {
                _isControlsDisabled = value;
                RaisePropertyChanged(() => IsControlsDisabled);
            }
        }

        public bool IsValidating
        {
            get => _isValidating;
            set
            {
                _isValidating = value;
                RaisePropertyChanged(() => IsValidating);
            }
        }

        public string ValidationText
        {
            get => _validationText;
            set
            {
                _validationText = value;
                RaisePropertyChanged(() => ValidationText);
            }
        }
        public bool IsExpiryRequired
        {
            get => _isExpiryRequired;
            set
            {
                _isExpiryRequired = value;
                RaisePropertyChanged(() => IsExpiryRequired);
            }
        }

        public bool IsZipped
        {
            get => _isZipped;
            set
            {
                _isZipped = value;
                RaisePropertyChanged(() => IsZipped);
            }
        }

        public bool CanZip
        {
            get => _canZip;
            set
            {
                _canZip = value;
                RaisePropertyChanged(() => CanZip);
            }
        }


        public bool DisableZip
        {
            get => _disableZip;
            set
            {
                _disableZip = value;
                RaisePropertyChanged(() => DisableZip);
            }
        }

        public bool CanSendZipPassword
        {
            get => _canSendZip;
            set
            {
                _canSendZip = value;
                RaisePropertyChanged(() => CanSendZipPassword);
            }
        }

        /// <summary>
        /// Combined from ExpiryDatePart and ExpiryTimePart only when both are set. Clearing either
        /// part leaves the last combined value here. The upload reads it only when IsExpiryRequired
        /// is true.
        /// </summary>
        public DateTime? ExpiryDate { get; set; }

        /// <summary>
        /// Picking a date with no time yet sets the time to 10 hours. For example, a date part at
        /// midnight becomes an ExpiryDate at 10:00 on that day. Clearing the date also clears the
        /// time. ExpiryTimePart is notified because either branch may change it.
        /// </summary>
        public DateTime? ExpiryDatePart
        {
            get => _expiryDatePart;
            set
            {
                if (_expiryDatePart != value)
                {
                    _expiryDatePart = value;
                    RaisePropertyChanged(() => ExpiryDatePart);

                    if (_expiryDatePart != null)
                    {
                        if (_expiryTimePart == null)
                            _expiryTimePart = TimeSpan.FromHours(10);
                    }
                    else
                        _expiryTimePart = null;

                    RaisePropertyChanged(() => ExpiryTimePart);

                    if (ExpiryDatePart != null && ExpiryTimePart != null)
                        ExpiryDate = ExpiryDatePart?.AddTicks(ExpiryTimePart.Value.TimeOfDay.Ticks);
                }
            }
        }

        /// <summary>
        /// The time is stored as a TimeSpan but exposed as a DateTime on today's date so a time
        /// control can bind to it. The setter keeps only TimeOfDay, so a picked value of today
        /// 14:30 stores 14:30 and moves ExpiryDate to the date part plus 14:30.
        /// </summary>
        public DateTime? ExpiryTimePart
        {
            get
            {
                if (_expiryTimePart == null)
                    return null;

                return DateTime.Now.Date.AddTicks(_expiryTimePart.Value.Ticks);
            }

            set
            {

                // The comparison uses the projected getter value, so re-setting the same time of
                // day raises no notification and leaves ExpiryDate unchanged.
                if (ExpiryTimePart != value)
                {
                    _expiryTimePart = value?.TimeOfDay;
                    RaisePropertyChanged(() => ExpiryTimePart);

                    if (ExpiryDatePart != null && ExpiryTimePart != null)
                        ExpiryDate = ExpiryDatePart?.AddTicks(ExpiryTimePart.Value.TimeOfDay.Ticks);
                }
            }
        }

        public bool HasRecipients
        {
            get => _hasRecipients;
            set
            {
                _hasRecipients = value;
                RaisePropertyChanged(() => HasRecipients);
            }
        }

        /// <summary>
        /// Raises no change notification of its own. It only marks that a cloud type has been
        /// chosen.
        /// </summary>
        public CloudType CloudType
        {
            get => _cloudType;
            set
            {
                _cloudType = value;
                IsCloudTypeSelected = true;
            }
        }

        /// <summary>
        /// Switching between FTP and the cloud account clears IsSetDefaultHost first. Once
        /// NeedUpdate is true, it reruns the full reset through UpdateControls with
        /// _invokedByRadiobutton raised. IsSetDefaultHost is then re-checked when
        /// Config.DefaultHost matches the newly chosen side, and that writes the host back and
        /// saves the config.
        /// </summary>
        public bool IsFTP
        {
            get => _isFtp;
            set
            {
                _isFtp = value;
                IsSetDefaultHost = false;

                if (NeedUpdate)
                {
                    _invokedByRadiobutton = true;
                    UpdateControls();
                    _invokedByRadiobutton = false;
                }

                if (value)
                {
                    if (Config.DefaultHost == HostType.FTP)
                        IsSetDefaultHost = true;
                }
                else
                {
                    if (Config.DefaultHost == HostType.RalbeTec)
                        IsSetDefaultHost = true;
                }
                RaisePropertyChanged(() => IsFTP);
            }
        }

        /// <summary>
        /// False until the first view load has set IsFTP from the config. This lets that initial
        /// assignment skip UpdateControls, and every later toggle triggers a reset.
        /// </summary>
        public bool NeedUpdate { get; private set; }

        public bool IsCloudTypeSelected
        {
            get => _isCloudTypeSelected;
            set
            {
                _isCloudTypeSelected = value;
                RaisePropertyChanged(() => IsCloudTypeSelected);
            }
        }

        public bool IsEnabledZipSendPassword
        {
            get => _isEnabledZipSendPassword;
            set
            {
                _isEnabledZipSendPassword = value;
                RaisePropertyChanged(() => IsEnabledZipSendPassword);
            }
        }

        /// <summary>
        /// A true value stores the current side as Config.DefaultHost and saves the config at once.
        /// A false value changes only the flag and leaves the saved default in place.
        /// </summary>
        public bool IsSetDefaultHost
        {
            get => _isSetDefaultHost;
            set
            {

                _isSetDefaultHost = value;
                if (value)
                {
                    if (IsFTP)
                        Config.DefaultHost = HostType.FTP;
                    else
                        Config.DefaultHost = HostType.RalbeTec;

                    ConfigService.SaveConfig();
                }

                RaisePropertyChanged(() => IsSetDefaultHost);
            }
        }

        public string ZipText
        {
            get => _zipText;
            set
            {
                _zipText = value;
                RaisePropertyChanged(() => ZipText);
            }
        }

        public int Count
        {
            get => _count;
            set
            {
                _count = value;
                RaisePropertyChanged(() => Count);
            }
        }

        public long Total
        {
            get => _total;
            set
            {
                _total = value;
                RaisePropertyChanged(() => Total);
            }
        }

        public bool IsTopChecked
        {
            get => _isTopChecked;
            set
            {
                _isTopChecked = value;
                RaisePropertyChanged(() => IsTopChecked);
            }
        }

        public bool IsCursorChecked
        {
            get => _isCursorChecked;
            set
            {
                _isCursorChecked = value;
                RaisePropertyChanged(() => IsCursorChecked);
            }
        }

        public bool IsBottomChecked
        {
            get => _isBottomChecked;
            set
            {
                _isBottomChecked = value;
                RaisePropertyChanged(() => IsBottomChecked);
            }
        }

        /// <summary>
        /// Only the flag matching the new position is set to true, and the other two flags are not
        /// touched here. LinkPosition itself raises no notification. The value is sent with each
        /// ShareLinkMessage.
        /// </summary>
        public LinkInsertPosition LinkPosition
        {
            get => _linkPosition;
            set
            {
                if (value == LinkInsertPosition.Top)
                    IsTopChecked = true;

                else if (value == LinkInsertPosition.Cursor)
                    IsCursorChecked = true;

                else
                    IsBottomChecked = true;

                _linkPosition = value;
            }
        }

        public bool LockPostion
        {
            get => _lockPostion;
            set
            {
                _lockPostion = value;
                RaisePropertyChanged(() => LockPostion);
            }
        }

        /// <summary>
        /// Each collaborator is injected. The ListCollectionView wraps the Config.Recipients list
        /// object itself rather than a copy built here. LinkPosition starts at Top, which sets
        /// IsTopChecked.
        /// </summary>
        public UploadFilesViewModel(IOpenFileDialogService fileDialogService, IFtpClientService clientService,
            IRalbeTecAccountService ralbetecService,
            IConfigService configService, IMessageBoxService messageService, IZipClientService zipClientService,
            IShowViewService selectAccountViewService)
        {
            _openFileDialogService = fileDialogService;
            _ftpClientService = clientService;
            _messageService = messageService;
            _zipClientService = zipClientService;
            _ralbeTecService = ralbetecService;
            _selectAccountViewService = selectAccountViewService;


            ConfigService = configService;
            OpenFileDialogCommand = new RelayCommand<object>(ExecuteOpenFileDialogCommand);
            CancelUploadCommand = new RelayCommand(ExecuteCancelUploadCommand);
            DeleteCommand = new RelayCommand<object>(ExecuteDeleteCommand);
            TestConnectionCommand = new RelayCommand(ExecuteTestConnection, CanExecute);
            DoneCommand = new RelayCommand(ExecuteDoneCommand);
            UploadCommand = new RelayCommand(ExecuteUploadCommand);
            PasswordChangedCommand = new RelayCommand<object>(ExecutePasswordChange);
            SelectAccountCommand = new RelayCommand<object>(ExecuteSelectAccountCommand);
            LinkPositionCommand = new RelayCommand<object>(ExecuteLinkPositionCommand);
            AttachCommand = new RelayCommand(ExecuteAttachCommand, CanAttach);
            Files = new ObservableCollection<UploadMetadata>();
            _cancellationToken = new CancellationTokenSource();
            // Subscribed right after Files is created, so each later add or remove reruns
            // CheckUpload.
            Files.CollectionChanged += Files_CollectionChanged;
            _recipients = Config.Recipients;
            RecipientsCollectionView = new ListCollectionView(_recipients);
            SelectedRecipient = null;
            OpenFileButtonContent = "Select Files";
            IsControlsDisabled = false;
            ValidationText = "";
            LinkPosition = LinkInsertPosition.Top;
            LockPostion = false;
        }

        /// <summary>
        /// Must run before the view loads, because the ViewLoadMessage is registered under the
        /// per-view token. The same _token is used for outgoing link, attachment and close
        /// messages. Account selections arrive under the fixed UPLOAD_FILES_VIEW_TOKEN instead.
        /// </summary>
        internal void UploadFileToken(string token)
        {
            Logger.LogInfo("UploadFileToken");
            _token = token;
            Messenger.Default.Register<ViewLoadMessage>(this, _token, OnViewLoadMessageReceived);
            Messenger.Default.Register<SelectAccountMessage>(this, Tokens.UPLOAD_FILES_VIEW_TOKEN,
                OnSelectedAccountMessageReceived);
        }

        /// <summary>
        /// Mirrors both registrations in UploadFileToken, with the same tokens and handlers.
        /// </summary>
        private void UnregisterMessages()
        {
            Messenger.Default.Unregister<ViewLoadMessage>(this, _token, OnViewLoadMessageReceived);
            Messenger.Default.Unregister<SelectAccountMessage>(this, Tokens.UPLOAD_FILES_VIEW_TOKEN,
                OnSelectedAccountMessageReceived);
        }

        /// <summary>
        /// Only Add and Remove trigger a recheck. Files.Clear raises Reset, which does not, so
        /// OnViewLoadMessageReceived calls CheckUpload itself after clearing and refilling.
        /// </summary>
        private void Files_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add ||
                e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                CheckUpload();
            }
        }

        /// <summary>
        /// Handles the reply from the account selection dialog. A host or cloud account becomes the
        /// selection. A recipient replaces only SelectedRecipient. A null account with the
        /// Recipient type clears only the recipient, and any other type clears the whole server
        /// selection. The dialog is closed in every case.
        /// </summary>
        private void OnSelectedAccountMessageReceived(SelectAccountMessage obj)
        {
            Logger.LogInfo("OnSelectedAccountMessageReceived");

            if (obj.CurrentAccount is Ftp || obj.CurrentAccount is RalbeTecAccount)
            {
                SelectedAccount = obj.CurrentAccount;

                if (SelectedAccount != null)
                {

                    IsSetDefault = SelectedAccount.IsDefault;
                    IsServerSelected = true;

                    //if the recipient referenced host is not selected account, reset
                    if (SelectedRecipient?.ReferencedHostName.Equals(SelectedAccount.Name) != true)
                        SelectedRecipient = null;
                }
            }
            else if (obj.CurrentAccount is FtpRecipient)
            {
                SelectedRecipient = (FtpRecipient)obj.CurrentAccount;
            }


            if (obj.CurrentAccount == null)
            {
                if (obj.AccountType == FtpAccountType.Recipient)
                {
                    SelectedRecipient = null;
                }
                else
                {
                    IsSetDefault = false;
                    IsServerSelected = false;
                    SelectedAccount = null;
                    HasRecipients = false;

                    //server or recipient list is closed, reset selected recipient 
                    if (obj.AccountType == FtpAccountType.Ftp)
                        SelectedRecipient = null;
                }
            }

            _selectAccountViewService.CloseDialog();
        }
        /// <summary>
        /// A null message comes from UpdateControls after an FTP/cloud toggle. In that case Files,
        /// LinkPosition and LockPostion keep their values and only the other state is reset. A real
        /// message clears Files and refills it from its attachments.
        /// </summary>
        private void OnViewLoadMessageReceived(ViewLoadMessage msg)
        {
            Logger.LogInfo("OnViewLoadMessageReceived");

            OpenFileButtonContent = "Select Files";
            ValidationText = "";

            if (msg != null)
            {
                Files.Clear();

            }
            SelectedAccount = null;
            SelectedRecipient = null;
            IsActive = false;
            IsServerSelected = false;
            IsValidConnection = false;
            ShowUploadPanel = false;
            IsValidating = false;
            IsControlsDisabled = false;
            CanZip = false;
            DisableZip = true;
            // The zip box starts checked but disabled. CheckUpload at the end decides whether
            // zipping is offered for the loaded files.
            IsZipped = true;
            IsEnabledZipSendPassword = false;
            CanSendZipPassword = false;
            IsServerSelected = false;
            ExpiryDatePart = null;
            ExpiryTimePart = null;
            IsExpiryRequired = false;
            IsSetDefault = false;
            HasRecipients = false;

            // NeedUpdate is held false while IsFTP is set from the saved default host, so the
            // IsFTP setter does not call UpdateControls and re-enter this method.
            if (_invokedByRadiobutton == false)
            {
                NeedUpdate = false;
                if (Config.DefaultHost == HostType.FTP)
                {
                    CloudType = CloudType.FTP;
                    IsFTP = true;
                }
                else
                {
                    CloudType = CloudType.Ralbetec;
                    IsFTP = false;
                }

                NeedUpdate = true;
            }

            // Rebuilt so recipients added in the config since the last load appear.
            // RecipientsCollectionView has a plain setter, so replacing it raises no change
            // notification.
            _recipients = Config.Recipients;
            RecipientsCollectionView = new ListCollectionView(_recipients);
            SelectedRecipient = null;
            // Dropping the source here means the next upload or delete creates a fresh one.
            _cancellationToken = null;

            if (msg != null)
            {
                if (msg.Attachments?.Count > 0)
                {
                    foreach (var attachment in msg.Attachments)
                    {
                        Files.Add(attachment);
                    }

                }

                LinkPosition = msg.LinkPosition;
                LockPostion = msg.IsPositionLocked;
            }

            CheckUpload();
            // Runs after CheckUpload, so preselecting a default account reruns CheckUpload through
            // the SelectedAccount setter with Files already filled.
            UpdateDefaultAccounts();
        }

        #region command handler

        public RelayCommand<object> OpenFileDialogCommand { get; private set; }

        /// <summary>
        /// The parameter must be a boxed FileType, or the cast throws. Entries are de-duplicated by
        /// Name only, so a second file with the same name from another folder is skipped.
        /// </summary>
        public void ExecuteOpenFileDialogCommand(object fileType)
        {
            Logger.LogInfo($"ExecuteOpenFileDialogCommand, FileType: {fileType}");
            FileType type = (FileType)fileType;

            var selectedFile = _openFileDialogService.OpenFileDialog(type);
            if (selectedFile.Count > 0)
            {
                foreach (UploadMetadata file in selectedFile)
                {
                    if (!Files.Any(t => t.Name == file.Name))
                        Files.Add(file);
                }
            }
        }

        public RelayCommand StartUploadCommand { get; private set; }
        /// <summary>
        /// Called on a worker thread by ExecuteUploadCommand, and only entries not yet uploaded are
        /// sent. With zipping chosen and allowed, every pending entry goes into one archive.
        /// Otherwise only folders are zipped, together into one archive, and loose files are sent
        /// as they are. For example, two files and a folder with zipping off upload the two files
        /// plus one archive.
        /// </summary>
        public async Task ExecuteStartUploadCommand()
        {
            Logger.LogInfo("ExecuteStartUploadCommand");

            var files = Files.Where(t => t.IsUploadCompleted == false).ToList();

            if (files?.Count > 0)
            {
                IsValidating = true;
                LockPostion = false;

                //zip all files and only folders
                if (CanZip && IsZipped)
                {
                    // A false result means the user cancelled the rule dialog. The upload stops
                    // before anything is zipped or marked as uploading.
                    if (Config.IsFileDetectionRuleEnabled)
                    {
                        Logger.LogInfo("Validating FAR for files and folders");

                        ValidationText = "Validating FAR...";
                        if (!ValidateFileAttachmentRules(FarViewAction.Upload))
                        {
                            Logger.LogInfo("User has selected cancel button. Cancel attach and return");
                            IsActive = false;
                            IsValidating = false;
                            return;
                        }
                    }

                    Logger.LogInfo("Zipping all selected files");
                    // PrepareZip replaces the contents of files with the single archive entry, so
                    // the upload below sends only that archive.
                    await PrepareZip(files);
                }
                else //zip only folders
                {
                    // Folders are taken out of files first. PrepareZip then turns the folders list
                    // into one archive entry, which is appended back, so the final list holds the
                    // loose files plus that archive.
                    var folders = files.Where(t => t.IsDirectory).ToList();
                    foreach (var depFile in folders)
                    {
                        files.Remove(depFile);
                    }
                    if (folders.Count > 0)
                    {
                        if (Config.IsFileDetectionRuleEnabled)
                        {
                            ValidationText = "Validating FAR...";
                            Logger.LogInfo("Validating FAR for folders");
                            if (!ValidateFileAttachmentRules(FarViewAction.Upload, onlyDir: true))
                            {
                                Logger.LogInfo("User has selected cancel button. Cancel attach and return");
                                IsActive = false;
                                IsValidating = false;
                                return;
                            }
                        }


                        Logger.LogInfo("Zipping only folders");
                        await PrepareZip(folders);
                        files.AddRange(folders);
                    }
                }

                foreach (var file in files)
                {
                    file.IsUploading = true;
                }

                ValidationText = "Validating Account...";
                IsValidating = true;
                List<UploadedFileInfo> uploadedFiles = null;
                // The password goes to the server only when the upload is zipped, the
                // send-password option is checked and a password was typed. Otherwise null is
                // passed.
                string zipPass = IsZipped && CanSendZipPassword && !string.IsNullOrEmpty(_password) ? _password : null;
                DateTime? expiry = IsExpiryRequired ? ExpiryDate : null;

                //initialize ralbetec service and upload
                if (CloudType == CloudType.Ralbetec)
                {
                    try
                    {
                        Logger.LogInfo("Validating Ralbetec account: " + SelectedAccount.Email);

                        // The account is verified again before every upload. A null result shows
                        // an error and ends the run without throwing.
                        var acc = await _ralbeTecService.VerifyAccountAsync(SelectedAccount.Email, SelectedAccount.Password, true);
                        if (acc != null)
                        {
                            ValidationText = "Calculating Upload files size...";
                            var currentUploadSize = Utilities.GetFileSize(files);

                            // The upload fails when the free space is smaller than the total
                            // upload size. For example, a quota of 100 MB with 95 MB used leaves 5
                            // MB, so a 6 MB upload throws. ExecuteUploadCommand turns this into
                            // the free-space dialog.
                            if (acc.Quota - acc.Usage < currentUploadSize)
                            {
                                Logger.LogInfo(
                                    $"Upload Size: {currentUploadSize}\nAccount Quota: {acc.Quota}\nAccount Usage: {acc.Usage}");
                                Logger.LogInfo($"Quota Exceed: {acc.Quota - acc.Usage} < {currentUploadSize}");
                                throw new RalbetecQuotaExceedException("Quota exceeded");
                            }

                            // From here IsActive is true and the controls are disabled, so closing
                            // the window asks before cancelling.
                            Invalidate();
                            Logger.LogInfo("Uploading files to Ralbetec account");
                            uploadedFiles = await _ralbeTecService.UploadFilesAsync(files, acc, zipPass, expiry, _cancellationToken.Token);

                        }
                        else
                        {
                            IsValidating = false;
                            foreach (var file in files)
                            {
                                file.IsUploading = false;
                            }
                            var msg = "Invalid account: " + SelectedAccount.Email;
                            Logger.LogError(msg, new Exception(msg));
                            _messageService.ShowMessage(msg, "Upload", MessageBoxType.Error);
                        }
                    }
                    catch (UnauthorizedException)
                    {
                        IsValidating = false;
                        IsActive = false;
                        LockPostion = true;
                        foreach (var file in files)
                        {
                            file.IsUploading = false;
                        }
                        throw;
                    }
                    catch (Exception)
                    {
                        IsValidating = false;
                        IsActive = false;
                        LockPostion = true;
                        foreach (var file in files)
                        {
                            file.IsUploading = false;
                        }
                        throw;

                    }
                }
                //initialize ftp service and upload
                else if (CloudType == CloudType.FTP)
                {
                    try
                    {
                        Logger.LogInfo("Validating Ftp account: " + SelectedAccount.Email);
                        // A failed connect that does not throw resets the validation text and the
                        // file flags without showing a message.
                        if (await _ftpClientService.ConnectAsync(SelectedAccount))
                        {
                            Invalidate();
                            var ftp = (Ftp)SelectedAccount;
                            // The recipient is read once before the await, so a selection change
                            // during the upload does not affect this run.
                            var recipient = SelectedRecipient;
                            Logger.LogInfo("Uploading files to Ftp account");
                            uploadedFiles = await _ftpClientService.UploadFilesAsync(files, ftp, zipPass, expiry, recipient, _cancellationToken.Token);
                        }
                        else
                        {
                            IsValidating = false;
                            foreach (var file in files)
                            {
                                file.IsUploading = false;
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        IsValidating = false;
                        IsActive = false;
                        LockPostion = true;
                        foreach (var file in files)
                        {
                            file.IsUploading = false;
                        }
                        throw e;
                    }
                }

                //response for upload
                if (uploadedFiles?.Count > 0)
                {
                    ShareLinkMessage msg = new ShareLinkMessage();
                    msg.Links = uploadedFiles;
                    msg.Action = ShareLinkAction.Add;
                    msg.LinkPosition = LinkPosition;
                    _cancellationToken.Token.ThrowIfTaskCancellationRequested();
                    MessengerHelper.BroadcastMessage(msg, _token);

                    // update My Files
                    MessengerHelper.BroadcastMessage(new UpdateSendlixMessage());
                    LockPostion = false;
                }

                // Runs after every run that does not throw. It clears the zip and password options
                // and re-enables the controls. CanUpload counts entries still not marked
                // IsUploadCompleted.
                CanZip = CanSendZipPassword = false;
                _password = "";
                IsActive = false;
                IsControlsDisabled = false;
                CanUpload = Files.Where(t => t.IsUploadCompleted == false).ToList().Count > 0;
            }
        }
        /// <summary>
        /// Always writes one archive of the given paths to the name Utils.GetZippedFileName
        /// returns, using the current password. It then replaces the caller's list contents with a
        /// single entry for that archive, and both callers rely on this. With update true (the
        /// upload path), it also shows status, waits two seconds and swaps the zipped entries for
        /// the archive in Files on the UI thread. With update false (the attach path), Files is
        /// left untouched.
        /// </summary>
        private async Task PrepareZip(List<UploadMetadata> files, bool update = true)
        {
            Logger.LogInfo("PrepareZip");
            if (update)
            {
                ValidationText = "Preparing Zip...";
            }

            var zippedFileName = Utils.GetZippedFileName();

            if (update)
            {
                await Task.Delay(TimeSpan.FromSeconds(2));
            }

            //Remove the files we are zipping
            if (update)
            {
                // Files is bound to the view, so changes are marshalled to the UI thread.
                // CheckBeginInvokeOnUI may run the change later, so the list and the UI can
                // briefly differ; the queued change works on its own copy of the entries, since
                // files is cleared below.
                var zippedFiles = files.ToList();
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    foreach (var file in zippedFiles)
                    {
                        Files.Remove(file);
                    }

                });
            }
            _zipClientService.CreateZip(files.Select(t=> new ZipMetadata
            {
                Path = t.Path,
                IsDirectory = t.IsDirectory
            }), zippedFileName, _password);

            files.Clear();

            // The size is read from disk, so the archive must exist once CreateZip returns, or
            // FileInfo.Length throws.
            var zipFile = new UploadMetadata
            {
                Path = zippedFileName,
                Name = Path.GetFileName(zippedFileName),
                Size = new FileInfo(zippedFileName).Length
            };

            files.Add(zipFile);
            if (update)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    Files.Add(zipFile);
                });
            }
        }

        /// <summary>
        /// Ends the validating phase and enters the active upload phase: the status is cleared, the
        /// controls are locked and IsActive is raised.
        /// </summary>
        private void Invalidate()
        {
            IsValidating = false;
            ValidationText = "";
            IsControlsDisabled = true;
            IsActive = true;
        }
        #endregion

        #region handle cancel upload

        public RelayCommand CancelUploadCommand { get; private set; }
        /// <summary>
        /// The null check covers the time between uploads, when no source exists. The running
        /// upload sees the cancel through its token. ExecuteUploadCommand then suppresses the error
        /// message because a cancellation was requested.
        /// </summary>
        public void ExecuteCancelUploadCommand()
        {
            Logger.LogInfo("ExecuteCancelUploadCommand");
            _cancellationToken?.Cancel();
            IsActive = false;
            IsControlsDisabled = false;
        }



        #endregion handle cancel upload command

        #region handle load account list command 

        public RelayCommand<object> SelectAccountCommand { get; private set; }
        /// <summary>
        /// The parameter must be a boxed FtpAccountType. The request is broadcast without a token
        /// to the account selection view, and the dialog is then shown. The reply is handled by
        /// OnSelectedAccountMessageReceived, which closes the dialog. A recipient request also
        /// carries the current account so recipients can be matched to that host.
        /// </summary>
        public void ExecuteSelectAccountCommand(object accountType)
        {
            Logger.LogInfo("ExecuteSelectAccountCommand");
            if ((FtpAccountType)accountType == FtpAccountType.Ftp)
            {
                SelectAccountMessage msg = new SelectAccountMessage
                {
                    Cloud = CloudType,
                    CurrentAccount = SelectedAccount,
                    AccountType = FtpAccountType.Ftp
                };

                MessengerHelper.BroadcastMessage(msg);
            }
            else
            {
                SelectAccountMessage msg = new SelectAccountMessage()
                {
                    Cloud = CloudType,
                    AccountType = FtpAccountType.Recipient,
                    CurrentAccount = SelectedAccount,
                    RecipientAccount = SelectedRecipient
                };

                MessengerHelper.BroadcastMessage(msg);
            }
            _selectAccountViewService.ShowDialog();
        }

        #endregion

        #region handle delete file command

        public RelayCommand<object> DeleteCommand { get; private set; }
        /// <summary>
        /// A pending entry is only dropped from the list. An uploaded one is deleted from the
        /// server through the FTP client after the user confirms. It is then removed from the list
        /// and its link is removed from the message even when the delete reports false. Errors are
        /// shown and logged here because this handler is async void.
        /// </summary>
        public async void ExecuteDeleteCommand(object data)
        {
            UploadMetadata file = (data as UploadMetadata);
            if (file.IsUploadCompleted)
            {
                var result = _messageService.ShowMessage("This will remove the file from the server, and the message. Continue?", "RalbeTec", MessageBoxType.Question);
                // ShowMessage returns a nullable bool, and a null reply counts as no.
                if (result != null && result == true)
                {

                    try
                    {
                        IsValidating = true;
                        ValidationText = "Deleting file: " + file.Name + "...";
                        if (_cancellationToken == null) _cancellationToken = new CancellationTokenSource();
                        var deleteResult = await _ftpClientService.DeleteFileAsync(file.UploadPath, _cancellationToken.Token);
                        if (deleteResult)
                        {
                            Logger.LogInfo("File deleted: " + file.Name);

                        }
                        else
                        {
                            Logger.LogInfo("File not deleted: " + file.Name);
                        }

                        ValidationText = "Updating compose message...";

                        // The short pause lets the status text be shown before the list changes.
                        await Task.Delay(500);
                        Files.Remove(file);
                        // Remove the link from the email body
                        MessengerHelper.BroadcastMessage(new ShareLinkMessage()
                        {
                            Links = new List<UploadedFileInfo>() { new UploadedFileInfo() { Name = file.Name, Path = file.UploadPath } },
                            LinkPosition = LinkPosition,
                            Action = ShareLinkAction.Remove
                        }, _token);


                    }
                    catch (FtpException ev)
                    {
                        _messageService.ShowMessage(ev.Message, "Delete File", MessageBoxType.Error);
                        Logger.LogError("Delete file FAILED!", ev);
                    }
                    catch (Exception ex)
                    {
                        _messageService.ShowMessage(ex.Message, "Delete File", MessageBoxType.Error);
                        Logger.LogError("Delete file FAILED!", ex);
                    }
                    finally
                    {
                        IsValidating = false;
                        ValidationText = "";
                    }
                }
            }
            else
            {
                Files.Remove(file);
            }
        }

        #endregion

        #region handle test connection command

        public RelayCommand TestConnectionCommand { get; private set; }
        /// <summary>
        /// Test connection is enabled only while an account is selected. The SelectedAccount setter
        /// re-queries this.
        /// </summary>
        private bool CanExecute()
        {
            if (SelectedAccount == null)
                return false;

            return true;
        }
        /// <summary>
        /// The stored account is looked up by name in Config.Accounts, and a fresh Ftp built from
        /// its connection fields is tested, so the saved settings are what get checked. An unknown
        /// name throws and is reported like any connection error. IsActive is raised only while the
        /// test runs.
        /// </summary>
        public async void ExecuteTestConnection()
        {
            IsActive = true;
            try
            {
                var acc = Config.Accounts.Where(t => t.Name.Equals(SelectedAccount.Name)).FirstOrDefault()
                          ?? throw new Exception("Invalid account: " + SelectedAccount.Name);

                await _ftpClientService.ConnectAsync(new Ftp()
                {
                    Email = acc.Email,
                    Password = acc.Password,
                    Port = acc.Port,
                    Server = acc.Server,
                    Protocol = acc.Protocol
                });
            }
            catch (Exception ex)
            {
                _messageService.ShowMessage(ex.Message, "Test Connection", MessageBoxType.Error);
                Logger.LogError("Test connection FAILED!", ex);
            }
            IsActive = false;
        }

        #endregion

        #region handle upload command

        public RelayCommand UploadCommand { get; private set; }
        /// <summary>
        /// Entry point for the upload button. Task.Run with an async delegate unwraps the inner
        /// task, so exceptions thrown by ExecuteStartUploadCommand surface in these catch blocks.
        /// Each exception type maps to its own dialog. The source is dropped afterwards because a
        /// cancelled source cannot be reused.
        /// </summary>
        public async void ExecuteUploadCommand()
        {
            Logger.LogInfo("ExecuteUploadCommand");
            try
            {
                if (_cancellationToken == null)
                    _cancellationToken = new CancellationTokenSource();

                await Task.Run(() => ExecuteStartUploadCommand(), _cancellationToken.Token);
            }
            catch (FtpException ex)// from the ftp service
            {
                //means the ftp upload was cancelled and the exception is we closed the socket
                if (_cancellationToken.IsCancellationRequested == false)
                {
                    _messageService.ShowMessage(ex.Message, "Upload", MessageBoxType.Error);
                    Logger.LogError("Upload FAILED!", ex);
                    IsActive = false;
                    IsControlsDisabled = false;
                }
            }
            catch (FtpQuotaExceedException ex) // from the ftp service
            {
                // Quota errors reset the controls and open the free-space dialog for the matching
                // service instead of a plain error box.
                IsActive = false;
                IsControlsDisabled = false;
                _messageService.ShowRalbetecDialog("Please go to the File Manager under Settings to free up more space.", CloudType.FTP);
            }
            catch (RalbetecQuotaExceedException ex)// from the ralbetec service
            {
                IsActive = false;
                IsControlsDisabled = false;
                _messageService.ShowRalbetecDialog("Please go to the File Manager under Settings to free up more space. Alternatively, you can also access your online account and go to the 'Outlook' subfolder.", CloudType.Ralbetec);
            }
            catch (UnauthorizedException ex) // api token expired
            {
                // Seen when the cloud service rejects the session. The account is cast to
                // RalbeTecAccount. A signed-in account is logged out, where a failure is only
                // logged, and a login prompt is broadcast. Otherwise the account is marked for
                // re-authentication. The selection is cleared in both cases.
                IsActive = false;
                IsControlsDisabled = false;
                IsServerSelected = false;
                _messageService.ShowMessage(ex.Message, "Upload", MessageBoxType.Error);
                if (((RalbeTecAccount)SelectedAccount).IsSignedIn)
                {
                    try
                    {
                        _ralbeTecService.Logout(((RalbeTecAccount)SelectedAccount).AccountId, SelectedAccount.Password, ((RalbeTecAccount)SelectedAccount).AccountCredentials);

                    }
                    catch (Exception logoutException)
                    {
                        Logger.LogError("Logout failed", logoutException);
                    }
                    MessengerHelper.BroadcastMessage(new UserLoginMessage());
                }
                else
                {
                    //Disabled only will happen if we load the UploadPage
                    //at the first time when we hit accounts link
                    //means we already have a token
                    ((RalbeTecAccount)SelectedAccount).IsReAuthRequired = true;
                }

                SelectedAccount = null;
            }
            catch (Exception ex) // any generic exception
            {
                //means the ftp upload was cancelled and the exception is we closed the socket
                if (_cancellationToken.IsCancellationRequested == false)
                {
                    _messageService.ShowMessage(ex.Message, "Upload", MessageBoxType.Error);
                    Logger.LogError("Upload FAILED!", ex);
                    IsActive = false;
                    IsControlsDisabled = false;
                }
            }

            // Runs after every outcome, including handled errors.
            _cancellationToken = null;
        }


        #endregion

        #region handle password textbox change

        public RelayCommand<object> PasswordChangedCommand { get; private set; }
        /// <summary>
        /// The PasswordBox itself is the command parameter because its Password property is not
        /// bindable in WPF. A non-empty password enables and checks the send-password option, and
        /// an empty one disables and unchecks it.
        /// </summary>
        public void ExecutePasswordChange(object obj)
        {

            var passwordBox = obj as PasswordBox;

            if (passwordBox != null)
            {
                _password = passwordBox.Password;
                if (!string.IsNullOrEmpty(_password))
                {
                    IsEnabledZipSendPassword = true;
                    CanSendZipPassword = true;
                }
                else
                {
                    IsEnabledZipSendPassword = false;
                    CanSendZipPassword = false;
                }
            }

        }

        #endregion

        #region handle close window command

        public RelayCommand DoneCommand { get; private set; }

        /// <summary>
        /// Closes the dialog through a message under this view's token, marked as a cancel close.
        /// No files are sent.
        /// </summary>
        public void ExecuteDoneCommand()
        {
            IsControlsDisabled = false;

            var msg = new WindowCloseMessage()
            {
                InvokedBy = CloseCommand.InvokeByCancelCommand,
                Type = ViewType.Upload
            };

            MessengerHelper.BroadcastMessage(msg, _token);
        }

        #endregion

        #region handle attach files command

        public RelayCommand AttachCommand { get; private set; }

        /// <summary>
        /// The configured attachment size is taken as megabytes and the comparison is strict. For
        /// example, a setting of 20 gives a limit of 20,971,520 bytes, and a Total of exactly 20 MB
        /// disables attaching.
        /// </summary>
        private bool CanAttach()
        {
            return Total < Config.Attachment.Size * 1024.00 * 1024.00;

        }
        /// <summary>
        /// Attaches instead of uploading. The rule check and zipping follow the upload path, but
        /// PrepareZip runs without update, so Files stays as it is. The resulting list is broadcast
        /// as an AttachmentMessage, and then the dialog is closed through a message. A cancelled
        /// rule check returns without attaching or closing.
        /// </summary>
        public async void ExecuteAttachCommand()
        {
            IsControlsDisabled = false;

            //zip all files
            List<UploadMetadata> files;
            if (CanZip && IsZipped)
            {
                if (Config.IsFileDetectionRuleEnabled)
                {
                    if (!ValidateFileAttachmentRules(FarViewAction.Attach))
                    {
                        Logger.LogInfo("User has selected cancel button. Cancel attach and return");
                        // If user cancels, don't attach compose
                        return;
                    }
                }

                Logger.LogInfo("Zipping all selected files");
                files = Files.Where(t => t.IsUploadCompleted == false).ToList();
                await PrepareZip(files, update: false);

            }
            else //zip only folders
            {
                files = Files.Where(t => t.IsDirectory == false && t.IsUploadCompleted == false).ToList();
                // Folders here are taken from all of Files. They are zipped into one archive,
                // which is appended after the loose pending files.
                var folders = Files.Where(t => t.IsDirectory).ToList();
                if (folders.Count > 0)
                {
                    if (Config.IsFileDetectionRuleEnabled)
                    {
                        if (!ValidateFileAttachmentRules(FarViewAction.Attach, onlyDir: true))
                        {
                            Logger.LogInfo("User has selected cancel button. Cancel attach and return");
                            return;
                        }
                    }

                    await PrepareZip(folders, update: false);
                    files.AddRange(folders);
                }
            }

            MessengerHelper.BroadcastMessage(new AttachmentMessage { Attachments = files }, _token);
            MessengerHelper.BroadcastMessage(new WindowCloseMessage { InvokedBy = CloseCommand.InvokeByCancelCommand, Type = ViewType.Upload }, _token);
        }

        /// <summary>
        /// Collects the paths that the rules apply to: the loose pending files, unless onlyDir is
        /// set, plus every file found recursively under each pending folder. For example, with
        /// onlyDir set, one loose file and a folder holding three files give three paths. The
        /// recipients come from one of two lookups, depending on the user's answer. With no paths
        /// or no recipients, the check passes. A false result means the caller must stop.
        /// </summary>
        private bool ValidateFileAttachmentRules(FarViewAction action, bool onlyDir = false)
        {
            List<string> filePaths = new List<string>();
            if (!onlyDir)
            {
                filePaths = Files.Where(t => t.IsDirectory == false && t.IsUploadCompleted == false).Select(t => t.Path).ToList();
            }

            foreach (var dir in Files.Where(_ => _.IsDirectory && !_.IsUploadCompleted).ToList())
            {
                // GetFiles walks all subfolders, so a folder that no longer exists throws here and
                // the exception reaches the caller.
                var dirFiles = Directory.GetFiles(dir.Path, "*", SearchOption.AllDirectories).ToList();
                filePaths.AddRange(dirFiles);
            }

            if (filePaths.Count > 0)
            {
                var recipients = new List<RecipientInfo>();
                var confirmResult = _messageService.ShowMessage("Please ensure all recipients are added to your message first, so the File Attachment Rules can be applied. Do you want to review recipients?", "Upload Files", MessageBoxType.Question);

                // A yes answer loads addresses from the global address list for this view's token.
                // Any other answer uses the recipients already on the message.
                if (confirmResult != null && confirmResult == true)
                {
                    var globalAddresses = Globals.ThisAddIn.GetAddressesFromGlobalAddressListForStore(true, _token);

                    if (globalAddresses.Count > 0)
                    {
                        recipients.AddRange(globalAddresses);
                    }
                }
                else
                {
                    recipients = Globals.ThisAddIn.GetEmailRecipients(_token);
                }

                if (recipients.Count > 0)
                {
                    return new FileAttachmentRuleValidator().ValidateFileAttachmentRules(filePaths, recipients, action);
                }
            }

            Logger.LogInfo("Rules validation skipped. Return true");
            return true;
        }

        #endregion

        #region Link position

        public RelayCommand<object> LinkPositionCommand { get; private set; }
        /// <summary>
        /// The parameter must be a boxed LinkInsertPosition. The LinkPosition setter updates the
        /// matching check flag.
        /// </summary>
        public void ExecuteLinkPositionCommand(object obj)
        {
            LinkPosition = (LinkInsertPosition)obj;
        }

        #endregion


        #region private methods

        /// <summary>
        /// Recomputes every derived flag from Files. Zipping is offered when more than one entry is
        /// pending or any folder is listed, and the zip box is only enabled when a folder is
        /// present. For example, two pending files give CanZip true with DisableZip true, while a
        /// file plus a folder give CanZip true, DisableZip false and the text "Zip Added
        /// files/folders".
        /// </summary>
        private void CheckUpload()
        {
            HasFiles = Files.Where(t => t.IsUploadCompleted == false).ToList().Count > 0;

            // An upload also needs an account, which is why the SelectedAccount setter reruns this
            // method.
            CanUpload = SelectedAccount != null && (HasFiles);
            CanZip = false;
            DisableZip = true;
            if (Files.Count > 1)
            {
                if (Files.Where(t => t.IsUploadCompleted == false).ToList().Count > 1)
                    CanZip = true;
            }


            if (Files.Count > 0)
            {
                OpenFileButtonContent = "Select More Files";
            }
            else
            {
                OpenFileButtonContent = "Select Files";
            }

            if (Files.Any(t => t.IsDirectory))
            {
                CanZip = true;
                DisableZip = false;
            }

            if (Files.Any(t => t.IsDirectory))
            {
                if (Files.Any(t => t.IsDirectory == false))
                    ZipText = "Zip Added files/folders";
                else
                    ZipText = "Zip Added folders";
            }
            else
            {
                ZipText = "Zip Added files";
            }

            // Total is the size of every listed file, with folders walked recursively, including
            // files already uploaded. Example: a 3 MB file plus a
            // folder holding files of 1 MB and 2 MB gives Total 6 MB and Count 3.
            if (Files.Count > 0)
            {
                var dir = Files.Where(t => t.IsDirectory).ToList();
                long size = 0;
                int filecount = 0;
                foreach (var f in dir)
                {
                    var fs = Directory.GetFiles(f.Path, "*", SearchOption.AllDirectories);
                    foreach (var file in fs)
                    {
                        size = size + new System.IO.FileInfo(file).Length;

                    }
                    filecount = filecount + fs.Length;
                }

                foreach (var f in Files.Where(t => t.IsDirectory == false).ToList())
                {
                    var length = new System.IO.FileInfo(f.Path).Length;
                    size = size + length;
                    filecount++;
                }

                Total = size;
                Count = filecount;

                // Total changes CanAttach, so the attach button is re-queried here.
                AttachCommand.RaiseCanExecuteChanged();
            }

        }

        /// <summary>
        /// Temporary archives this dialog created in the list are deleted once the window is
        /// allowed to close, whether or not the upload finished; the user's own zip files are
        /// kept. A failed delete is logged and does not block closing.
        /// </summary>
        internal void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // InvokeCancellationAction asks only when an upload is active and cancels it if the
            // user agrees. Otherwise it allows the close, so the second test only matters when it
            // returns false. When the user declines, e.Cancel keeps the window open.
            if (InvokeCancellationAction() || IsActive == false)
            {
                //Remove all zip left in temp
                var zipFolder = Path.GetDirectoryName(Utils.GetZippedFileName());
                // Temporary archives are recognised by a .zip extension and by sitting in the
                // folder that Utils.GetZippedFileName points to.
                var toBeDeletedZips = Files.Where(_ => _.Ext == ".zip" && Path.GetDirectoryName(_.Path) == zipFolder).ToList();
                foreach (var item in toBeDeletedZips)
                {
                    try
                    {
                        File.Delete(item.Path);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex.Message, ex);
                    }
                }

                // The token is set only by UploadFileToken, so a dialog that never registered
                // skips unregistering.
                if (!string.IsNullOrEmpty(_token))
                    UnregisterMessages();
                MessengerHelper.BroadcastMessage(new WindowCloseMessage()
                {
                    InvokedBy = CloseCommand.InvokeByCloseButton,
                    Type = ViewType.Upload
                }, _token);
            }

            else
                e.Cancel = true;
        }

        /// <summary>
        /// A null reply from the message box counts as no.
        /// </summary>
        private bool CanCancelUpload()
        {
            var canCancel = _messageService.ShowMessage("Upload is still in progress. Do you want to cancel it?", "Upload Files", MessageBoxType.Question);
            return canCancel != null && canCancel == true;
        }

        /// <summary>
        /// Returns whether the window may close. When an upload is active, it asks the user and
        /// cancels the upload only on yes. When nothing is active, it returns true without asking.
        /// </summary>
        internal bool InvokeCancellationAction()
        {
            if (IsActive == true)
            {
                var canWindowClose = CanCancelUpload();
                if (canWindowClose)
                {
                    ExecuteCancelUploadCommand();

                }

                return canWindowClose;
            }

            return true;
        }

        /// <summary>
        /// Called only from the IsFTP setter. A null message resets all state except the file list
        /// and link position, and then the default account for the newly chosen side is
        /// preselected.
        /// </summary>
        private void UpdateControls()
        {
            if (_invokedByRadiobutton == true)
            {
                OnViewLoadMessageReceived(null);
                UpdateDefaultAccounts();
            }
        }

        private void UpdateDefaultAccounts()
        {
            if (IsFTP == true)
            {
                CloudType = CloudType.FTP;
                // An FTP host is preselected by its IsDefault flag; a cloud account by name
                // against DefaultRalbetecAccountName.
                SelectedAccount = Config.Accounts?.ToList().Where(t => t.IsDefault).FirstOrDefault();

                if (SelectedAccount != null)
                {
                    IsSetDefault = true;

                    // Among the recipients tied to the default host, the first one marked
                    // IsDefault is chosen. For example, with host A as default and recipients r1
                    // (A, default) and r2 (B, default), r1 is selected.
                    SelectedRecipient = Config.Recipients?.Where(t => t.ReferencedHostName.Equals(SelectedAccount.Name)).ToList().Where(t => t.IsDefault).FirstOrDefault();
                }

            }
            else
            {
                CloudType = CloudType.Ralbetec;

                // With no saved default name, the cloud side keeps the null account set by the
                // preceding reset.
                if (!string.IsNullOrEmpty(Config.DefaultRalbetecAccountName))
                {
                    SelectedAccount = Config.RalbeTecAccounts?.ToList().
                                 Where(t => t.Name.Equals(Config.DefaultRalbetecAccountName)).FirstOrDefault();

                    if (SelectedAccount != null)
                    {
                        IsSetDefault = true;
                    }
                }



            }
        }

        #endregion //private methods
    }
}
