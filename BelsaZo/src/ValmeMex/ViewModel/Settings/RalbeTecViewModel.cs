/*
 * Backs a settings page that lists RalbeTec accounts, keeps them in step with the saved Config,
 * and runs account deletions through the account service. The constructor builds the commands and
 * registers three Messenger handlers: login messages fill or reset the list, account messages from
 * the add or edit dialog insert or replace entries, and validate messages clear the re-auth flag.
 * The add, re-validate and server-files commands broadcast a message first and then show a dialog.
 * The two delete commands share one CancellationTokenSource field with CancelCommand and set
 * IsActive and Message while their work runs on a background task.
 */
using BelsaZo.UIMessages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Model.Settings;
using RalbeTec.Core.Services.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Threading;
using BelsaZo.Services.Interfaces;
using static BelsaZo.Globals;
using BelsaZo.Helpers;
using BelsaZo.Filters;

namespace ValmeMex.ViewModel.Settings
{
	/// <summary>
	/// Two account lists are kept: _ralbeTecAccounts, which the view shows, and
	/// Config.RalbeTecAccounts, which is saved; each add, edit and delete of an account here
	/// changes both.
	/// </summary>
	public class RalbeTecViewModel : ConfigModelBase
	{
		private IRalbeTecAccountService _ralbeTecAccountService;
        /// <summary>
        /// The three dialog services share one interface, so the constructor's parameter order
        /// decides which is which: add is the third parameter, verify the fourth, server files the
        /// fifth.
        /// </summary>
        private IShowViewService _addRalbeTecAccountViewService;
        private IShowViewService _serverFilesViewService;
        private IShowViewService _verifyAccountViewService;
        private IMessageBoxService _messageBoxService;

        public ListCollectionView AccountsCollectionView { get; set; }

		/// <summary>
		/// Assigned once in the constructor and afterwards only cleared, refilled or edited,
		/// because AccountsCollectionView keeps a reference to this exact instance.
		/// </summary>
		public List<RalbeTecAccount> _ralbeTecAccounts;

		/// <summary>
		/// Created at the start of each delete and set back to null once it finishes; CancelCommand
		/// signals the run in progress through it.
		/// </summary>
		private CancellationTokenSource _cancellationToken;
		
		/// <summary>
		/// Null until SetContext is called; AccountMessage broadcasts are sent with this value as
		/// their token.
		/// </summary>
		private string _contextId;

		private RalbeTecAccount _selectedAccount;
		public RalbeTecAccount SelectedAccount
		{
			get { return _selectedAccount; }
			set
			{
				_selectedAccount = value;
				RaisePropertyChanged(() => SelectedAccount);
			}
		}

		private bool _hasAccounts;
		/// <summary>
		/// Follows sign-in state, not the list's count: the login handler sets it true even when
		/// Config holds no accounts.
		/// </summary>
		public bool HasAccounts
		{
			get { return _hasAccounts; }
			set
			{
				_hasAccounts = value;
				RaisePropertyChanged(() => HasAccounts);
			}
		}

		private string _registeredText;
		public string RegisteredText
		{
			get { return _registeredText; }
			set
			{
				_registeredText = value;
				RaisePropertyChanged(() => RegisteredText);
			}
		}

		private bool _isSignedIn;

		public bool IsSignedIn
		{
			get { return _isSignedIn; }
			set
			{
				_isSignedIn = value;
				RaisePropertyChanged(() => IsSignedIn);
			}
		}

