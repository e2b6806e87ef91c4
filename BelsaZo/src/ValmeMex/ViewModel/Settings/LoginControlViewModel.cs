/*
 * Signs a user in to the account service using a username field and a password box, in one of two
 * modes. By default a login stores the account in Config and replaces the account list and the
 * file attachment and email sender rules with data from the service. It then broadcasts a
 * UserLoginMessage. After a ValidateAccountMessage, the next sign-in only verifies the credentials
 * and reports the result, leaving Config untouched. IsActive is set while the call runs and blocks
 * SignInCommand, and a successful attempt clears both fields.
 */
using BelsaZo.Services.Interfaces;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using BelsaZo.UIMessages;
using BelsaZo.Helpers;
using RalbeTec.Core.Services.Interface;
using RalbeTec.Core.Helpers;
using System.Windows;
using System;
using System.Threading;
using System.ComponentModel;

namespace ValmeMex.ViewModel.Settings
{
    public class LoginControlViewModel : ConfigModelBase
    {
        private IRalbeTecAccountService _ralbeTecAccountService;
        private IMessageBoxService _messageBoxService;



        public LoginControlViewModel(
            IRalbeTecAccountService ralbetecService,
            IConfigService configService,
            IMessageBoxService messageBoxService)
        {

            _ralbeTecAccountService = ralbetecService;
            _messageBoxService = messageBoxService;
            ConfigService = configService;
            SignInCommand = new RelayCommand(ExecuteSignIn, CanExecute);

            PasswordChangedCommand = new RelayCommand<Object>(ExecutePasswordChange);
            Messenger.Default.Register<ValidateAccountMessage>(this, OnValidateAccountMessage);

        }

        /// <summary>
        /// Set by a ValidateAccountMessage and cleared only by a successful verification or by
        /// closing the window, so a failed attempt stays in verification mode.
        /// </summary>
        private bool _isAccountVerification = false;

        private void OnValidateAccountMessage(ValidateAccountMessage obj)
        {
            // Switches the next sign-in to verification only: no config changes, with the result
            // sent back on "RalbetecViewToken".
            _isAccountVerification = true;
            UserName = obj.Email;
        }

        private string _userName;
        public string UserName
        {
            get { return _userName; }
            // Raises CanExecuteChanged because CanExecute checks this field. The Password setter
            // does not, so ExecutePasswordChange raises it instead.
            set { _userName = value; RaisePropertyChanged(() => UserName); SignInCommand.RaiseCanExecuteChanged(); }
        }

        private string _password;
        public string Password
        {
            get { return _password; }
            set { _password = value; RaisePropertyChanged(() => Password); }
        }



        public RelayCommand<Object> PasswordChangedCommand { get; private set; }
        private PasswordBox _passwordBox;
        /// <summary>
        /// Receives the PasswordBox as the command parameter, because PasswordBox.Password cannot
        /// be data-bound. The box is kept so it can be cleared after a sign-in or when the window
        /// closes.
        /// </summary>
        public void ExecutePasswordChange(Object obj)
        {
            _passwordBox = obj as PasswordBox;
            if (_passwordBox != null)
            {
                Password = _passwordBox.Password;
                SignInCommand.RaiseCanExecuteChanged();

            }

        }


        public RelayCommand SignInCommand { get; private set; }

        /// <summary>
        /// Returns false while IsActive is true, so a second sign-in cannot start while one is
        /// being awaited.
        /// </summary>
        public bool CanExecute()
        {
            if (!IsActive && !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password))
                return true;


            return false;
        }

        private bool _isActive = false;
        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; RaisePropertyChanged(() => IsActive); SignInCommand.RaiseCanExecuteChanged(); }
        }

        /// <summary>
        /// This is async void, so each path catches its own exceptions and shows them in a message
        /// box. IsActive is cleared after either path finishes.
        /// </summary>
        public async void ExecuteSignIn()
        {
            Logger.LogInfo("ExecuteSignIn");

            IsActive = true;
            if (_isAccountVerification)
            {
                try
                {
                    var result = await _ralbeTecAccountService.VerifyAccountAsync(UserName, Password, true, true);

                    // A null result from VerifyAccountAsync is reported as not verified, not as an
                    // error; only an exception shows a message box.
                    MessengerHelper.BroadcastMessage
                        (new ValidateAccountMessage()
                        {
                            Email = UserName,
                            Password = Password,
                            IsVerified = result != null
                        }, Tokens.RALBETEC_VIEW_TOKEN);
                    Password = "";
                    UserName = "";
                    _passwordBox.Clear();
                    _isAccountVerification = false;
                }
                catch (Exception ex)
                {
                    _messageBoxService
                        .ShowMessage(ex.Message,
                        "Ralbetec",
                        MessageBoxType.Error);
                    Logger.LogError("ERROR in verifying accoun", ex);
                }


            }
            else
            {

                try
                {
                    var account = await _ralbeTecAccountService
                        .LoginAsync(UserName, Password, false);

                    account.IsSignedIn = true;
                    Config.RalbeTecAccount = account;
                    // The signed-in account goes first in the list, and the accounts returned by
                    // GetAccountsList are appended after it.
                    Config.RalbeTecAccounts.Clear();
                    Config.RalbeTecAccounts.Add(account);

                    try
                    {
                        // A failure to fetch the account list is only logged, so the login still
                        // completes with just the signed-in account.
                        var accounts = await _ralbeTecAccountService.GetAccountsList(account.AccountCredentials, CancellationToken.None);
                        Config.RalbeTecAccounts.AddRange(accounts);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("ERROR in getting accounts: " + UserName, ex);
                    }

                    try
                    {
                        // FileAttachmentRules is cleared before its fetch, so a failed fetch
                        // leaves it empty. EmailSenderRules is cleared only after the attachment
                        // rules arrive, so an earlier failure keeps the previous sender rules.
                        Config.FileAttachmentRules.Clear();
                        var fileAttachmentRulesList = await _ralbeTecAccountService.GetFileAttachmentRulesListAsync(account.AccountCredentials, CancellationToken.None);

                        Config.FileAttachmentRules.AddRange(fileAttachmentRulesList);
                        // The email sender rules checked at send time come the same way.
                        Config.EmailSenderRules.Clear();
                        Config.EmailSenderRules.AddRange(await _ralbeTecAccountService.GetEmailSenderRulesAsync(account.AccountCredentials, CancellationToken.None));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError("ERROR in getting file attachment rules: " + UserName, ex);
                    }


                    // Sent with no token, and only after Config holds the new account and rules.
                    MessengerHelper.BroadcastMessage
                        (new UserLoginMessage { User = _ralbeTecAccountService.GetLoggedInUser() }, null);
                    Password = "";
                    UserName = "";
                    _passwordBox.Clear();

                }
                catch (Exception ex)
                {
                    _messageBoxService
                        .ShowMessage(ex.Message,
                        "Ralbetec",
                        MessageBoxType.Error);
                    Logger.LogError("ERROR in logging account", ex);
                }
            }
            IsActive = false;


        }

        /// <summary>
        /// Closing the window abandons any pending verification and clears the credentials. The box
        /// may still be null if no password was ever entered.
        /// </summary>
        internal void OnWindowClosing(object sender, CancelEventArgs e)
        {
            _isAccountVerification = false;
            Password = "";
            UserName = "";
            _passwordBox?.Clear();
        }
    }
}
