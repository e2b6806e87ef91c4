namespace RalbeTec.Core.DTO
{
    /// <summary>
    /// The latest add-in release: a version that parses as System.Version and the installer link.
    /// </summary>
    public class AppInfo
    {
        public string Version { get; set; }
        public string Link { get; set; }

        public override string ToString()
        {
            return $"Version: {Version}, Link: {Link}";
        }
    }
}
