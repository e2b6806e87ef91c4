/*
 * Tracks whether a user is signed in and switches the login panel's title and icon to match,
 * reacting to UserLoginMessage broadcasts registered in the constructor. A message with a User
 * marks the panel signed in, and one without removes the stored RalbeTec accounts. In both cases
 * the config is saved and the ribbon controls are invalidated. Then, on the add-in dispatcher, the
 * scheduler is restarted or stopped and a download notification check may run. InitSchedulars
 * reads IsSignedIn, so the handler must set it before the dispatcher call.
 */
using BelsaZo;
using BelsaZo.Helpers;
using BelsaZo.UIMessages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Model;
using RalbeTec.Core.Services.Interface;
using System;
using System.Threading.Tasks;

namespace ValmeMex.ViewModel
{
    public class LoginViewModel : ViewModelBase
    {
        private bool _isSignedIn;
        private readonly IConfigService _configService;
        private string _image;
        private string _title;
        private DownloadNotifier _notifier;
        /// <summary>
        /// At most one scheduler is held, and InitSchedulars stops it before replacing or dropping
        /// it.
        /// </summary>
        private Scheduler _scheduler;
        public bool IsSignedIn
        {
            get => _isSignedIn;

            set
            {
                _isSignedIn = value;
                RaisePropertyChanged(() => IsSignedIn);
            }
        }

        public string Image
        {
            get => _image;
            set
            {
                _image = value;
                RaisePropertyChanged(() => Image);
            }
        }
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// Starts with the signed-out title and icon, which change only when a UserLoginMessage
        /// arrives on the default messenger.
        /// </summary>
        public LoginViewModel(IConfigService configService)
        {
            _configService = configService;
            Image = @"/ValmeMex;component/Resources/login32x32.png";
            Title = "Login";
            Messenger.Default.Register<UserLoginMessage>(this, OnUserLoginMessageReceived);
        }

        /// <summary>
        /// As an async void handler it returns to the messenger at the first incomplete await. The
        /// sign-in state, config save and ribbon refresh above that point finish before it returns.
        /// </summary>
        private async void OnUserLoginMessageReceived(UserLoginMessage obj)
        {
            Logger.LogInfo("OnUserLoginMessageReceived");
            if (obj.User != null)
            {
                Logger.LogInfo("Account signed in: True");
                IsSignedIn = true;
                Title = "User Details";
                Image = @"/ValmeMex;component/Resources/userdetails32x32.png";
            }
            else
            {
                Logger.LogInfo("Account signed in: False");
                IsSignedIn = false;
                // Signing out removes every RalbeTec account and the current one from config, and
                // the save below persists that.
                _configService.GetConfig().RalbeTecAccounts.Clear();
                _configService.GetConfig().RalbeTecAccount = null;
                Image = @"/ValmeMex;component/Resources/login32x32.png";
                Title = "Login";
            }
            _configService.SaveConfig();
            UserInterface.InvalidateRalbeTecRibbonControls();
            // Dispatcher.Invoke returns the async delegate's Task, so awaiting it waits until the
            // scheduler setup and the optional notification check have finished.
            await Globals.ThisAddIn.Dispatcher.Invoke(async delegate
            {
                await InitSchedulars();
                if (_configService.GetConfig().NotifyOnDownload)
                {
                    await NotificationHelper.CheckForNotification();
                }
            });
        }

        private async Task InitSchedulars()
        {
            Logger.LogInfo("InitSchedulars");
            Config config = _configService.GetConfig();
            // Signing out stops and drops the existing scheduler. Signing in stops any earlier
            // instance and creates a new one.
            if (IsSignedIn == false)
            {
                _scheduler?.Stop();
                _scheduler = null;
            }
            else
            {
                _scheduler?.Stop();
                _scheduler = new Scheduler();
                _scheduler.Start();
            }

            // Update checks run only while signed in and when the config allows them.
            if (IsSignedIn && config.CanCheckUpdate)
            {
                try
                {
                    Logger.LogInfo("Checking add-in update");
                    AppUpdater appUpdater = new AppUpdater();
                    await appUpdater.CheckForUpdates();
                }
                catch (Exception ex)
                {
                    // Failures are logged and not rethrown, so a failed update check does not stop
                    // the notification check that follows in the caller.
                    Logger.LogError(ex.Message, ex);
                }
            }
        }

    }
}
