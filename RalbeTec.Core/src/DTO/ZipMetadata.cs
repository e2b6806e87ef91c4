/*
 * Plain holder pairing a path with whether it names a directory.
 */
namespace RalbeTec.Core.DTO
{
    public class ZipMetadata
    {
        public string Path { get; set; }
        public bool IsDirectory { get; set; }
    }
}
