/*
 * Backs the options screen: a sync switch that mirrors Config.IsSyncEnabled and runs an FTP
 * account sync when turned on, a command that deletes the FTP accounts on the server through the
 * sync service, commands that open the file detection and email sender dialogs, and a restore
 * command that resets display flags in the config. Long calls set IsActive and a Message while
 * they run and clear both afterwards, with any exception logged.
 */
using BelsaZo.Helpers;
using BelsaZo.Services.Interfaces;
using BelsaZo.UIMessages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Services.Interface;
using System;

namespace ValmeMex.ViewModel.Settings
{
    public class OptionsViewModel : ConfigModelBase
    {
        private ISyncService _syncService;
        private IShowViewService _fdrViewService;
        private IShowViewService _emailSenderViewService;
        /// <summary>
        /// False until the first assignment of IsSyncEnabled, so the value loaded from the config
        /// in the constructor never starts a sync.
        /// </summary>
        private bool _canSync;
        private bool _isSyncEnabled;
        public bool IsSyncEnabled
        {
            get { return _isSyncEnabled; }
            // If the config holds true, the constructor sets true while _canSync is false, no sync
            // starts, and _canSync becomes true; a later switch from false to true then calls
            // StartSync. The config flag is written only when it differs.
            set
            {
                _isSyncEnabled = value;
                if (value == true && _canSync == true) { StartSync(); }
                if (Config.IsSyncEnabled != value) { Config.IsSyncEnabled = value; }
                _canSync = true;
                RaisePropertyChanged(() => IsSyncEnabled);
            }
        }

        public OptionsViewModel(IConfigService configService,
                                ISyncService syncService,
                                IShowViewService fdrViewService,
                                IShowViewService emailSenderViewService)
        {
            ConfigService = configService;
            // Config must be loaded before IsSyncEnabled is set below, because its setter reads
            // and writes Config.
            Config = ConfigService.GetConfig();
            _syncService = syncService;
            _fdrViewService = fdrViewService;
            _emailSenderViewService = emailSenderViewService;
            _canSync = false;
            IsSyncEnabled = Config.IsSyncEnabled;
            Message = "";

            ClearCommand = new RelayCommand(ExecuteClearCommand);
            FileDetecitonViewOpenCommand = new RelayCommand(ExecuteFileDetecitonViewOpenCommand);
            EmailSenderViewOpenCommand = new RelayCommand(ExecuteEmailSenderViewOpenCommand);
            RestoreCommand = new RelayCommand(ExecuteRestoreCommand);
        }

        /// <summary>
        /// Being async void, the setter that calls it does not wait; exceptions are caught and
        /// logged here so IsActive and Message are reset either way.
        /// </summary>
        private async void StartSync()
        {
            Logger.LogInfo("StartSync");
            IsActive = true;
            Message = "Syncing please wait...";
            try { await _syncService.SyncFtpAccounts(); }
            catch (Exception ex) { Logger.LogError("StartSync FAILED", ex); }
            IsActive = false;
            Message = "";
        }

        #region ClearCommand

        /// <summary>
        /// Get the ClearCommand command.
        /// </summary>
        public RelayCommand ClearCommand { get; private set; }

        /// <summary>
        /// Same busy-flag and logging steps as StartSync.
        /// </summary>
        public async void ExecuteClearCommand()
        {
            Logger.LogInfo("ExecuteClearCommand");
            IsActive = true;
            Message = "Deleting Ftp accounts from server. Please wait...";
            try { await _syncService.DeleteAllFtpAccounts(); }
            catch (Exception ex) { Logger.LogError("ExecuteClearCommand FAILED", ex); }
            IsActive = false;
            Message = "";
        }

        #endregion

        #region FileDetecitonViewOpenCommand

        /// <summary>
        /// Get the FileDetecitonViewOpenCommand command.
        /// </summary>
        public RelayCommand FileDetecitonViewOpenCommand { get; private set; }

        public void ExecuteFileDetecitonViewOpenCommand()
        {
            // The message is sent before the dialog is shown.
            MessengerHelper.BroadcastMessage(new FDRMessage(), null);
            _fdrViewService.ShowDialog();
        }

        #endregion

        #region EmailSenderViewOpenCommand

        /// <summary>
        /// Get the EmailSenderViewOpenCommand command.
        /// </summary>
        public RelayCommand EmailSenderViewOpenCommand { get; private set; }

        public void ExecuteEmailSenderViewOpenCommand()
        {
            MessengerHelper.BroadcastMessage(new EmailSenderRuleMessage(), null);
            _emailSenderViewService.ShowDialog();
        }

        #endregion

        #region RestoreCommand

        /// <summary>
        /// Get the RestoreCommand command.
        /// </summary>
        public RelayCommand RestoreCommand { get; private set; }

        public void ExecuteRestoreCommand()
        {
            Logger.LogInfo("ExecuteRestoreCommand");
            // Fixed defaults: Top shows footer, header and links; Bottom shows footer and links;
            // Cursor shows links only.
            Config.Top.IsFooter = true;
            Config.Top.IsHeader = true;
            Config.Top.IsLinks = true;
            Config.Bottom.IsFooter = true;
            Config.Bottom.IsHeader = false;
            Config.Bottom.IsLinks = true;
            Config.Cursor.IsFooter = false;
            Config.Cursor.IsHeader = false;
            Config.Cursor.IsLinks = true;
        }

        #endregion
    }
}
