/*
 * Imports file-attachment rules from a CSV file with FileHelpers and checks each parsed line in
 * AfterReadRecord. A line with a bad email, or an unchanged copy of an existing rule, throws
 * inside the handler. SaveAndContinue turns that throw into a recorded error while reading goes
 * on. A line that matches an existing rule but lists different emails is replaced in the result by
 * that existing rule with its emails updated, so the rule keeps its Id. The result is
 * deduplicated. When any line failed, the errors are saved beside the input file and that path is
 * returned.
 */
using FileHelpers;
using FileHelpers.Events;
using RalbeTec.Core.DTO;
using RalbeTec.Core.DTO.FDR;
using RalbeTec.Core.Model;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RalbeTec.Core.Helpers.Factory
{
    /// <summary>
    /// Reads file-attachment rules the way EmailSenderRuleImporter reads email-sender rules:
    /// rejected lines go to "&lt;name&gt;-error.log", a line changing an existing rule's emails
    /// comes back as that rule.
    /// </summary>
    public class FileDetectionRuleImporter : ICsvImporter<FileDetectionInfo>
    {
        public ImportInfo<FileDetectionInfo> ImportFromCsv(string filePath, Config config)
        {
            var engine = new FileHelperEngine<FileDetectionInfo>();
            // Failing lines, including those rejected by the throws in the handler below, are
            // recorded in ErrorManager and skipped instead of ending the read.
            engine.ErrorManager.ErrorMode = ErrorMode.SaveAndContinue;

            List<FileDetectionInfo> rulesToBeUpdated = new List<FileDetectionInfo>();
            engine.AfterReadRecord += (eng, e) =>
            {
                ValidateRecord(e);
                var updateRule = CheckDuplicate(config, e);
                if (updateRule != null)
                {
                    rulesToBeUpdated.Add(updateRule);
                }
                // This line runs only when neither check above threw.
                e.Record.LineNumber = e.LineNumber;
            };

            var res = engine.ReadFile(filePath).ToList();
            if (rulesToBeUpdated.Count > 0)
            {
                foreach (var item in rulesToBeUpdated)
                {
                    // Equals ignores Id and Emails, so this finds the parsed line that produced
                    // the update and drops it in favour of the existing rule.
                    var toBeRemoved = res.Where(t => t.Equals(item)).FirstOrDefault();
                    if (toBeRemoved != null)
                        res.Remove(toBeRemoved);
                }
                res.AddRange(rulesToBeUpdated);
            }
            // Distinct uses the overridden Equals and GetHashCode, so lines that differ only in Id
            // or emails collapse into the first one.
            ImportInfo<FileDetectionInfo> importInfo = new ImportInfo<FileDetectionInfo>
            {
                Rules = res.Distinct().ToList()
            };

            if (engine.ErrorManager.HasErrors)
            {
                // For C:\r\rules.csv the errors are written to C:\r\rules-error.log.
                string path = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + "-error.log");
                engine.ErrorManager.SaveErrors(path);
                importInfo.HasErrors = true;
                importInfo.ErrorFilePath = path;
            }
            return importInfo;
        }

        /// <summary>
        /// Returns the existing rule with its emails replaced by the imported set, or null if no
        /// rule matches; an identical email set throws to reject the line as a duplicate.
        /// </summary>
        private FileDetectionInfo CheckDuplicate(Config config, AfterReadEventArgs<FileDetectionInfo> e)
        {
            // Rules from config are matched with Equals, so Id, Emails, CreatedAt and LineNumber
            // play no part in finding them.
            var existingRec = config.FileAttachmentRules.Where(t => t.Equals(e.Record)).FirstOrDefault();
            if (existingRec == null)
                return null;

            // Set differences are taken both ways. Existing {a,b} against imported {b,c} gives
            // removed {a} and added {c}, so the existing rule ends with {b,c}.
            var removedEmails = existingRec.Emails.Except(e.Record.Emails).ToList();
            var addedEmails = e.Record.Emails.Except(existingRec.Emails).ToList();
            if (!removedEmails.Any() && !addedEmails.Any())
            {
                var exception = new FileHelpersException("This Rule already exists. To update a rule please include the id number in the 1st column. You can also export of the rules to generate the template if required.");
                Helpers.Logger.LogError("Duplicate record exception", exception);
                throw exception;
            }
            // This changes the rule object held in config.FileAttachmentRules directly, so the
            // change is visible there before the import result is used.
            existingRec.Emails.AddRange(addedEmails);
            foreach (var item in removedEmails)
            {
                existingRec.Emails.Remove(item);
            }
            return existingRec;
        }

        private static void ValidateRecord(AfterReadEventArgs<FileDetectionInfo> e)
        {
            // The whole line is rejected when Utils.ValidEmails refuses its email list.
            if (!Utils.ValidEmails(e.Record.Emails))
            {
                var exception = new FileHelpersException("Invalid Email format. Please make sure to provide valid email.");
                Helpers.Logger.LogError("Email format exception", exception);
                throw exception;
            }
        }
    }
}
