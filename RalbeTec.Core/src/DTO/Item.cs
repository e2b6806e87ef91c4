using System;
using System.Collections.Generic;

namespace RalbeTec.Core.DTO
{
    /// <summary>
    /// A file or folder on a server; lists hold CloudFolder and CloudFile only.
    /// </summary>
    public class Item
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// FTP: the remote path. Service: the download URL.
        /// </summary>
        public string Path { get; set; }
        public DateTime Modified { get; set; }
        public long Size { get; set; }
    }

    public class CloudFile : Item
    {
        public string SharePath { get; set; }
        public string Hash { get; set; }
    }

    public class CloudFolder : Item
    {
        public List<Item> Files { get; set; } = new List<Item>();
    }
}
