/*
 * Turns a batch of sender-rule violations into two parallel view collections and records the
 * user's decision on each one against the configured rule. RefreshCollection pairs each violation
 * with the rule in Config.EmailSenderRules that has the same Id, wraps that rule as a display
 * model and subscribes to the violation's authorize and ignore events. Either event leads to
 * UpdateRule, which edits the rule's email list in place, sends the rule to the account service
 * and restores the earlier list if the call throws. IsActive is true only while that call runs,
 * and IsEnabled becomes true once every listed violation is authorized or ignored.
 */
using BelsaZo.Events;
using BelsaZo.Helpers;
using BelsaZo.Models;
using RalbeTec.Core.DTO.ESR;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Services.Interface;
using ValmeMex.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace BelsaZo.ViewModel
{
    public class EmailSenderRuleViolationViewModel : ConfigModelBase
    {
        private IRalbeTecAccountService _ralbetecService;

        public EmailSenderRuleViolationViewModel(IRalbeTecAccountService ralbetecService, IConfigService configService)
        {
            _ralbetecService = ralbetecService;
            ConfigService = configService;
            EmailSenderRulesList = new ObservableCollection<EmailSenderRuleViolation>();
            EmailSenderCollection = new ObservableCollection<EmailSenderRuleModel>();
        }

        
        /// <summary>
        /// Both collections are cleared first, so repeated calls do not stack entries, and they are
        /// filled in the order of rules. Three violations give three models and three list items.
        /// IsEnabled is set to false whatever state the incoming items already have.
        /// </summary>
        internal void RefreshCollection(List<EmailSenderRuleViolation> rules)
        {
            EmailSenderCollection.Clear();
            EmailSenderRulesList.Clear();

            foreach (var vRule in rules)
            {

                var rule = Config.EmailSenderRules.Where(t => t.Id == vRule.Id).FirstOrDefault();

                var model = new EmailSenderRuleModel
                {
                    Id = rule.Id,
                    AccountEmail = rule.AccountEmail,
                    Emails = string.Join(",", rule.Emails),
                    CreatedAt = rule.CreatedAt,
                    Option = rule.Option,
                    To = rule.To,
                    Cc = rule.Cc,
                    Bcc = rule.Bcc
                };
                model.Inspect = model.ToInspect();

                EmailSenderCollection.Add(model);

                vRule.OnAuthorizedHandler += OnAuthorizedHandler;
                vRule.OnIgnoreHandler += OnIgnoreHandler;

                EmailSenderRulesList.Add(vRule);
            }

            IsActive = false;
            IsEnabled = false;
        }

        public ObservableCollection<EmailSenderRuleViolation> EmailSenderRulesList { get; set; }

        public ObservableCollection<EmailSenderRuleModel> EmailSenderCollection { get; set; }

        private bool _isEnabled = false;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                RaisePropertyChanged(() => IsEnabled);
            }
        }

        /// <summary>
        /// The method is async void because it is an event handler. UpdateRule catches service
        /// failures itself and does not pass them on.
        /// </summary>
        async void OnIgnoreHandler(object sender, EmailViolationSelected e)
        {
            await UpdateRule(Handlers.Ignored, e.Item);
        }

        async void OnAuthorizedHandler(object sender, EmailViolationSelected e)
        {
            await UpdateRule(Handlers.Authorized, e.Item);
        }

        /// <summary>
        /// Authorizing clears IsIgnored and ignoring clears IsAuthorized, so an item never keeps
        /// both flags through this path. The flag changes while this view model is unsubscribed, so
        /// any event the setter raises does not come back here.
        /// </summary>
        private async Task UpdateRule(Handlers handler, EmailSenderRuleViolation selected)
        {
            if (handler == Handlers.Authorized)
            {
                Logger.LogInfo("Authorized handler is called");
                selected.OnAuthorizedHandler -= OnAuthorizedHandler;
                selected.OnIgnoreHandler -= OnIgnoreHandler;
                selected.IsIgnored = false;
                selected.OnAuthorizedHandler += OnAuthorizedHandler;
                selected.OnIgnoreHandler += OnIgnoreHandler;
            }
            else
            {
                Logger.LogInfo("Ignore handler is called");

                selected.OnAuthorizedHandler -= OnAuthorizedHandler;
                selected.OnIgnoreHandler -= OnIgnoreHandler;
                selected.IsAuthorized = false;
                selected.OnAuthorizedHandler += OnAuthorizedHandler;
                selected.OnIgnoreHandler += OnIgnoreHandler;
            }

            if (selected != null)
            {
                Logger.LogInfo(string.Format("Updating rule: {0}", selected.Id));
                
                IsActive = true;

                var rule = Config.EmailSenderRules.Where(t => t.Id == selected.Id).FirstOrDefault();
                // This copy of the list is taken before any edit, so the catch block can put the
                // rule back as it was.
                var emails = rule.Emails.ToList();

                // Ignored with Always removes the recipients from the list. Ignored with any other
                // option leaves the list unchanged. Authorized with Never removes them, and
                // Authorized with any other option adds them.
                if (handler == Handlers.Ignored)
                {
                    if (rule.Option == RecipientOption.Always)
                    {
                        // Recipients are split on comma, semicolon and CRLF, and empty pieces are
                        // dropped. The pieces are not trimmed, so "a,b;" yields only "a" and "b".
                        foreach (var recipient in selected.Recipients.Split(new string[] { ",", ";", "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList())
                        {
                            rule.Emails.Remove(recipient);
                        }
                    }
                }
                else
                {
                    if (rule.Option == RecipientOption.Never)
                    {
                        foreach (var recipient in selected.Recipients.Split(new string[] { ",", ";", "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList())
                        {
                            rule.Emails.Remove(recipient);
                        }
                    }
                    else
                    {
                        // No duplicate check is made here. A recipient that is already in the list
                        // is appended a second time.
                        rule.Emails.AddRange(selected.Recipients.Split(new string[] { ",", ";", "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList());
                    }
                }

                try
                {
                    // The whole edited rule is sent together with the account credentials from
                    // Config.
                    await _ralbetecService.CreateUpdateEmailSenderRuleAsync(rule, Config.RalbeTecAccount.AccountCredentials);
                }
                catch (Exception ex)
                {
                    Logger.LogError("Failed to update rule", ex);
                    // The rule keeps what the service has, and the item is not handled.
                    rule.Emails = emails;
                    if (handler == Handlers.Authorized)
                        selected.IsAuthorized = false;
                    else
                        selected.IsIgnored = false;
                }

                // This line runs after both success and failure, because the exception is caught
                // above.
                IsActive = false;

            }

            // Four items with 2 authorized and 1 ignored give 3 ≠ 4, so IsEnabled stays false. An
            // empty list gives 0 == 0, which is true.
            var authorized = EmailSenderRulesList.Where(t => t.IsAuthorized).Count();
            var ignored = EmailSenderRulesList.Where(t => t.IsIgnored).Count();
            IsEnabled = authorized + ignored == EmailSenderRulesList.Count;
        }
    }
}
