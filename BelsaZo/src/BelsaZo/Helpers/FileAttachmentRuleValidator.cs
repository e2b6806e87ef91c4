/*
 * Checks a set of attachment paths and recipients against the file attachment rules in the
 * configuration, and shows a modal violation dialog when a rule is broken. For each rule,
 * ValidateFileAttachmentRules selects the files the rule matches by directory and by name prefix
 * or suffix, using the two ValidatePrefixOperator overloads. It then asks GetMissingRecipientsList
 * which recipients on the rule's checked fields are not among the rule's emails. A rule with
 * matched files and at least one such recipient becomes a tuple of rule, file names and
 * recipients. ShowValidationView turns those tuples into dialog rows and returns the dialog's
 * result, so the overall answer is true when nothing is flagged.
 */
using RalbeTec.Core.DTO.FDR;
using RalbeTec.Core.Helpers;
using BelsaZo.Extensions;
using BelsaZo.Models;
using GalaSoft.MvvmLight.Ioc;
using RalbeTec.Core.Services.Interface;
using RalbeTec.Core.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelsaZo.Views;
using BelsaZo.ViewModel;

namespace BelsaZo.Helpers
{
    public class FileAttachmentRuleValidator
    {
        public FileAttachmentRuleValidator()
        {
            Logger.LogInfo("Ctor: FileAttachmentRuleValidator()");
        }
        /// <summary>
        /// Returns true when no rule is flagged or no dialog row is built; otherwise returns the
        /// dialog's result, and the action value is passed to the dialog unchanged. The rule's
        /// SuffixOp chooses among three ways of combining the directory test with the name test.
        /// </summary>
        public bool ValidateFileAttachmentRules(List<string> files, List<RecipientInfo> recipients, FarViewAction action)
        {
            // Each entry pairs a flagged rule with the file names it matched (Item2) and the
            // recipients it objects to (Item3); ShowValidationView reads them by these positions.
            var nonValidatedList = new List<Tuple<FileDetectionInfo, List<string>, List<string>>>();
            // The configuration service is resolved from the SimpleIoc container, so it must be
            // registered before validation runs.
            Config config = SimpleIoc.Default.GetInstance<IConfigService>().GetConfig();
            Logger.LogInfo("Validating rules with server rules");
            // Rules are handled independently and in configuration order, so one file may be
            // reported under several rules.
            foreach (FileDetectionInfo fileDetectionRule in config.FileAttachmentRules)
            {
                // With SuffixOp And, the directory acts only as a gate: at least one attachment
                // must lie under Directory before the name test counts.
                if (fileDetectionRule.SuffixOp == RuleOperator.And)
                {
                    var rFiles = new List<string>();

                    if (files.Any(t => Path.GetDirectoryName(t).Trim().IsSubPathOf(fileDetectionRule.Directory)))
                    {
                        var isPrefSuf = false;
                        // The ref overload replaces rFiles with name matches taken from all files,
                        // not just those under Directory. Example: Prefix "conf", Suffix "_final",
                        // PrefixOp And, files in\a.txt and out\confX_final.doc, with IsSubPathOf
                        // true only for in: the gate opens through a.txt and rFiles becomes
                        // [out\confX_final.doc].
                        ValidatePrefixOperator(files, fileDetectionRule, ref rFiles, ref isPrefSuf);
                        if (isPrefSuf)
                        {
                            // A rule whose recipient check comes back empty is satisfied even
                            // though it matched files.
                            var missingRecipients = GetMissingRecipientsList(recipients, fileDetectionRule);
                            if (missingRecipients.Count > 0)
                            {
                                // Only file names are kept, so directories are dropped before
                                // display; the name tests in ShowValidationView still work on
                                // these names.
                                var fileNameList = rFiles.Select(t => Path.GetFileName(t)).ToList();
                                var valuePair = new Tuple<FileDetectionInfo, List<string>, List<string>>(fileDetectionRule,
                                    fileNameList, missingRecipients);
                                nonValidatedList.Add(valuePair);
                            }
                        }
                    }
                }
                else if (fileDetectionRule.SuffixOp == RuleOperator.Or)
                {
                    // With SuffixOp Or, the directory test and the name test are alternatives:
                    // files under Directory start the list and name matches are added to it.
                    var rFiles = files.Where(t => Path.GetDirectoryName(t).Trim().IsSubPathOf(fileDetectionRule.Directory)).ToList();

                    // ToList never returns null, so isDir is simply whether any file lies under
                    // the directory.
                    bool isDir = rFiles?.Count > 0;
                    bool isPrefSuf = false;
                    // The bool overload appends only name matches not already in rFiles, so a file
                    // found both ways is listed once. Example: files [in\conf1.doc,
                    // out\conf2.doc], Prefix "conf", PrefixOp neither And nor Or, Directory
                    // covering only in: rFiles goes from [in\conf1.doc] to [in\conf1.doc,
                    // out\conf2.doc].
                    isPrefSuf = ValidatePrefixOperator(files, fileDetectionRule, rFiles, isPrefSuf);

                    if (isDir || isPrefSuf)
                    {
                        var missingRecipients = GetMissingRecipientsList(recipients, fileDetectionRule);
                        if (missingRecipients.Count > 0)
                        {
                            var fileNameList = rFiles.Select(t => Path.GetFileName(t)).ToList();
                            var valuePair = new Tuple<FileDetectionInfo, List<string>, List<string>>(fileDetectionRule, fileNameList,
                                missingRecipients);
                            nonValidatedList.Add(valuePair);
                        }
                    }
                }
                else
                {
                    // Any other SuffixOp uses the name test alone, but a rule whose PrefixOp is
                    // neither And nor Or and whose Prefix and Suffix are empty falls back to
                    // matching by Directory inside the ref overload.
                    var rFiles = new List<string>();
                    var isPrefSuf = false;
                    ValidatePrefixOperator(files, fileDetectionRule, ref rFiles, ref isPrefSuf);
                    if (isPrefSuf)
                    {
                        var missingRecipients = GetMissingRecipientsList(recipients, fileDetectionRule);
                        if (missingRecipients.Count > 0)
                        {
                            var fileNameList = rFiles.Select(t => Path.GetFileName(t)).ToList();
                            var valuePair = new Tuple<FileDetectionInfo, List<string>, List<string>>(fileDetectionRule, fileNameList,
                                missingRecipients);
                            nonValidatedList.Add(valuePair);
                        }
                    }
                }
            }
            // The dialog is considered only when at least one rule was flagged; otherwise no UI is
            // shown.
            if (nonValidatedList.Count > 0)
            {
                return ShowValidationView(nonValidatedList, action);
            }
            return true;
        }

