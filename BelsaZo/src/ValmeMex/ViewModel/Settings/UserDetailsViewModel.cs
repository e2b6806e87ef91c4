/*
 * Holds the signed-in user for the settings screen and lets the user sign out. User is replaced
 * whenever a UserLoginMessage arrives on the default messenger. The switch-user command logs out
 * after the user confirms and then broadcasts a new UserLoginMessage.
 */
using BelsaZo.Services.Interfaces;
using BelsaZo.UIMessages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using RalbeTec.Core.DTO;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Model.Settings;
using RalbeTec.Core.Services.Interface;
using System;

namespace ValmeMex.ViewModel.Settings
{
    public class UserDetailsViewModel : ViewModelBase
    {
        private IRalbeTecAccountService _ralbeTecAccountService;
        private IMessageBoxService _messageBoxService;
        private User _user;

        public User User
        {
            get
            {
                return _user;
            }
            set
            {
                _user = value;
                RaisePropertyChanged(() => User);
            }
        }
        public UserDetailsViewModel(IRalbeTecAccountService ralbetecService, IMessageBoxService messageBoxService)
        {
            _ralbeTecAccountService = ralbetecService;
            _messageBoxService = messageBoxService;
            SwitchUserCommand = new RelayCommand(ExecuteSwitchUserCommand);
            // Registration is per instance, so each UserDetailsViewModel updates its own User from
            // every UserLoginMessage.
            Messenger.Default.Register<UserLoginMessage>(this, OnUserLoginMessageReceived);
        }

        private void OnUserLoginMessageReceived(UserLoginMessage obj)
        {
            Logger.LogInfo("OnUserLoginMessageReceived");
            User = obj.User;
        }

        public RelayCommand SwitchUserCommand { get; private set; }
        public void ExecuteSwitchUserCommand()
        {
            Logger.LogInfo("ExecuteSwitchUserCommand");
            bool? result = _messageBoxService.ShowMessage("This will log you out from Ralbetec server. Continue?", "Ralbetec", BelsaZo.Services.Interfaces.MessageBoxType.Question);
            // A dismissed dialog (null) counts as No and leaves the session untouched.
            if (result.HasValue && result.Value)
            {
                RalbeTecAccount ralbeTecAccount = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<IConfigService>()
                             .GetConfig().RalbeTecAccount;
                // Any failure, including a missing account in the config, is only logged, so the
                // broadcast below still runs when the logout did not happen.
                try
                {
                    _ralbeTecAccountService.Logout(ralbeTecAccount.AccountId, ralbeTecAccount.Password, ralbeTecAccount.AccountCredentials);
                }
                catch (System.Exception ex)
                {
                    Logger.LogError("Logout failed", ex);
                }
                // Sent after every confirmed attempt, whether or not the logout succeeded, and
                // built without setting its User.
                BelsaZo.Helpers.MessengerHelper.BroadcastMessage(new UserLoginMessage());
            }
        }
    }
}
