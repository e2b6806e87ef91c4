/*
 * Tests that the CSV importers from CsvImporterFactory turn rule files into ImportInfo results,
 * once for email sender rules and once for file detection rules. Each test puts two existing rules
 * in a Config, writes four CSV lines to a fresh folder through Import, and checks the newly added
 * rule itself. AssertCommon then checks what both tests share: only the new rule and the changed
 * existing rule come back, the changed rule is the config's own object with its emails replaced,
 * and the bad email and the duplicate are logged to rules-error.log.
 */
using RalbeTec.Core.DTO;
using RalbeTec.Core.DTO.ESR;
using RalbeTec.Core.DTO.FDR;
using RalbeTec.Core.Helpers.Factory;
using RalbeTec.Core.Model;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace RalbeTec.Core.Tests
{
    /// <summary>
    /// Each CSV has a new rule (line 1), a bad email (line 2), a copy of an existing rule (line 3)
    /// and a change to another existing rule's emails (line 4).
    /// </summary>
    public class CsvImportTests
    {
        [Fact]
        public void EmailSenderRules_ImportThroughFactory()
        {
            var config = new Config();
            config.EmailSenderRules.Add(new EmailSenderRule { Id = 1, AccountEmail = "d@x.com", Emails = { "e@y.com" }, Option = RecipientOption.Never, To = true });
            var changed = new EmailSenderRule { Id = 2, AccountEmail = "f@x.com", Emails = { "g@y.com", "old@y.com" }, Option = RecipientOption.Always, Cc = true };
            config.EmailSenderRules.Add(changed);

            var info = Import<EmailSenderRule>(config,
                ",a@x.com,\"b@y.com,*@z.com\",Always,true,false,false",
                "0,c@x.com,not-an-email,Never,true,true,false",
                "0,D@x.com,e@y.com,Never,true,false,false",
                "2,f@x.com,\"g@y.com,h@y.com\",Always,false,true,false");

            var added = info.Rules.Single(t => t.AccountEmail == "a@x.com");
            // The empty id column yields Id 0, and LineNumber counts from 1 because the file has
            // no header row.
            Assert.Equal((0, 1, RecipientOption.Always), (added.Id, added.LineNumber, added.Option));
            // The quoted cell is split on commas, and a wildcard address such as *@z.com is kept
            // as written.
            Assert.Equal(new[] { "b@y.com", "*@z.com" }, added.Emails);
            AssertCommon(info, changed, changed.Emails, "not-an-email");
        }

        [Fact]
        public void FileDetectionRules_ImportThroughFactory()
        {
            var config = new Config();
            config.FileAttachmentRules.Add(new FileDetectionInfo { Id = 1, Prefix = "secret", SuffixOp = RuleOperator.None, To = true, Emails = { "e@y.com" } });
            var changed = new FileDetectionInfo { Id = 2, Suffix = ".xlsx", Directory = "C:\\Finance", SuffixOp = RuleOperator.And, Cc = true, Emails = { "g@y.com", "old@y.com" } };
            config.FileAttachmentRules.Add(changed);

            var info = Import<FileDetectionInfo>(config,
                ",plan,.docx,,Or,And,true,false,true,\"b@y.com,*@z.com\"",
                ",x,,,None,None,true,false,false,not-an-email",
                "0,SECRET,,,None,None,true,false,false,e@y.com",
                "2,,.xlsx,C:\\Finance,None,And,false,true,false,\"g@y.com,h@y.com\"");

            var added = info.Rules.Single(t => t.Prefix == "plan");
            Assert.Equal((0, 1, RuleOperator.Or, ".docx"), (added.Id, added.LineNumber, added.PrefixOp, added.Suffix));
            Assert.Equal(new[] { "b@y.com", "*@z.com" }, added.Emails);
            AssertCommon(info, changed, changed.Emails, "not-an-email");
        }

        /// <summary>
        /// Each call writes to a new folder, so the rules.csv of one test never meets the error log
        /// of another.
        /// </summary>
        private static ImportInfo<T> Import<T>(Config config, params string[] lines)
        {
            string path = Path.Combine(TestEnvironment.NewFolder(), "rules.csv");
            File.WriteAllLines(path, lines);
            return CsvImporterFactory.GetCsvImporter<T>().ImportFromCsv(path, config);
        }

        /// <summary>
        /// The emails are passed separately because T has no common type that exposes them, and T
        /// must be a class so that Assert.Same can compare references.
        /// </summary>
        private static void AssertCommon<T>(ImportInfo<T> info, T changed, List<string> changedEmails, string badEmail) where T : class
        {
            Assert.Equal(2, info.Rules.Count);
            // The rule equal to changed must be the very object held in the config, not a copy of
            // it.
            Assert.Same(changed, info.Rules.Single(t => t.Equals(changed)));
            Assert.Equal(new[] { "g@y.com", "h@y.com" }, changedEmails);
            Assert.True(info.HasErrors);
            // Only the file name is checked, because the directory is taken from ErrorFilePath
            // itself.
            Assert.Equal(Path.Combine(Path.GetDirectoryName(info.ErrorFilePath), "rules-error.log"), info.ErrorFilePath);
            string log = File.ReadAllText(info.ErrorFilePath);
            Assert.Contains(badEmail, log);
            Assert.Contains("This Rule already exists", log);
        }
    }
}