        /// <summary>
        /// Adds the files that pass the name test to the caller's rFiles in place and returns
        /// whether any passed. Names are compared without extension, trimmed and
        /// case-insensitively. PrefixOp And needs both ends, Or needs either, and otherwise Prefix
        /// alone is tried before Suffix alone. When no branch applies, the list is untouched and
        /// isPrefSuf comes back as passed. In the And and Or branches an empty Prefix or Suffix
        /// passes every name, because StartsWith and EndsWith with an empty string return true.
        /// </summary>
        private bool ValidatePrefixOperator(List<string> files, FileDetectionInfo fileDetectionRule, List<string> rFiles, bool isPrefSuf)
        {
            if (fileDetectionRule.PrefixOp == RuleOperator.And)
            {
                // Example: Prefix "inv", Suffix "_signed": "INV7_Signed.pdf" passes, "inv7.pdf"
                // fails the suffix test.
                List<string> AndOperatorFiles = files.Where(t => Path.GetFileNameWithoutExtension(t).Trim().StartsWith(fileDetectionRule.Prefix, System.StringComparison.InvariantCultureIgnoreCase) && Path.GetFileNameWithoutExtension(t).Trim().EndsWith(fileDetectionRule.Suffix, System.StringComparison.InvariantCultureIgnoreCase)).ToList();
                isPrefSuf = AndOperatorFiles?.Count > 0;
                // Except drops names already in rFiles as well as repeats among the new matches,
                // so existing entries keep their order and only new ones are appended.
                var DifferencedFiles = AndOperatorFiles.Except(rFiles);
                rFiles.AddRange(DifferencedFiles);
            }
            else if (fileDetectionRule.PrefixOp == RuleOperator.Or)
            {
                List<string> OrOperatorFiles = files.Where(t => Path.GetFileNameWithoutExtension(t).Trim().StartsWith(fileDetectionRule.Prefix, System.StringComparison.InvariantCultureIgnoreCase) || Path.GetFileNameWithoutExtension(t).Trim().EndsWith(fileDetectionRule.Suffix, System.StringComparison.InvariantCultureIgnoreCase)).ToList();
                isPrefSuf = OrOperatorFiles?.Count > 0;
                var DifferencedFiles = OrOperatorFiles.Except(rFiles);
                rFiles.AddRange(DifferencedFiles);
            }
            else if (!string.IsNullOrEmpty(fileDetectionRule.Prefix))
            {
                //Prefix Only
                List<string> prefixOnly = files.Where(t => Path.GetFileNameWithoutExtension(t).Trim().StartsWith(fileDetectionRule.Prefix, System.StringComparison.InvariantCultureIgnoreCase)).ToList();
                isPrefSuf = prefixOnly?.Count > 0;
                var DifferencedFiles = prefixOnly.Except(rFiles);
                rFiles.AddRange(DifferencedFiles);
            }
            else if (!string.IsNullOrEmpty(fileDetectionRule.Suffix))
            {
                //Suffix Only
                List<string> suffixOnly = files.Where(t => Path.GetFileNameWithoutExtension(t).Trim().EndsWith(fileDetectionRule.Suffix, System.StringComparison.InvariantCultureIgnoreCase)).ToList();
                isPrefSuf = suffixOnly?.Count > 0;
                var DifferencedFiles = suffixOnly.Except(rFiles);
                rFiles.AddRange(DifferencedFiles);
            }
            return isPrefSuf;
        }

