/*
 * Backs the FTP settings screen: it holds the configured FTP accounts and recipient entries, shows
 * them through ListCollectionViews, and opens dialogs to add, edit, delete and browse them. Add
 * and edit commands broadcast a message on an account token and open a dialog. The result comes
 * back as an FtpAccountMessage or RecipientAccountMessage, whose handler inserts or replaces the
 * entry, refreshes the views, closes the dialog and saves the config. Edits find the entry to
 * replace through the current selection, so the selection set by ExecuteEditCommand must still
 * hold when the reply arrives. Recipients are tied to accounts by ReferencedHostName, so renaming
 * or deleting an account carries over to them.
 */
using BelsaZo.Filters;
using BelsaZo.Helpers;
using BelsaZo.Services.Interfaces;
using BelsaZo.UIMessages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Model.Settings;
using RalbeTec.Core.Services.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;

namespace ValmeMex.ViewModel.Settings
{
    public class FtpViewModel : ConfigModelBase
    {
        /// <summary>
        /// Three separate dialog services are injected: one for the account editor, one for the
        /// recipient editor and one for the server file browser, and each path opens or closes only
        /// its own.
        /// </summary>
        private IShowViewService _ftpViewService;
        private IShowViewService _recipientViewService;
        private IShowViewService _serverFilesViewService;
        private IMessageBoxService _messageBoxService;
        private IFtpClientService _ftpClientService;
        private IRalbeTecAccountService _ralbeTecAccountService;
        /// <summary>
        /// Taken from Config.Accounts in the constructor and wrapped by FtpCollectionView; a plain
        /// List raises no change events, so changes here are followed by FtpCollectionView.Refresh.
        /// </summary>
        public List<Ftp> _ftpAccounts;
        public List<FtpRecipient> _recipients;
        /// <summary>
        /// Created for each delete-all run and set back to null when that run ends;
        /// ExecuteCancelCommand cancels through it.
        /// </summary>
        private CancellationTokenSource _cancellationToken;
        public ListCollectionView FtpCollectionView { get; set; }
        public ListCollectionView RecipientCollectionView { get; set; }

        private bool _hasAccounts;
        public bool HasAccounts
        {
            get { return _hasAccounts; }
            set { _hasAccounts = value; RaisePropertyChanged(() => HasAccounts); }
        }

        private Ftp _selectedFtpAccount;
        public Ftp SelectedFtpAccount
        {
            get { return _selectedFtpAccount; }
            // Keeps at most one account flagged IsSelected: a non-null value clears the flag on
            // the previous account before setting it on the new one, while null only drops the
            // reference and leaves every flag as it was.
            set
            {
                if (value != null)
                {
                    if (_selectedFtpAccount != null) _selectedFtpAccount.IsSelected = false;
                    _selectedFtpAccount = value;
                    _selectedFtpAccount.IsSelected = true;
                }
                else { _selectedFtpAccount = value; }
                RaisePropertyChanged(() => SelectedFtpAccount);
            }
        }

        private FtpRecipient _selectedRecipientAccount;
        public FtpRecipient SelectedRecipientAccount
        {
            get { return _selectedRecipientAccount; }
            // Same single-selection rule as SelectedFtpAccount, applied to recipients.
            set
            {
                if (value != null)
                {
                    if (_selectedRecipientAccount != null) _selectedRecipientAccount.IsSelected = false;
                    _selectedRecipientAccount = value;
                    _selectedRecipientAccount.IsSelected = true;
                }
                else { _selectedRecipientAccount = value; }
                RaisePropertyChanged(() => SelectedRecipientAccount);
            }
        }

        private string _contextId;

