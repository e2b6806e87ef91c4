using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace RalbeTec.Core.Tests
{
    /// <summary>
    /// Runs when the test assembly loads, before anything asks for the application-data folder:
    /// settings and logs go to a fresh temporary folder.
    /// </summary>
    internal static class TestEnvironment
    {
        public static readonly string AppData = Path.Combine(Path.GetTempPath(), "ralbetec-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void Init()
        {
            Directory.CreateDirectory(AppData);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
            // Utils joins with backslashes, so on Linux its files sit beside AppData, not in it.
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                log4net.LogManager.Shutdown();
                foreach (var entry in Directory.GetFileSystemEntries(Path.GetTempPath(), Path.GetFileName(AppData) + "*"))
                {
                    try
                    {
                        if (Directory.Exists(entry)) Directory.Delete(entry, true); else File.Delete(entry);
                    }
                    catch (IOException)
                    {
                    }
                }
            };
        }

        public static string NewFolder()
        {
            string path = Path.Combine(AppData, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