        /// <summary>
        /// Unlike the bool overload, this one replaces rFiles with a fresh list instead of adding
        /// to it. It also has a last fallback that selects files under Directory when Prefix and
        /// Suffix are both empty. If no branch applies, both ref arguments keep the caller's
        /// values.
        /// </summary>
        private void ValidatePrefixOperator(List<string> files, FileDetectionInfo fileDetectionRule,
            ref List<string> rFiles, ref bool isPrefSuf)
        {
            if (fileDetectionRule.PrefixOp == RuleOperator.And)
            {
                rFiles = files.Where(t =>Path.GetFileNameWithoutExtension(t).Trim().StartsWith(fileDetectionRule.Prefix, System.StringComparison.InvariantCultureIgnoreCase) && Path.GetFileNameWithoutExtension(t).Trim().EndsWith(fileDetectionRule.Suffix, System.StringComparison.InvariantCultureIgnoreCase)).ToList();
                isPrefSuf = rFiles?.Count > 0;
            }
            else if (fileDetectionRule.PrefixOp == RuleOperator.Or)
            {
                rFiles = files.Where(t => Path.GetFileNameWithoutExtension(t).Trim().StartsWith(fileDetectionRule.Prefix, System.StringComparison.InvariantCultureIgnoreCase) || Path.GetFileNameWithoutExtension(t).Trim().EndsWith(fileDetectionRule.Suffix, System.StringComparison.InvariantCultureIgnoreCase)).ToList();
                isPrefSuf = rFiles?.Count > 0;
            }
            else  if (!string.IsNullOrEmpty(fileDetectionRule.Prefix))
            {
                // Reached only when PrefixOp is neither And nor Or, so a rule with both Prefix and
                // Suffix set is tested here by prefix alone.
                rFiles = files.Where(t => Path.GetFileNameWithoutExtension(t).Trim().StartsWith(fileDetectionRule.Prefix, System.StringComparison.InvariantCultureIgnoreCase)).ToList();
                isPrefSuf = rFiles?.Count > 0;
            }
            else if (!string.IsNullOrEmpty(fileDetectionRule.Suffix))
            {
                rFiles = files.Where(t => Path.GetFileNameWithoutExtension(t).Trim().EndsWith(fileDetectionRule.Suffix, System.StringComparison.InvariantCultureIgnoreCase)).ToList();
                isPrefSuf = rFiles?.Count > 0;
            }
            else if(!string.IsNullOrEmpty(fileDetectionRule.Directory))
            {
                rFiles = files.Where(t => Path.GetDirectoryName(t).Trim().IsSubPathOf(fileDetectionRule.Directory)).ToList();
                isPrefSuf = rFiles?.Count > 0;
            }
        }

