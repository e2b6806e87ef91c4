/*
 * Backs an account picker that a SelectAccountMessage fills and that answers on the upload-files
 * token. The message handler records the cloud type and account type, plus the host name for
 * recipients. It then lists FTP hosts, the current host's recipients, or enabled RalbeTec
 * accounts, and preselects one. OK may rewrite the default flags in the shared config through
 * UpdateDefaultAccount or ClearDefaults, saves it, and broadcasts the chosen account, while Cancel
 * broadcasts an empty message. The commands rely on the fields the handler stored, so a message
 * must arrive before OK runs.
 */
using BelsaZo.Enums;
using BelsaZo.Filters;
using BelsaZo.Helpers;
using BelsaZo.UIMessages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Model;
using RalbeTec.Core.Model.Settings;
using RalbeTec.Core.Services.Interface;
using System.Collections.Generic;
using System.Linq;

namespace ValmeMex.ViewModel
{
    public class SelectAccountViewModel : ViewModelBase
    {
        private readonly IConfigService _configService;
        /// <summary>
        /// Holds the host whose recipients are listed. It is set only on the recipient path and
        /// otherwise keeps its earlier value.
        /// </summary>
        private string _name;
        private FtpAccountType _accountType;
        private CloudType _cloudType;
        private BaseAccount _selectedAccount;
        private bool _isServerSelected;
        private bool _isSetDefault;
        private string _title;
        /// <summary>
        /// Refilled in place by the message handler.
        /// </summary>
        public List<BaseAccount> Accounts { get; set; }
        /// <summary>
        /// Clearing the selection also clears IsSetDefault, so a default cannot stay requested with
        /// no account chosen.
        /// </summary>
        public BaseAccount SelectedAccount
        {
            get => _selectedAccount;
            set
            {
                if (value != null)
                {
                    IsServerSelected = true;
                }
                else
                {
                    IsServerSelected = false;
                    IsSetDefault = false;
                }
                _selectedAccount = value;
                RaisePropertyChanged(() => SelectedAccount);

            }
        }
        public bool IsServerSelected
        {
            get => _isServerSelected;

            set
            {
                _isServerSelected = value;
                RaisePropertyChanged(() => IsServerSelected);
            }
        }

