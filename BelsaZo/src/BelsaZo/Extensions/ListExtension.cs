/*
 * Converts lists between the RalbeTec.Core DTOs and the BelsaZo view models, producing one output
 * item per input item in input order. The two rule converters copy fields one by one, flatten the
 * Emails list into a single comma-separated string, and then derive Inspect from the finished
 * model. Each collection converter can attach an optional handler to every new model's
 * OnSelectionChanged, so a caller can react to selection on any item in the list.
 */
using BelsaZo.Models;
using RalbeTec.Core.DTO;
using RalbeTec.Core.DTO.ESR;
using RalbeTec.Core.DTO.FDR;
using RalbeTec.Core.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelsaZo.Extensions
{
    public static class ListExtension
    {
        /// <summary>
        /// Each element is mapped by its own ToUploadedFileInfo. An empty list gives an empty list,
        /// and a null list throws when enumerated.
        /// </summary>
        public static List<UploadedFileInfo> ToLinks(this List<UploadedFileInfoModel> infos)
        {
            List<UploadedFileInfo> links = new List<UploadedFileInfo>();
            foreach (var item in infos)
            {
                links.Add(item.ToUploadedFileInfo());
            }
            return links;
        }

        public static List<FileDetectionRuleModel> ToFileDetectionRuleModelCollection(this List<FileDetectionInfo> fdrRules, EventHandler handler = null)
        {
            List<FileDetectionRuleModel> rules = new List<FileDetectionRuleModel>();
            foreach (var rule in fdrRules)
            {
                // Emails is joined with a bare comma, so addresses a and b become "a,b" and an
                // empty list becomes an empty string. A null Emails list makes String.Join throw.
                FileDetectionRuleModel newRule = new FileDetectionRuleModel()
                {
                    Id = rule.Id,
                    Prefix = rule.Prefix,
                    Suffix = rule.Suffix,
                    To = rule.To,
                    BCC = rule.Bcc,
                    CC = rule.Cc,
                    Directory = rule.Directory,
                    PrefixOp = rule.PrefixOp,
                    SuffixOp = rule.SuffixOp,
                    CreatedAt = rule.CreatedAt,
                    Emails = String.Join(",", rule.Emails)
                };
                // Inspect is computed from the model itself, so it has to run after the
                // initializer has filled the fields it reads.
                newRule.Inspect = newRule.ToInspect();
                if (handler != null)
                {
                    // Every rule in the list gets the same handler, so one callback receives
                    // selection changes from all of them.
                    newRule.OnSelectionChanged += handler;
                }
                rules.Add(newRule);
            }

            return rules;
        }
        public static List<EmailSenderRuleModel> ToEmailSenderRuleModelCollection(this List<EmailSenderRule> esrRules, EventHandler handler = null)
        {
            List<EmailSenderRuleModel> rules = new List<EmailSenderRuleModel>();
            foreach (var rule in esrRules)
            {
                EmailSenderRuleModel newRule = new EmailSenderRuleModel()
                {
                    Id = rule.Id,
                    AccountEmail = rule.AccountEmail,
                    CreatedAt = rule.CreatedAt,
                    To = rule.To,
                    Bcc = rule.Bcc,
                    Cc = rule.Cc,
                    Option = rule.Option,
                    Emails = String.Join(",", rule.Emails)
                };
                // As in the file detection converter, Inspect is derived only once the copied
                // fields are in place.
                newRule.Inspect = newRule.ToInspect();

                if (handler != null)
                {
                    newRule.OnSelectionChanged += handler;
                }
                rules.Add(newRule);
            }

            return rules;
        }
        public static List<UploadedFileInfoModel> ToUploadFileInfoModelCollection(this List<UploadedFileInfo> links, EventHandler handler = null)
        {
            List<UploadedFileInfoModel> infoModels = new List<UploadedFileInfoModel>();
            foreach (var item in links)
            {
                // Unlike the rule converters, Emails is copied as is and no Inspect value is set.
                UploadedFileInfoModel info = new UploadedFileInfoModel()
                {
                    Name = item.Name,
                    Created = item.Created,
                    EmailSent = item.EmailSent,
                    Expiry = item.Expiry,
                    Host = item.Host,
                    Path = item.Path,
                    SenderEmail = item.SenderEmail,
                    Emails = item.Emails,
                    Account = item.Account,
                    Subject = item.Subject,
                    ZipPassword = item.ZipPassword,
                    Recipient = item.Recipient,
                    Id = item.Id,
                    Hash = item.Hash,
                    LastUpdated = item.LastUpdated,
                    LastDownloaded = item.LastDownloaded
                };
                if (handler != null)
                {
                    info.OnSelectionChanged += handler;
                }
                infoModels.Add(info);
            }

            return infoModels;
        }


    }
}
