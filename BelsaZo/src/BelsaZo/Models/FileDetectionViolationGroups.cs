/*
 * Groups the violations found for one attachment under a Key and lets the view mark the group
 * authorized or ignored. Each true assignment raises the matching event and passes the group
 * itself as Item, so one listener can serve every group and still know which one was acted on.
 */
using System;
using System.Collections.Generic;
using BelsaZo.Events;
using GalaSoft.MvvmLight;

namespace BelsaZo.Models
{
    /// <summary>
    /// The violations of one attachment. Setting IsAuthorized or IsIgnored to true raises its
    /// handler; clearing a flag raises nothing.
    /// </summary>
    public class FileDetectionViolationGroups : ViewModelBase
    {
        private bool _isAuthorized;
        private bool _isIgnored;

        public event EventHandler<FileDetectionSelected> OnAuthorizedHandler;
        public event EventHandler<FileDetectionSelected> OnIgnoreHandler;

        public string Key { get; set; }
        public List<FileDetectionViolation> Violations { get; set; }

        public bool IsAuthorized
        {
            get => _isAuthorized;
            set
            {
                // The field is stored and announced before the handler runs, so a listener reading
                // IsAuthorized sees true. Setting true again raises the event again.
                _isAuthorized = value;
                RaisePropertyChanged(() => IsAuthorized);
                if (value)
                {
                    OnAuthorizedHandler?.Invoke(this, new FileDetectionSelected { Item = this });
                }
            }
        }

        public bool IsIgnored
        {
            get => _isIgnored;
            set
            {
                // The flags are independent, so a group can be both authorized and ignored.
                _isIgnored = value;
                RaisePropertyChanged(() => IsIgnored);
                if (value)
                {
                    OnIgnoreHandler?.Invoke(this, new FileDetectionSelected { Item = this });
                }
            }
        }
    }
}