        public bool IsSetDefault
        {
            get => _isSetDefault;

            set
            {
                _isSetDefault = value;
                RaisePropertyChanged(() => IsSetDefault);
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

        public SelectAccountViewModel(IConfigService service)
        {
            _configService = service;
            Accounts = new List<BaseAccount>();
            OkCommand = new RelayCommand(ExecuteOkCommand);
            CancelCommand = new RelayCommand(ExecuteCommand);
            Messenger.Default.Register<SelectAccountMessage>(this, OnSelectAccountMessageReceived);
        }

        /// <summary>
        /// Resets the flags and the list before filling them, so nothing from an earlier opening
        /// remains. A null list in config yields an empty Accounts rather than an exception.
        /// </summary>
        private void OnSelectAccountMessageReceived(SelectAccountMessage obj)
        {
            Logger.LogInfo("OnSelectAccountMessageReceived");
            IsServerSelected = false;
            IsSetDefault = false;
            Accounts.Clear();
            Title = "Select Account";
            _accountType = obj.AccountType;
            _cloudType = obj.Cloud;
            if (obj.Cloud == CloudType.FTP)
            {
                // The recipient path dereferences obj.CurrentAccount, so the message must carry
                // the host account. Recipients are matched to it through a case-sensitive
                // string.Equals of ReferencedHostName against the host's Name.
                if (obj.AccountType == FtpAccountType.Recipient)
                {
                    _name = obj.CurrentAccount.Name;
                    Title = "Select Recipient";
                    Accounts.AddRange(_configService.GetConfig().Recipients?.Where(t => t.ReferencedHostName.Equals(obj.CurrentAccount.Name))
                        .Cast<BaseAccount>().ToList() ?? new List<BaseAccount>());
                    // Assigned after the list is filled, and the setter sets IsServerSelected from
                    // whether the message carried a recipient.
                    SelectedAccount = obj.RecipientAccount;
                }
                else
                {
                    Accounts.AddRange(_configService.GetConfig().Accounts?.Cast<BaseAccount>().ToList() ?? new List<BaseAccount>());
                    SelectedAccount = obj.CurrentAccount;
                }
            }
            else if (obj.Cloud == CloudType.Ralbetec)
            {
                // Disabled RalbeTec accounts are never offered.
                Accounts.AddRange(_configService.GetConfig().RalbeTecAccounts?.Where(t => t.IsDisabled == false).Cast<BaseAccount>().ToList() ?? new List<BaseAccount>());
                SelectedAccount = obj.CurrentAccount;
            }
        }
        public RelayCommand OkCommand { get; private set; }

        /// <summary>
        /// Three cases apply. With the default requested, the selected account becomes the only
        /// default of its kind. With nothing selected, the defaults of the current kind are
        /// cleared. With an account selected but no default requested, the config is left
        /// unchanged. The selection is broadcast in every case.
        /// </summary>
        public void ExecuteOkCommand()
        {
            if (IsSetDefault)
            {
                UpdateDefaultAccount();
            }
            else if (SelectedAccount == null && IsSetDefault == false)
            {
                ClearDefaults();
            }

            // CurrentAccount may be null here, which matches what Cancel sends.
            MessengerHelper.BroadcastMessage(new SelectAccountMessage
            {
                CurrentAccount = SelectedAccount,
                AccountType = _accountType
            }, Tokens.UPLOAD_FILES_VIEW_TOKEN);

        }

        /// <summary>
        /// Ignores SelectedAccount and works from the cloud type and account type stored by the
        /// last message.
        /// </summary>
        private void ClearDefaults()
        {
            Config config = _configService.GetConfig();
            
            // For RalbeTec the default name is also cleared. Clearing FTP hosts clears the default
            // flag on every host and on each host's recipients. Clearing recipients touches only
            // the current host's recipients.
            if (_cloudType == CloudType.Ralbetec)
            {
                foreach (RalbeTecAccount account in config.RalbeTecAccounts)
                {
                    account.IsDefault = false;
                }

                config.DefaultRalbetecAccountName = null;
            }
            else if (_accountType == FtpAccountType.Recipient)
            {
                List<BaseAccount> recipients =
                    config.Recipients?.Where(t => t.ReferencedHostName.Equals(_name))
                        .Cast<BaseAccount>()
                        .ToList();
                if (recipients != null)
                {
                    foreach (BaseAccount recipient in recipients)
                    {
                        recipient.IsDefault = false;
                    }
                }
            }
            else
            {
                // Each host's recipients are found by its name, so their defaults are cleared
                // together with the host's.
                foreach (Ftp account in config.Accounts)
                {
                    account.IsDefault = false;

                    List<BaseAccount> recipients = config.Recipients?.Where(t => t.ReferencedHostName.Equals(account.Name))
                        .Cast<BaseAccount>()
                        .ToList();
                    if (recipients != null)
                    {
                        foreach (BaseAccount recipient in recipients)
                        {
                            recipient.IsDefault = false;
                        }
                    }
                }
            }

            _configService.SaveConfig();
        }

        /// <summary>
        /// Runs only when IsSetDefault is true, so every flag set after the reset is true. Each
        /// branch resets the flags of the selected account's kind, then sets the one entry whose
        /// Name matches. The match is by Name rather than by reference. If SelectedAccount is
        /// itself the config entry, the reset clears its flag and the lookup sets it again.
        /// </summary>
        private void UpdateDefaultAccount()
        {
            Config config = _configService.GetConfig();
            // Sets the flag on the selected object itself as well as on the matching config entry
            // below.
            SelectedAccount.IsDefault = IsSetDefault;
            if (SelectedAccount is Ftp)
            {
                foreach (Ftp account in config.Accounts)
                {
                    account.IsDefault = false;

                }
                // If no config entry has the selected name, FirstOrDefault returns null and this
                // line throws. The same applies to the RalbeTec and recipient lookups below.
                config.Accounts.Where(t => t.Name == SelectedAccount.Name).FirstOrDefault()
                    .IsDefault = IsSetDefault;

            }
            else if (SelectedAccount is RalbeTecAccount)
            {
                foreach (RalbeTecAccount account in config.RalbeTecAccounts)
                {
                    account.IsDefault = false;
                }

                RalbeTecAccount defaultRalbeTecAccount =
                config.RalbeTecAccounts.Where(t => t.Name == SelectedAccount.Name)
                    .FirstOrDefault();
                defaultRalbeTecAccount.IsDefault = IsSetDefault;
                // The RalbeTec default is also stored by name in config.
                config.DefaultRalbetecAccountName = defaultRalbeTecAccount.Name;
            }
            else if (SelectedAccount is FtpRecipient)
            {
                // Only recipients of the host held in _name are reset, so other hosts keep their
                // default recipients. Example: hosts A and B each have a default recipient, and
                // choosing a new default under A leaves B's unchanged.
                List<BaseAccount> recipients =
                config.Recipients?.Where(t => t.ReferencedHostName.Equals(_name))
                    .Cast<BaseAccount>()
                    .ToList();

                foreach (BaseAccount recipient in recipients)
                {
                    recipient.IsDefault = false;
                }
                recipients.Where(t => t.Name == SelectedAccount.Name).FirstOrDefault()
                    .IsDefault = IsSetDefault;

            }
            // Saves once, after all flag changes.
            _configService.SaveConfig();
        }
        public RelayCommand CancelCommand { get; private set; }
        /// <summary>
        /// Cancel sends an empty message and leaves the config as it is.
        /// </summary>
        public void ExecuteCommand()
        {
            MessengerHelper.BroadcastMessage(new SelectAccountMessage(), Tokens.UPLOAD_FILES_VIEW_TOKEN);
        }

    }
}
