using RalbeTec.Core.BL;
using RalbeTec.Core.Model;
using RalbeTec.Core.Services.Interface;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace RalbeTec.Core.Services {
    /// <summary>
    /// Forwards calls to a GoogleDriveClient that Authenticate creates, so Authenticate must run
    /// before CreateDirectory or UploadFiles. Calling it again replaces the client. IsConneted
    /// stays false until a client exists and reports connected.
    /// </summary>
    public class GoogleDriveService : IGoogleDriveService {
        private GoogleDriveClient _client;

        public Task Authenticate() {
            _client = new GoogleDriveClient();
            return _client.Authenticate();
        }

        public Task<string> CreateDirectory(string directory, CancellationToken ct) {
            return _client.CreateDirectory(directory, ct);
        }

        public Task<List<ShareInfo>> UploadFiles(string parent, List<UploadMetadata> files, CancellationToken ct) {
            return _client.UploadFiles(parent, files, ct);
        }

        public bool IsConneted() {
            return _client != null && _client.IsConnected;
        }
    }
}
