/*
 * Backs a dialog that adds or edits one FTP account. A FtpAccountMessage on the add-FTP token puts
 * it in add mode when the message is null, or in edit mode filled from the message's Ftp. The form
 * properties feed two commands that share the CanExecute gate. Saving builds an FtpAccount, sends
 * it to the online account service when sync is on, broadcasts it as a FtpAccountMessage with the
 * current action, then clears the form. Testing sends the same fields to the FTP client service
 * and shows the outcome in ConnectionText.
 */
using BelsaZo.Helpers;
using BelsaZo.UIMessages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using RalbeTec.Core.DTO;
using RalbeTec.Core.Services.Interface;
using System.Threading;
using System.Windows.Controls;

namespace ValmeMex.ViewModel
{
    public class AddFtpViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Used only by the connection test.
        /// </summary>
        private readonly IFtpClientService _ftpClientService;
        /// <summary>
        /// Used only to create or update the account online, and only when sync is enabled.
        /// </summary>
        private readonly IRalbeTecAccountService _ralbetecAccountService;
        private string _password;
        private string _server;
        private string _userName;
        private int _defaultPort;
        private string _name;
        private string _protocol;
        private bool _isActive;
        private string _connectionText;
        /// <summary>
        /// Add or Edit. It picks between the create and update calls when saving, and it travels
        /// with the broadcast so receivers know which one happened.
        /// </summary>
        private AccountAction _action;
        private string _actionText;
        private string _image;
        private string _title;
        private string _message;
        /// <summary>
        /// -1 marks "no existing entry"; it is only used in edit mode, for the update call and the
        /// broadcast id, where it is replaced by the edited entry's id.
        /// </summary>
        private int _id = -1;
        #endregion

