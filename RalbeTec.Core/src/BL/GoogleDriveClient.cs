/*
 * Talks to the Google Drive v3 REST API over one HttpClient. Authenticate gets a UserCredential
 * through the browser OAuth flow, and it must finish first because SendAsync reads _credential.
 * Every request goes through SendAsync, which adds a current bearer token and parses the JSON
 * reply. UploadFiles sends each file as a multipart upload into a folder id, then grants read
 * access to anyone and records the id and web link on the file's UploadMetadata.
 */
using Google.Apis.Auth.OAuth2;
using Newtonsoft.Json.Linq;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace RalbeTec.Core.BL
{
    /// <summary>
    /// Uploads to Google Drive through its REST endpoints. The user signs in once in the browser;
    /// uploaded files are shared as "anyone with the link may read".
    /// </summary>
    public class GoogleDriveClient
    {
        private const string ApiUrl = "https://www.googleapis.com/";
        /// <summary>
        /// The base address lets the methods pass relative paths such as "drive/v3/files".
        /// </summary>
        private readonly HttpClient _client = new HttpClient() { BaseAddress = new Uri(ApiUrl) };
        private UserCredential _credential;

        public bool IsConnected => _credential != null;

        public async Task Authenticate()
        {
            Logger.LogInfo("GoogleDriveClient.Authenticate");
            var secrets = new ClientSecrets() { ClientId = "YOUR_GOOGLE_CLIENT_ID", ClientSecret = "YOUR_GOOGLE_CLIENT_SECRET" };
            // The drive.file scope limits access to files this app creates or opens. The "user"
            // key names the stored token, so later runs reuse it without prompting again.
            _credential = await GoogleWebAuthorizationBroker.AuthorizeAsync(secrets, new[] { "https://www.googleapis.com/auth/drive.file" }, "user", CancellationToken.None);
        }

        /// <summary>
        /// Creates a folder in the Drive root and returns its id.
        /// </summary>
        public async Task<string> CreateDirectory(string directory, CancellationToken ct)
        {
            // Drive treats an item with the folder MIME type as a folder; with no parents given,
            // it is created in the root.
            var folder = new JObject { ["name"] = directory, ["mimeType"] = "application/vnd.google-apps.folder" };
            var res = await SendAsync(HttpMethod.Post, "drive/v3/files", new StringContent(folder.ToString(), Encoding.UTF8, "application/json"), ct);
            return (string)res["id"];
        }

        /// <summary>
        /// Uploads the files into the folder with id parent and returns their links.
        /// </summary>
        public async Task<List<ShareInfo>> UploadFiles(string parent, List<UploadMetadata> files, CancellationToken ct)
        {
            var links = new List<ShareInfo>();
            foreach (var file in files)
            {
                file.IsUploading = true;
                try
                {
                    // parents holds the single folder id, so the file is created inside that
                    // folder.
                    var metadata = new JObject { ["name"] = System.IO.Path.GetFileName(file.Path), ["parents"] = new JArray(parent) };
                    using (var stream = File.OpenRead(file.Path))
                    using (var content = new MultipartContent("related"))
                    {
                        var data = new StreamContent(stream);
                        data.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                        content.Add(new StringContent(metadata.ToString(), Encoding.UTF8, "application/json"));
                        // Percent is sent divided by total, times 100: 40960 of 81920 bytes gives
                        // 50. Total comes from the StreamContent's computed length.
                        content.Add(new ProgressableStreamContent(data, (sent, total) => file.UploadProgress = (double)sent / total * 100));
                        // fields=id,webViewLink limits the reply to the two values used below.
                        var uploaded = await SendAsync(HttpMethod.Post, "upload/drive/v3/files?uploadType=multipart&fields=id,webViewLink", content, ct);
                        var permission = new JObject { ["role"] = "reader", ["type"] = "anyone" };
                        // If this permission call fails, the file stays uploaded on Drive but the
                        // item is still reset as failed by the catch below.
                        await SendAsync(HttpMethod.Post, $"drive/v3/files/{uploaded["id"]}/permissions", new StringContent(permission.ToString(), Encoding.UTF8, "application/json"), ct);
                        file.UploadPath = (string)uploaded["id"];
                        file.ShareInfo = new ShareInfo() { Text = file.Name, Address = (string)uploaded["webViewLink"] };
                    }
                }
                catch (Exception)
                {
                    // Resets the failing item the same way FtpClient does, then rethrows the
                    // original exception unchanged.
                    file.IsUploading = false;
                    file.IsUploadCompleted = false;
                    file.UploadProgress = 0;
                    throw;
                }
                file.IsUploading = false;
                file.IsUploadCompleted = true;
                links.Add(file.ShareInfo);
            }
            return links;
        }

        private async Task<JObject> SendAsync(HttpMethod method, string url, HttpContent content, CancellationToken ct)
        {
            using (var request = new HttpRequestMessage(method, url) { Content = content })
            {
                // GetAccessTokenForRequestAsync returns the cached token or refreshes an expired
                // one, so each request carries a usable token.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await _credential.GetAccessTokenForRequestAsync(ApiUrl, ct));
                using (var response = await _client.SendAsync(request, ct))
                {
                    // The body is read before the status check so that the thrown message can
                    // include Drive's JSON error text.
                    string body = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                        throw new HttpRequestException($"Google Drive answered {(int)response.StatusCode}: {body}");
                    return JObject.Parse(body);
                }
            }
        }
    }
}
