/*
 * Holds a link expiry chosen as a separate date part and time part, and combines them into
 * ExpiryDate, which is the only value that enables OK. An ExpiryMessage switches to
 * file-repository mode. In that mode both commands broadcast their ExpiryDateMessage on the server
 * expiry token and the second button reads "Skip"; otherwise the message goes out with no token.
 * Either command then resets the expiry, the mode and the button text, so each ExpiryMessage
 * covers a single choice.
 */
using BelsaZo;
using BelsaZo.Helpers;
using BelsaZo.UIMessages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;

namespace ValmeMex.ViewModel.Settings
{
    public class LinksExpiryViewModel : ViewModelBase
    {
        /// <summary>
        /// The setter raises no notifications, so every path that changes this value calls
        /// OkCommand.RaiseCanExecuteChanged itself. That matters because CanExecute reads nothing
        /// else.
        /// </summary>
        public DateTime? ExpiryDate { get; set; }

        private DateTime? _expiryDatePart;
        public DateTime? ExpiryDatePart
        {
            get { return _expiryDatePart;}
            set {
                if (_expiryDatePart != value)
                {
                    _expiryDatePart = value;
                    RaisePropertyChanged(() => ExpiryDatePart);

                    if(_expiryDatePart.HasValue)
                    {
                        if(!_expiryTimePart.HasValue)
                        {
                            // Picking a date while no time is set defaults the time to 10:00, so a
                            // date alone already yields a full expiry and enables OK.
                            _expiryTimePart = TimeSpan.FromHours(10);
                        }
                    }
                    else
                    {
                        // Clearing the date also clears the time and the expiry, so OK is disabled.
                        _expiryTimePart = null;
                        ExpiryDate = null;
                        OkCommand.RaiseCanExecuteChanged();
                    }
                    // Raised on both branches because the time part may just have been defaulted
                    // or cleared.
                    RaisePropertyChanged(() => ExpiryTimePart);

                    if (ExpiryDatePart != null && ExpiryTimePart != null)
                    {
                        // Adds the stored time of day to the picked date: date D at midnight with
                        // time 10:30 gives D 10:30.
                        ExpiryDate = ExpiryDatePart?.AddTicks(ExpiryTimePart.Value.TimeOfDay.Ticks);
                        OkCommand.RaiseCanExecuteChanged();
                    }
                }
            }
        }

        private TimeSpan? _expiryTimePart;

        /// <summary>
        /// Only a time of day is stored. The getter returns it on today's date, and the setter
        /// throws away the date of any value it receives.
        /// </summary>
        public DateTime? ExpiryTimePart
        {
            get { return _expiryTimePart == null ? (DateTime?)null : DateTime.Now.Date.AddTicks(_expiryTimePart.Value.Ticks); }
            set
            {
                if (ExpiryTimePart != value)
                {
                    _expiryTimePart = value?.TimeOfDay;
                    RaisePropertyChanged(() => ExpiryTimePart);

                    if (ExpiryDatePart != null && ExpiryTimePart != null)
                    {
                        ExpiryDate = ExpiryDatePart?.AddTicks(ExpiryTimePart.Value.TimeOfDay.Ticks);
                        OkCommand.RaiseCanExecuteChanged();
                    }
                    else
                    {
                        // Clearing the time while a date is set also drops the expiry, which
                        // disables OK.
                        ExpiryDate = null;
                        OkCommand.RaiseCanExecuteChanged();
                    }
                }
            }
        }

        private string _actionText;

        public string ActionText
        {
            get { return _actionText; }
            set { _actionText = value; RaisePropertyChanged(() => ActionText); }
        }


        public LinksExpiryViewModel()
        {
            OkCommand = new RelayCommand(ExecuteOkCommand, CanExecute);

            CancelCommand = new RelayCommand(ExecuteCommand);

            Messenger.Default.Register<ExpiryMessage>(this, OnExpiryMessageReceived);
            ActionText = "Cancel";
        }

        private bool isForFileRepo;
        /// <summary>
        /// Marks the next choice as part of the file-repository flow. The flag stays set until OK
        /// or the second button runs.
        /// </summary>
        private void OnExpiryMessageReceived(ExpiryMessage obj)
        {
            isForFileRepo = true;
            ActionText = "Skip";
        }

        public RelayCommand OkCommand { get; private set; }

        private bool CanExecute()
        {
            return ExpiryDate != null;
        }

        public void ExecuteOkCommand()
        {
            if (isForFileRepo)
            {
                MessengerHelper.BroadcastMessage(new ExpiryDateMessage() { Expiry = ExpiryDate }, Tokens.SERVER_EXPIRY_TOKEN);

            }
            else
            {
                MessengerHelper.BroadcastMessage(new ExpiryDateMessage() { Expiry = ExpiryDate }, null);
            }
            // Resets the flow after each choice and disables OK until a new expiry is picked.
            ExpiryDate = null;
            OkCommand.RaiseCanExecuteChanged();
            isForFileRepo = false;
            ActionText = "Cancel";

        }





        public RelayCommand CancelCommand { get; private set; }
        /// <summary>
        /// Sends a null expiry, meaning none was chosen, on the same token the current mode uses,
        /// then resets exactly as OK does.
        /// </summary>
        public void ExecuteCommand()
        {
            if (isForFileRepo)
            {
                MessengerHelper.BroadcastMessage(new ExpiryDateMessage() { Expiry = null }, Tokens.SERVER_EXPIRY_TOKEN);

            }
            else
            {
                MessengerHelper.BroadcastMessage(new ExpiryDateMessage() { Expiry = null }, null);
            }

            ExpiryDate = null;
            OkCommand.RaiseCanExecuteChanged();
            isForFileRepo = false;
            ActionText = "Cancel";
        }
    }
}
