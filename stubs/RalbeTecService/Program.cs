// Stand-in for the file-sharing web service that RalbeTec.Core's RalbeTecClient and
// RalbeTecAccountService talk to (the real service cannot be had here). A small ASP.NET Core server
// on 127.0.0.1 that keeps everything in memory and answers only the calls the client makes:
// sign-in with the accounts it is started with (tokens in the oauth-token/oauth-secret headers),
// linked accounts, uploads stored and served back at their download and share addresses (with the
// last download time), usage counted against quota, links with ids, hashes and expiry, a folder
// tree, FTP accounts, file-attachment and email-sender rules, and the app-update information.
// Errors are {"body":{"message":...}} with 400, 401 or 404.
//   dotnet run --project stubs/RalbeTecService -- --urls http://127.0.0.1:5080
//     --Accounts:0:Email=me@example.com --Accounts:0:Password=secret --Accounts:0:Quota=104857600
//     --App:Version=2.1.0 --App:Link=http://127.0.0.1:5080/setup.msi
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc;

namespace RalbeTecService
{
    public record LoginBody(string Email, string Password);
    public record NewFile(string Name, long Size);
    public record TransferBody(List<NewFile> Files, DateTime? Expiry, string ZipPassword);
    public record IdsBody(List<int> Ids, DateTime? Expiry);
    public record SendDetails(int Id, string SenderEmail, DateTime EmailSent, List<string> Emails, string Subject);
    public record NameBody(string Name);

    public static class Program
    {
        public static void Main(string[] args) => Build(args).Run();

        /// <summary>
        /// Builds the server from command-line/config keys: urls (default http://127.0.0.1:5080),
        /// Accounts:n:Email, :Password, :Quota (bytes), :FirstName, :LastName, :Subscription, and
        /// App:Version, App:Link.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = null);

            var store = new Store { AppVersion = builder.Configuration["App:Version"], AppLink = builder.Configuration["App:Link"] };
            foreach (var c in builder.Configuration.GetSection("Accounts").GetChildren())
            {
                store.Accounts.Add(new Account
                {
                    Id = store.NextId(), Email = c["Email"], Password = c["Password"], Quota = long.Parse(c["Quota"] ?? "1073741824"),
                    FirstName = c["FirstName"], LastName = c["LastName"], Subscription = c["Subscription"] ?? "Free"
                });
            }

            var app = builder.Build();

            app.MapPost("/api/login", (LoginBody b) =>
            {
                lock (store)
                {
                    var account = store.SignIn(b.Email, b.Password);
                    return account == null ? Error(401, new { email = "Invalid email or password" }) : Results.Ok(Info(store, account));
                }
            });

            app.MapGet("/api/app", () => store.AppVersion == null ? Error(404, "No update information")
                : Results.Ok(new { Version = store.AppVersion, Link = store.AppLink }));

            // Upload and download addresses are handed out by the API; their keys authorise them.
            app.MapPut("/upload/{key}", async (string key, HttpRequest r) =>
            {
                using var ms = new MemoryStream();
                await r.Body.CopyToAsync(ms);
                lock (store)
                {
                    var file = store.Files.FirstOrDefault(t => t.UploadKey == key);
                    if (file == null)
                        return Error(404, "Unknown upload");
                    var account = store.Find(file.AccountId);
                    long added = ms.Length - (file.Data?.Length ?? 0);
                    if (account.Usage + added > account.Quota)
                        return Error(400, "Quota exceeded");
                    account.Usage += added;
                    file.Data = ms.ToArray();
                    file.Modified = DateTime.Now;
                    return Results.Ok(true);
                }
            });

            app.MapGet("/download/{key}/{*name}", (string key) =>
            {
                lock (store)
                {
                    var file = store.Files.FirstOrDefault(t => t.DownloadKey == key && t.Data != null);
                    return file == null ? Error(404, "File not found") : Results.File(file.Data, "application/octet-stream", file.Name);
                }
            });

            app.MapGet("/s/{hash}", (string hash) =>
            {
                lock (store)
                {
                    var file = store.Files.FirstOrDefault(t => t.Hash == hash && t.Data != null);
                    if (file == null)
                        return Error(404, "Link not found");
                    if (file.Expiry?.Date < DateTime.Now.Date)
                        return Error(404, "Link expired");
                    file.LastDownloaded = DateTime.Now;
                    return Results.File(file.Data, "application/octet-stream", file.Name);
                }
            });

