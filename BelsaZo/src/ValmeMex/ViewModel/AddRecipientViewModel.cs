/*
 * Backs a dialog that adds or edits a recipient: a user name, password and display name tied to
 * one of the configured servers in Config.Accounts. A RecipientAccountMessage on the add-recipient
 * token switches to add mode when null, or to edit mode, where the server is found again by name.
 * Saving sends an FtpAccount built from the form and the chosen server to the online account
 * service when sync is on. It then broadcasts an FtpRecipient with the resulting id and the
 * current action. The connection test tries the form's credentials against the chosen server
 * through the FTP client service.
 */
using BelsaZo.Helpers;
using BelsaZo.UIMessages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using RalbeTec.Core.DTO;
using RalbeTec.Core.Model.Settings;
using RalbeTec.Core.Services.Interface;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;

namespace ValmeMex.ViewModel
{
    public class AddRecipientViewModel : ConfigModelBase
    {
        #region Fields

        private readonly IFtpClientService _ftpClientService;
        private readonly IRalbeTecAccountService _ralbetecAccountService;
        private Ftp _selectedServer;
        private bool _isActive;
        private string _connectionText;
        private string _password;
        private string _userName;
        private string _name;
        private AccountAction _action;
        private string _actionText;
        private string _image;
        private string _title;
        private string _message;
        private int _id = -1;
        #endregion

        #region Properties

        /// <summary>
        /// The servers offered for selection. The constructor sets this once to the config's
        /// Accounts list, and setting it raises no change notification.
        /// </summary>
        public List<Ftp> Servers { get; set; }

