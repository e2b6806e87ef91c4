/*
 * Fits file attachment rules into RuleManagerViewModel and adds two things: a Browse command that
 * fills the edited rule's Directory from a folder picker, and a duplicate check before a new rule
 * is saved. The overrides work on Config.FileAttachmentRules and map FileDetectionRuleModel to
 * FileDetectionInfo, with CC and BCC going to Cc and Bcc. They call the account service with the
 * stored credentials. Any FDRMessage reloads the list.
 */
using BelsaZo.Extensions;
using BelsaZo.Models;
using BelsaZo.Services.Interfaces;
using BelsaZo.UIMessages;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using RalbeTec.Core.DTO.FDR;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Services.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelsaZo.ViewModel.Settings
{
    /// <summary>
    /// Manages the file attachment rules (Config.FileAttachmentRules).
    /// </summary>
    public class FDRViewModel : RuleManagerViewModel<FileDetectionRuleModel, FileDetectionInfo>
    {
        private IRalbeTecAccountService _ralbetecService;
        private IOpenFolderDialogService _openFolderDialogService;

        public RelayCommand BrowseCommand { get; private set; }

        public FDRViewModel(IRalbeTecAccountService ralbetecService,
                            IConfigService configService,
                            IMessageBoxService messageBoxService,
                            IOpenFileDialogService openFileDialogService,
                            IOpenSaveFileDialogService openSaveFileDialogService,
                            IOpenFolderDialogService openFolderDialogService)
            : base(configService, messageBoxService, openFileDialogService, openSaveFileDialogService)
        {
            _ralbetecService = ralbetecService;
            _openFolderDialogService = openFolderDialogService;
            BrowseCommand = new RelayCommand(ExecuteBrowseCommand);
            // The registration has no token and the message content is unused, so every FDRMessage
            // reloads the rules.
            Messenger.Default.Register<FDRMessage>(this, t => LoadRules());
        }

        public void ExecuteBrowseCommand()
        {
            var folder = _openFolderDialogService.OpenFolderDialog();
            // A null or empty result, as from a cancelled picker, leaves Directory unchanged.
            if (!string.IsNullOrEmpty(folder))
            {
                // Only the edit copy in Rule changes, so the listed rule stays as it was until
                // Save succeeds.
                Rule.Directory = folder;
                // Rule stays the same object, so its Directory box is told to read again.
                Rule.RaisePropertyChanged(nameof(Rule.Directory));
            }
        }

        /// <summary>
        /// A new rule with the same prefix, suffix, operators and directory as an existing one asks
        /// whether to update that rule instead, create another one anyway, or stop.
        /// </summary>
        protected override bool ConfirmSave(FileDetectionInfo rule)
        {
            // Rules that already have an Id are saved without the duplicate check.
            if (rule.Id != 0) return true;
            // The check runs against the config list, not the server, and takes only the first
            // match. The operators must be equal, while prefix, suffix and directory ignore case,
            // so "Report" in "Out" matches "report" in "out".
            var existing = ConfigRules.FirstOrDefault(t => t.PrefixOp == rule.PrefixOp && t.SuffixOp == rule.SuffixOp
                && string.Equals(t.Prefix, rule.Prefix, StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(t.Suffix, rule.Suffix, StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(t.Directory, rule.Directory, StringComparison.InvariantCultureIgnoreCase));
            if (existing == null) return true;

            var action = MessageBoxService.ShowFileDetectionRuleDialog("A rule with the same prefix, suffix and directory already exists. Update the existing rule, or ignore this and create a new one?");
            // Update turns the save into an edit of the match by taking its Id. The saved rule,
            // including its emails and recipient flags, then replaces that config entry.
            if (action == FileDetectionAction.Update) rule.Id = existing.Id;
            // Any answer except Cancel goes on to save, and any answer except Update keeps Id 0,
            // which creates a second rule.
            return action != FileDetectionAction.Cancel;
        }

        protected override List<FileDetectionInfo> ConfigRules => Config.FileAttachmentRules;
        protected override List<FileDetectionRuleModel> ToModels(List<FileDetectionInfo> rules, EventHandler handler) => rules.ToFileDetectionRuleModelCollection(handler);
        protected override int ModelId(FileDetectionRuleModel model) => model.Id;
        protected override bool IsSelected(FileDetectionRuleModel model) => model.IsSelected;
        protected override int RuleId(FileDetectionInfo rule) => rule.Id;
        /// <summary>
        /// Each call reads Config.RalbeTecAccount, so a stored account is needed, just as in
        /// EmailSenderRuleViewModel.
        /// </summary>
        protected override Task<List<FileDetectionInfo>> GetRulesAsync() => _ralbetecService.GetFileAttachmentRulesListAsync(Config.RalbeTecAccount.AccountCredentials);
        protected override Task<FileDetectionInfo> CreateUpdateAsync(FileDetectionInfo rule) => _ralbetecService.CreateUpdateFileAttachmentRuleAsync(rule, Config.RalbeTecAccount.AccountCredentials);
        protected override Task<bool> DeleteAsync(List<int> ids) => _ralbetecService.DeleteFileAttachmentRulesAsync(ids, Config.RalbeTecAccount.AccountCredentials);
        protected override void WriteErrorLog(List<FileDetectionInfo> rules, string errorFile, bool append) => Utils.WriteRulesOnErrorLog(rules, errorFile, append);

        protected override FileDetectionRuleModel NewRule()
        {
            // To starts checked, so a new rule targets at least one recipient field.
            return new FileDetectionRuleModel { Prefix = "", Suffix = "", Directory = "", Emails = "", To = true };
        }

        /// <summary>
        /// Null text fields become "". Emails is split on commas, with empty pieces dropped and
        /// each piece trimmed, so "a, b,,c" becomes a, b and c.
        /// </summary>
        protected override FileDetectionInfo ToRule(FileDetectionRuleModel model)
        {
            return new FileDetectionInfo
            {
                Id = model.Id,
                Prefix = model.Prefix ?? "",
                Suffix = model.Suffix ?? "",
                Directory = model.Directory ?? "",
                PrefixOp = model.PrefixOp,
                SuffixOp = model.SuffixOp,
                To = model.To,
                Cc = model.CC,
                Bcc = model.BCC,
                CreatedAt = model.CreatedAt,
                Emails = (model.Emails ?? "").Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()).ToList()
            };
        }
    }
}
