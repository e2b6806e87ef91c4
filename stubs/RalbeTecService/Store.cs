// Stand-in for the file-sharing web service's storage (see Program.cs): accounts, sign-in
// sessions, folders, uploaded files with their links, FTP accounts and rules, kept in memory.
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace RalbeTecService
{
    /// <summary>
    /// Keeps accounts, sign-in sessions, folders and stored files in plain in-memory lists, and one
    /// counter gives ids to every kind of record. Sign-in ignores the case of the email but matches
    /// the password exactly. A session is a pair of random 32-character hex keys, and a request
    /// authenticates only when both keys match. Owned returns null unless every requested id
    /// resolves to a file of that account.
    /// </summary>
    public class Account
    {
        public int Id;
        public string Email, Password, FirstName, LastName, Subscription;
        public long Quota, Usage;
        public List<int> Linked = new();
        public List<FtpAccount> Ftp = new();
        public Dictionary<string, List<JsonObject>> Rules = new() { ["files"] = new(), ["senders"] = new() };
    }

    public class FtpAccount
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public int Port { get; set; }
        public string Server { get; set; }
        public string Protocol { get; set; }
        public int? SenderAccountId { get; set; }
    }

    public class Folder
    {
        public int Id, AccountId;
        public int? ParentId;
        public string Name;
        public DateTime Modified;
    }

    /// <summary>
    /// An uploaded file and its link: the link is shared while Hash is set.
    /// </summary>
    public class StoredFile
    {
        public int Id, AccountId, FolderId, TransferId;
        public string Name, UploadKey, DownloadKey, Hash, ZipPassword, SenderEmail, Subject;
        public byte[] Data;
        public DateTime Created, Modified, EmailSent;
        public DateTime? Expiry, LastUpdated, LastDownloaded;
        public List<string> Emails = new();
    }

    /// <summary>
    /// Not thread-safe: callers lock the store.
    /// </summary>
    public class Store
    {
        private int _nextId;
        public readonly List<Account> Accounts = new();
        public readonly Dictionary<string, (int AccountId, string Secret)> Sessions = new();
        public readonly List<Folder> Folders = new();
        public readonly List<StoredFile> Files = new();
        public string AppVersion, AppLink;

        public int NextId() => ++_nextId;

        public static string Key() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

        public Account Find(int id) => Accounts.FirstOrDefault(t => t.Id == id);

        public Account SignIn(string email, string password) =>
            Accounts.FirstOrDefault(t => string.Equals(t.Email, email, StringComparison.OrdinalIgnoreCase) && t.Password == password);

        public (string Token, string Secret) NewSession(Account account)
        {
            var session = (Key(), Key());
            Sessions[session.Item1] = (account.Id, session.Item2);
            return session;
        }

        public Account Authenticate(string token, string secret) =>
            token != null && Sessions.TryGetValue(token, out var s) && s.Secret == secret ? Find(s.AccountId) : null;

        public Folder GetFolder(int accountId, int? parentId, string name)
        {
            var folder = Folders.FirstOrDefault(t => t.AccountId == accountId && t.ParentId == parentId && t.Name == name);
            if (folder == null)
                Folders.Add(folder = new Folder { Id = NextId(), AccountId = accountId, ParentId = parentId, Name = name });
            folder.Modified = DateTime.Now;
            return folder;
        }

        /// <summary>
        /// The account's uploaded files with the given ids, or null when one is unknown.
        /// </summary>
        public List<StoredFile> Owned(Account account, IEnumerable<int> ids, bool linksOnly = false)
        {
            var files = ids.Select(id => Files.FirstOrDefault(t => t.Id == id && t.AccountId == account.Id && t.Data != null && (!linksOnly || t.Hash != null))).ToList();
            return files.Contains(null) ? null : files;
        }

        public void Remove(StoredFile file)
        {
            Files.Remove(file);
            Find(file.AccountId).Usage -= file.Data?.Length ?? 0;
        }
    }
}