        /// <summary>
        /// The chosen server supplies the host, port, protocol and id for saving and testing.
        /// CanExecute requires both it and its Server value to be set.
        /// </summary>
        public Ftp SelectedServer
        {
            get { return _selectedServer; }
            set
            {
                _selectedServer = value;
                RaisePropertyChanged(() => SelectedServer);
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

        public string ConnectionText
        {
            get { return _connectionText; }
            set
            {
                _connectionText = value;
                RaisePropertyChanged(() => ConnectionText);
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                RaisePropertyChanged(() => UserName);
                // UserName and Name refresh both commands; the refresh for Password comes from
                // ExecutePasswordChange.
                AddRecipientAccountCommand.RaiseCanExecuteChanged();
                TestConnectionCommand.RaiseCanExecuteChanged();
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged(() => Name);
                AddRecipientAccountCommand.RaiseCanExecuteChanged();
                TestConnectionCommand.RaiseCanExecuteChanged();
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

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        #endregion

        #region Constructors
        public AddRecipientViewModel(IFtpClientService clientService,
            IRalbeTecAccountService ralbeTecAccountService, IConfigService configService)
        {
            _ftpClientService = clientService;
            _ralbetecAccountService = ralbeTecAccountService;
            // ConfigService must be set first, because its setter loads Config, which the next
            // line reads.
            ConfigService = configService;
            // Servers is the config's Accounts list itself, not a copy.
            Servers = Config.Accounts;
            SelectedServer = null;
            ConnectionText = "";
            Message = "";
            IsActive = false;
            _action = AccountAction.Add;
            Image = "/ValmeMex;component/Resources/addaccount32x32.png";
            Title = "Add Recipient";
            // The setters above do not touch the commands. The UserName and Name setters do call
            // RaiseCanExecuteChanged, so they must not run before this point.
            AddRecipientAccountCommand = new RelayCommand(ExecuteAddRecipientAccount, CanExecute);
            TestConnectionCommand = new RelayCommand(ExecuteTestConnection, CanExecute);
            PasswordChangedCommand = new RelayCommand<object>(ExecutePasswordChange);
            // A null message resets the form to add mode; a non-null one loads the recipient to
            // edit.
            Messenger.Default.Register<RecipientAccountMessage>(this, Tokens.ADD_RECIPIENT_ACCOUNT_TOKEN, OnRecipientAccountMessageReceived);
        }

        #endregion

        #region Commands

        #region OnRecipientAccountMessageReceived
        /// <summary>
        /// In add mode the fields and ConnectionText are cleared, but SelectedServer keeps its
        /// current value.
        /// </summary>
        private void OnRecipientAccountMessageReceived(RecipientAccountMessage obj)
        {
            if (obj == null)
            {
                _action = AccountAction.Add;
                ActionText = "Add";
                UserName = "";
                Password = "";
                Name = "";
                ConnectionText = "";
                Image = "/ValmeMex;component/Resources/addaccount32x32.png";
                Title = "Add Recipient";
                _id = -1;
                return;
            }

            _action = AccountAction.Edit;
            ActionText = "Update";
            // Email holds the user name, matching the field the save path writes.
            UserName = obj.Recipient.Email;
            Password = obj.Recipient.Password;
            Name = obj.Recipient.Name;
            _id = obj.Recipient.Id;
            Image = "/ValmeMex;component/Resources/account-edit.png";
            Title = "Edit Recipient";

            // The server is matched by Name against ReferencedHostName, which the save path fills
            // from SelectedServer.Name. If no entry matches, SelectedServer keeps its previous
            // value.
            var selected = Config.Accounts.Where(t => t.Name.Equals(obj.Recipient.ReferencedHostName))?.FirstOrDefault();
            if (selected != null)
            {
                SelectedServer = selected;
            }
        }

        #endregion
        #region PasswordChangedCommand
        public RelayCommand<object> PasswordChangedCommand { get; private set; }

        public void ExecutePasswordChange(object obj)
        {
            // Other parameter types are ignored.
            if (obj is PasswordBox pwBox)
            {
                Password = pwBox.Password;
                AddRecipientAccountCommand.RaiseCanExecuteChanged();
                TestConnectionCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion

        #region AddRecipientAccountCommand
        public RelayCommand AddRecipientAccountCommand { get; private set; }

        /// <summary>
        /// Shared by both commands. It is true only with non-empty UserName, Password and Name and
        /// a selected server whose Server value is non-empty. No port is checked here, because the
        /// port comes from the server entry.
        /// </summary>
        public bool CanExecute()
        {
            if (!string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password)
                && !string.IsNullOrEmpty(Name) && SelectedServer != null && !string.IsNullOrEmpty(SelectedServer.Server))
            {
                return true;
            }
            return false;
        }

        public async void ExecuteAddRecipientAccount()
        {
            ConnectionText = "";
            IsActive = true;

            // Unlike the FTP dialog, the account comes from the base class's Config, which was
            // loaded when ConfigService was set.
            var ralbeTecAccount = Config.RalbeTecAccount;

            // Host details come from SelectedServer, which CanExecute requires to be non-null
            // before the command can run. SenderAccountId links the recipient to that server's id.
            var ftpAcc = new FtpAccount()
            {
                Email = UserName,
                Password = Password,
                Port = SelectedServer.Port,
                Server = SelectedServer.Server,
                Protocol = SelectedServer.Protocol,
                Title = Name,
                SenderAccountId = SelectedServer.Id,
                Id = _action == AccountAction.Edit ? _id : 0
            };

            // With sync off, or when the online call fails, the recipient keeps its local id (the
            // edited entry's id, or the default for a new one) in the broadcast.
            try
            {
                if (Config.IsSyncEnabled)
                {
                    if (_action == AccountAction.Add)
                    {
                        Message = "Adding account. Please wait...";
                        var resFt = await _ralbetecAccountService.CreateFtpAccountAsync(ftpAcc, ralbeTecAccount.AccountCredentials, CancellationToken.None);
                        if (resFt != null)
                            ftpAcc.Id = resFt.Id;
                    }
                    else if (_action == AccountAction.Edit)
                    {
                        Message = "Updating account. Please wait...";
                        // The update is keyed by _id from the edit message.
                        var resFt = await _ralbetecAccountService.UpdateFtpAccountAsync(_id, ftpAcc, ralbeTecAccount.AccountCredentials, CancellationToken.None);
                        if (resFt != null)
                            ftpAcc.Id = resFt.Id;
                    }
                }
            }
            catch (System.Exception e)
            {
                // The exception is not rethrown, so the broadcast still happens, carrying the
                // local id.
                RalbeTec.Core.Helpers.Logger.LogError("Saving recipient online FAILED!", e);
            }

            // The broadcast carries an FtpRecipient rather than the FtpAccount sent online. Host
            // and ReferencedHostName come from the chosen server. Id is the online result's id
            // when one was returned; for example, a create that returns Id 12 gives a recipient
            // with Id 12.
            MessengerHelper.BroadcastMessage(new RecipientAccountMessage()
            {
                Recipient = new FtpRecipient()
                {
                    Email = UserName,
                    Password = Password,
                    Host = SelectedServer.Server,
                    Name = Name,
                    ReferencedHostName = SelectedServer.Name,
                    Id = ftpAcc.Id
                },
                Action = _action
            });

            // Only the credentials, the busy flag and the message are cleared. Name,
            // SelectedServer, the mode and _id remain, so after an edit the form stays in edit
            // mode.
            UserName = "";
            Password = "";
            IsActive = false;
            Message = "";
        }

        #endregion 

        #region TestConnectionCommand

        #region Properties
        public RelayCommand TestConnectionCommand { get; private set; }

        #endregion

        #region Commands
        /// <summary>
        /// As in the FTP dialog, any exception from the connect call is logged and shown as an
        /// unsuccessful connection.
        /// </summary>
        public async void ExecuteTestConnection()
        {
            // Port, server and protocol are taken from SelectedServer; only the credentials come
            // from the form.
            IsActive = true;
            ConnectionText = "";
            Message = "Validating connection...";
            var isConnected = false;
            try
            {
                isConnected = await _ftpClientService.ConnectAsync(new RalbeTec.Core.Model.Settings.Ftp()
                {
                    Email = UserName,
                    Password = Password,
                    Port = SelectedServer.Port,
                    Server = SelectedServer.Server,
                    Protocol = SelectedServer.Protocol
                });
            }
            catch (System.Exception e)
            {
                RalbeTec.Core.Helpers.Logger.LogError("Connection FAILED!", e);
            }

            // IsActive is cleared before the result text is shown, on either path.
            IsActive = false;
            if (isConnected)
            {
                ConnectionText = "Connection is successfull";
            }
            else
            {
                ConnectionText = "Connection is unsuccessfull";
            }
        }

        #endregion

        #endregion

        #endregion
    }
}
