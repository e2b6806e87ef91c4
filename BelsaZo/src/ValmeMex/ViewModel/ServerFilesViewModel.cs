/*
 * Lists the files and folders of one FTP or Ralbetec account as a selectable tree, and runs
 * delete, share, download and rename on the files selected in it. Loading starts when an
 * AccountServerMessage arrives through the MvvmLight Messenger. That handler stores the account,
 * cloud type and context id that the commands read later. Any selection change re-queries the
 * remove, share and download commands, and they use GetSelectedFiles to flatten the tree into Item
 * objects. Sharing takes two dialogs: the share command opens the recipient and expiry dialogs,
 * and the expiry reply creates the links and broadcasts them to the context id. Delete and rename
 * keep the stored links in Config matched to the server and save the config when a link changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using RalbeTec.Core.DTO;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Model.Settings;
using RalbeTec.Core.Services.Interface;
using BelsaZo.Extensions;
using BelsaZo.Filters;
using BelsaZo.Helpers;
using BelsaZo.Models;
using BelsaZo.Services.Interfaces;
using BelsaZo.UIMessages;

namespace ValmeMex.ViewModel
{
    /// <summary>
    /// The status line is Message and the busy flag is IsActive. Each long operation sets both at
    /// its start and clears IsActive at its end.
    /// </summary>
    public class ServerFilesViewModel : ConfigModelBase
    {
        private IFtpClientService _ftpClientService;
        private IRalbeTecAccountService _ralbeTecClientService;
        private IOpenFolderDialogService _openFolderDialogService;
        /// <summary>
        /// Both dialog services share the IShowViewService type, so only the order of the
        /// constructor arguments tells the recipient dialog from the expiry dialog.
        /// </summary>
        private IShowViewService _selectRecipientViewService;
        private IShowViewService _linksExpiryViewService;
        private IMessageBoxService _messageService;

        /// <summary>
        /// This field is left at the enum default, which is Visible, while the other grid fields
        /// start Collapsed. ShowGrids and HideGrids switch it around each account load.
        /// </summary>
        private Visibility m_progressBarGridVisibility;
        /// <summary>
        /// This is the root of the tree and holds both FolderModel and FileModel items. Each
        /// account load clears and refills it, and the filter, selection and delete code all walk
        /// it recursively.
        /// </summary>
        public ObservableCollection<ItemModel> Folders { get; set; }
        public Visibility ProgressBarGridVisibility
        {
            get
            {
                return m_progressBarGridVisibility;
            }
            set
            {
                m_progressBarGridVisibility = value;
                this.RaisePropertyChanged("ProgressBarGridVisibility");
            }
        }

        private Visibility m_retryGridVisibility = Visibility.Collapsed;
        public Visibility RetryGridVisibility
        {
            get
            {
                return m_retryGridVisibility;
            }
            set
            {
                m_retryGridVisibility = value;
                this.RaisePropertyChanged("RetryGridVisibility");
            }
        }

        private Visibility m_uploadingGridVisibility = Visibility.Collapsed;

        public Visibility UploadingGridVisibility

        {
            get
            {
                return m_uploadingGridVisibility;
            }
            set
            {
                m_uploadingGridVisibility = value;
                this.RaisePropertyChanged("UploadingGridVisibility");
            }
        }


        private Visibility m_completedGridVisibility = Visibility.Collapsed;
        public Visibility CompletedGridVisibility
        {
            get
            {
                return m_completedGridVisibility;
            }
            set
            {
                m_completedGridVisibility = value;
                this.RaisePropertyChanged("CompletedGridVisibility");
            }
        }

        private Visibility m_contentGridVisibility = Visibility.Collapsed;
        public Visibility ContentGridVisibility
        {
            get
            {
                return m_contentGridVisibility;
            }
            set
            {
                m_contentGridVisibility = value;
                this.RaisePropertyChanged("ContentGridVisibility");
            }
        }

        /// <summary>
        /// Each account load creates this field anew, so it is set only after the first
        /// AccountServerMessage has arrived.
        /// </summary>
        private CancellationTokenSource _cancellationToken;
        public string Host
        {
            get { return _host; }
            set
            {
                _host = value;
                this.RaisePropertyChanged(() => Host);
            }
        }
        public bool IsDeleting
        {
            get { return _isDeleting; }
            set
            {
                _isDeleting = value;
                this.RaisePropertyChanged(() => IsDeleting);
            }
        }
        /// <summary>
        /// During an FTP delete this is the number of the file in progress. It starts at 1 and goes
        /// up after each file whose delete call returns without throwing.
        /// </summary>
        public int CurrentCount
        {
            get { return _currentCount; }
            set
            {
                _currentCount = value;
                this.RaisePropertyChanged(() => CurrentCount);
            }
        }
        /// <summary>
        /// This is set to the number of files selected when a delete starts.
        /// </summary>
        public int TotalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                this.RaisePropertyChanged(() => TotalCount);
            }
        }
        /// <summary>
        /// Setting a non-null value reapplies the tree filter at once.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                // A null value keeps the previous text and the previous filter, but the change
                // notification is still raised.
                if (value != null)
                {
                    _searchText = value;
                    ApplyFilter();
                }
                this.RaisePropertyChanged(() => SearchText);
            }
        }

        public bool ShowLocationButton
        {
            get
            {
                return _showLocationButton;
            }
            set
            {
                _showLocationButton = value;
                this.RaisePropertyChanged(() => ShowLocationButton);
            }
        }
        public bool ShowStatus
        {
            get
            {
                return _showStatus;
            }
            set
            {
                _showStatus = value;
                this.RaisePropertyChanged(() => ShowStatus);
            }
        }

        private string _contextId;
        /// <summary>
        /// The remove, share and download commands are enabled only while at least one file is
        /// selected. The rename and open-folder commands are always enabled.
        /// </summary>
        public ServerFilesViewModel(IFtpClientService clientService, IRalbeTecAccountService ralbetecService, IConfigService configService, IOpenFolderDialogService openFolderDialogService, IShowViewService selectRecipientViewService, IShowViewService linksExpiryViewService, IMessageBoxService messageService) : base()
        {
            _ftpClientService = clientService;
            _ralbeTecClientService = ralbetecService;
            _openFolderDialogService = openFolderDialogService;
            _selectRecipientViewService = selectRecipientViewService;
            _linksExpiryViewService = linksExpiryViewService;
            _messageService = messageService;
            ConfigService = configService;
            this.RemoveCommand = new RelayCommand(this.ExecuteRemoveCommand, CanExecute);
            this.ShareCommand = new RelayCommand(this.ExecuteShareCommand, CanExecute);
            this.DownloadCommand = new RelayCommand(this.ExecuteDownloadCommand, CanExecute);
            this.RenameCommand = new RelayCommand<Object>(this.ExecuteRenameCommand);
            this.OpenFolderCommand = new RelayCommand(this.ExecuteOpenFolderCommand);
            this.Folders = new ObservableCollection<ItemModel>();
            // Folders must exist before this line, because setting SearchText runs ApplyFilter,
            // which takes the default view of Folders.
            this.SearchText = "";
            this.Message = "";
            this.ShowLocationButton = false;
            // The recipients are read from Config here, once. ExecuteShareCommand filters this
            // reference on every share.
            _recipients = Config.Recipients;
            Messenger.Default.Register<AccountServerMessage>(this, OnAccountServerMessageReceived);
            // The recipient and expiry replies are registered with tokens, so only messages sent
            // with those tokens reach this instance. The account message is registered without a
            // token.
            Messenger.Default.Register<RecipientsListMessage>(this, Tokens.SERVER_FILES_VIEW_TOKEN, OnSelectedRecipientMessageReceived);
            Messenger.Default.Register<ExpiryDateMessage>(this, Tokens.SERVER_EXPIRY_TOKEN, OnExpiryDateMessageReceived);
        }

        /// <summary>
        /// Each account message resets the screen and creates a new cancellation source. Load,
        /// delete, download and rename all use this one source; delete, download and rename
        /// replace it first if it was cancelled.
        /// </summary>
        private async void OnAccountServerMessageReceived(AccountServerMessage obj)
        {
            Logger.LogInfo("OnAccountServerMessageReceived");
            _cancellationToken = new CancellationTokenSource();
            _contextId = obj.ContextId;
            Folders.Clear();
            SearchText = "";
            Message = "";
            this.ShowLocationButton = false;
            this.ShowStatus = false;
            ShowGrids();
            // The recipient is cleared so that a recipient chosen for an earlier account is not
            // attached to the new account's FTP links.
            _selectedRecipient = null;
            this.IsActive = true;
            _cloudType = obj.Cloud;
            _account = obj.Account;
            // Any cloud type other than Ftp is handled as a Ralbetec account in the branch below.
            if (obj.Cloud == CloudType.FTP)
            {
                // The FTP branch casts the account to Ftp, so an FTP message must carry an Ftp
                // account.
                this.Host = ((Ftp)_account).Server;
                //get ftp files
                try
                {
                    Logger.LogInfo("Connecting to ftp account: " + _account.Email);
                    if (await _ftpClientService.ConnectAsync((Ftp)_account))
                    {
                        // The listing starts at the server root "/".
                        var files = await _ftpClientService.GetServerFilesAndFoldersAsync("/", _cancellationToken.Token);
                        // SelectionChangeHandler is handed to the conversion so that the converted
                        // items can report selection changes back to this view model.
                        foreach (ItemModel item in Utilities.ConvertToObservableCollection(files, SelectionChangeHandler))
                        {
                            Folders.Add(item);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex.Message, ex);
                    // A failure caused by cancelling is logged but not shown in a message box.
                    if (!_cancellationToken.IsCancellationRequested)
                    {
                        _messageService.ShowMessage(ex.Message, "Server Files", MessageBoxType.Error);
                    }
                }
            }
            else
            {
                this.Host = "ralbetec.com";
                try
                {
                    Logger.LogInfo("Connecting to ralbetec account: " + _account.Email);
                    var account = await _ralbeTecClientService.VerifyAccountAsync(_account.Email, _account.Password, true, true);
                    if (account != null)
                    {
                        // The verified account replaces the one from the message. Delete, share,
                        // download and rename later cast it to RalbeTecAccount to use its
                        // AccountCredentials.
                        _account = account;
                        var files = await _ralbeTecClientService.GetServerFilesAndFoldersAsync(account.AccountCredentials, _cancellationToken.Token);
                        foreach (ItemModel item in Utilities.ConvertToObservableCollection(files, SelectionChangeHandler))
                        {
                            Folders.Add(item);
                        }
                    }
                    else
                    {
                        string message = "Invalid account: " + obj.Account.Email;
                        Logger.LogError(message, new Exception(message));
                        _messageService.ShowMessage(message, "Server Files", MessageBoxType.Error);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex.Message, ex);
                    if (!_cancellationToken.IsCancellationRequested)
                    {
                        _messageService.ShowMessage(ex.Message, "Server Files", MessageBoxType.Error);
                    }
                }
            }
            // These final steps run after both success and failure, so the content grid is shown
            // even when the tree stayed empty.
            this.IsActive = false;
            HideGrids();
            this.ContentGridVisibility = System.Windows.Visibility.Visible;
        }

        private void OnSelectedRecipientMessageReceived(RecipientsListMessage obj)
        {
            // The choice is stored for ShareLinks, which attaches it only to links built in the
            // FTP branch.
            _selectedRecipient = obj.SelectedRecipient;
            _selectRecipientViewService.CloseDialog();
        }

        private async void OnExpiryDateMessageReceived(ExpiryDateMessage obj)
        {
            Logger.LogInfo("OnExpiryDateMessageReceived");
            _linksExpiryViewService.CloseDialog();
            // The expiry reply is what actually creates the links. The expiry is nullable and is
            // passed on as it arrives.
            await Share(obj.Expiry);
        }

        private void SelectionChangeHandler(object sender, EventArgs e)
        {
            // Each call makes the three buttons re-query CanExecute, and CanExecute walks the
            // whole tree through GetSelectedFiles.
            RemoveCommand.RaiseCanExecuteChanged();
            ShareCommand.RaiseCanExecuteChanged();
            DownloadCommand.RaiseCanExecuteChanged();
        }

        private void ShowGrids()
        {
            this.ProgressBarGridVisibility = Visibility.Visible;
            this.ContentGridVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The content grid is not restored here. The caller sets ContentGridVisibility itself.
        /// </summary>
        private void HideGrids()
        {
            this.ProgressBarGridVisibility = Visibility.Collapsed;
            this.RetryGridVisibility = Visibility.Collapsed;

        }

        public RelayCommand RemoveCommand { get; private set; }

        /// <summary>
        /// Returns true only when at least one file is selected anywhere in the tree. A selected
        /// folder with no selected file does not count, and an empty or null Folders returns false.
        /// </summary>
        public bool CanExecute()
        {
            if (this.Folders?.Count > 0)
            {
                var files = GetSelectedFiles(Folders);
                if (files.Count <= 0)
                    return false;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Deletes the selected files, removes their stored links from the config, and removes the
        /// deleted files from the tree and their links from the open message.
        /// </summary>
        public async void ExecuteRemoveCommand()
        {
            this.ShowLocationButton = false;
            this.ShowStatus = false;
            this.IsActive = true;
            this.IsDeleting = true;
            this.CurrentCount = 1;
            if (_cancellationToken.IsCancellationRequested)
                _cancellationToken = new CancellationTokenSource();
            var selectedFiles = GetSelectedFiles(Folders);
            // With no files selected the delete calls are skipped, but the tree and message
            // updates below still run with an empty list.
            this.TotalCount = selectedFiles.Count;
            bool isConfigChanged = false;
            var deletedFiles = new List<Item>();
            if (selectedFiles.Count > 0)
            {
                try
                {
                    if (_cloudType == CloudType.FTP)
                    {
                        // FTP files are deleted one at a time. An exception for one file is logged
                        // and the loop goes on, so that file stays in the tree and the others are
                        // still tried.
                        foreach (var file in selectedFiles)
                        {
                            try
                            {
                                // A false result counts as not deleted: the file stays in the tree
                                // and keeps its stored link.
                                bool result = await _ftpClientService.DeleteFileAsync(file.Path, _cancellationToken.Token);
                                if (result)
                                {
                                    deletedFiles.Add(file);
                                    // Stored FTP links are matched by path. Ralbetec links below
                                    // are matched by hash.
                                    var storedLink = Config.FtpLinks.FirstOrDefault(t => t.Path == file.Path);
                                    if (storedLink != null)
                                    {
                                        Config.FtpLinks.Remove(storedLink);
                                        isConfigChanged = true;

                                    }
                                    Logger.LogInfo("File deleted: " + file.Name);
                                }
                                else
                                {
                                    Logger.LogInfo("File not deleted: " + file.Name);
                                }
                                this.CurrentCount = this.CurrentCount + 1;
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError("ERORR in deleting file: " + file.Path, ex);
                            }
                        }
                    }
                    else if (_cloudType == CloudType.Ralbetec)
                    {
                        // Ralbetec deletes all files in one batch call, so progress jumps straight
                        // to the total.
                        this.CurrentCount = this.TotalCount;

                        // The batch result decides for every file at once. True marks all selected
                        // files as deleted, and false marks none.
                        if (await _ralbeTecClientService.DeleteFilesAsync(selectedFiles, ((RalbeTecAccount)_account).AccountCredentials, _cancellationToken.Token))
                        {
                            deletedFiles.AddRange(selectedFiles);
                            foreach(var item in selectedFiles)
                            {
                                var storedLink =
                                    Config.RalbetecLinks.FirstOrDefault(t => t.Hash == ((CloudFile)item).Hash);
                                if (storedLink != null)
                                {
                                    Config.RalbetecLinks.Remove(storedLink);
                                    isConfigChanged = true;

                                }
                            }
                            Logger.LogInfo("Files deleted successfully");
                        }
                        else
                        {
                            Logger.LogInfo("Files not deleted");
                        }
                    }

                }
                catch (Exception ex)
                {
                    Logger.LogError("ERORR in deleting files", ex);
                }
            }
            // The config is saved once, after every deletion has been tried, rather than once per
            // removed link.
            if (isConfigChanged)
            {
                ConfigService.SaveConfig();
            }
            // Only files the server confirmed deleted leave the tree and the message.
            RemoveSelectedFilesFromTree(this.Folders, deletedFiles);
            UpdateMailMessage(deletedFiles);
            this.IsActive = false;
            this.IsDeleting = false;
        }

        private void UpdateMailMessage(List<Item> selectedFiles)
        {
            List<UploadedFileInfo> files = new List<UploadedFileInfo>();
            foreach (var selectedFile in selectedFiles)
            {
                // Each removed file is described by name, id, path, hash, host type and account,
                // so the receiver can match the link it added when sharing.
                files.Add(new UploadedFileInfo() { Name = selectedFile.Name, Host = _cloudType == CloudType.FTP ? HostType.FTP : HostType.RalbeTec, Id = selectedFile.Id, Account = _account, Path = selectedFile.Path, Hash = ((CloudFile)selectedFile).Hash });
            }
            // The broadcast uses the context id from the last account message, so only the view
            // tied to that context drops the links.
            MessengerHelper.BroadcastMessage(new ShareLinkMessage() { Links = files, Action = ShareLinkAction.Remove }, _contextId);
        }
        /// <summary>
        /// Removes selected files that are in deletedFiles (matched by path). Walks backwards, so
        /// removing an item does not shift the indexes still to be visited.
        /// </summary>
        private void RemoveSelectedFilesFromTree(ObservableCollection<ItemModel> folders, List<Item> deletedFiles)
        {

            for (int i = folders.Count - 1; i >= 0; i--)
            {
                var item = folders[i];
                if(item is FolderModel)
                {
                    var filesArray = ((FolderModel)item).Files;
                    // Only files that are still selected and whose path is in deletedFiles
                    // qualify, so a file whose delete failed stays in place.
                    IEnumerable<ItemModel> selectedFiles = filesArray.Where(t => t.IsSelected && deletedFiles.Any(d => d.Path == t.Path));
                    if(selectedFiles != null)
                    {
                        // The query is turned into a list before any removal, because removing
                        // items from filesArray while enumerating the lazy query would change its
                        // source.
                        var selectedFilesList = selectedFiles.ToList();
                        for (int j = selectedFilesList.Count - 1; j >= 0; j--)
                        {
                            var selectedFile = selectedFilesList[j];
                            filesArray.Remove(selectedFile);
                        }
                        // A folder left with no items is removed itself. For example, a folder
                        // whose only file was deleted disappears from the tree.
                        if (filesArray.Count == 0)
                        {
                            folders.Remove(item);
                        }
                        else
                        {
                            // A folder that still has items is searched again, which handles files
                            // inside nested subfolders.
                            RemoveSelectedFilesFromTree(filesArray, deletedFiles);
                        }
                    }
                    else
                    {
                        RemoveSelectedFilesFromTree(filesArray, deletedFiles);
                    }
                }
                else
                {
                    // Any item that is not a FolderModel is treated as a FileModel.
                    var file = item as FileModel;
                    if (file.IsSelected && deletedFiles.Any(d => d.Path == file.Path))
                    {
                        // The file is deselected before it is removed.
                        file.IsSelected = false;
                        folders.Remove(file);
                    }
                }
            }
        }

        public RelayCommand ShareCommand { get; private set; }
        private BaseAccount _account;
        /// <summary>
        /// Set on each account load. Every command branches on it.
        /// </summary>
        private CloudType _cloudType;
        private FtpRecipient _selectedRecipient = null;
        private string _host;
        private bool _isDeleting;
        private int _currentCount;
        private int _totalCount;
        private string _searchText;
        /// <summary>
        /// The recipient dialog opens only if some stored recipient belongs to this account. After
        /// that, the expiry dialog is shown in every case, and its reply triggers Share.
        /// </summary>
        public void ExecuteShareCommand()
        {
            Logger.LogInfo("ExecuteShareCommand");
            if (_recipients.Count > 0)
            {
                // A recipient is matched by its ReferencedHostName against the account's Name. For
                // an account named "work", only recipients whose ReferencedHostName is "work" are
                // offered.
                var selectedRecipients = _recipients.Where(t => t.ReferencedHostName == _account.Name).ToList();
                if (selectedRecipients.Count > 0)
                {
                    // The recipient list is broadcast without a context token, before the dialog
                    // is shown, so the dialog can receive it.
                    MessengerHelper.BroadcastMessage(new RecipientsListMessage() { Recipients = selectedRecipients }, null);
                    _selectRecipientViewService.ShowDialog();
                }
            }
            MessengerHelper.BroadcastMessage(new ExpiryMessage(), null);
            _linksExpiryViewService.ShowDialog();
        }

        /// <summary>
        /// The success message and status appear only when ShareLinks reports that it sent links.
        /// On a Ralbetec failure, Message already holds the error text that ShareLinks set.
        /// </summary>
        private async Task Share(DateTime? expiry = null)
        {
            this.ShowLocationButton = false;
            this.ShowStatus = false;
            this.IsDeleting = false;
            this.IsActive = true;
            this.Message = "Sharing links. Please wait...";
            if (await ShareLinks(expiry))
            {
                Message = "Link(s) shared to message body.";
                this.ShowStatus = true;
            }
            this.IsActive = false;
        }

        private async Task<bool> ShareLinks(DateTime? expiry = null)
        {
            // The selection is read again here, when the expiry reply arrives, rather than when
            // the share button was pressed.
            var files = GetSelectedFiles(Folders);
            List<UploadedFileInfo> links = new List<UploadedFileInfo>();
            // For Ralbetec the server creates the links. If the call fails, the error is logged
            // and shown in the status, and no links are sent.
            if(_cloudType == CloudType.Ralbetec)
            {
                try
                {
                    var result = await
                        _ralbeTecClientService.ShareFilesAsync(files.Select(t => t.Id).ToList(), expiry, ((RalbeTecAccount)_account).AccountCredentials);
                    if (result.Count > 0)
                    {
                        foreach (var item in result)
                        {
                            // Each link returned by the server gets the current account attached
                            // before it is broadcast.
                            item.Account = _account;
                        }
                        links.AddRange(result);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("Sharelinx failed: " + ex.Message, ex);
                    this.Message = "Share link(s) FAILED. Error: " + ex.Message;
                }
            }
            else
            {
                // In this branch the links are built locally. The path is the FTP server path, and
                // the chosen recipient and expiry are attached to each link.
                foreach (var file in files)
                {
                    links.Add(new UploadedFileInfo() { Name = file.Name, Host = _cloudType == CloudType.FTP ? HostType.FTP : HostType.RalbeTec, Account = _account as Ftp, Path = _cloudType == CloudType.FTP ? file.Path : ((CloudFile)file).SharePath, Recipient = _selectedRecipient, Id = file.Id, Expiry = expiry, Hash = ((CloudFile)file).Hash });
                }
            }
            if (links.Count>0)
            {
                // The broadcast goes only to the current context. The method returns true only
                // when at least one link was sent.
                MessengerHelper.BroadcastMessage(new ShareLinkMessage() { Links = links, Action = ShareLinkAction.Add }, _contextId);
                return true;
            }
            return false;
        }

        public RelayCommand DownloadCommand { get; private set; }
        /// <summary>
        /// This holds the folder of the last successful download, and the open-folder command opens
        /// it.
        /// </summary>
        private string _downloadLocation;
        private bool _showLocationButton;
        private bool _showStatus;

        public async void ExecuteDownloadCommand()
        {
            Logger.LogInfo("ExecuteDownloadCommand");
            this.Message = "";
            this.ShowLocationButton = false;
            this.ShowStatus = false;
            // A null or empty result means the folder picker was dismissed, and nothing changes
            // except the cleared status.
            string downloadPath = _openFolderDialogService.OpenFolderDialog();
            if (string.IsNullOrEmpty(downloadPath))
            {
                Logger.LogInfo("User has cancelled the folder picker dialog. So download has been cancelled");
                return;
            }
            Logger.LogInfo("Download path: " + downloadPath);
            this.IsActive = true;
            IsDeleting = false;
            this.Message = "File(s) download is in progress...";
            if (_cancellationToken.IsCancellationRequested)
                _cancellationToken = new CancellationTokenSource();
            var selectedFiles = GetSelectedFiles(Folders);
            try
            {
                if (_cloudType == CloudType.FTP)
                {
                    // The whole selection goes to the service in one call. Any exception skips the
                    // success steps, so the location button stays hidden.
                    await _ftpClientService.DownloadFilesAsync(downloadPath, selectedFiles, _cancellationToken.Token);
                }
                else if (_cloudType == CloudType.Ralbetec)
                {
                    await _ralbeTecClientService.DownloadFilesAsync(downloadPath, selectedFiles, ((RalbeTecAccount)_account).AccountCredentials, _cancellationToken.Token);
                }
                // The files are downloaded into the chosen folder, so that is the folder the
                // location button opens.
                _downloadLocation = downloadPath;
                this.Message = "File(s) downloaded successfully.";
                this.ShowLocationButton = true;
                this.ShowStatus = true;
            }
            catch (Exception ex)
            {
                Logger.LogError("Downlaod file(s) FAILED", ex);
                this.Message = "Download file(s) FAILED. Error: " + ex.Message;
            }
            this.IsActive = false;
        }

        public RelayCommand<Object> RenameCommand { get; private set; }
        /// <summary>
        /// This only switches the file into edit mode. The new name is typed into the model, and
        /// RenameFile then sends it to the server.
        /// </summary>
        public void ExecuteRenameCommand(Object item)
        {
            (item as FileModel).IsInEditMode = true;
        }


        /// <summary>
        /// Precondition: fileModel.Name already holds the new name, and oldText is the previous
        /// name, which is restored if the rename fails.
        /// </summary>
        internal async Task RenameFile(FileModel fileModel, string oldText)
        {
            this.IsActive = true;
            IsDeleting = false;
            this.ShowLocationButton = false;
            this.ShowStatus = false;
            this.Message = "Renaming file: " + oldText + " to: " + fileModel.Name;
            if (_cancellationToken.IsCancellationRequested)
                _cancellationToken = new CancellationTokenSource();
            if (_cloudType == CloudType.FTP)
            {
                try
                {
                    string sourcePath = fileModel.Path;
                    // Only the last path segment, the file name, is replaced. For example
                    // "/docs/a/a.txt" renamed from "a.txt" to "b.txt" becomes "/docs/a/b.txt".
                    string destinationPath = fileModel.Path.Substring(0, fileModel.Path.LastIndexOf('/') + 1) + fileModel.Name;
                    await _ftpClientService.RenameFilesAsync(sourcePath, destinationPath, _cancellationToken.Token);
                    // The model's path changes only after the server rename has returned.
                    fileModel.Path = destinationPath;
                    // The stored link is looked up by the old path, because that is the path it
                    // was saved under.
                    var storedLink = Config.FtpLinks.FirstOrDefault(t => t.Path == sourcePath);
                    if (storedLink != null)
                    {
                        storedLink.Path = fileModel.Path;
                        storedLink.Name = fileModel.Name;
                        ConfigService.SaveConfig();

                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("Rename file FAILED", ex);
                    fileModel.Name = oldText;
                    this.Message = "Rename file FAILED. Error: " + ex.Message;
                    this.IsActive = false;
                    return;
                }
            }
            else if (_cloudType == CloudType.Ralbetec)
            {
                try
                {
                    // Ralbetec renames by id, and the path and share path are taken from the server's
                    // result. A null result leaves the model unchanged.
                    var result = await _ralbeTecClientService.RenameFileAsync(fileModel.Id, fileModel.Name, ((RalbeTecAccount)_account).AccountCredentials, _cancellationToken.Token);
                    if (result != null)
                    {
                        fileModel.Path = result.Path;
                        fileModel.SharePath = ((CloudFile)result).SharePath;
                        var storedLink = Config.RalbetecLinks.FirstOrDefault(t => t.Hash == fileModel.Hash);
                        if (storedLink != null)
                        {
                            storedLink.Path = fileModel.Path;
                            storedLink.Name = fileModel.Name;
                            // The hash is copied from the model, which this method does not
                            // change, so the stored hash stays the same.
                            storedLink.Hash = fileModel.Hash;
                            ConfigService.SaveConfig();

                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("Rename file FAILED", ex);
                    fileModel.Name = oldText;
                    this.Message = "Rename file FAILED. Error: " + ex.Message;
                    this.IsActive = false;
                    return;
                }
            }
            // The status line is cleared once the rename succeeded; a failure above keeps its
            // error message and the old name.
            this.Message = "";
            this.IsActive = false;
        }
        /// <summary>
        /// Walks the tree depth-first, so a folder's files come before the items that follow that
        /// folder. Only selected files are collected, each converted with ToCloudFile. A folder's
        /// own selection state is not read, and an empty collection returns an empty list.
        /// </summary>
        public List<Item> GetSelectedFiles(ObservableCollection<ItemModel> folders)
        {
            List<Item> filesList = new List<Item>();
            foreach (ItemModel item in folders)
            {
                if (item is FolderModel)
                {
                    var files = GetSelectedFiles(((FolderModel)item).Files);
                    // Folders with no selected files add nothing to the result.
                    if (files?.Count > 0)
                    {
                        filesList.AddRange(files);
                    }
                }
                else
                {
                    var file = item as FileModel;

                    if (file.IsSelected)
                    {
                        filesList.Add(file.ToCloudFile());
                    }
                }
            }

            return filesList;
        }

        /// <summary>
        /// Cancels the shared source used by the current load or operation; the next delete,
        /// download or rename replaces it. A new command object is created each time this
        /// property is read.
        /// </summary>
        public RelayCommand CancelCommand => new RelayCommand(() =>
        {
            Logger.LogInfo("CancelCommand");
            _cancellationToken.Cancel();
        });

        private List<FtpRecipient> _recipients;

        public RelayCommand OpenFolderCommand { get; private set; }
        public void ExecuteOpenFolderCommand()
        {
            if (!string.IsNullOrEmpty(_downloadLocation))
            {
                // Starting a process with a folder path opens that folder in the Windows shell.
                System.Diagnostics.Process.Start(_downloadLocation);
            }
        }

        /// <summary>
        /// Collapses everything first, so only folders with a match get expanded. The filter
        /// expects top-level folders, then subfolders, then files; a file directly in the root or
        /// in a top-level folder is matched by name like the others.
        /// </summary>
        private void ApplyFilter()
        {
            CollapseAllNodes(Folders);
            // WPF filters each collection view separately. So the filter for each child collection
            // is set inside its parent's predicate, each time the parent item is evaluated.
            CollectionViewSource.GetDefaultView(Folders).Filter = itemModel =>
            {
                if (itemModel is FileModel)
                    return ((FileModel)itemModel).Name.Contains(SearchText, StringComparison.OrdinalIgnoreCase);
                var folderView = CollectionViewSource.GetDefaultView(((FolderModel)itemModel).Files);
                folderView.Filter = folderModel =>
                {
                    if (folderModel is FileModel)
                    {
                        var isFileContains = ((FileModel)folderModel).Name.Contains(SearchText, StringComparison.OrdinalIgnoreCase);
                        // A matching file directly inside a top-level folder expands that folder.
                        // The empty-text check keeps a cleared search from expanding everything.
                        if (isFileContains && !string.IsNullOrEmpty(SearchText) && !((FolderModel)itemModel).IsExpanded)
                        {
                            ((FolderModel)itemModel).IsExpanded = true;
                        }
                        return isFileContains;
                    }
                    // At the third level every item is cast to FileModel, so that level is
                    // expected to hold only files.
                    var fileView = CollectionViewSource.GetDefaultView(((FolderModel)folderModel).Files);
                    fileView.Filter =
                        fileModel =>
                        {
                            var isContains = ((FileModel)fileModel).Name.Contains(SearchText,
                                StringComparison.OrdinalIgnoreCase);


                            // Both folders are expanded only when both are collapsed. For example,
                            // searching "rep" with report.txt in folder B inside folder A expands
                            // B and A.
                            if (isContains && !string.IsNullOrEmpty(SearchText) && !((FolderModel)folderModel).IsExpanded &&
                                !((FolderModel)itemModel).IsExpanded)
                            {
                                ((FolderModel)folderModel).IsExpanded = true;
                                ((FolderModel)itemModel).IsExpanded = true;
                            }
                            return isContains;
                        };
                    // A subfolder stays visible only if at least one of its files passed the
                    // filter.
                    return !fileView.IsEmpty;
                };
                // A top-level folder stays visible only if one of its files matched or one of its
                // subfolders stayed visible.
                return !folderView.IsEmpty;
            };
        }

        /// <summary>
        /// Recurses through all levels and sets IsExpanded to false on every folder, so only the
        /// filter re-expands folders that have matches.
        /// </summary>
        private void CollapseAllNodes(ObservableCollection<ItemModel> folders)
        {
            foreach (ItemModel item in folders)
            {
                if (item is FolderModel)
                {
                    FolderModel folder = item as FolderModel;
                    if (folder.IsExpanded)
                    {
                        folder.IsExpanded = false;
                    }
                    CollapseAllNodes(folder.Files);
                }
            }
        }

    }
}