        /// <summary>
        /// Builds dialog rows for each flagged rule, each row with the rule Id, some file names and
        /// the joined recipients, then shows them in FDRViolationView. Files are grouped by how
        /// their names relate to Prefix and Suffix. A file placed in a row is removed from the
        /// working list so the next row of the same rule does not repeat it.
        /// </summary>
        private bool ShowValidationView(List<Tuple<FileDetectionInfo, List<string>, List<string>>> nonValidatedList, FarViewAction action)
        {
            Logger.LogInfo("Invalid rules found. Opening up the File attachment violation view");
            var list = new List<FileDetectionViolation>();
            foreach(var validationRuleWithRecipientList in nonValidatedList)
            {
                var fdrInfo = validationRuleWithRecipientList.Item1;
                var attachmentList = validationRuleWithRecipientList.Item2;
                var missingRecipients = validationRuleWithRecipientList.Item3;
                
                // Example: recipients [a@x, c@x] become "a@x; c@x", shared by every row of this
                // rule.
                var recipients = string.Join("; ", missingRecipients);
                if (!string.IsNullOrEmpty(fdrInfo.Prefix) && !string.IsNullOrEmpty(fdrInfo.Suffix))
                {
                    // With both ends set, files matching neither can only come from the directory
                    // test of a SuffixOp Or rule, and they get their own row first.
                    List<string> matchingNeither = attachmentList.Where(t => !Path.GetFileNameWithoutExtension(t).Trim().StartsWith(fdrInfo.Prefix, System.StringComparison.InvariantCultureIgnoreCase) && ! Path.GetFileNameWithoutExtension(t).Trim().EndsWith(fdrInfo.Suffix, System.StringComparison.InvariantCultureIgnoreCase)).ToList();
                    if (matchingNeither.Count > 0)
                    {
                        list.Add(new FileDetectionViolation()
                        {
                            Attachment = string.Join(", ", matchingNeither.Select(t => System.IO.Path.GetFileName(t)).ToList()),
                            Recipients = recipients,
                            Id = fdrInfo.Id
                        });
                        attachmentList = attachmentList.Except(matchingNeither).ToList();
                    }

                    List<string> prefixAndSuffix = null;
                    // Example: Prefix "conf", Suffix "_v2", PrefixOp Or and remaining [conf_a.doc,
                    // b_v2.doc] give one row "conf_a.doc, b_v2.doc".
                    if (fdrInfo.PrefixOp == RuleOperator.And)
                    {
                        prefixAndSuffix = attachmentList.Where(t => Path.GetFileNameWithoutExtension(t).Trim().StartsWith(fdrInfo.Prefix, System.StringComparison.InvariantCultureIgnoreCase) && Path.GetFileNameWithoutExtension(t).Trim().EndsWith(fdrInfo.Suffix, System.StringComparison.InvariantCultureIgnoreCase)).ToList();
                    }
                    else
                    {
                        prefixAndSuffix = attachmentList.Where(t => Path.GetFileNameWithoutExtension(t).Trim().StartsWith(fdrInfo.Prefix, System.StringComparison.InvariantCultureIgnoreCase) || Path.GetFileNameWithoutExtension(t).Trim().EndsWith(fdrInfo.Suffix, System.StringComparison.InvariantCultureIgnoreCase)).ToList();
                    }
                    
                    if (prefixAndSuffix.Count > 0)
                    {
                        list.Add(new FileDetectionViolation()
                        {
                            Attachment = string.Join(", ", prefixAndSuffix.Select(t => System.IO.Path.GetFileName(t)).ToList()),
                            Recipients = recipients,
                            Id = fdrInfo.Id
                        });
                        attachmentList = attachmentList.Except(prefixAndSuffix).ToList();
                    }
                }
                else if (!string.IsNullOrEmpty(fdrInfo.Directory))
                {
                    // Reached when Prefix and Suffix are not both set and Directory is set, so it
                    // takes precedence over the prefix-only and suffix-only branches below and
                    // lists all the rule's files in one row.
                    list.Add(new FileDetectionViolation()
                    {
                        Attachment = string.Join(", ", attachmentList.Select(t => System.IO.Path.GetFileName(t)).ToList()),
                        Recipients = recipients,
                        Id = fdrInfo.Id
                    });
                }
                else if (!string.IsNullOrEmpty(fdrInfo.Prefix))
                {
                    List<string> prefixOnly = attachmentList.Where(t => Path.GetFileNameWithoutExtension(t).Trim().StartsWith(fdrInfo.Prefix, System.StringComparison.InvariantCultureIgnoreCase)).ToList();
                    if (prefixOnly.Count > 0)
                    {
                        list.Add(new FileDetectionViolation()
                        {
                            Attachment = string.Join(", ", prefixOnly.Select(t => System.IO.Path.GetFileName(t)).ToList()),
                            Recipients = recipients,
                            Id = fdrInfo.Id
                        });
                        attachmentList = attachmentList.Except(prefixOnly).ToList();
                    }
                }
                else if (!string.IsNullOrEmpty(fdrInfo.Suffix))
                {
                    List<string> suffixOnly = attachmentList.Where(t => Path.GetFileNameWithoutExtension(t).Trim().EndsWith(fdrInfo.Suffix, System.StringComparison.InvariantCultureIgnoreCase)).ToList();
                    if (suffixOnly.Count > 0)
                    {
                        list.Add(new FileDetectionViolation()
                        {
                            Attachment = string.Join(", ", suffixOnly.Select(t => System.IO.Path.GetFileName(t)).ToList()),
                            Recipients = recipients,
                            Id = fdrInfo.Id
                        });
                    }
                }
            }
            // If no row was built, the method returns true without opening the dialog.
            if (list.Count > 0)
            {
                bool? dialogResult = false;
                // Dispatcher.Invoke runs the modal dialog on the dispatcher's thread and blocks
                // until it closes, so dialogResult is assigned before it is read below.
                Globals.ThisAddIn.Dispatcher.Invoke(() =>
                {
                    FDRViolationView dialog = new FDRViolationView(list, action);
                    dialog.ShowDialog();
                    Logger.LogInfo($"Dialog Result: {dialog.DialogResult}");
                    dialogResult = dialog.DialogResult;
                });
                return dialogResult.Value;
            }
            return true;
        }

        /// <summary>
        /// Collects the addresses on the recipient fields the rule checks and removes those listed
        /// in the rule's Emails; a non-empty result is what flags the rule.
        /// </summary>
        private List<string> GetMissingRecipientsList(List<RecipientInfo> recipients, FileDetectionInfo fileDetectionRule)
        {
            var list = new List<string>();
            // Each flag adds the addresses of one recipient type; with no flag set the result is
            // empty and the rule can never be flagged.
            if (fileDetectionRule.To)
            {
                list.AddRange(recipients.Where(t => t.Type == RecipientType.To).Select(t => t.Email));
            }
            if (fileDetectionRule.Cc)
            {
                list.AddRange(recipients.Where(t => t.Type == RecipientType.Cc).Select(t => t.Email));
            }
            if (fileDetectionRule.Bcc)
            {
                list.AddRange(recipients.Where(t => t.Type == RecipientType.Bcc).Select(t => t.Email));
            }
            // Addresses the rule allows are removed from the result. Except also drops duplicates
            // and ignores letter case. For example, To [a@x, B@x, a@x] with allowed [b@x] gives
            // [a@x].
            return list.Except(fileDetectionRule.Emails, StringComparer.InvariantCultureIgnoreCase).ToList();
        }
    }
}
