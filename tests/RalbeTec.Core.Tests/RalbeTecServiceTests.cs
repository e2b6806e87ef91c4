/*
 * End-to-end tests of RalbeTecAccountService, ConfigService and SyncService against the in-process
 * web service started by StandInFixture. Each scenario signs in to its own seeded account, so
 * tests never share state on the service. SignIn stores the returned account in the config,
 * because later calls read it from there. The settings file is deleted before and after each test,
 * and the collection runs such tests one at a time. Assertions check both the returned objects and
 * what the service actually serves, with links fetched over a plain HttpClient.
 */
using RalbeTec.Core.BL;
using RalbeTec.Core.DTO;
using RalbeTec.Core.DTO.ESR;
using RalbeTec.Core.DTO.FDR;
using RalbeTec.Core.Exceptions;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Model;
using RalbeTec.Core.Model.Settings;
using RalbeTec.Core.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace RalbeTec.Core.Tests
{
    /// <summary>
    /// Tests that read or write config.json run one after another.
    /// </summary>
    [CollectionDefinition("Settings file")]
    public class SettingsFileCollection
    {
    }

    /// <summary>
    /// Starts the web-service stand-in on 127.0.0.1 with a free port and points RalbeTecClient at it.
    /// </summary>
    public class StandInFixture : IAsyncLifetime
    {
        /// <summary>
        /// Kept so that DisposeAsync can stop and dispose the same web app.
        /// </summary>
        private Microsoft.AspNetCore.Builder.WebApplication _app;
        /// <summary>
        /// Set only after RALBETEC_API_URL holds the bound address.
        /// </summary>
        public RalbeTecClient Client { get; private set; }

        public async Task InitializeAsync()
        {
            // With port 0 the service picks a free port. Version 9.1.2 and the setup link are the
            // values AppUpdateInformation_IsTheOneTheServiceWasStartedWith expects back.
            var args = new List<string> { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning", "--App:Version=9.1.2", "--App:Link=http://127.0.0.1/setup.msi" };
            var accounts = new[] { ("sign@x.com", 1000000), ("link@x.com", 1000), ("up@x.com", 100000), ("files@x.com", 1000), ("ftp@x.com", 1000), ("rules@x.com", 1000) };
            for (int i = 0; i < accounts.Length; i++)
                args.AddRange(new[] { $"--Accounts:{i}:Email={accounts[i].Item1}", $"--Accounts:{i}:Password=pw{i}", $"--Accounts:{i}:Quota={accounts[i].Item2}" });
            _app = RalbeTecService.Program.Build(args.ToArray());
            await _app.StartAsync();
            // After StartAsync, Urls holds the real address instead of :0. The variable is
            // process-wide, so the fresh RalbeTecClient created in the sign-in test reaches the
            // same service.
            Environment.SetEnvironmentVariable("RALBETEC_API_URL", _app.Urls.First());
            Client = new RalbeTecClient();
        }

        public async Task DisposeAsync()
        {
            await _app.DisposeAsync();
        }
    }

    [Collection("Settings file")]
    public class RalbeTecServiceTests : IClassFixture<StandInFixture>, IDisposable
    {
        /// <summary>
        /// One shared client is used to fetch download links directly, outside the code under test.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();
        /// <summary>
        /// The settings file that the tests expect ConfigService to read and save.
        /// </summary>
        private static readonly string ConfigFile = TestEnvironment.AppData + "\\Ralbetec\\config.json";
        private readonly RalbeTecAccountService _service;
        private readonly ConfigService _configService;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with no saved settings
        /// and a new ConfigService, while reusing the fixture's client.
        /// </summary>
        public RalbeTecServiceTests(StandInFixture fixture)
        {
            File.Delete(ConfigFile);
            _configService = new ConfigService();
            _service = new RalbeTecAccountService(fixture.Client, _configService);
        }

        public void Dispose()
        {
            File.Delete(ConfigFile);
        }

        /// <summary>
        /// Storing the account in the config lets UploadFilesAsync and SyncService find it there.
        /// The returned credentials authorise the later calls.
        /// </summary>
        private async Task<RalbetecCredentials> SignIn(string email, string password)
        {
            var account = await _service.LoginAsync(email, password);
            _configService.GetConfig().RalbeTecAccount = account;
            return account.AccountCredentials;
        }

        /// <summary>
        /// Size is the text's length, which matches the file's bytes for these ASCII strings.
        /// </summary>
        private static UploadMetadata NewFile(string name, string text)
        {
            string path = Path.Combine(TestEnvironment.NewFolder(), name);
            File.WriteAllText(path, text);
            return new UploadMetadata { Path = path, Name = name, Size = text.Length };
        }

        [Fact]
        public async Task SignIn_WrongPasswordRefused_RightPasswordGivesAccountLinkedAccountsAndSignOut()
        {
            // Login throws on a wrong password, while VerifyAccountAsync returns null for the same
            // input. With an empty config, nobody is signed in.
            var wrong = await Assert.ThrowsAsync<UnauthorizedException>(() => _service.LoginAsync("sign@x.com", "bad"));
            Assert.Equal("Invalid email or password", wrong.Message);
            Assert.Null(await _service.VerifyAccountAsync("sign@x.com", "bad"));
            Assert.Null(_service.GetLoggedInUser());

            var account = await _service.LoginAsync("sign@x.com", "pw0");
            // The quota is 1000000, from fixture index 0, and usage starts at 0.
            Assert.Equal((1000000L, 0L, true, "pw0"), (account.Quota, account.Usage, account.IsActive, account.Password));
            // The account is marked signed in and saved to disk, so that the fresh ConfigService
            // created below reads it back.
            account.IsSignedIn = true;
            _configService.GetConfig().RalbeTecAccount = account;
            _configService.SaveConfig();
            // Signed in again at the next start: a new service reads the user from the saved settings.
            Assert.Equal("sign@x.com", new RalbeTecAccountService(new RalbeTecClient(), new ConfigService()).GetLoggedInUser().Email);

            _configService.AddToCache("sign@x.com", "old");
            Assert.NotNull(await _service.VerifyAccountAsync("sign@x.com", "pw0", true, true));
            Assert.Equal("pw0", _configService.GetLocalCacheCreds("sign@x.com"));
            Assert.NotNull(await _service.VerifyAccountAsync("up@x.com", "pw2", true, false));
            Assert.False(_configService.IsCredentialsCached("up@x.com"));

            // Here a wrong password raises a plain Exception, since ThrowsAsync demands that exact
            // type, yet the message matches Login's.
            Assert.Equal("Invalid email or password", (await Assert.ThrowsAsync<Exception>(() => _service.AddAccountAsync("link@x.com", "bad"))).Message);
            var linked = await _service.AddAccountAsync("link@x.com", "pw1");
            // The linked account lists its own password and its quota of 1000, from fixture index
            // 1.
            var listed = Assert.Single(await _service.GetAccountsList(account.AccountCredentials));
            Assert.Equal((linked.AccountId, "link@x.com", "pw1", 1000L), (listed.AccountId, listed.Email, listed.Password, listed.Quota));
            Assert.True(await _service.DeleteAccountAsync(linked.AccountId, default));
            Assert.Empty(await _service.GetAccountsList(account.AccountCredentials));

            // After Logout the old credentials are refused with the expired-token message, and
            // empty credentials are refused as well.
            _service.Logout(account.AccountId, account.Password, account.AccountCredentials);
            var expired = await Assert.ThrowsAsync<UnauthorizedException>(() => _service.GetLinksAsync(account.AccountCredentials));
            Assert.Equal("Missing or expired token. Please sign in again.", expired.Message);
            await Assert.ThrowsAsync<UnauthorizedException>(() => _service.GetLinksAsync(new RalbetecCredentials()));
        }

        [Fact]
        public async Task AppUpdateInformation_IsTheOneTheServiceWasStartedWith()
        {
            var info = await _service.GetAppUpdateInformationAsync();
            Assert.Equal(("9.1.2", "http://127.0.0.1/setup.msi"), (info.Version, info.Link));
        }

        [Fact]
        public async Task UploadTwoFiles_LinksListedThenSendDetailsExpiryAddressAndRemovalChangedOnTheService()
        {
            var creds = await SignIn("up@x.com", "pw2");
            var files = new List<UploadMetadata> { NewFile("a.txt", "alpha"), NewFile("b.zip", "bravo-bytes") };
            var expiry = DateTime.Today.AddDays(5);
            // The account comes from the config that SignIn filled, and the zip password and
            // expiry go on every link.
            var links = await _service.UploadFilesAsync(files, _configService.GetConfig().RalbeTecAccount, "zip-pw", expiry);
            Assert.All(files, t => Assert.True(t.IsUploadCompleted && t.UploadProgress == 100));
            // A positive TransferId shows that the service recorded the upload.
            Assert.All(links, t => Assert.Equal((HostType.RalbeTec, "zip-pw", expiry, true), (t.Host, t.ZipPassword, t.Expiry, t.TransferId > 0)));
            // The link's Path is a direct download URL that returns the file's content.
            Assert.Equal("alpha", await Http.GetStringAsync(links[0].Path));
            // Only checks that formatting the default template with these five values puts the
            // link into the text.
            Assert.Contains(links[0].Path, string.Format(Utils.GetDefaultFileUploadTemplate(), "#0563C1", "Download", links[0].Path, "zip-pw", expiry));
            // Ordering by Id assumes the service numbers files in upload order, matching the links
            // list.
            var listed = (await _service.GetLinksAsync(creds)).OrderBy(t => t.Id).ToList();
            Assert.Equal(links.Select(t => (t.Id, t.Name, t.Hash, t.Expiry, HostType.RalbeTec)), listed.Select(t => (t.Id, t.Name, t.Hash, t.Expiry, t.Host)));

            Assert.NotNull(await _service.GetDownloadedFileDateTimeAsync(links[0].Id, creds));
            Assert.Null(await _service.GetDownloadedFileDateTimeAsync(links[1].Id, creds));

            links.ForEach(t => { t.Subject = "Report"; t.Emails = new List<string> { "to@y.com" }; t.SenderEmail = "up@x.com"; });
            // The subject, recipients and sender set above are sent to the service and read back
            // for links[1] alone.
            await _service.UpdateLinksAsync(links);
            var sent = Assert.Single(await _service.GetMultipleLinksAsync(new List<int> { links[1].Id }, creds));
            Assert.Equal((links[1].Id, "Report", "to@y.com", "up@x.com"), (sent.Id, sent.Subject, Assert.Single(sent.Emails), sent.SenderEmail));

            var ids = links.Select(t => t.Id).ToList();
            // Passing null as the expiry clears it on every link.
            Assert.True(await _service.UpdateBulkExpiryAsync(ids, null, creds));
            Assert.All(await _service.GetLinksAsync(creds), t => Assert.Null(t.Expiry));
            // An FTP link in the selection has id 0: the service passes over it and sets the others.
            Assert.True(await _service.UpdateBulkExpiryAsync(new List<int> { links[0].Id, 0 }, expiry, creds));
            // Ordered by Id, the first link got the expiry back and the second kept none.
            Assert.Equal(new DateTime?[] { expiry, null }, (await _service.GetLinksAsync(creds)).OrderBy(t => t.Id).Select(t => t.Expiry));

            // Changing a link gives it a new hash: the old URL answers 404, while the new one
            // serves the same bytes.
            var changed = Assert.Single(await _service.ChangeBulkLinksAsync(new List<int> { links[1].Id }, creds));
            Assert.NotEqual(links[1].Hash, changed.Hash);
            Assert.Equal(HttpStatusCode.NotFound, (await Http.GetAsync(links[1].Path)).StatusCode);
            Assert.Equal("bravo-bytes", await Http.GetStringAsync(changed.Path));

            // Deleting the links empties the listing, and even the changed URL stops serving.
            Assert.True(await _service.DeleteLinksAsync(ids, creds));
            Assert.Empty(await _service.GetLinksAsync(creds));
            Assert.Equal(HttpStatusCode.NotFound, (await Http.GetAsync(changed.Path)).StatusCode);
        }

        [Fact]
        public async Task ServerFiles_TwoFolderLevelsThenFiles_SharedRenamedDownloadedDeletedAndAllDeleted()
        {
            var creds = await SignIn("files@x.com", "pw3");
            // The upload passes no password or expiry.
            await _service.UploadFilesAsync(new List<UploadMetadata> { NewFile("one.txt", "one"), NewFile("two.txt", "two") }, _configService.GetConfig().RalbeTecAccount);
            // A listing cancelled before it is sent leaves no token headers behind for the next call.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => _service.GetServerFilesAndFoldersAsync(creds, new CancellationToken(true)));
            // The expected nesting is one top folder holding one day folder, which holds the two
            // files.
            var day = Assert.IsType<CloudFolder>(Assert.Single(Assert.IsType<CloudFolder>(Assert.Single(await _service.GetServerFilesAndFoldersAsync(creds, default))).Files));
            // Ordering by Id gives upload order, so files[0] is one.txt.
            var files = day.Files.Select(t => Assert.IsType<CloudFile>(t)).OrderBy(t => t.Id).ToList();
            Assert.Equal(new[] { "one.txt", "two.txt" }, files.Select(t => t.Name));

            // Deleting the link only unshares the file: one.txt still exists and is shared again
            // below with a new expiry.
            Assert.True(await _service.DeleteLinksAsync(new List<int> { files[0].Id }, creds));
            var expiry = DateTime.Today.AddDays(3);
            var shared = Assert.Single(await _service.ShareFilesAsync(new List<int> { files[0].Id }, expiry, creds));
            Assert.Equal((HostType.RalbeTec, expiry, "one"), (shared.Host, shared.Expiry, await Http.GetStringAsync(shared.Path)));

            // Renaming keeps the file shared, with the same hash and share path.
            var renamed = Assert.IsType<CloudFile>(await _service.RenameFileAsync(files[0].Id, "renamed.txt", creds));
            Assert.Equal(("renamed.txt", shared.Hash, shared.Path), (renamed.Name, renamed.Hash, renamed.SharePath));

            string folder = TestEnvironment.NewFolder();
            // The renamed file is saved under its new name with its original content.
            await _service.DownloadFilesAsync(folder, new List<Item> { renamed, files[1] }, creds, default);
            Assert.Equal(("one", "two"), (File.ReadAllText(Path.Combine(folder, "renamed.txt")), File.ReadAllText(Path.Combine(folder, "two.txt"))));

            Assert.True(await _service.DeleteFilesAsync(new List<Item> { files[1] }, creds, default));
            var left = ((CloudFolder)((CloudFolder)(await _service.GetServerFilesAndFoldersAsync(creds, default))[0]).Files[0]).Files;
            Assert.Equal("renamed.txt", Assert.Single(left).Name);

            // After DeleteAllAsync even the folders are gone, so the listing is empty.
            Assert.True(await _service.DeleteAllAsync(creds, default));
            Assert.Empty(await _service.GetServerFilesAndFoldersAsync(creds, default));
        }

        [Fact]
        public async Task FtpAccounts_CreatedUpdatedListedDeleted_AndSyncBringsThemInAndSendsLocalOnes()
        {
            var creds = await SignIn("ftp@x.com", "pw4");
            // Guest points to Main through SenderAccountId, which the sync later turns into a
            // recipient of that host.
            var host = await _service.CreateFtpAccountAsync(new FtpAccount { Title = "Main", Email = "u", Password = "p", Port = 2121, Server = "ftp.a", Protocol = "FTP" }, creds);
            var guest = await _service.CreateFtpAccountAsync(new FtpAccount { Title = "Guest", Email = "g", Password = "gp", Port = 2121, Server = "ftp.a", Protocol = "FTP", SenderAccountId = host.Id }, creds);
            // The update keeps the id and changes only the port and password.
            var updated = await _service.UpdateFtpAccountAsync(host.Id, new FtpAccount { Title = "Main", Email = "u", Password = "p2", Port = 21, Server = "ftp.a", Protocol = "FTP" }, creds);
            Assert.Equal((host.Id, 21, "p2"), (updated.Id, updated.Port, updated.Password));

            var config = _configService.GetConfig();
            // The local account and recipient exist only in the config, with the recipient naming
            // its host by Name.
            config.Accounts.Add(new Ftp { Name = "Local", Email = "l", Password = "lp", Server = "ftp.b", Port = 990, Protocol = "FTP" });
            config.Recipients.Add(new FtpRecipient { Name = "Friend", ReferencedHostName = "Local", Email = "f", Password = "fp" });
            var sync = new SyncService(_service, _configService);
            // The sync runs twice. The counts below, 4 on the service and 2 and 2 saved, show that
            // the second run adds no copies.
            await sync.SyncFtpAccounts();
            await sync.SyncFtpAccounts();

            // Main arrives in the config with the service's id and the updated port and password.
            var main = config.Accounts.Single(t => t.Name == "Main");
            Assert.Equal((host.Id, 21, "ftp.a", "p2"), (main.Id, main.Port, main.Server, main.Password));
            // Guest becomes a recipient whose ReferencedHostName is the host's Title and whose
            // Host is the host's server.
            var recipient = config.Recipients.Single(t => t.Name == "Guest");
            Assert.Equal((guest.Id, "Main", "g", "ftp.a"), (recipient.Id, recipient.ReferencedHostName, recipient.Email, recipient.Host));
            var remote = await _service.GetFtpAccountsAsync(creds);
            Assert.Equal(4, remote.Count);
            // Local is created on the service, and the config entry takes the id the service gave
            // it.
            var local = remote.Single(t => t.Title == "Local");
            Assert.Equal((local.Id, 990, "ftp.b"), (config.Accounts.Single(t => t.Name == "Local").Id, local.Port, local.Server));
            var friend = remote.Single(t => t.Title == "Friend");
            // Friend is sent with Local's id as sender and with Local's port, 990, because the
            // recipient has no port of its own.
            Assert.Equal((local.Id, 990, "f", friend.Id), (friend.SenderAccountId, friend.Port, friend.Email, config.Recipients.Single(t => t.Name == "Friend").Id));
            // A fresh ConfigService reads the file, so the sync must have saved the settings.
            var saved = new ConfigService().GetConfig();
            Assert.Equal((2, 2), (saved.Accounts.Count, saved.Recipients.Count));

            Assert.True(await _service.DeleteFtpAccountAsync(host.Id, creds, default));
            Assert.DoesNotContain(host.Id, (await _service.GetFtpAccountsAsync(creds)).Select(t => t.Id));
            // DeleteAllFtpAccounts removes what is still left on the service, namely Guest, Local
            // and Friend.
            await sync.DeleteAllFtpAccounts();
            Assert.Empty(await _service.GetFtpAccountsAsync(creds));
        }

        [Fact]
        public async Task RulesOfBothKinds_CreatedUpdatedListedDeleted_UnknownRuleNotFound()
        {
            var creds = await SignIn("rules@x.com", "pw5");
            // Create and update share one method: a rule without an id is created, given a
            // positive id and a CreatedAt value.
            var fdr = await _service.CreateUpdateFileAttachmentRuleAsync(new FileDetectionInfo { Prefix = "secret", SuffixOp = RuleOperator.And, Directory = "/docs", To = true, Emails = { "boss@x.com" } }, creds);
            var other = await _service.CreateUpdateFileAttachmentRuleAsync(new FileDetectionInfo { Suffix = ".xlsx", PrefixOp = RuleOperator.Or, Cc = true }, creds);
            Assert.True(fdr.Id > 0 && fdr.CreatedAt != null && other.Id != fdr.Id);
            fdr.Emails.Add("cfo@x.com");
            // Sending the rule again with its id updates that same rule, so the listing shows two
            // emails and the original CreatedAt.
            Assert.Equal(fdr.Id, (await _service.CreateUpdateFileAttachmentRuleAsync(fdr, creds)).Id);
            var listed = (await _service.GetFileAttachmentRulesListAsync(creds)).Single(t => t.Id == fdr.Id);
            Assert.Equal((RuleOperator.And, "secret", "/docs", 2, fdr.CreatedAt), (listed.SuffixOp, listed.Prefix, listed.Directory, listed.Emails.Count, listed.CreatedAt));

            var esr = await _service.CreateUpdateEmailSenderRuleAsync(new EmailSenderRule { AccountEmail = "rules@x.com", Emails = { "*@y.com" }, Option = RecipientOption.Never, Cc = true }, creds);
            // The email sender rule is updated the same way, through the create-or-update call.
            esr.Option = RecipientOption.Always;
            await _service.CreateUpdateEmailSenderRuleAsync(esr, creds);
            var esrListed = Assert.Single(await _service.GetEmailSenderRulesAsync(creds));
            Assert.Equal((esr.Id, RecipientOption.Always, "*@y.com", true), (esrListed.Id, esrListed.Option, Assert.Single(esrListed.Emails), esrListed.Cc));

            // An unknown id gives RuleNotFoundException for an update and for a delete alike.
            await Assert.ThrowsAsync<RuleNotFoundException>(() => _service.CreateUpdateFileAttachmentRuleAsync(new FileDetectionInfo { Id = 9999 }, creds));
            await Assert.ThrowsAsync<RuleNotFoundException>(() => _service.DeleteFileAttachmentRulesAsync(9999, creds));

            // Deleting works both by a single id and by a list, and the lists end up empty.
            Assert.True(await _service.DeleteFileAttachmentRulesAsync(fdr.Id, creds));
            Assert.True(await _service.DeleteFileAttachmentRulesAsync(new List<int> { other.Id }, creds));
            Assert.True(await _service.DeleteEmailSenderRulesAsync(new List<int> { esr.Id }, creds));
            Assert.Empty(await _service.GetFileAttachmentRulesListAsync(creds));
            Assert.Empty(await _service.GetEmailSenderRulesAsync(creds));
        }
    }
}
