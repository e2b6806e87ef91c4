/*
 * Declares the cloud-drive calls: authenticate, check the connection, create a folder that returns
 * a string, and upload files under a parent, returning share information.
 */
using RalbeTec.Core.Model;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RalbeTec.Core.Services.Interface
{
    public interface IGoogleDriveService
    {
        Task Authenticate();

        bool IsConneted();

        Task<string> CreateDirectory(string directory,CancellationToken ct);
        Task<List<ShareInfo>> UploadFiles(string parent, List<UploadMetadata> files, CancellationToken ct);
    }
}
