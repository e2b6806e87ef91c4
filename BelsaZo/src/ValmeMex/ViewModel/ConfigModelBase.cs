/*
 * Base view model that gives derived view models a shared Config loaded through an IConfigService,
 * plus IsActive and Message properties that notify bound views.
 */
using GalaSoft.MvvmLight;
using RalbeTec.Core.Model;
using RalbeTec.Core.Services.Interface;

namespace ValmeMex.ViewModel
{
    public class ConfigModelBase : ViewModelBase
    {
        private IConfigService _configService;
        private Config _config;
        private bool _isActive;
        private string _message;

        public IConfigService ConfigService
        {
            get
            {
                return _configService;
            }

            set
            {
                _configService = value;
                // Config is loaded only on the first assignment. Setting a different service later
                // keeps the existing Config, and this setter raises no change notification.
                if (_config == null)
                {
                    _config = _configService.GetConfig();
                }
            }
        }

        public Config Config
        {
            get
            {
                return _config;
            }

            set
            {
                // Assigning Config directly replaces it and notifies bound views, without touching
                // ConfigService.
                _config = value;
                RaisePropertyChanged(() => Config);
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
    }
}
