/*
 * Lists file-attachment rule violations grouped by attachment and lets the user authorize or
 * ignore each group, pushing the resulting recipient changes to the matching rules through the
 * account service. RefreshCollection rebuilds both collections from a violation list, looking each
 * violation up in Config.FileAttachmentRules by Id, and subscribes to every group's authorize and
 * ignore events. Those events run UpdateRule, which clears the group's opposite flag, edits each
 * rule's Emails and sends the rule to the server, restoring the old Emails on failure. IsActive is
 * true while the server updates run. IsEnabled becomes true once every group is authorized or
 * ignored.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using BelsaZo.Events;
using BelsaZo.Models;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using RalbeTec.Core.DTO.FDR;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Services.Interface;
using ValmeMex.ViewModel;

namespace BelsaZo.ViewModel
{
    public class FDRViolationViewModel : ConfigModelBase
    {
        private IRalbeTecAccountService _ralbetecService;
        /// <summary>
        /// Backing field for Action; the constructor starts it at Attach and SetAction replaces it.
        /// </summary>
        private FarViewAction _action;
        private bool _isEnabled;

        /// <summary>
        /// One group per distinct Attachment value, each wired to this view model's authorize and
        /// ignore handlers.
        /// </summary>
        public ObservableCollection<FileDetectionViolationGroups> FileDetectionList { get; set; }
        /// <summary>
        /// A flat list with one rule model per violation across all groups, so a rule Id reported
        /// twice appears twice.
        /// </summary>
        public ObservableCollection<FileDetectionRuleModel> FileDetectionCollection { get; set; }

        public FarViewAction Action
        {
            get => _action;
            set
            {
                _action = value;
                RaisePropertyChanged(() => Action);
            }
        }


        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                RaisePropertyChanged(() => IsEnabled);
            }
        }
        public FDRViolationViewModel(IRalbeTecAccountService ralbetecService, IConfigService configService)
        {
            _ralbetecService = ralbetecService;
            ConfigService = configService;
            FileDetectionList = new ObservableCollection<FileDetectionViolationGroups>();
            FileDetectionCollection = new ObservableCollection<FileDetectionRuleModel>();
            Action = FarViewAction.Attach;
        }


        /// <summary>
        /// Being async void, this handler returns to the event raiser at the first await, before
        /// the server update finishes.
        /// </summary>
        private async void OnAuthorizedHandler(object sender, FileDetectionSelected e)
        {
            
            await UpdateRule(Handlers.Authorized, e.Item);
        }

        private async void OnIgnoreHandler(object sender, FileDetectionSelected e)
        {
            
            await UpdateRule(Handlers.Ignored, e.Item);
        }

        /// <summary>
        /// Clearing first makes repeated calls replace the lists rather than append. For example,
        /// violations on attachments A, A and B give two groups and three rule models.
        /// </summary>
        internal void RefreshCollection(System.Collections.Generic.List<FileDetectionViolation> rules)
        {
            FileDetectionList.Clear();
            FileDetectionCollection.Clear();
            var collection = rules.GroupBy(t => t.Attachment).ToList();
            foreach (var attachmentGroup in collection)
            {
                var key = attachmentGroup.Key;
                var violations = attachmentGroup.ToList();
                foreach (var vRule in violations)
                {
                    // The first configured rule with the violation's Id supplies every field, and
                    // its Emails list is joined into one comma-separated string.
                    var vFileAttachmentRuleDto = Config.FileAttachmentRules.Where(t => t.Id == vRule.Id).FirstOrDefault();
                    var rule = new FileDetectionRuleModel
                    {
                        Id = vFileAttachmentRuleDto.Id,
                        Suffix = vFileAttachmentRuleDto.Suffix,
                        Prefix = vFileAttachmentRuleDto.Prefix,
                        Emails = string.Join(",", vFileAttachmentRuleDto.Emails),
                        Directory = vFileAttachmentRuleDto.Directory,
                        CreatedAt = vFileAttachmentRuleDto.CreatedAt,
                        PrefixOp = vFileAttachmentRuleDto.PrefixOp,
                        SuffixOp = vFileAttachmentRuleDto.SuffixOp,
                        To = vFileAttachmentRuleDto.To,
                        CC = vFileAttachmentRuleDto.Cc,
                        BCC = vFileAttachmentRuleDto.Bcc,
                        
                    };

                    rule.Inspect = rule.ToInspect();
                    FileDetectionCollection.Add(rule);
                }
                var group = new FileDetectionViolationGroups { Key = key, Violations = violations };
                group.OnAuthorizedHandler += OnAuthorizedHandler;
                group.OnIgnoreHandler += OnIgnoreHandler;
                FileDetectionList.Add(group);
            }

            // A fresh list has no decided groups, so both the busy flag and IsEnabled start false.
            IsActive = false;
            IsEnabled = false;
        }

        internal void SetAction(FarViewAction action)
        {
            Action = action;
        }

        private async Task UpdateRule(Handlers handler, FileDetectionViolationGroups item)
        {
            if (handler == Handlers.Authorized)
            {
                Logger.LogInfo("Authorized handler is called");
                // Handlers are detached while the opposite flag is cleared and attached again
                // afterwards.
                item.OnAuthorizedHandler -= OnAuthorizedHandler;
                item.OnIgnoreHandler -= OnIgnoreHandler;
                // Authorizing clears IsIgnored so the group does not stay marked both ways.
                item.IsIgnored = false;
                item.OnAuthorizedHandler += OnAuthorizedHandler;
                item.OnIgnoreHandler += OnIgnoreHandler;
            }
            else
            {
                Logger.LogInfo("Ignore handler is called");
                item.OnAuthorizedHandler -= OnAuthorizedHandler;
                item.OnIgnoreHandler -= OnIgnoreHandler;
                // Ignoring clears IsAuthorized, the mirror of the branch above.
                item.IsAuthorized = false;
                item.OnAuthorizedHandler += OnAuthorizedHandler;
                item.OnIgnoreHandler += OnIgnoreHandler;
            }


            if (item != null)
            {
                // Stays true across all awaited updates for this group and is reset only after the
                // loop.
                IsActive = true;
                foreach (var vRule in item.Violations)
                {
                    Logger.LogInfo($"Updating rule: {vRule.Id}");
                    var rule = Config.FileAttachmentRules.Where(t => t.Id == vRule.Id).FirstOrDefault();
                    // ToList makes a separate copy of the current addresses, used to put Emails
                    // back if the server call throws.
                    var emails = rule.Emails.ToList();
                    // Recipients is split on commas, semicolons and CRLF with empty pieces
                    // dropped, so "a;b\r\nc,," gives a, b and c. Ignoring removes those addresses
                    // from the rule, and authorizing appends them.
                    if (handler == Handlers.Ignored)
                    {
                        foreach (var recipient in vRule.Recipients
                            .Split(new[] { ",", ";", "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries).ToList())
                        {
                            rule.Emails.Remove(recipient);
                        }
                    }
                    else
                    {
                        // AddRange appends every split address without checking whether the rule
                        // already holds it.
                        rule.Emails.AddRange(vRule.Recipients
                            .Split(new[] { ",", ";", "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries)
                            .ToList());
                    }


                    // A failed server update is logged, the rule's Emails go back to what they
                    // were and the group is not handled; the loop goes on to the next rule.
                    try
                    {
                        // Rules are sent one at a time, each awaited before the next, with the
                        // account's stored credentials.
                        await _ralbetecService.CreateUpdateFileAttachmentRuleAsync(rule,
                            Config.RalbeTecAccount.AccountCredentials);
                    }
                    catch (System.Exception e)
                    {
                        Logger.LogError("Failed to update rule", e);
                        rule.Emails = emails;
                        if (handler == Handlers.Authorized)
                            item.IsAuthorized = false;
                        else
                            item.IsIgnored = false;
                    }
                }

                IsActive = false;
            }

            // IsEnabled needs authorized plus ignored to equal the group count. For example, three
            // groups with two authorized and one ignored give 2 + 1 = 3, so it is true. If one
            // group is undecided, the sum is 2 and it stays false.
            var authorized = FileDetectionList.Count(t => t.IsAuthorized);
            var ignored = FileDetectionList.Count(t => t.IsIgnored);
            IsEnabled = authorized + ignored == FileDetectionList.Count;
        }
    }
}