            var api = app.MapGroup("/api").AddEndpointFilter(async (ctx, next) =>
            {
                var headers = ctx.HttpContext.Request.Headers;
                Account account;
                lock (store)
                    account = store.Authenticate(headers["oauth-token"], headers["oauth-secret"]);
                if (account == null)
                    return Error(401, "Missing or expired token. Please sign in again.");
                ctx.HttpContext.Items["account"] = account;
                return await next(ctx);
            });

            // Accounts
            api.MapPost("/logout", (HttpContext c) =>
            {
                lock (store)
                    store.Sessions.Remove(c.Request.Headers["oauth-token"]);
                return Results.Ok(true);
            });

            api.MapGet("/accounts", (HttpContext c) =>
            {
                lock (store)
                    return Results.Ok(Acc(c).Linked.Select(id => Info(store, store.Find(id))).ToList());
            });

            api.MapPost("/accounts", (HttpContext c, LoginBody b) =>
            {
                lock (store)
                {
                    var account = Acc(c);
                    var other = store.SignIn(b.Email, b.Password);
                    if (other == null)
                        return Error(400, "Invalid email or password");
                    if (other == account || account.Linked.Contains(other.Id))
                        return Error(400, "The account is already linked: " + other.Email);
                    account.Linked.Add(other.Id);
                    return Results.Ok(Info(store, other));
                }
            });

            api.MapDelete("/accounts/{id:int}", (HttpContext c, int id) =>
            {
                lock (store)
                    return Acc(c).Linked.Remove(id) ? Results.Ok(true) : Error(404, "Account not linked: " + id);
            });

            // Uploads: one transfer per upload, its files in Outlook/<date>
            api.MapPost("/transfers", (HttpContext c, TransferBody b) =>
            {
                lock (store)
                {
                    var account = Acc(c);
                    if (account.Usage + b.Files.Sum(t => t.Size) > account.Quota)
                        return Error(400, "Quota exceeded");
                    var now = DateTime.Now;
                    int transferId = store.NextId();
                    var folder = store.GetFolder(account.Id, store.GetFolder(account.Id, null, "Outlook").Id, now.ToString("yyyy-MM-dd"));
                    var files = b.Files.Select(t => new StoredFile
                    {
                        Id = store.NextId(), AccountId = account.Id, FolderId = folder.Id, TransferId = transferId, Name = t.Name,
                        UploadKey = Store.Key(), DownloadKey = Store.Key(), Hash = Store.Key(), Created = now, Modified = now,
                        Expiry = b.Expiry, ZipPassword = b.ZipPassword
                    }).ToList();
                    store.Files.AddRange(files);
                    return Results.Ok(files.Select(t => new { Link = Link(t, c.Request), UploadUrl = $"{Base(c.Request)}/upload/{t.UploadKey}" }).ToList());
                }
            });

            // Links
            api.MapGet("/links", (HttpContext c) =>
            {
                lock (store)
                {
                    var account = Acc(c);
                    string ids = c.Request.Query["ids"];
                    var links = ids == null ? store.Files.Where(t => t.AccountId == account.Id && t.Hash != null && t.Data != null).ToList()
                        : store.Owned(account, ids.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse), true);
                    return links == null ? Error(404, "Link not found") : Results.Ok(links.Select(t => Link(t, c.Request)).ToList());
                }
            });

            api.MapPut("/links", (HttpContext c, List<SendDetails> b) =>
            {
                lock (store)
                {
                    var links = store.Owned(Acc(c), b.Select(t => t.Id), true);
                    if (links == null)
                        return Error(404, "Link not found");
                    foreach (var (link, d) in links.Zip(b))
                    {
                        link.SenderEmail = d.SenderEmail;
                        link.EmailSent = d.EmailSent;
                        link.Emails = d.Emails ?? new List<string>();
                        link.Subject = d.Subject;
                    }
                    return Results.Ok(true);
                }
            });