        public RalbeTecViewModel(IRalbeTecAccountService ralbetecService, IConfigService configService,
                                    IShowViewService addRalbeTecViewService,
                                    IShowViewService verifyAccountViewService,
                                    IShowViewService serverFilesViewService,
                                    IMessageBoxService messageBoxService)
		{
			_ralbeTecAccountService = ralbetecService;
			_addRalbeTecAccountViewService = addRalbeTecViewService;
			_serverFilesViewService = serverFilesViewService;
			_verifyAccountViewService = verifyAccountViewService;
            _messageBoxService = messageBoxService;


            ConfigService = configService;

			AddAccountCommand = new RelayCommand(ExecuteAddAccountCommand);
			ReValidateAccountCommand = new RelayCommand<object>(ExecuteReValidateAccounttCommand);
			DeleteAllCommand = new RelayCommand<object>(ExecuteDeleteAllCommand);
			DeleteCommand = new RelayCommand<object>(ExecuteDeleteCommand);
			CancelCommand = new RelayCommand(ExecuteCancelCommand);
			ShowServerFilesCommand = new RelayCommand<object>(ExecuteShowServerFilesCommand);
			
			// The list must exist before the collection view is built on it, since the view wraps
			// this instance.
			_ralbeTecAccounts = new List<RalbeTecAccount>();

			// The view wraps _ralbeTecAccounts directly. Changes to the list are not shown until
			// Refresh is called.
			AccountsCollectionView = new ListCollectionView(_ralbeTecAccounts);
			IsSignedIn = false;
            RegisteredText = "Register User";
			
            // Only the validate registration uses a token, so it receives only
            // ValidateAccountMessage broadcasts sent with RALBETEC_VIEW_TOKEN; the other two
            // receive untokened messages of their type.
            Messenger.Default.Register<RalbeTecAccountMessage>(this, OnRalbetecAccountMessageReceived);
            Messenger.Default.Register<ValidateAccountMessage>(this, Tokens.RALBETEC_VIEW_TOKEN, OnValidateAccountMessageReceived);
            Messenger.Default.Register<UserLoginMessage>(this, OnUserLoginMessageReceived);

            Message = "";
        }

        /// <summary>
        /// A non-null User copies Config.RalbeTecAccounts into the shown list and marks the page
        /// signed in; a null User resets the flags and text but leaves _ralbeTecAccounts as it is.
        /// Both branches then broadcast AccountMessage to the current context.
        /// </summary>
        private void OnUserLoginMessageReceived(UserLoginMessage obj)
        {
            Logger.LogInfo("OnUserLoginMessageReceived");

            if (obj.User != null)
            {
                HasAccounts = true;
                _ralbeTecAccounts.Clear();
                _ralbeTecAccounts.AddRange(Config.RalbeTecAccounts);
                IsSignedIn = true;
                RegisteredText = "Registered User";
                // Invoke waits for the refresh to finish on the UI dispatcher, so the broadcast
                // that follows goes out after the view has been updated.
                ThisAddIn.Dispatcher.Invoke(() =>
                {
                    AccountsCollectionView.Refresh();

                });
                MessengerHelper.BroadcastMessage(new AccountMessage() { IsActive = IsSignedIn }, _contextId);
            }
            else
            {
                IsSignedIn = false;
                RegisteredText = "Register User";
                HasAccounts = false;
                MessengerHelper.BroadcastMessage(new AccountMessage() { IsActive = IsSignedIn }, _contextId);
            }
        }

        /// <summary>
        /// Matches the first account with the same Email; on success the re-auth flag is cleared
        /// and the verified password replaces the stored one. The verify dialog is closed whether
        /// or not verification passed.
        /// </summary>
        private void OnValidateAccountMessageReceived(ValidateAccountMessage obj)
        {
            if (obj.IsVerified)
            {
                var account = _ralbeTecAccounts.Where(t => t.Email == obj.Email).FirstOrDefault();
                if (account != null)
                {
                    account.IsReAuthRequired = false;
                    account.Password = obj.Password;
                    AccountsCollectionView.Refresh();
                }
            }

            _verifyAccountViewService.CloseDialog();
        }

        /// <summary>
        /// Edit replaces the entry by AccountId in each list separately; an index of -1 in either
        /// list skips that list. Add appends the same instance to both lists.
        /// </summary>
        private void OnRalbetecAccountMessageReceived(RalbeTecAccountMessage obj)
		{
			if (obj.Action == AccountAction.Edit)
			{
				// Update: the entry is found by AccountId in both the shown list and the config list,
				// so no selection is needed.
				var index = _ralbeTecAccounts.FindIndex(t => t.AccountId == obj.Account.AccountId);
				if (index >= 0) _ralbeTecAccounts[index] = obj.Account;
				var configIndex = Config.RalbeTecAccounts.FindIndex(t => t.AccountId == obj.Account.AccountId);
				if (configIndex >= 0) Config.RalbeTecAccounts[configIndex] = obj.Account;
				SelectedAccount = null;
			}
			else
			{
				// Add
				_ralbeTecAccounts.Add(obj.Account);
				Config.RalbeTecAccounts.Add(obj.Account);
			}
			AccountsCollectionView.Refresh();
			// The add dialog is closed after both the add and the edit path, once the view has
			// been refreshed.
			_addRalbeTecAccountViewService.CloseDialog();
		}

