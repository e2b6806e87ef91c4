/*
 * Reads e-mail sender rules from a CSV file with FileHelpers, checking each record as it is read
 * and comparing it with the rules already held in the config. A record equal to an existing rule
 * is rejected as a duplicate when its recipients are unchanged. Otherwise it becomes an update:
 * the config's own rule object takes the new recipient list and replaces the read record in the
 * result. Failing lines are written to a log beside the input file, and the returned ImportInfo
 * carries that log's path.
 */
using FileHelpers;
using FileHelpers.Events;
using RalbeTec.Core.DTO;
using RalbeTec.Core.DTO.ESR;
using RalbeTec.Core.Model;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RalbeTec.Core.Helpers.Factory
{
    public class EmailSenderRuleImporter : ICsvImporter<EmailSenderRule>
    {
        public ImportInfo<EmailSenderRule> ImportFromCsv(string filePath, Config config)
        {
            var engine = new FileHelperEngine<EmailSenderRule>();
            // SaveAndContinue makes the engine record a failing line in ErrorManager and go on
            // with the next one, so one bad row does not abort the whole read.
            engine.ErrorManager.ErrorMode = ErrorMode.SaveAndContinue;

            List<EmailSenderRule> rulesToBeUpdated = new List<EmailSenderRule>();
            // Validation runs before the duplicate check, so an invalid record throws before it
            // can change an existing rule in the config.
            engine.AfterReadRecord += (eng, e) =>
            {
                ValidateRecord(e);
                var updateRule = CheckDuplicate(config, e);
                if (updateRule != null)
                {
                    rulesToBeUpdated.Add(updateRule);
                }
                // Copies the CSV line number onto the record; this is reached only when neither
                // check above threw.
                e.Record.LineNumber = e.LineNumber;
            };

            var res = engine.ReadFile(filePath).ToList();
            if (rulesToBeUpdated.Count > 0)
            {
                foreach (var item in rulesToBeUpdated)
                {
                    // Drops the first read record equal to the updated rule; AddRange below then
                    // puts the config's updated object in its place.
                    var toBeRemoved = res.Where(t => t.Equals(item)).FirstOrDefault();
                    if (toBeRemoved != null)
                        res.Remove(toBeRemoved);
                }
                res.AddRange(rulesToBeUpdated);
            }
            // Distinct drops later records that compare equal and keeps the first of each.
            ImportInfo<EmailSenderRule> importInfo = new ImportInfo<EmailSenderRule>
            {
                Rules = res.Distinct().ToList()
            };

            if (engine.ErrorManager.HasErrors)
            {
                // For C:\data\rules.csv the errors are saved to C:\data\rules-error.log.
                string path = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + "-error.log");
                engine.ErrorManager.SaveErrors(path);
                importInfo.HasErrors = true;
                importInfo.ErrorFilePath = path;
            }
            return importInfo;
        }

        private EmailSenderRule CheckDuplicate(Config config, AfterReadEventArgs<EmailSenderRule> e)
        {
            // Equals decides the match, and existingRec is the object held in the config, so the
            // edits below change the loaded config directly.
            var existingRec = config.EmailSenderRules.Where(t => t.Equals(e.Record)).FirstOrDefault();
            if (existingRec != null)
            {
                // Except is lazy and yields distinct items: for existing [a, b] and read [b, c],
                // removed is [a] and added is [c], so the rule ends as [b, c].
                var removedEmails = existingRec.Emails.Except(e.Record.Emails);
                var addedEmails = e.Record.Emails.Except(existingRec.Emails);

                // Order and repeated addresses are ignored, so [a, b] against [b, a, a] still
                // counts as an unchanged duplicate.
                if (!removedEmails.Any() && !addedEmails.Any())
                {
                    var exception = new FileHelpersException("This Rule already exists. To update a rule please include the id number in the 1st column. You can also export of the rules to generate the template if required.");
                    Helpers.Logger.LogError("Duplicate record exception", exception);
                    throw exception;
                }
                else
                {
                    if (addedEmails.Any())
                    {
                        existingRec.Emails.AddRange(addedEmails.ToList());
                    }
                    if (removedEmails.Any())
                    {
                        // ToList takes a snapshot first, because the lazy query enumerates
                        // existingRec.Emails, which is the list being changed inside the loop.
                        foreach (var item in removedEmails.ToList())
                        {
                            existingRec.Emails.Remove(item);
                        }
                    }
                    return existingRec;
                }
            }
            else
                return null;
        }

        /// <summary>
        /// Throws on invalid recipient emails, an invalid non-empty account email, or any option
        /// other than Always or Never.
        /// </summary>
        private static void ValidateRecord(AfterReadEventArgs<EmailSenderRule> e)
        {
            // An empty recipient list passes, because the list overload fails only on an invalid
            // entry.
            if (!Utils.ValidEmails(e.Record.Emails))
            {
                var exception = new FileHelpersException("Invalid Email format. Please make sure to provide valid email.");
                Helpers.Logger.LogError("Email format exception", exception);
                throw exception;
            }

            if(!string.IsNullOrEmpty(e.Record.AccountEmail) && !Utils.ValidEmails(e.Record.AccountEmail))
            {
                var exception = new FileHelpersException("Invalid sender account Email format. Please make sure to provide valid email.");
                Helpers.Logger.LogError("Sender account Email format exception", exception);
                throw exception;
            }

            if (e.Record.Option == RecipientOption.Always || e.Record.Option == RecipientOption.Never)
            {
                return;
            }
            else
            {
                var exception = new FileHelpersException("Invalid value, please only enter Always or Never.");
                Helpers.Logger.LogError("Invalid value, please only enter Always or Never", exception);
                throw exception;
            }

        }
    }
}
