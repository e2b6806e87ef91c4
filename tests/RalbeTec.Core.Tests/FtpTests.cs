/*
 * Runs FtpClientService against a real FTP server from the FubarDev library, hosted inside the
 * test process. FtpServerFixture starts that server once for the test class on a free loopback
 * port, backs it with a temporary folder, and checks logins itself as the IMembershipProvider. The
 * tests drive the client, then check its effects by reading the server's folder directly through
 * LocalPath. LocalFiles writes each file with its own name as content, so sizes and downloaded
 * text are known in advance.
 */
using FubarDev.FtpServer;
using FubarDev.FtpServer.AccountManagement;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.DependencyInjection;
using RalbeTec.Core.DTO;
using RalbeTec.Core.Model;
using RalbeTec.Core.Model.Settings;
using RalbeTec.Core.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace RalbeTec.Core.Tests
{
    /// <summary>
    /// A real FTP server on 127.0.0.1 serving a temporary folder to user "user" / "pass".
    /// </summary>
    public class FtpServerFixture : IAsyncLifetime, IMembershipProvider
    {
        /// <summary>
        /// The server's file system root: every remote path the client uses maps to a path under
        /// this folder.
        /// </summary>
        public string Root { get; } = TestEnvironment.NewFolder();
        /// <summary>
        /// Chosen once, before InitializeAsync starts the server, so that Account and the server
        /// options agree on the port.
        /// </summary>
        public int Port { get; } = FreePort();
        /// <summary>
        /// Kept so that DisposeAsync stops the same host and disposes the provider that built it.
        /// </summary>
        private ServiceProvider _services;

        /// <summary>
        /// Only the password varies: the default "pass" is accepted by ValidateUserAsync, and any
        /// other value is refused.
        /// </summary>
        public Ftp Account(string password = "pass") => new Ftp { Name = "Local", Server = "127.0.0.1", Port = Port, Email = "user", Password = password };

        /// <summary>
        /// The leading slash is trimmed because Path.Combine would otherwise treat "/a/b.txt" as
        /// rooted and drop Root.
        /// </summary>
        public string LocalPath(string remotePath) => Path.Combine(Root, remotePath.TrimStart('/'));

        /// <summary>
        /// xUnit calls this before the first test of the class. All registrations must come before
        /// BuildServiceProvider.
        /// </summary>
        public async Task InitializeAsync()
        {
            var services = new ServiceCollection();
            services.AddLogging();
            services.Configure<DotNetFileSystemOptions>(o => o.RootPath = Root);
            services.Configure<FtpServerOptions>(o => { o.ServerAddress = "127.0.0.1"; o.Port = Port; });
            services.AddFtpServer(builder => builder.UseDotNetFileSystem());
            // Registering the fixture itself makes the server send every login to
            // ValidateUserAsync.
            services.AddSingleton<IMembershipProvider>(this);
            _services = services.BuildServiceProvider();
            await _services.GetRequiredService<IFtpServerHost>().StartAsync(CancellationToken.None);
        }

        public async Task DisposeAsync()
        {
            await _services.GetRequiredService<IFtpServerHost>().StopAsync(CancellationToken.None);
            await _services.DisposeAsync();
        }

        /// <summary>
        /// Only user/pass is authenticated. Giving the ClaimsIdentity the authentication type "ftp"
        /// makes it an authenticated identity carrying the user name as its Name claim.
        /// </summary>
        public Task<MemberValidationResult> ValidateUserAsync(string username, string password)
        {
            return Task.FromResult(username == "user" && password == "pass"
                ? new MemberValidationResult(MemberValidationStatus.AuthenticatedUser, new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, username) }, "ftp")))
                : new MemberValidationResult(MemberValidationStatus.InvalidLogin));
        }

        /// <summary>
        /// Binding to port 0 lets the operating system pick a free port. The listener is stopped
        /// again so that the FTP server can bind that port.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// The class fixture shares one server across these tests, which xUnit runs one after another
    /// within the class.
    /// </summary>
    public class FtpTests : IClassFixture<FtpServerFixture>
    {
        private readonly FtpServerFixture _server;

        public FtpTests(FtpServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task Connect_RightPasswordConnects_WrongPasswordIsRefused()
        {
            // A separate service instance handles the wrong password, so the open connection of
            // the first instance cannot make that attempt succeed.
            var service = new FtpClientService();
            Assert.True(await service.ConnectAsync(_server.Account()));
            Assert.True(service.IsConneted());
            Assert.False(await new FtpClientService().ConnectAsync(_server.Account("wrong")));
        }

        [Fact]
        public async Task Upload_PutsFilesInDateAndUploadFoldersAndReturnsOneLinkPerFile()
        {
            var ftp = _server.Account();
            // The recipient names the host by its Name, and the test expects it back unchanged on
            // every link.
            var recipient = new FtpRecipient { Name = "Guest", Email = "guest", Password = "gpw", ReferencedHostName = ftp.Name };
            var files = LocalFiles("report.txt", "photos.zip");
            var progress = new List<double>();
            files[0].PropertyChanged += (s, e) => { if (e.PropertyName == nameof(UploadMetadata.UploadProgress)) progress.Add(files[0].UploadProgress); };
            var expiry = DateTime.Today.AddDays(3);
            var service = new FtpClientService();
            await service.ConnectAsync(ftp);

            var links = await service.UploadFilesAsync(files, ftp, "zip-pw", expiry, recipient);

            Assert.Equal(2, links.Count);
            // The directory is taken from the first link, and backslashes are turned into slashes
            // because GetDirectoryName can return Windows separators.
            string uploadDir = Path.GetDirectoryName(links[0].Path).Replace('\\', '/');
            // The expected layout is a folder named after today in yyyyMMdd form, then one upload
            // folder named by 32 hex characters.
            Assert.Matches($"^/{DateTime.Now:yyyyMMdd}/[0-9a-f]{{32}}$", uploadDir);
            foreach (var (file, link) in files.Zip(links))
            {
                // Both files must share that one upload folder, and each link keeps the local path
                // it came from.
                Assert.Equal((file.Name, HostType.FTP, $"{uploadDir}/{file.Name}", file.Path), (link.Name, link.Host, link.Path, link.FilePath));
                Assert.Equal((expiry, ftp, recipient), (link.Expiry, (Ftp)link.Account, link.Recipient));
                Assert.Equal((true, false, 100d), (file.IsUploadCompleted, file.IsUploading, file.UploadProgress));
                // The uploaded bytes are compared by reading the server's own copy of the file
                // from disk.
                Assert.Equal(File.ReadAllText(file.Path), File.ReadAllText(_server.LocalPath(link.Path)));
            }
            // The zip password is expected only on the link for photos.zip, not on the one for
            // report.txt.
            Assert.Null(links[0].ZipPassword);
            Assert.Equal("zip-pw", links[1].ZipPassword);
            Assert.Contains(progress, p => p > 0);
        }

        [Fact]
        public async Task ServerFiles_ListRenameMoveDownloadDeleteAndDeleteAll()
        {
            var service = new FtpClientService();
            await service.ConnectAsync(_server.Account());
            // The upload passes no password, expiry or recipient, and the server's root can still
            // hold folders left by the other tests.
            var links = await service.UploadFilesAsync(LocalFiles("a.txt", "b.txt"), _server.Account());
            string dir = Path.GetDirectoryName(links[0].Path).Replace('\\', '/');

            // The date folder is picked as the one whose path is a prefix of the upload folder,
            // because Single with a predicate tolerates other entries in the root.
            var dateFolder = Assert.IsType<CloudFolder>(Assert.Single(await service.GetServerFilesAndFoldersAsync("/"), t => dir.StartsWith(t.Path + "/")));
            // A CloudFolder's Files holds subfolders as well as files, so the upload folder is
            // found by its path.
            var uploadFolder = Assert.IsType<CloudFolder>(Assert.Single(dateFolder.Files, t => t.Path == dir));
            Assert.Equal(new[] { "a.txt", "b.txt" }, uploadFolder.Files.Cast<CloudFile>().Select(t => t.Name).OrderBy(t => t));
            // The size is 5 because the content of a.txt is its own name, "a.txt".
            Assert.Equal(5, uploadFolder.Files.Single(t => t.Name == "a.txt").Size);

            await service.RenameFilesAsync(dir + "/a.txt", dir + "/c.txt");
            Assert.True(File.Exists(_server.LocalPath(dir + "/c.txt")));

            // The new directory is a sibling of the upload folder in the same date folder, named
            // by a fresh Guid in its 32-character N form.
            string newDir = Path.GetDirectoryName(dir).Replace('\\', '/') + "/" + Guid.NewGuid().ToString("N");
            // Although the file paths are passed, the whole folder moves: the old directory is
            // gone, and b.txt is later downloaded from the new one.
            await service.MoveDirectoryAsync(dir + "/c.txt", newDir + "/c.txt", dir, newDir);
            Assert.False(Directory.Exists(_server.LocalPath(dir)));

            string download = TestEnvironment.NewFolder();
            await service.DownloadFilesAsync(download, new List<Item> { new CloudFile { Path = newDir + "/c.txt" }, new CloudFile { Path = newDir + "/b.txt" } });
            // c.txt still holds "a.txt", because it is the renamed a.txt.
            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(download, "c.txt")));
            Assert.Equal("b.txt", File.ReadAllText(Path.Combine(download, "b.txt")));

            Assert.True(await service.DeleteFileAsync(newDir + "/b.txt"));
            // Only c.txt is left, which shows that DeleteFileAsync removed just the one path.
            Assert.Equal(new[] { "c.txt" }, Directory.GetFiles(_server.LocalPath(newDir)).Select(Path.GetFileName));

            // DeleteAllAsync clears the whole server root, including anything other tests left
            // there.
            await service.DeleteAllAsync();
            Assert.Empty(Directory.GetFileSystemEntries(_server.Root));
        }

        /// <summary>
        /// Local files whose content is their own name.
        /// </summary>
        private static List<UploadMetadata> LocalFiles(params string[] names)
        {
            string dir = TestEnvironment.NewFolder();
            return names.Select(name =>
            {
                string path = Path.Combine(dir, name);
                File.WriteAllText(path, name);
                return new UploadMetadata { Path = path, Name = name, Size = name.Length };
            }).ToList();
        }
    }
}