        public FtpViewModel(IFtpClientService clientService,
                            IRalbeTecAccountService ralbeTecAccountService,
                            IConfigService configService,
                            IShowViewService ftpViewService,
                            IShowViewService recipientViewService,
                            IShowViewService serverFilesViewService,
                            IMessageBoxService messageBoxService)
        {
            _ftpViewService = ftpViewService;
            _recipientViewService = recipientViewService;
            _serverFilesViewService = serverFilesViewService;
            _messageBoxService = messageBoxService;
            _ftpClientService = clientService;
            _ralbeTecAccountService = ralbeTecAccountService;
            ConfigService = configService;

            // ConfigService is assigned just above, before Config is read here.
            _ftpAccounts = Config.Accounts;
            FtpCollectionView = new ListCollectionView(_ftpAccounts);
            _recipients = Config.Recipients;
            RecipientCollectionView = new ListCollectionView(_recipients);
            // These registrations are how the add and edit dialogs hand their result back to this
            // view model.
            Messenger.Default.Register<FtpAccountMessage>(this, OnFtpAccountMessageReceived);
            Messenger.Default.Register<RecipientAccountMessage>(this, OnRecipientAccountMessageReceived);

            AddFtpAccountCommand = new RelayCommand(ExecuteAddFtpAccount);
            AddRecipientAccountCommand = new RelayCommand(ExecuteAddRecipientAccount);
            EditCommand = new RelayCommand<object>(ExecuteEditCommand);
            DeleteCommand = new RelayCommand<object>(ExecuteDeleteCommand);
            DeleteAllCommand = new RelayCommand<object>(ExecuteDeleteAllCommand);
            ShowServerFilesCommand = new RelayCommand<object>(ExecuteShowServerFilesCommand);
            CancelCommand = new RelayCommand(ExecuteCancelCommand);

            // Preselects the first account when any exist; with three accounts, the first one gets
            // IsSelected set to true.
            HasAccounts = _ftpAccounts.Count > 0;
            if (HasAccounts)
                SelectedFtpAccount = _ftpAccounts[0];
        }

        private void OnRecipientAccountMessageReceived(RecipientAccountMessage obj)
        {
            // Edit puts the new recipient at the index of the current selection, so the selection
            // set by ExecuteEditCommand must still be the edited item; any other action appends.
            if (obj.Action == BelsaZo.Helpers.AccountAction.Edit)
            {
                var index = _recipients.IndexOf(SelectedRecipientAccount);
                _recipients[index] = obj.Recipient;
                SelectedRecipientAccount = null;
            }
            else
            {
                _recipients.Add(obj.Recipient);
            }
            // The view is refreshed before the dialog closes, and the config is saved last.
            RecipientCollectionView.Refresh();
            _recipientViewService.CloseDialog();
            ConfigService.SaveConfig();
        }

        private void OnFtpAccountMessageReceived(FtpAccountMessage obj)
        {
            if (obj.Action == BelsaZo.Helpers.AccountAction.Edit)
            {
                // Same replace-at-selection step as for recipients.
                var index = _ftpAccounts.IndexOf(SelectedFtpAccount);
                _ftpAccounts[index] = obj.Ftp;
                // SelectedFtpAccount still refers to the old object here, so this matches
                // recipients bound to the old name; the query is lazy and runs in the loop below,
                // which is why the selection is cleared only afterwards. Renaming 'Main' to
                // 'Backup' rewrites every recipient whose host name is 'main' in any casing.
                var recipients = _recipients.Where(t => t.ReferencedHostName.Equals(SelectedFtpAccount.Name, StringComparison.InvariantCultureIgnoreCase));
                foreach (var item in recipients) item.ReferencedHostName = obj.Ftp.Name;
                RecipientCollectionView.Refresh();
                SelectedFtpAccount = null;
            }
            else
            {
                _ftpAccounts.Add(obj.Ftp);
            }
            FtpCollectionView.Refresh();
            // Recomputed because an add can take the list from empty to non-empty.
            HasAccounts = _ftpAccounts.Count > 0;
            _ftpViewService.CloseDialog();
            ConfigService.SaveConfig();
        }

        /// <summary>
        /// Get the AddFtpAccountCommand command.
        /// </summary>
        public RelayCommand AddFtpAccountCommand { get; private set; }

        public void ExecuteAddFtpAccount()
        {
            // Drops any selection left over from an earlier edit, clearing IsSelected on those
            // items before the dialog opens.
            InvalidateControls();
            // Add sends the message type's default value, while edit sends one carrying the
            // account; both use this same token.
            MessengerHelper.BroadcastMessage(default(FtpAccountMessage), Tokens.ADD_FTP_ACCOUNT_TOKEN);
            _ftpViewService.ShowDialog();
        }

        /// <summary>
        /// Get the AddRecipientAccountCommand command.
        /// </summary>
        public RelayCommand AddRecipientAccountCommand { get; private set; }

