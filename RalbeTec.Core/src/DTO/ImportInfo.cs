using System.Collections.Generic;

namespace RalbeTec.Core.DTO
{
    /// <summary>
    /// Result of a CSV import; rejected lines are written to ErrorFilePath.
    /// </summary>
    public class ImportInfo<T>
    {
        public List<T> Rules { get; set; }
        public bool HasErrors { get; set; }
        public string ErrorFilePath { get; set; }
    }
}
