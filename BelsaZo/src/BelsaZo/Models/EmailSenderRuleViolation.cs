using System;
using BelsaZo.Events;
using GalaSoft.MvvmLight;

namespace BelsaZo.Models
{
    /// <summary>
    /// Recipients that break the email sender rule Id for the sending account. Setting
    /// IsAuthorized or IsIgnored to true raises its handler; clearing a flag raises nothing.
    /// </summary>
    public class EmailSenderRuleViolation : ViewModelBase
    {
        private bool _isAuthorized;
        private bool _isIgnored;

        public event EventHandler<EmailViolationSelected> OnAuthorizedHandler;
        public event EventHandler<EmailViolationSelected> OnIgnoreHandler;

        public int Id { get; set; }
        public string Recipients { get; set; }
        public string Account { get; set; }

        public bool IsAuthorized
        {
            get => _isAuthorized;
            set
            {
                _isAuthorized = value;
                RaisePropertyChanged(() => IsAuthorized);
                if (value)
                {
                    OnAuthorizedHandler?.Invoke(this, new EmailViolationSelected { Item = this });
                }
            }
        }

        public bool IsIgnored
        {
            get => _isIgnored;
            set
            {
                _isIgnored = value;
                RaisePropertyChanged(() => IsIgnored);
                if (value)
                {
                    OnIgnoreHandler?.Invoke(this, new EmailViolationSelected { Item = this });
                }
            }
        }
    }
}
