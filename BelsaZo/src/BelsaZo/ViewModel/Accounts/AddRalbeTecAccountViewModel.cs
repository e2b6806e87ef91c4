/*
 * Backs the dialog that links another account. Email comes from a binding and Password comes from
 * the view through PasswordChangedCommand. AddAccountCommand is enabled only while both are
 * non-empty. Running it calls the account service and, on success, broadcasts the new account and
 * clears the form. A message on ADD_RALBETEC_ACCOUNT_TOKEN resets the form to its empty add state.
 * IsActive and Message show the busy state while the call runs.
 */
using BelsaZo.Helpers;
using BelsaZo.Services.Interfaces;
using BelsaZo.UIMessages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Services.Interface;
using System;
using System.Windows.Controls;

namespace BelsaZo.ViewModel.Accounts
{
    /// <summary>
    /// View model for the dialog that links another file-sharing account to the signed-in one.
    /// </summary>
    public class AddRalbeTecAccountViewModel : ViewModelBase
    {
        #region Fields

        private readonly IRalbeTecAccountService _ralbetecAccountService;
        private readonly IMessageBoxService _messageBoxService;
        private string _email;
        private string _password;
        /// <summary>
        /// True only while ExecuteAddAccount waits for the service.
        /// </summary>
        private bool _isActive;
        private string _message;
        private string _actionText;
        private string _image;
        private string _title;
        #endregion

        #region Properties

        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                RaisePropertyChanged(() => Email);
                // Email re-queries the command here. Password changes re-query it in
                // ExecutePasswordChange instead.
                AddAccountCommand.RaiseCanExecuteChanged();
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                // This setter does not re-query the command. Every path that clears Password also
                // clears Email, and an empty Email already disables the command.
                RaisePropertyChanged(() => Password);
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                RaisePropertyChanged(() => IsActive);
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        public string ActionText
        {
            get { return _actionText; }
            set
            {
                _actionText = value;
                RaisePropertyChanged(() => ActionText);
            }
        }

        public string Image
        {
            get { return _image; }
            set
            {
                _image = value;
                RaisePropertyChanged(() => Image);
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Commands are created first, because the Email setter re-queries AddAccountCommand.
        /// </summary>
        public AddRalbeTecAccountViewModel(IRalbeTecAccountService ralbeTecAccountService,
            IMessageBoxService messageBoxService)
        {
            _ralbetecAccountService = ralbeTecAccountService;
            _messageBoxService = messageBoxService;
            AddAccountCommand = new RelayCommand(ExecuteAddAccount, CanExecute);
            PasswordChangedCommand = new RelayCommand<object>(ExecutePasswordChange);
            // Any RalbeTecAccountMessage sent with this token clears the form, whatever the
            // message holds.
            Messenger.Default.Register<RalbeTecAccountMessage>(this, Tokens.ADD_RALBETEC_ACCOUNT_TOKEN, OnRalbeTecAccountMessageReceived);
            ResetFields();
        }

        #endregion

        #region Commands

        /// <summary>
        /// Only add mode exists: the settings page sends null before opening the dialog, and the
        /// form starts empty.
        /// </summary>
        private void OnRalbeTecAccountMessageReceived(RalbeTecAccountMessage obj)
        {
            ResetFields();
        }

        private void ResetFields()
        {
            Email = "";
            Password = "";
            Message = "";
            IsActive = false;
            ActionText = "Add";
            // The image path points into the ValmeMex assembly's resources, not this one.
            Image = "/ValmeMex;component/Resources/addaccount32x32.png";
            Title = "Add Account";
        }

        #region PasswordChangedCommand
        public RelayCommand<object> PasswordChangedCommand { get; private set; }

        /// <summary>
        /// A PasswordBox's password is not bindable, so the view passes the box itself.
        /// </summary>
        public void ExecutePasswordChange(object obj)
        {
            // Any other argument, including null, is ignored, and the password keeps its last
            // value.
            if (obj is PasswordBox pwBox)
            {
                Password = pwBox.Password;
                AddAccountCommand.RaiseCanExecuteChanged();
            }
        }
        #endregion

        #region AddAccountCommand
        public RelayCommand AddAccountCommand { get; private set; }

        public bool CanExecute()
        {
            // Only emptiness is checked, so whitespace-only text enables the command, and the
            // service gets the values exactly as typed.
            return !string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(Password);
        }

        /// <summary>
        /// The broadcast lets the settings page add the account to its list and the config and
        /// close this dialog; on failure the dialog stays open with the error shown.
        /// </summary>
        public async void ExecuteAddAccount()
        {
            // Errors from the service call or the broadcast land in the catch below. The busy
            // state is reset after it, so the reset happens on both paths.
            IsActive = true;
            Message = "Adding account. Please wait...";
            try
            {
                var acc = await _ralbetecAccountService.AddAccountAsync(Email, Password);
                // The message is sent only after the service returns an account. If the broadcast
                // throws, the fields keep their values and the error is shown.
                MessengerHelper.BroadcastMessage(new RalbeTecAccountMessage()
                {
                    Account = acc,
                    Action = AccountAction.Add
                });
                // Clearing Email disables AddAccountCommand through the Email setter.
                Email = "";
                Password = "";
            }
            catch (Exception ex)
            {
                _messageBoxService.ShowMessage(ex.Message, "Ralbetec", MessageBoxType.Error);
                // Email is still set here because the fields are cleared only on success, so the
                // log names the account that failed.
                Logger.LogError("ERROR in adding account: " + Email, ex);
            }
            IsActive = false;
            Message = "";
        }
        #endregion

        #endregion
    }
}