        #region Properties

        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        public string Server
        {
            get { return _server; }
            set
            {
                _server = value;
                RaisePropertyChanged(() => Server);
                // Each required field refreshes both commands, so the buttons re-evaluate
                // CanExecute as the value changes.
                AddFtpAccountCommand.RaiseCanExecuteChanged();
                TestConnectionCommand.RaiseCanExecuteChanged();
            }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                RaisePropertyChanged(() => UserName);
                AddFtpAccountCommand.RaiseCanExecuteChanged();
                TestConnectionCommand.RaiseCanExecuteChanged();
            }
        }

        public int DefaultPort
        {
            get { return _defaultPort; }
            set
            {
                // CanExecute needs a value above zero, so a port of 0 or below disables both
                // commands.
                _defaultPort = value;
                RaisePropertyChanged(() => DefaultPort);
                AddFtpAccountCommand.RaiseCanExecuteChanged();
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
                AddFtpAccountCommand.RaiseCanExecuteChanged();
                TestConnectionCommand.RaiseCanExecuteChanged();
            }
        }

        public string Protocol
        {
            get { return _protocol; }
            set
            {
                _protocol = value;
                RaisePropertyChanged(() => Protocol);
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                // True while a save or a connection test is running.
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

        public AddFtpViewModel(IFtpClientService clientService,
            IRalbeTecAccountService ralbeTecAccountService)
        {
            _ftpClientService = clientService;
            _ralbetecAccountService = ralbeTecAccountService;
            // The commands are created before any property below is set. The Server, UserName,
            // DefaultPort and Name setters call RaiseCanExecuteChanged on them, which would fail
            // on null.
            AddFtpAccountCommand = new RelayCommand(ExecuteAddFtpAccount, CanExecute);
            TestConnectionCommand = new RelayCommand(ExecuteTestConnection, CanExecute);
            PasswordChangedCommand = new RelayCommand<object>(ExecutePasswordChange);
            // Only messages sent with this token reach the handler.
            Messenger.Default.Register<FtpAccountMessage>(this, Tokens.ADD_FTP_ACCOUNT_TOKEN, OnFtpAccountMessageReceived);
            DefaultPort = 21;
            Protocol = "FTP- File Transfer Protocol";
            ConnectionText = "";
            Message = "";
            IsActive = false;
            // Starts in add mode; only OnFtpAccountMessageReceived changes it.
            _action = AccountAction.Add;
            Image = "/ValmeMex;component/Resources/addaccount32x32.png";
            Title = "Add Account";
        }

        #endregion

        #region Commands

        #region OnFtpAccountMessageReceived
        /// <summary>
        /// Switches the form between modes. A null message puts every field back to the
        /// constructor's defaults and resets _id. Otherwise the form is filled from obj.Ftp, and
        /// its Id is kept for the update call.
        /// </summary>
        private void OnFtpAccountMessageReceived(FtpAccountMessage obj)
        {
            if (obj == null)
            {
                _action = AccountAction.Add;
                ActionText = "Add";
                Name = "";
                UserName = "";
                Password = "";
                DefaultPort = 21;
                Server = "";
                Protocol = "FTP- File Transfer Protocol";
                Image = "/ValmeMex;component/Resources/addaccount32x32.png";
                Title = "Add Account";
                _id = -1;
                return;
            }

            _action = AccountAction.Edit;
            ActionText = "Update";
            // The user name lives in the Email field, the same field the save path writes.
            UserName = obj.Ftp.Email;
            Password = obj.Ftp.Password;
            DefaultPort = obj.Ftp.Port;
            Server = obj.Ftp.Server;
            Protocol = obj.Ftp.Protocol;
            Name = obj.Ftp.Name;
            _id = obj.Ftp.Id;
            Image = "/ValmeMex;component/Resources/account-edit.png";
            Title = "Edit Account";
        }
        #endregion

        #region PasswordChangedCommand
        public RelayCommand<object> PasswordChangedCommand { get; private set; }

        public void ExecutePasswordChange(object obj)
        {
            // Any other parameter type is ignored, and Password keeps its value.
            if (obj is PasswordBox pwBox)
            {
                Password = pwBox.Password;
                // This refresh is needed because the Password setter itself does not refresh the
                // commands. In the reset sequences, a later setter such as DefaultPort's does it
                // instead.
                AddFtpAccountCommand.RaiseCanExecuteChanged();
                TestConnectionCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion

        #region AddFtpAccountCommand
        public RelayCommand AddFtpAccountCommand { get; private set; }

        /// <summary>
        /// Shared by both commands. It is true only when UserName, Password, Server and Name are
        /// non-empty and the port is positive. For example, port 21 with all four filled gives
        /// true, while port 0 gives false. Protocol is not checked.
        /// </summary>
        public bool CanExecute()
        {
            if (!string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(Server) && !string.IsNullOrEmpty(Name) && DefaultPort > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// async void because it is a command handler; an exception from the online call is logged
        /// and the account is still saved locally, as for a null result.
        /// </summary>
        public async void ExecuteAddFtpAccount()
        {
            ConnectionText = "";
            // IsActive stays true until the reset at the end, including when the online call
            // fails.
            IsActive = true;

            // Config is resolved through the IoC container here rather than injected, and
            // GetConfig is called again below for the sync flag.
            var configService = SimpleIoc.Default.GetInstance<IConfigService>();
            var ralbeTecAccount = configService.GetConfig().RalbeTecAccount;

            // Id is the edited entry's id in edit mode and 0 for a new account. A non-null result
            // from the online call replaces it below; for example, an add that returns Id 57
            // broadcasts 57.
            var ftpAcc = new FtpAccount()
            {
                Email = UserName,
                Password = Password,
                Port = DefaultPort,
                Server = Server,
                Protocol = Protocol,
                Title = Name,
                Id = _action == AccountAction.Edit ? _id : 0
            };

            // With sync off nothing is sent online and the account keeps its local id (the edited
            // entry's id, or the default for a new one); it is still broadcast so the local list
            // is updated.
            try
            {
                if (configService.GetConfig().IsSyncEnabled)
                {
                    if (_action == AccountAction.Add)
                    {
                        Message = "Adding account. Please wait...";
                        // CancellationToken.None means this dialog cannot cancel the call once it
                        // has started.
                        var resFt = await _ralbetecAccountService.CreateFtpAccountAsync(ftpAcc, ralbeTecAccount.AccountCredentials, CancellationToken.None);
                        if (resFt != null)
                            ftpAcc.Id = resFt.Id;
                    }
                    else if (_action == AccountAction.Edit)
                    {
                        Message = "Updating account. Please wait...";
                        // The update is keyed by _id, the id loaded from the edit message.
                        var resFt = await _ralbetecAccountService.UpdateFtpAccountAsync(_id, ftpAcc, ralbeTecAccount.AccountCredentials, CancellationToken.None);
                        if (resFt != null)
                            ftpAcc.Id = resFt.Id;
                    }
                }
            }
            catch (System.Exception e)
            {
                // The exception is not rethrown, so the broadcast below still runs.
                RalbeTec.Core.Helpers.Logger.LogError("Saving account online FAILED!", e);
            }

            // Receivers get the account converted by ToFtp together with _action, which tells them
            // whether this was an add or an edit.
            MessengerHelper.BroadcastMessage(new FtpAccountMessage()
            {
                Ftp = ftpAcc.ToFtp(),
                Action = _action
            });

            // Only the form fields, the busy flag and the message are reset. _action, _id,
            // ActionText, Title and Image keep their values until the next message arrives, so
            // after an edit the form stays in edit mode.
            Name = "";
            UserName = "";
            Password = "";
            DefaultPort = 21;
            Server = "";
            Protocol = "FTP- File Transfer Protocol";
            IsActive = false;
            Message = "";
        }

        #endregion

        #region TestConnectionCommand

        #region Properties
        public RelayCommand TestConnectionCommand { get; private set; }

        #endregion

        #region Commands
        public async void ExecuteTestConnection()
        {
            // Unlike saving, the test needs no sync setting or account credentials and uses the
            // current form values directly.
            IsActive = true;
            ConnectionText = "";
            Message = "Validating connection...";
            var isConnected = false;
            try
            {
                // Any exception from ConnectAsync leaves isConnected false, so it is reported as
                // an unsuccessful connection.
                isConnected = await _ftpClientService.ConnectAsync(new RalbeTec.Core.Model.Settings.Ftp()
                {
                    Email = UserName,
                    Password = Password,
                    Port = DefaultPort,
                    Server = Server,
                    Protocol = Protocol
                });
            }
            catch(System.Exception e)
            {
                RalbeTec.Core.Helpers.Logger.LogError("Connection FAILED!", e);
            }
            // IsActive is cleared before the result text is set, on both paths.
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
