/*
 * Builds a password-protected zip from two loose files and one folder, then reopens it with
 * DotNetZip. It checks that files sit at the root, that the folder's files keep the folder name as
 * a prefix, and that entries cannot be read without the password or with a wrong one.
 */
using Ionic.Zip;
using RalbeTec.Core.DTO;
using RalbeTec.Core.Services;
using System.IO;
using Xunit;

namespace RalbeTec.Core.Tests
{
    public class ZipTests
    {
        [Fact]
        public void CreateZip_WithPassword_FolderKeepsItsNameAndEntriesOpenOnlyWithThePassword()
        {
            string dir = TestEnvironment.NewFolder();
            File.WriteAllText(Path.Combine(dir, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(dir, "b.txt"), "beta");
            Directory.CreateDirectory(Path.Combine(dir, "Photos"));
            File.WriteAllText(Path.Combine(dir, "Photos", "c.txt"), "gamma");
            string zipPath = Path.Combine(dir, "out.zip");

            // Only the Photos entry is flagged IsDirectory, so its contents are added under its
            // own name; CreateZip returns true on success.
            Assert.True(new ZipClientService().CreateZip(new[]
            {
                new ZipMetadata { Path = Path.Combine(dir, "a.txt") },
                new ZipMetadata { Path = Path.Combine(dir, "b.txt") },
                new ZipMetadata { Path = Path.Combine(dir, "Photos"), IsDirectory = true }
            }, zipPath, "s3cret"));

            using (var zip = ZipFile.Read(zipPath))
            {
                Assert.Contains("a.txt", zip.EntryFileNames);
                Assert.Contains("b.txt", zip.EntryFileNames);
                // Entry names use forward slashes, as in "Photos/c.txt".
                Assert.Contains("Photos/c.txt", zip.EntryFileNames);
                // Reading an entry with no password throws, which shows the entry is encrypted.
                Assert.Throws<BadPasswordException>(() => zip["Photos/c.txt"].Extract(new MemoryStream()));
                Assert.Throws<BadPasswordException>(() => zip["a.txt"].ExtractWithPassword(new MemoryStream(), "wrong"));
                var output = new MemoryStream();
                // With the right password, the entry's bytes decode back to the text written
                // earlier.
                zip["Photos/c.txt"].ExtractWithPassword(output, "s3cret");
                Assert.Equal("gamma", System.Text.Encoding.UTF8.GetString(output.ToArray()));
            }
        }
    }
}