		public RelayCommand<object> ReValidateAccountCommand { get; private set; }

		/// <summary>
		/// The parameter is cast to RalbeTecAccount to read its Email, which is broadcast before
		/// the verify dialog opens.
		/// </summary>
		public void ExecuteReValidateAccounttCommand(object account)
		{
            MessengerHelper.BroadcastMessage(new ValidateAccountMessage() { Email = ((RalbeTecAccount)account).Email });
            _verifyAccountViewService.ShowDialog();

        }


		public RelayCommand AddAccountCommand { get; private set; }

		public void ExecuteAddAccountCommand()
		{
			// A null message is broadcast on ADD_RALBETEC_ACCOUNT_TOKEN before the add dialog
			// opens, so it carries no account.
			MessengerHelper.BroadcastMessage(null as RalbeTecAccountMessage, Tokens.ADD_RALBETEC_ACCOUNT_TOKEN);
			_addRalbeTecAccountViewService.ShowDialog();
		}

		public RelayCommand<object> DeleteAllCommand { get; private set; }

		/// <summary>
		/// Steps run in this order: prompt for the password, verify with it, delete everything on
		/// the server, re-verify with the stored password, refresh the view, drop links to this
		/// account and save Config. A false result from DeleteAllAsync skips all steps after it.
		/// </summary>
		public async void ExecuteDeleteAllCommand(object account)
		{
            var acc = account as RalbeTecAccount;

            // The text typed into the prompt is used as the password for the first verification; a
            // null or empty answer ends the method without any work or status change.
            string result = _messageBoxService.Prompt($"This will permanently delete ALL files and folders from '{acc.Name}' account. For confrimation, enter the account password and press 'OK'.");
            if (!string.IsNullOrEmpty(result))
            {
                IsActive = true;
                Message = $"Deleting ALL files and folders from: {acc.Name}";

                // The source is stored in the field before the task starts, so the lambda reads
                // its token and CancelCommand can reach it.
                _cancellationToken = new CancellationTokenSource();
                try
                {
                    await Task.Run(async () =>
                    {
                        // A null result means the sign-in did not succeed, which leads to the
                        // error branch below instead of any deletion.
                        var loginAccount = await _ralbeTecAccountService.VerifyAccountAsync(acc.Email, result, true);
                        if (loginAccount != null)
                        {
                            var bRet = await _ralbeTecAccountService.DeleteAllAsync(loginAccount.AccountCredentials, _cancellationToken.Token);
                            if (bRet)
                            {
                                // The second verification signs in with the stored password, not
                                // the prompt input, so the refreshed Quota and Usage come from the
                                // saved credentials. If it yields null, Quota and Usage are left
                                // as they were and the links are still removed below.
                                loginAccount = await _ralbeTecAccountService.VerifyAccountAsync(acc.Email, acc.Password, true);
                                if (loginAccount != null)
                                {
                                    acc.Quota = loginAccount.Quota;
                                    acc.Usage = loginAccount.Usage;
                                }

                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    AccountsCollectionView.Refresh();
                                });

                                // Saved links that point to this account are collected with ToList
                                // first, because removing them from Config.RalbetecLinks while
                                // enumerating that same list would throw.
                                var links = Config.RalbetecLinks.Where(t => t.Account?.Equals(acc)  == true).ToList();
                                if (links != null)
                                {
                                    foreach (var link in links)
                                    {
                                        Config.RalbetecLinks.Remove(link);
                                    }
                                }

                                ConfigService.SaveConfig();

                            }
                        }
                        else
                        {
                            IsActive = false;
                            _messageBoxService.ShowMessage("FAILED to connect to ralbetec server", "Ralbetec", MessageBoxType.Error);
                            Logger.LogError("FAILED to connect to ralbetec server", new Exception("FAILED to connect to ralbetec server"));
                        }

                    });
                }
                catch (TaskCanceledException ex)
                {
                    IsActive = false;
                    Logger.LogError("FAILED to delete folders and files", ex);
                }
                catch(Exception ex)
                {
                    IsActive = false;
                    if (!_cancellationToken.IsCancellationRequested)
                    {
                        _messageBoxService.ShowMessage("ERROR in deleting files and folder: " + ex.Message, "Ralbetec", MessageBoxType.Error);
                        Logger.LogError("Delete files and folder FAILED", ex);
                    }
                    else
                        Logger.LogError("FAILED to delete folders and files", ex);
                }

