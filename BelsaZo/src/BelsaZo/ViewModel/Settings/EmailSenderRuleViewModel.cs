/*
 * Fits email sender rules into RuleManagerViewModel. The overrides point the base at
 * Config.EmailSenderRules and convert between EmailSenderRuleModel and EmailSenderRule. They also
 * send fetch, save and delete to the account service with the stored account credentials. Any
 * EmailSenderRuleMessage triggers LoadRules, which first shows the config rules and then replaces
 * them with the server's list.
 */
using BelsaZo.Extensions;
using BelsaZo.Models;
using BelsaZo.Services.Interfaces;
using BelsaZo.UIMessages;
using GalaSoft.MvvmLight.Messaging;
using RalbeTec.Core.DTO.ESR;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Services.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelsaZo.ViewModel.Settings
{
    /// <summary>
    /// Manages the email sender rules (Config.EmailSenderRules). Opening the manager is also what
    /// fills that list from the server.
    /// </summary>
    public class EmailSenderRuleViewModel : RuleManagerViewModel<EmailSenderRuleModel, EmailSenderRule>
    {
        private IRalbeTecAccountService _ralbetecService;

        public EmailSenderRuleViewModel(IRalbeTecAccountService ralbetecService,
                                        IConfigService configService,
                                        IMessageBoxService messageBoxService,
                                        IOpenFileDialogService openFileDialogService,
                                        IOpenSaveFileDialogService openSaveFileDialogService)
            : base(configService, messageBoxService, openFileDialogService, openSaveFileDialogService)
        {
            _ralbetecService = ralbetecService;
            // The registration has no token and the message content is not read, so every
            // EmailSenderRuleMessage reloads the list.
            Messenger.Default.Register<EmailSenderRuleMessage>(this, t => LoadRules());
        }

        protected override List<EmailSenderRule> ConfigRules => Config.EmailSenderRules;
        protected override List<EmailSenderRuleModel> ToModels(List<EmailSenderRule> rules, EventHandler handler) => rules.ToEmailSenderRuleModelCollection(handler);
        protected override int ModelId(EmailSenderRuleModel model) => model.Id;
        protected override bool IsSelected(EmailSenderRuleModel model) => model.IsSelected;
        protected override int RuleId(EmailSenderRule rule) => rule.Id;
        /// <summary>
        /// Config.RalbeTecAccount is read on every call, so these calls need a stored account. If
        /// it is null, the exception is thrown inside the base class's try and is handled there
        /// like a failed call.
        /// </summary>
        protected override Task<List<EmailSenderRule>> GetRulesAsync() => _ralbetecService.GetEmailSenderRulesAsync(Config.RalbeTecAccount.AccountCredentials);
        protected override Task<EmailSenderRule> CreateUpdateAsync(EmailSenderRule rule) => _ralbetecService.CreateUpdateEmailSenderRuleAsync(rule, Config.RalbeTecAccount.AccountCredentials);
        protected override Task<bool> DeleteAsync(List<int> ids) => _ralbetecService.DeleteEmailSenderRulesAsync(ids, Config.RalbeTecAccount.AccountCredentials);
        protected override void WriteErrorLog(List<EmailSenderRule> rules, string errorFile, bool append) => Utils.WriteEmailSenderRulesOnErrorLog(rules, errorFile, append);

        protected override EmailSenderRuleModel NewRule()
        {
            // To starts checked, so a new rule targets at least one recipient field.
            return new EmailSenderRuleModel { AccountEmail = "", Emails = "", To = true };
        }

        /// <summary>
        /// Null strings become "". Emails is split on commas, with empty pieces dropped and each
        /// piece trimmed, so "a, b,,c" becomes a, b and c.
        /// </summary>
        protected override EmailSenderRule ToRule(EmailSenderRuleModel model)
        {
            return new EmailSenderRule
            {
                Id = model.Id,
                AccountEmail = model.AccountEmail ?? "",
                Option = model.Option,
                To = model.To,
                Cc = model.Cc,
                Bcc = model.Bcc,
                CreatedAt = model.CreatedAt,
                Emails = (model.Emails ?? "").Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()).ToList()
            };
        }
    }
}