        public void ExecuteAddRecipientAccount()
        {
            InvalidateControls();
            MessengerHelper.BroadcastMessage(default(RecipientAccountMessage), Tokens.ADD_RECIPIENT_ACCOUNT_TOKEN);
            _recipientViewService.ShowDialog();
        }

        /// <summary>
        /// Get the DeleteCommand command.
        /// </summary>
        public RelayCommand<object> DeleteCommand { get; private set; }

        /// <summary>
        /// Asks for confirmation first; a null or false answer leaves everything unchanged.
        /// </summary>
        public void ExecuteDeleteCommand(object account)
        {
            var res = _messageBoxService.ShowMessage("Are you sure you want to delete this account?",
                                                      "Ralbetec",
                                                      MessageBoxType.Question);
            if (res != null && (bool)res)
            {
                // Anything that is not an Ftp is treated as an FtpRecipient.
                if (account is Ftp)
                {
                    var ftp = account as Ftp;
                    _ftpAccounts.Remove(ftp);
                    Config.Accounts.Remove(ftp);
                    // ToList takes a snapshot of the matches, because removing from _recipients
                    // while a live query over it is enumerated would throw.
                    var recipients = _recipients.Where(t => t.ReferencedHostName.Equals(ftp.Name, StringComparison.InvariantCultureIgnoreCase)).ToList();
                    if (recipients.Count > 0)
                    {
                        foreach (var item in recipients)
                        {
                            _recipients.Remove(item);
                            Config.Recipients.Remove(item);
                        }
                        RecipientCollectionView.Refresh();
                    }
                    HasAccounts = _ftpAccounts.Count > 0;
                    FtpCollectionView.Refresh();
                }
                else
                {
                    _recipients.Remove((FtpRecipient)account);
                    Config.Recipients.Remove((FtpRecipient)account);
                    RecipientCollectionView.Refresh();
                }
                // Issued for either kind of entry, using the Id from BaseAccount and the stored
                // account credentials.
                _ralbeTecAccountService.DeleteFtpAccountAsync(((BaseAccount)account).Id, Config.RalbeTecAccount.AccountCredentials, CancellationToken.None);
                ConfigService.SaveConfig();
            }
        }

        /// <summary>
        /// Get the EditCommand command.
        /// </summary>
        public RelayCommand<object> EditCommand { get; private set; }

        /// <summary>
        /// Selects the item first so the reply handler can locate it by index, then broadcasts it
        /// on the add token and opens the matching dialog.
        /// </summary>
        public void ExecuteEditCommand(object account)
        {
            if (account is Ftp)
            {
                SelectedFtpAccount = (Ftp)account;
                MessengerHelper.BroadcastMessage(new FtpAccountMessage() { Ftp = (Ftp)account }, Tokens.ADD_FTP_ACCOUNT_TOKEN);
                _ftpViewService.ShowDialog();
            }
            else
            {
                SelectedRecipientAccount = (FtpRecipient)account;
                MessengerHelper.BroadcastMessage(new RecipientAccountMessage() { Recipient = (FtpRecipient)account }, Tokens.ADD_RECIPIENT_ACCOUNT_TOKEN);
                _recipientViewService.ShowDialog();
            }
        }

        /// <summary>
        /// Get the ShowServerFilesCommand command.
        /// </summary>
        public RelayCommand<object> ShowServerFilesCommand { get; private set; }

        public void ExecuteShowServerFilesCommand(object account)
        {
            // The context id stored by SetContext travels with the account, and the message is
            // sent before the file browser dialog is shown.
            MessengerHelper.BroadcastMessage(new AccountServerMessage()
            {
                Account = (BaseAccount)account,
                Cloud = CloudType.FTP,
                ContextId = _contextId
            }, null);
            _serverFilesViewService.ShowDialog();
        }

        /// <summary>
        /// Get the DeleteAllCommand command.
        /// </summary>
        public RelayCommand<object> DeleteAllCommand { get; private set; }