            // Sets the expiry of the links the caller holds among the ids and passes over the others (an FTP link's id is 0).
            api.MapPut("/links/expiry", (HttpContext c, IdsBody b) =>
            {
                lock (store)
                {
                    var account = Acc(c);
                    store.Files.Where(t => b.Ids.Contains(t.Id) && t.AccountId == account.Id && t.Data != null).ToList().ForEach(t => t.Expiry = b.Expiry);
                    return Results.Ok(true);
                }
            });
            api.MapPost("/links/change", (HttpContext c, IdsBody b) => Links(store, c, b, t => { t.Hash = Store.Key(); t.LastUpdated = DateTime.Now; }, true));
            api.MapPost("/links/share", (HttpContext c, IdsBody b) => Links(store, c, b, t => { t.Hash ??= Store.Key(); t.Expiry = b.Expiry; }, true, false));
            api.MapDelete("/links", (HttpContext c, [FromBody] IdsBody b) => Links(store, c, b, t => t.Hash = null, false));

            api.MapGet("/links/{id:int}/downloaded", (HttpContext c, int id) =>
            {
                lock (store)
                {
                    var link = store.Owned(Acc(c), new[] { id }, true)?[0];
                    return link == null ? Error(404, "Link not found") : Results.Text(link.LastDownloaded == null ? "null" : $"\"{link.LastDownloaded:O}\"", "application/json");
                }
            });

            // Files and folders
            api.MapGet("/files", (HttpContext c) =>
            {
                lock (store)
                    return Results.Ok(Tree(store, Acc(c), null, "", c.Request));
            });

            api.MapPut("/files/{id:int}", (HttpContext c, int id, NameBody b) =>
            {
                lock (store)
                {
                    var file = store.Owned(Acc(c), new[] { id })?[0];
                    if (file == null)
                        return Error(404, "File not found");
                    if (string.IsNullOrWhiteSpace(b.Name))
                        return Error(400, "A file name is required");
                    file.Name = b.Name;
                    file.Modified = DateTime.Now;
                    return Results.Ok(FileInfo(file, c.Request));
                }
            });

            api.MapDelete("/files", (HttpContext c, [FromBody] IdsBody b) =>
            {
                lock (store)
                {
                    var files = store.Owned(Acc(c), b.Ids);
                    if (files == null)
                        return Error(404, "File not found");
                    files.ForEach(store.Remove);
                    return Results.Ok(true);
                }
            });

            api.MapDelete("/files/all", (HttpContext c) =>
            {
                lock (store)
                {
                    var account = Acc(c);
                    store.Files.Where(t => t.AccountId == account.Id).ToList().ForEach(store.Remove);
                    store.Folders.RemoveAll(t => t.AccountId == account.Id);
                    return Results.Ok(true);
                }
            });

            // FTP accounts; deleting a host also deletes its recipients
            api.MapGet("/ftp", (HttpContext c) =>
            {
                lock (store)
                    return Results.Ok(Acc(c).Ftp.ToList());
            });

            api.MapPost("/ftp", (HttpContext c, FtpAccount b) =>
            {
                lock (store)
                {
                    b.Id = store.NextId();
                    Acc(c).Ftp.Add(b);
                    return Results.Ok(b);
                }
            });

            api.MapPut("/ftp/{id:int}", (HttpContext c, int id, FtpAccount b) =>
            {
                lock (store)
                {
                    var list = Acc(c).Ftp;
                    int index = list.FindIndex(t => t.Id == id);
                    if (index < 0)
                        return Error(404, "FTP account not found: " + id);
                    b.Id = id;
                    list[index] = b;
                    return Results.Ok(b);
                }
            });

            api.MapDelete("/ftp/{id:int}", (HttpContext c, int id) =>
            {
                lock (store)
                    return Acc(c).Ftp.RemoveAll(t => t.Id == id || t.SenderAccountId == id) > 0 ? Results.Ok(true) : Error(404, "FTP account not found: " + id);
            });

            api.MapDelete("/ftp", (HttpContext c) =>
            {
                lock (store)
                    Acc(c).Ftp.Clear();
                return Results.Ok(true);
            });

            // Rules: "files" (file-attachment rules) and "senders" (email-sender rules), stored as sent
            api.MapGet("/rules/{kind}", (HttpContext c, string kind) => Rules(store, c, kind, rules => Results.Ok(rules)));

