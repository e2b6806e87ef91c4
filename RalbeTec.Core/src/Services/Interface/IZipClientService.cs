/*
 * Same shape as ZipClient.CreateZip: entries, output path, optional password and a bool result.
 */
using RalbeTec.Core.DTO;
using RalbeTec.Core.Model;
using System.Collections.Generic;

namespace RalbeTec.Core.Services.Interface
{
    public interface IZipClientService
    {
        bool CreateZip(IEnumerable<ZipMetadata> files, string zipFileName, string password = null);
    }
}