        /// <summary>
        /// Deletes every file and folder on an Ftp account's server after the user re-enters its
        /// password; the work runs on a thread pool task, and IsActive marks the screen busy until
        /// the end.
        /// </summary>
        public async void ExecuteDeleteAllCommand(object account)
        {
            var acc = account as Ftp;
            var password = _messageBoxService.Prompt($"This will permanently delete ALL files and folders from '{acc.Name}' account. For confrimation, enter the account password and press 'OK'.");
            // A null or empty reply from the prompt means nothing is done.
            if (!string.IsNullOrEmpty(password))
            {
                // The entered password is used only for the connection; the stored account keeps
                // its own password.
                IsActive = true;
                // A new source for each run; the lambda reads its Token only when DeleteAllAsync
                // starts, so a cancel issued during the connect still reaches DeleteAllAsync
                // through this source.
                _cancellationToken = new CancellationTokenSource();
                try 
                {
                    await Task.Run(async () =>
                    {

                        // A new Ftp is built from the stored email, port, server and protocol plus
                        // the typed password, so acc itself is not changed.
                        var res = await _ftpClientService.ConnectAsync(new Ftp() { Email = acc.Email, Password = password, Port = acc.Port, Server = acc.Server, Protocol = acc.Protocol });
                        if (res)
                        {
                            await _ftpClientService.DeleteAllAsync(_cancellationToken.Token);
                            // Links whose Account equals this account are gathered with ToList
                            // first, so the removal loop does not change the sequence it is
                            // enumerating.
                            var files = Config.FtpLinks.Where(t => t.Account.Equals(acc)).ToList();
                            if (files != null)
                            {
                                foreach (var file in files)
                                    Config.FtpLinks.Remove(file);
                            }
                            ConfigService.SaveConfig();
                        }
                        else
                        {
                            // A failed connection is reported inside the task, so it never reaches
                            // the catch blocks below.
                            IsActive = false;
                            _messageBoxService.ShowMessage("FAILED to connect to ftp server: " +acc.Server,
                                                            "Ralbetec",
                                                            MessageBoxType.Error);
                            Logger.LogError("FAILED to connect to ftp server: " + acc.Server,
                                            new Exception("FAILED to connect to ftp server"));
                        }
                    });
                }
                catch (TaskCanceledException tce)
                {
                    // A cancellation that surfaces as TaskCanceledException is only logged, with
                    // no message box.
                    IsActive = false;
                    Logger.LogError("FAILED to delete folders and files", tce);
                }
                catch (Exception ex)
                {
                    IsActive = false;
                    // Other exceptions show an error box only when no cancel was requested; after
                    // a cancel they are just logged.
                    if (!_cancellationToken.IsCancellationRequested)
                    {
                        _messageBoxService.ShowMessage("ERROR in deleting files and folder: " + ex.Message,
                                                                                              "Ralbetec",
                                                                                              MessageBoxType.Error);
                        Logger.LogError("Delete files and folder FAILED", ex);
                    }
                    else
                    {
                        Logger.LogError("FAILED to delete folders and files", ex);
                    }
                }
                // Reached after success, a failed connection or a caught exception, ending the run
                // that CancelCommand acts on.
                _cancellationToken = null;
                IsActive = false;
            }
        }

        /// <summary>
        /// Get the CancelCommand command.
        /// </summary>
        public RelayCommand CancelCommand { get; private set; }

        public void ExecuteCancelCommand()
        {
            Logger.LogInfo("ExecuteCancelCommand");
            // Signals the source of the running delete-all and clears the busy flag at once,
            // without waiting for the task to stop.
            _cancellationToken.Cancel();
            IsActive = false;
        }

        /// <summary>
        /// Flags are cleared before the references are set to null because the setters leave
        /// IsSelected alone when given null.
        /// </summary>
        private void InvalidateControls()
        {
            if (SelectedFtpAccount != null)
                SelectedFtpAccount.IsSelected = false;
            if (SelectedRecipientAccount != null)
                SelectedRecipientAccount.IsSelected = false;
            SelectedFtpAccount = null;
            SelectedRecipientAccount = null;
        }

        /// <summary>
        /// Stores the id that ExecuteShowServerFilesCommand sends with each AccountServerMessage.
        /// </summary>
        internal void SetContext(string contextId)
        {
            _contextId = contextId;
        }

        /// <summary>
        /// For callers that changed the account lists outside this class, since the views do not
        /// track List changes on their own.
        /// </summary>
        internal void RefreshAccountsCollection()
        {
            FtpCollectionView.Refresh();
            RecipientCollectionView.Refresh();
            HasAccounts = _ftpAccounts.Count > 0;
        }
    }
}