                // These resets run after success, failure and both catch blocks, so the busy state
                // always ends here.
                _cancellationToken = null;
                IsActive = false;
                Message = "";
            }

        }

		public RelayCommand CancelCommand { get; private set; }

		/// <summary>
		/// Cancels the token of the delete in progress; the running delete then ends through one of
		/// its catch blocks or completes, and resets its own state.
		/// </summary>
		public void ExecuteCancelCommand()
		{
			Logger.LogInfo("ExecuteCancelCommand");
			_cancellationToken.Cancel();
			IsActive = false;
		}

		public RelayCommand<object> DeleteCommand { get; private set; }

		/// <summary>
		/// Runs only when the question box returns true; a false or null answer does nothing.
		/// </summary>
		public async void ExecuteDeleteCommand(object account)
		{
            var acc = account as RalbeTecAccount;

            var result = _messageBoxService.ShowMessage("Are you sure you want to delete this account?", "Ralbetec", MessageBoxType.Question);
            if (result.HasValue && result.Value == true)
            {
                IsActive = true;
                Message = $"Deleting account: {acc.Name}";

                _cancellationToken = new CancellationTokenSource();

                try
                {
                    await Task.Run(async () =>
                    {
                        // The server deletion is keyed by AccountId and takes the shared
                        // cancellation token.
                        var bRet = await _ralbeTecAccountService.DeleteAccountAsync(acc.AccountId, _cancellationToken.Token);
                        if (bRet)
                        {
                            // The local entry is found by AccountId, not by reference, so a copy
                            // passed from the view still matches. The same instance is then
                            // removed from Config.RalbeTecAccounts. The bound list is changed on
                            // the UI dispatcher, where the view reads it.
                            var item = _ralbeTecAccounts.Where(t => t.AccountId == acc.AccountId).FirstOrDefault();
                            if (item != null)
                            {
                                Config.RalbeTecAccounts.Remove(item);
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    _ralbeTecAccounts.Remove(item);
                                    AccountsCollectionView.Refresh();
                                });
                            }

                            // The cache entry is removed by Email and Config is saved even when no
                            // local entry matched the AccountId.
                            ConfigService.RemoveFromCache(acc.Email);
                            ConfigService.SaveConfig();
                        }
                        else
                        {
                            // A false result from the service shows an error naming the account's
                            // id and email and leaves both lists unchanged.
                            IsActive = false;
                            _messageBoxService.ShowMessage($"FAILED to delete account: {acc.AccountId}: {acc.Email}", "Ralbetec", MessageBoxType.Error);
                            Logger.LogError($"FAILED to delete account: {acc.AccountId}: {acc.Email}", new Exception("FAILED to delete account"));
                        }
                    });
                }
                catch (TaskCanceledException ex)
                {
                    IsActive = false;
                    Logger.LogError("FAILED to delete account. Task cancelled", ex);
                }
                catch (Exception ex)
                {
                    IsActive = false;
                    if (!_cancellationToken.IsCancellationRequested)
                    {
                        _messageBoxService.ShowMessage("ERROR in deleting account: " + ex.Message, "Ralbetec", MessageBoxType.Error);
                        Logger.LogError("Delete account FAILED", ex);
                    }
                    else
                        Logger.LogError("FAILED to delete account", ex);
                }

                Message = "";
                _cancellationToken = null;
                IsActive = false;

            }
        }

		public RelayCommand<object> ShowServerFilesCommand { get; private set; }

		/// <summary>
		/// The parameter is passed on as a BaseAccount together with the cloud type and the current
		/// context id before the server files dialog opens.
		/// </summary>
		public void ExecuteShowServerFilesCommand(object account)
		{
			MessengerHelper.BroadcastMessage(new AccountServerMessage() { Account = (BaseAccount)account, Cloud = CloudType.Ralbetec, ContextId = _contextId });
            _serverFilesViewService.ShowDialog();
		}

		/// <summary>
		/// When a login message arrived before the context was set, this repeats the AccountMessage
		/// for the new context; when not signed in, nothing is sent and the later login message
		/// does the broadcast.
		/// </summary>
		internal void SetContext(string contextId)
		{
			_contextId = contextId;
			if (IsSignedIn)
			{
				MessengerHelper.BroadcastMessage(new AccountMessage() { IsActive = IsSignedIn }, _contextId);
			}
		}
	}
}
