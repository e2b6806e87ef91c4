/*
 * Checks the recipients of an outgoing message against the configured sender rules for the sending
 * account. If any rule is broken, it shows a modal violation dialog whose result becomes the
 * return value. For each rule matching the account, GetRecipientsList picks the To, Cc and Bcc
 * addresses the rule covers. Those addresses are compared case-insensitively with the rule's
 * Emails entries, which are exact addresses or "*@domain" wildcards, and the broken addresses are
 * grouped per rule. With no matching rules or no violations, it returns true without showing
 * anything.
 */
using BelsaZo.Models;
using GalaSoft.MvvmLight.Ioc;
using RalbeTec.Core.DTO.ESR;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Services.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;

namespace BelsaZo.Helpers
{
    public class EmailSenderRuleValidator
    {
        public EmailSenderRuleValidator()
        {
            Logger.LogInfo("Ctor: EmailSenderRuleValidator()");
        }

        public bool ValidateEmailSenderRule(List<RecipientInfo> recipients, string senderAccountEmail)
        {
            Logger.LogInfo("ValidateEmailSenderRule");

            var config = SimpleIoc.Default.GetInstance<IConfigService>().GetConfig();
            List<Tuple<EmailSenderRule, List<string>>> nonValidatedList = new List<Tuple<EmailSenderRule, List<string>>>();
            
            List<EmailSenderRule> emailSenderRules = config.EmailSenderRules.Where(t => t.AccountEmail.Equals(senderAccountEmail, System.StringComparison.InvariantCultureIgnoreCase)).ToList();
            if (emailSenderRules?.Count > 0)
            {
                foreach (var emailSenderRule in emailSenderRules)
                {
                    List<string> invalids = new List<string>();
                    var recipientsList = GetRecipientsList(recipients, emailSenderRule);

                    if (emailSenderRule.Option == RecipientOption.Always)
                    {
                        foreach (string email in recipientsList)
                        {
                            if (!emailSenderRule.Emails.Any(t => t.Equals(email, System.StringComparison.InvariantCultureIgnoreCase)))
                            {
                                // MailAddress throws FormatException on a malformed address, and
                                // nothing here catches it. Such an address ends the whole check
                                // with that exception.
                                var mailAddress = new MailAddress(email);
                                var host = "*@" + mailAddress.Host;
                                //outside allowed domain
                                if (!emailSenderRule.Emails.Any(t => t.Equals(host, System.StringComparison.InvariantCultureIgnoreCase)))
                                {
                                    invalids.Add(email);
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (string email in recipientsList)
                        {
                            if (!emailSenderRule.Emails.Any(t => t.Equals(email, System.StringComparison.InvariantCultureIgnoreCase)))
                            {
                                var mailAddress = new MailAddress(email);
                                var host = "*@" + mailAddress.Host;
                                //*@domain allowed
                                if (emailSenderRule.Emails.Any(t => t.Equals(host, System.StringComparison.InvariantCultureIgnoreCase)))
                                {
                                    invalids.Add(email);
                                }
                            }
                            else
                            {
                                //explicitly mentioned
                                invalids.Add(email);
                            }
                        }
                    }

                    // Only rules with at least one flagged address are reported, each as one
                    // entry.
                    if (invalids.Count > 0)
                    {
                        nonValidatedList.Add(new Tuple<EmailSenderRule, List<string>>(emailSenderRule, invalids));
                    }

                }
            }
            
            if (nonValidatedList.Count > 0)
            {
                return ShowValidationView(nonValidatedList, senderAccountEmail);
            }
            else
            {
                Logger.LogInfo("Validating rules with server rules");
                return true;
            }
        }

        private bool ShowValidationView(List<Tuple<EmailSenderRule, List<string>>> nonValidatedList, string senderAccountEmail)
        {
            Logger.LogInfo("Invalid rules found. Opening up the Email sender violation view");
            List<EmailSenderRuleViolation> list = new List<EmailSenderRuleViolation>();
            foreach (var item in nonValidatedList)
            {
                var emailSenderRule = item.Item1;
                var invalids = item.Item2;
                list.Add(new EmailSenderRuleViolation
                {
                    Id = emailSenderRule.Id,
                    Recipients = string.Join(",", invalids),
                    Account = senderAccountEmail
                });
            }

            // The dialog runs on the add-in dispatcher, and its DialogResult becomes the method
            // result. The caller gets true only when the dialog closes with a true result.
            return list.Count > 0 ?  Globals.ThisAddIn.Dispatcher.Invoke(() =>
            {
                var view = new Views.EmailSenderRuleViolationView(list);
                view.ShowDialog();
                Logger.LogInfo($"Dialog Result: {view.DialogResult}");
                return view.DialogResult.Value;
            }): false;
        }

        /// <summary>
        /// Collects addresses in To, Cc, Bcc order, and only for the recipient types the rule
        /// enables. Duplicates are kept, so an address in both To and Cc is checked and reported
        /// twice.
        /// </summary>
        private List<string> GetRecipientsList(List<RecipientInfo> recipients, EmailSenderRule emailSenderRule)
        {
            List<string> recipientsList = new List<string>();
            if (emailSenderRule.To)
            {
                recipientsList.AddRange(recipients.Where(t => t.Type == RecipientType.To).Select(t => t.Email));
            }
            if (emailSenderRule.Cc)
            {
                recipientsList.AddRange(recipients.Where(t => t.Type == RecipientType.Cc).Select(t => t.Email));
            }
            if (emailSenderRule.Bcc)
            {
                recipientsList.AddRange(recipients.Where(t => t.Type == RecipientType.Bcc).Select(t => t.Email));
            }

            return recipientsList;
        }
        
    }
}