            api.MapPost("/rules/{kind}", (HttpContext c, string kind, JsonObject b) => Rules(store, c, kind, rules =>
            {
                b["id"] = store.NextId();
                b["createdAt"] = DateTime.Now;
                rules.Add(b);
                return Results.Ok(b);
            }));

            api.MapPut("/rules/{kind}/{id:int}", (HttpContext c, string kind, int id, JsonObject b) => Rules(store, c, kind, rules =>
            {
                int index = rules.FindIndex(t => (int)t["id"] == id);
                if (index < 0)
                    return Error(404, "Rule not found: " + id);
                b["id"] = id;
                b["createdAt"] = rules[index]["createdAt"]?.DeepClone();
                rules[index] = b;
                return Results.Ok(b);
            }));

            api.MapDelete("/rules/{kind}/{id:int}", (HttpContext c, string kind, int id) => Rules(store, c, kind, rules =>
                rules.RemoveAll(t => (int)t["id"] == id) > 0 ? Results.Ok(true) : Error(404, "Rule not found: " + id)));

            api.MapDelete("/rules/{kind}", (HttpContext c, string kind, [FromBody] IdsBody b) => Rules(store, c, kind, rules =>
            {
                var missing = b.Ids.Where(id => !rules.Any(t => (int)t["id"] == id)).ToList();
                if (missing.Count > 0)
                    return Error(404, "Rule not found: " + string.Join(",", missing));
                rules.RemoveAll(t => b.Ids.Contains((int)t["id"]));
                return Results.Ok(true);
            }));

            return app;
        }

        private static IResult Error(int status, object message) => Results.Json(new { body = new { message } }, statusCode: status);

        private static Account Acc(HttpContext c) => (Account)c.Items["account"];

        private static string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}";

        private static object Info(Store store, Account a)
        {
            var (token, secret) = store.NewSession(a);
            return new
            {
                OAuthToken = token, OAuthSecret = secret, AccountId = a.Id, a.Email, a.Quota, a.Usage,
                User = new { a.FirstName, a.LastName, a.Email, a.Subscription }
            };
        }

        private static object Link(StoredFile f, HttpRequest r) => new
        {
            f.Id, f.TransferId, f.Name, Path = $"{Base(r)}/s/{f.Hash}", f.Hash, f.Created, f.Expiry, f.ZipPassword,
            f.SenderEmail, f.EmailSent, f.Emails, f.Subject, f.LastUpdated, f.LastDownloaded
        };

        private static object FileInfo(StoredFile f, HttpRequest r) => new
        {
            f.Id, f.Name, Path = $"{Base(r)}/download/{f.DownloadKey}/{Uri.EscapeDataString(f.Name)}",
            SharePath = f.Hash == null ? null : $"{Base(r)}/s/{f.Hash}", f.Hash, f.Modified, Size = f.Data.LongLength
        };

        private static List<object> Tree(Store store, Account a, int? parentId, string path, HttpRequest r) =>
            store.Folders.Where(t => t.AccountId == a.Id && t.ParentId == parentId).Select(t => (object)new
            {
                t.Id, t.Name, Path = path + "/" + t.Name, t.Modified,
                Folders = Tree(store, a, t.Id, path + "/" + t.Name, r),
                Files = store.Files.Where(f => f.FolderId == t.Id && f.Data != null).Select(f => FileInfo(f, r)).ToList()
            }).ToList();

        /// <summary>
        /// Applies change to the caller's links (or, with linksOnly false, uploaded files) with the
        /// given ids; returns them as links when asked, else true.
        /// </summary>
        private static IResult Links(Store store, HttpContext c, IdsBody b, Action<StoredFile> change, bool returnLinks, bool linksOnly = true)
        {
            lock (store)
            {
                var links = store.Owned(Acc(c), b.Ids, linksOnly);
                if (links == null)
                    return Error(404, "Link not found");
                links.ForEach(change);
                return returnLinks ? Results.Ok(links.Select(t => Link(t, c.Request)).ToList()) : Results.Ok(true);
            }
        }

        private static IResult Rules(Store store, HttpContext c, string kind, Func<List<JsonObject>, IResult> action)
        {
            lock (store)
                return Acc(c).Rules.TryGetValue(kind, out var rules) ? action(rules) : Error(404, "Unknown rule kind: " + kind);
        }
    }
}
