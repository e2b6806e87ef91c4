/*
 * Contract for importing a CSV file, given a Config, into an ImportInfo of T.
 */
using RalbeTec.Core.DTO;
using RalbeTec.Core.Model;

namespace RalbeTec.Core.Helpers.Factory
{
    public interface  ICsvImporter<T>
    {
        ImportInfo<T> ImportFromCsv(string filePath, Config config);
    }
}
