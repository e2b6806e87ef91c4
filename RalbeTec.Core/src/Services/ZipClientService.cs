/*
 * Passes zip requests to one ZipClient that the service creates and keeps for its whole life, and
 * returns its success flag.
 */
using RalbeTec.Core.BL;
using RalbeTec.Core.DTO;
using RalbeTec.Core.Services.Interface;
using System.Collections.Generic;

namespace RalbeTec.Core.Services {
    public class ZipClientService : IZipClientService {
        private readonly ZipClient _client = new ZipClient();

        public bool CreateZip(IEnumerable<ZipMetadata> files, string zipFileName, string password = null) {
            return _client.CreateZip(files, zipFileName, password);
        }
    }
}
