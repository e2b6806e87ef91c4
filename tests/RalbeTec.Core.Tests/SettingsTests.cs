/*
 * Checks that settings survive persistence: one ConfigService fills every settings collection,
 * edits its credential cache and saves, then a second, new ConfigService loads them back. The
 * assertions run only on the second instance, so each value must have gone through the save and
 * reload path rather than staying in memory.
 */
using RalbeTec.Core.DTO;
using RalbeTec.Core.DTO.ESR;
using RalbeTec.Core.DTO.FDR;
using RalbeTec.Core.Model.Settings;
using RalbeTec.Core.Services;
using Xunit;

namespace RalbeTec.Core.Tests
{
    /// <summary>
    /// xUnit runs tests that share a collection name one after another, so no other test in the
    /// "Settings file" collection can save or reload settings while this one does.
    /// </summary>
    [Collection("Settings file")]
    public class SettingsTests
    {
        [Fact]
        public void ConfigService_SavedSettingsAndCredentialCacheLoadBackInANewService()
        {
            var service = new ConfigService();
            var config = service.GetConfig();
            var ftp = new Ftp { Name = "Main", Email = "user", Password = "pw", Server = "ftp.local", Port = 2121, Protocol = "FTP" };
            config.Accounts.Add(ftp);
            config.Recipients.Add(new FtpRecipient { Name = "Guest", ReferencedHostName = "Main", Email = "guest", Password = "gpw" });
            // The same account object is also added to RalbeTecAccounts, so the reload must keep
            // the active account and the list entry equal.
            config.RalbeTecAccount = new RalbeTecAccount { Name = "Work", Email = "me@x.com", AccountId = 7, IsActive = true, Quota = 100, Usage = 25, AccountCredentials = new RalbetecCredentials { OAuthToken = "t", OAuthSecret = "s" } };
            config.RalbeTecAccounts.Add(config.RalbeTecAccount);
            config.FtpLinks.Add(new UploadedFileInfo { Name = "a.txt", Host = HostType.FTP, Path = "/20240101/abc/a.txt", Account = ftp, Emails = { "to@x.com" } });
            config.EmailSenderRules.Add(new EmailSenderRule { Id = 3, AccountEmail = "me@x.com", Emails = { "*@y.com" }, Option = RecipientOption.Never, To = true });
            config.FileAttachmentRules.Add(new FileDetectionInfo { Id = 4, Prefix = "secret", SuffixOp = RuleOperator.And, Emails = { "boss@x.com" } });
            // A key whose value is null must still come back as a key.
            config.RalbetecDictionary[9] = null;
            // The reload must keep IsHeader false.
            config.Top.IsHeader = false;
            service.AddToCache("me@x.com", "pw1");
            // A second add for the same email does not replace the first password: the reload
            // still returns "pw1".
            service.AddToCache("me@x.com", "other");
            service.AddToCache("old@x.com", "pw2");
            // Removing an entry before saving must keep it out of the reloaded cache.
            service.RemoveFromCache("old@x.com");
            service.SaveConfig();

            var loadedService = new ConfigService();
            var loaded = loadedService.GetConfig();
            // Compares the reloaded account with the original object through Assert.Equal, so it
            // depends on how Ftp defines equality.
            Assert.Equal(ftp, Assert.Single(loaded.Accounts));
            Assert.Equal("Main", Assert.Single(loaded.Recipients).ReferencedHostName);
            Assert.Equal("s", loaded.RalbeTecAccount.AccountCredentials.OAuthSecret);
            Assert.Equal(loaded.RalbeTecAccount, Assert.Single(loaded.RalbeTecAccounts));
            Assert.True(loadedService.HasActiveRalbetecAccount());
            var link = Assert.Single(loaded.FtpLinks);
            // Checks that the link's account comes back as an Ftp with its port, not only as a
            // base type.
            Assert.Equal(2121, Assert.IsType<Ftp>(link.Account).Port);
            var esr = Assert.Single(loaded.EmailSenderRules);
            // Comparing a tuple checks the id, option and single email pattern in one assertion.
            Assert.Equal((3, RecipientOption.Never, "*@y.com"), (esr.Id, esr.Option, Assert.Single(esr.Emails)));
            var fdr = Assert.Single(loaded.FileAttachmentRules);
            Assert.Equal((4, RuleOperator.And, "boss@x.com"), (fdr.Id, fdr.SuffixOp, Assert.Single(fdr.Emails)));
            Assert.True(loaded.RalbetecDictionary.ContainsKey(9));
            Assert.False(loaded.Top.IsHeader);
            Assert.Equal("pw1", loadedService.GetLocalCacheCreds("me@x.com"));
            Assert.False(loadedService.IsCredentialsCached("old@x.com"));
        }
    }
}
