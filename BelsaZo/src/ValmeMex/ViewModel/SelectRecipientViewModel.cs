/*
 * Backs a recipient picker that a RecipientsListMessage supplies with its list. OK and Cancel both
 * answer on the server-files token with a new RecipientsListMessage, which carries the selection
 * for OK and nothing for Cancel.
 */
using BelsaZo.Helpers;
using BelsaZo.UIMessages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using RalbeTec.Core.Model.Settings;
using System.Collections.Generic;

namespace ValmeMex.ViewModel
{
    public class SelectRecipientViewModel : ViewModelBase
    {
        private bool _isRecipientRequired;
        private FtpRecipient _selectedRecipient;
        public bool IsRecipientRequired
        {
            get => _isRecipientRequired;

            set
            {
                _isRecipientRequired = value;
                RaisePropertyChanged(() => IsRecipientRequired);
            }
        }

        /// <summary>
        /// The handler refills this list in place and never replaces the instance.
        /// </summary>
        public List<FtpRecipient> Recipients { get; set; }

        public FtpRecipient SelectedRecipient
        {
            get => _selectedRecipient;
            set
            {
                _selectedRecipient = value;
                RaisePropertyChanged(() => SelectedRecipient);
            }
        }

        public SelectRecipientViewModel()
        {
            Recipients = new List<FtpRecipient>();
            OkCommand = new RelayCommand(ExecuteOkCommand);
            CancelCommand = new RelayCommand(ExecuteCommand);
            Messenger.Default.Register<RecipientsListMessage>(this, OnRecipientsListMessageReceived);
        }

        /// <summary>
        /// Each incoming list resets the required flag and the selection first, so an earlier
        /// choice is not carried over. obj.Recipients must be non-null, since List.AddRange throws
        /// on null.
        /// </summary>
        private void OnRecipientsListMessageReceived(RecipientsListMessage obj)
        {
            IsRecipientRequired = false;
            SelectedRecipient = null;
            Recipients.Clear();
            Recipients.AddRange(obj.Recipients);
        }
        public RelayCommand OkCommand { get; private set; }

        public void ExecuteOkCommand()
        {
            // SelectedRecipient may still be null if nothing was picked, and the message is sent
            // either way.
            MessengerHelper.BroadcastMessage(new RecipientsListMessage
            {
                SelectedRecipient = SelectedRecipient
            }, Tokens.SERVER_FILES_VIEW_TOKEN);
        }
        public RelayCommand CancelCommand { get; private set; }
        public void ExecuteCommand()
        {
            MessengerHelper.BroadcastMessage(new RecipientsListMessage(), Tokens.SERVER_FILES_VIEW_TOKEN);
        }
    }
}
