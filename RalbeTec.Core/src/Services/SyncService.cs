/*
 * Runs a two-way merge of the FTP hosts and recipients between the settings and the service. It
 * first pulls: server entries missing locally are added, and local entries that match take the
 * server id. It then pushes: local entries that have no server match are created on the service,
 * and each new id is stored. Hosts are pushed before recipients, so a host created in this run
 * already has its new id when its recipients name it as SenderAccountId. The settings are saved
 * only at the end, so an exception during a call leaves the changes unsaved.
 */
using RalbeTec.Core.DTO;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Model.Settings;
using RalbeTec.Core.Services.Interface;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RalbeTec.Core.Services {

    /// <summary>
    /// Keeps Config.Accounts and Config.Recipients in step with the FTP accounts stored on the
    /// service for the signed-in account. Hosts are matched by name, recipients by name and host
    /// name; a recipient is an FtpAccount whose SenderAccountId is its host's id.
    /// </summary>
    public class SyncService : ISyncService {
        private readonly IRalbeTecAccountService _ralbeTecAccountService;
        private readonly IConfigService _configService;

        public SyncService(IRalbeTecAccountService ralbeTecAccountService, IConfigService configService) {
            Logger.LogInfo("Ctor: SyncService");
            _ralbeTecAccountService = ralbeTecAccountService;
            _configService = configService;
        }

        public async Task SyncFtpAccounts() {
            Logger.LogInfo("SyncFtpAccounts");
            var config = _configService.GetConfig();
            // Throws when no account is signed in, because RalbeTecAccount is read without a
            // check.
            var creds = config.RalbeTecAccount.AccountCredentials;
            var remote = await _ralbeTecAccountService.GetFtpAccountsAsync(creds);
            var hosts = remote.Where(t => t.SenderAccountId == null).ToList();
            var recipients = remote.Where(t => t.SenderAccountId != null)
                .Select(t => new { Account = t, HostName = hosts.FirstOrDefault(h => h.Id == t.SenderAccountId)?.Title ?? "" }).ToList();

            foreach (var host in hosts) {
                // Names are compared with ==, so the match is exact and case matters, unlike the
                // email match in RalbeTecAccountService.
                var local = config.Accounts.FirstOrDefault(t => t.Name == host.Title);
                if (local == null)
                    config.Accounts.Add(host.ToFtp());
                else
                    local.Id = host.Id;
            }
            foreach (var recipient in recipients) {
                var local = config.Recipients.FirstOrDefault(t => t.Name == recipient.Account.Title && t.ReferencedHostName == recipient.HostName);
                if (local == null)
                    config.Recipients.Add(new FtpRecipient() { Id = recipient.Account.Id, Name = recipient.Account.Title, Email = recipient.Account.Email, Password = recipient.Account.Password, Host = recipient.Account.Server, ReferencedHostName = recipient.HostName });
                else
                    local.Id = recipient.Account.Id;
            }

            // The list is copied with ToList before the awaits, so the loop sees a fixed set.
            // Hosts pulled above already match by name, so they are not sent back.
            foreach (var ftp in config.Accounts.Where(t => !hosts.Any(h => h.Title == t.Name)).ToList()) {
                Logger.LogInfo("Sending FTP account: " + ftp.Name);
                var created = await _ralbeTecAccountService.CreateFtpAccountAsync(new FtpAccount() { Email = ftp.Email, Password = ftp.Password, Port = ftp.Port, Server = ftp.Server, Protocol = ftp.Protocol, Title = ftp.Name }, creds);
                // A null reply leaves the local Id unchanged and throws nothing.
                if (created != null)
                    ftp.Id = created.Id;
            }
            // Example: a local recipient "Bob" under host "Office" is sent only when the server
            // has no recipient "Bob" whose host title is "Office".
            foreach (var recipient in config.Recipients.Where(t => !recipients.Any(r => r.Account.Title == t.Name && r.HostName == t.ReferencedHostName)).ToList()) {
                // A recipient is sent with its host's connection details, so its host must be known.
                var host = config.Accounts.FirstOrDefault(t => t.Name == recipient.ReferencedHostName);
                // Recipients whose host is missing locally are skipped without logging and are
                // tried again on the next sync.
                if (host == null)
                    continue;
                Logger.LogInfo("Sending FTP recipient: " + recipient.Name);
                var created = await _ralbeTecAccountService.CreateFtpAccountAsync(new FtpAccount() { Email = recipient.Email, Password = recipient.Password, Port = host.Port, Server = host.Server, Protocol = host.Protocol, Title = recipient.Name, SenderAccountId = host.Id }, creds);
                if (created != null)
                    recipient.Id = created.Id;
            }

            _configService.SaveConfig();
        }

        public async Task DeleteAllFtpAccounts() {
            Logger.LogInfo("DeleteAllFtpAccounts");
            var creds = _configService.GetConfig().RalbeTecAccount.AccountCredentials;
            // A false reply is only logged; the local Accounts and Recipients stay as they are.
            if (!await _ralbeTecAccountService.DeleteAllFtpAccountsAsync(creds, CancellationToken.None))
                Logger.LogInfo("FTP accounts not deleted from the service");
        }
    }
}
