/*
 * Backs a settings window that shows the running assembly's version and an Online/Offline status
 * combining account activity with ping results. The view must call SetContext with a context id
 * first. That id becomes the messenger token for the account and ping subscriptions, the ping, and
 * the close messages. When an active account is reported, its links are fetched into the shared
 * config and a refresh is broadcast. OK saves the config and then requests a close, and closing
 * the window stops the ping and drops both subscriptions.
 */
using static BelsaZo.Globals;
using BelsaZo.Helpers;
using BelsaZo.UIMessages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using RalbeTec.Core.DTO;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Services.Interface;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ValmeMex.ViewModel
{
    public class SettingsViewModel : ViewModelBase
    {
        IConfigService _configService;


        /// <summary>
        /// Holds the context id from SetContext; the commands and OnWindowClosing use it as their
        /// messenger token, so they are meant to follow that call.
        /// </summary>
        object _token;
        PingHelper _ping;

        bool _isAccountActive;
        public bool IsAccountActive
        {
            get
            {
                return _isAccountActive;
            }
            set
            {
                _isAccountActive = value;
                RaisePropertyChanged(() => IsAccountActive);
            }
        }
        string _version;
        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
                RaisePropertyChanged(() => Version);
            }
        }

        string _status;
        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }


        public SettingsViewModel(IConfigService configService)
        {
            _configService = configService;

            OkCommand = new RelayCommand(ExecuteOkCommand);

            CancelCommand = new RelayCommand(ExecuteCommand);
            Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            _ping = new PingHelper();
        }

        internal void SetContext(string contextId)
        {
            _token = contextId;

            Messenger.Default.Register<AccountMessage>(this, _token, OnAccountMessageReceived);
            Messenger.Default.Register<PingMessage>(this, _token, OnPingMessageReceived);
            // The status stays Offline until an account or ping message says otherwise.
            Status = "Offline";

            // The ping is started under the same token the ping handler was registered with.
            _ping.StartPing(_token);
        }

        /// <summary>
        /// Status follows obj.IsActive directly, replacing whatever the last ping reported. An
        /// inactive account returns before the fetch, leaving the cached links untouched.
        /// </summary>
        async void OnAccountMessageReceived(AccountMessage obj)
        {
            UserInterface.InvalidateRalbeTecRibbonControls();
            IsAccountActive = obj.IsActive;
            Status = IsAccountActive ? "Online" : "Offline";

            if (!IsAccountActive)
            {
                return;
            }

            try
            {
                // Services are resolved from the container here rather than taken from the
                // _configService field.
                IConfigService configService = SimpleIoc.Default.GetInstance<IConfigService>();
                var config = configService.GetConfig();
                IRalbeTecAccountService ralbeTecAccountService = SimpleIoc.Default.GetInstance<IRalbeTecAccountService>();
                // The cached links are replaced only after the fetch returns, so a failed fetch keeps
                // them, and overlapping fetches cannot both add after one clear.
                List<UploadedFileInfo> links = await ralbeTecAccountService.GetLinksAsync(config.RalbeTecAccount.AccountCredentials);
                config.RalbetecLinks.Clear();
                config.RalbetecLinks.AddRange(links);
                // The links tab may have been filled before the fetch came back.
                MessengerHelper.BroadcastMessage(new UpdateSendlixMessage());
                // The notification check only runs when NotifyOnDownload is set. It is run through
                // ThisAddIn.Dispatcher and awaited before the handler finishes.
                if (config.NotifyOnDownload)
                {
                    await ThisAddIn.Dispatcher.Invoke(async () =>
                   {
                       await NotificationHelper.CheckForNotification();
                   });

                }

            }
            catch (Exception e)
            {
                Logger.LogError("ERROR in fetching links", e);
            }
        }



        /// <summary>
        /// Online needs both a successful ping and an active account. For example, a ping that
        /// succeeds while the account is inactive still gives Offline.
        /// </summary>
        void OnPingMessageReceived(PingMessage obj)
        {
            if (obj.IsPingSucceed && IsAccountActive)
            {
                Status = "Online";
            }
            else
            {
                Status = "Offline";
            }
        }

        public RelayCommand OkCommand { get; private set; }

        public void ExecuteOkCommand()
        {
            // The config is saved before the close is broadcast, so it is written even if the
            // window closes right away.
            _configService.SaveConfig();

            MessengerHelper.BroadcastMessage(new WindowCloseMessage() { InvokedBy = CloseCommand.InvokeByCancelCommand, Type = ViewType.Settings }, _token);

        }

        public RelayCommand CancelCommand { get; private set; }

        public void ExecuteCommand()
        {
            MessengerHelper.BroadcastMessage(new WindowCloseMessage() { InvokedBy = CloseCommand.InvokeByCancelCommand, Type = ViewType.Settings }, _token);
        }



        /// <summary>
        /// The ping is ended and both handlers are unregistered under the same token, so this
        /// instance stops receiving messages. The close is then broadcast as coming from the close
        /// button.
        /// </summary>
        internal void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _ping.EndPing();
            Messenger.Default.Unregister<AccountMessage>(this, _token, OnAccountMessageReceived);
            Messenger.Default.Unregister<PingMessage>(this, _token, OnPingMessageReceived);
            MessengerHelper.BroadcastMessage<WindowCloseMessage>(new WindowCloseMessage()
            {
                InvokedBy = CloseCommand.InvokeByCloseButton,
                Type = ViewType.Settings
            }, _token);
        }




    }
}
