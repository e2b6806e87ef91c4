/*
 * Sends JSON requests to the file-sharing web service through one HttpClient and turns the
 * responses into typed results or exceptions. Each public request method builds its message in
 * SendAsync, which adds the per-user token headers, then hands the response to GetResponse, which
 * decodes it by status code. The consumer and Accept headers sit on the client's default headers,
 * so they go with every call. That includes login, uploads and downloads, which use the client
 * directly and carry no user tokens. All calls share the base address and the thirty-minute
 * timeout set once in InitClient.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalbeTec.Core.DTO;
using RalbeTec.Core.Exceptions;
using RalbeTec.Core.Helpers;
using RalbeTec.Core.Model;
using RalbeTec.Core.Model.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace RalbeTec.Core.BL
{
    /// <summary>
    /// Wraps one shared HttpClient for the file-sharing web service. Per-user OAuth tokens go on
    /// each request's own headers, never on the shared default headers.
    /// </summary>
    public class RalbeTecClient
    {
        /// <summary>
        /// Shared by every call, so anything added to its DefaultRequestHeaders is sent on every
        /// request, uploads and downloads included.
        /// </summary>
        HttpClient _client;
        HttpClientHandler _handler;

        public bool IsActive { get; internal set; }
        /// <summary>
        /// Fallback base address, read only inside InitClient, so assigning it after construction
        /// does not change the client.
        /// </summary>
        public string _baseUrl = "https://api.filelinks.example";

        public RalbeTecClient()
        {
            Logger.LogInfo("Ctor: RalbeTecClient");

            InitClient();
        }

        private void InitClient()
        {
            Logger.LogInfo("InitClient");

            _handler = new HttpClientHandler();
            // RALBETEC_API_URL, when set, replaces the default address, and relative urls given to
            // the request methods resolve against it. The value must be an absolute URI, or the
            // Uri constructor throws during construction.
            _client = new HttpClient(_handler) { BaseAddress = new Uri(Environment.GetEnvironmentVariable("RALBETEC_API_URL") ?? _baseUrl) };
            // Applies to every request, uploads included; a call running longer than thirty
            // minutes is cancelled and surfaces as a TaskCanceledException.
            _client.Timeout = TimeSpan.FromMinutes(30);
            _client.DefaultRequestHeaders.Accept.Clear();
            _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // These consumer headers are identical for all users, so they live on the defaults,
            // while user token headers are added per request in SendAsync.
            _client.DefaultRequestHeaders.Add("oauth-consumer-key", "YOUR_CONSUMER_KEY");
            _client.DefaultRequestHeaders.Add("oauth-consumer-secret", "YOUR_CONSUMER_SECRET");
        }

        /// <summary>
        /// Login to RalbeTec Account
        /// </summary>
        /// <param name="url">The URL</param>
        /// <param name="email">email</param>
        /// <param name="password">password</param>
        /// <returns>The account information</returns>
        public async Task<RalbeTecAccountInfo> Login(string url, string email, string password, bool isAccountVerification=false)
        {
            HttpResponseMessage resp = null;

            try
            {
                // The machine name from Utils.GetComputerName travels in the content_size field
                // alongside the credentials.
                var loginCreds = new { email = email, password = password, content_size = Utils.GetComputerName(), content_type = "Outlook" };
                // Posted straight through the client, so only the default consumer and Accept
                // headers go with it, and no user token headers.
                resp = await _client.PostAsJsonAsync(url, loginCreds);
                // A 401 surfaces as UnauthorizedException carrying the server's message; other
                // failure statuses follow GetResponse, and unhandled ones return null.
                return await GetResponse<RalbeTecAccountInfo>(resp);
            }
            catch (UnauthorizedException e)
            {
                // Both handlers only log the email and rethrow; other exception types, such as the
                // plain Exception raised for a 400, pass through unlogged.
                Logger.LogError("Login failed: " + email, e);
                throw e;
            }
            catch (HttpRequestException ex)
            {
                Logger.LogError("Login failed: " + email, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Make a raw POST request
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url">URL</param>
        /// <param name="body">content</param>
        /// <returns></returns>
        public async Task<T> PostAsync<T>(string url, object body, string oAuthToken, string oAuthSecret, CancellationToken token = default(CancellationToken), params KeyValuePair<string, string>[] query)
        {
            try
            {
                // GetResponse reads the body before the using block disposes the response.
                using (HttpResponseMessage response = await SendAsync(HttpMethod.Post, url, body, oAuthToken, oAuthSecret, token))
                {
                    return await GetResponse<T>(response);
                }
            }
            catch (HttpRequestException e)
            {
                Logger.LogError("PostAsync failed", e);
                throw e;
            }
        }


        /// <summary>
        /// Make a raw PUT request
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url">URL</param>
        /// <param name="body">content</param>
        /// <returns></returns>
        public async Task<T> PutAsync<T>(string url, object body, string oAuthToken, string oAuthSecret, CancellationToken token = default(CancellationToken))
        {
            try
            {
                using (HttpResponseMessage response = await SendAsync(HttpMethod.Put, url, body, oAuthToken, oAuthSecret, token))
                {
                    return await GetResponse<T>(response);
                }
            }
            catch (HttpRequestException e)
            {
                Logger.LogError("PutAsync failed", e);
                throw e;
            }
        }

        /// <summary>
        /// Make a raw DELETE request
        /// </summary>
        /// <returns>The async.</returns>
        /// <param name="url">URL.</param>
        public async Task<T> DeleteAsync<T>(string url, string oAuthToken, string oAuthSecret, CancellationToken token)
        {
            try
            {

          

                using (HttpResponseMessage response = await SendAsync(HttpMethod.Delete, url, null, oAuthToken, oAuthSecret, token))
                {
                    return await GetResponse<T>(response);
                }
            }
            catch (HttpRequestException e)
            {
                Logger.LogError("DeleteAsync failed", e);
                throw e;
            }
        }

        /// <summary>
        /// Make a raw DELETE request
        /// </summary>
        /// <returns>The async.</returns>
        /// <param name="url">URL.</param>
        public async Task<T> DeleteAsync<T>(string url, object body, string oAuthToken, string oAuthSecret, CancellationToken token)
        {
            try
            {
                using (HttpResponseMessage response = await SendAsync(HttpMethod.Delete, url, body, oAuthToken, oAuthSecret, token))
                {
                    return await GetResponse<T>(response);
                }
            }
            catch (HttpRequestException e)
            {
                Logger.LogError("DeleteAsync failed", e);
                throw e;
            }
        }

        /// <summary>
        /// Get request generic method
        /// </summary>
        /// <typeparam name="T">Return object</typeparam>
        /// <param name="url">Url string endpoint</param>
        /// <returns></returns>
        public async Task<T> Get<T>(string url, string oAuthToken="", string oAuthSecret="",  CancellationToken token = default(CancellationToken), bool useCache = false, params KeyValuePair<string, string>[] query)
        {

            try
            {


              
                token.ThrowIfTaskCancellationRequested();




                // SendAsync passes the same token to HttpClient, so cancellation is also observed
                // while the request is in flight. With the default empty token strings, no user
                // headers are added.
                using (HttpResponseMessage response = await SendAsync(HttpMethod.Get, url, null, oAuthToken, oAuthSecret, token))
                {
                    return await GetResponse<T>(response);
                }
            }
            catch (HttpRequestException e)
            {
                Logger.LogError("Get failed", e);
                throw e;
            }
        }

        /// <summary>
        /// Sends one request. The user token headers go on this request alone, and only when both
        /// values are present; otherwise it carries just the consumer headers.
        /// </summary>
        private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string url, object body, string oAuthToken, string oAuthSecret, CancellationToken token)
        {
            // The request and its content are disposed when this method returns. That is possible
            // because HttpClient.SendAsync, with the default completion option, buffers the whole
            // response body before the await completes.
            using (var request = new HttpRequestMessage(method, url))
            {
                // A null body, as in Get and the bodyless DeleteAsync, sends no content; otherwise
                // the object is serialised to JSON by the formatter.
                if (body != null)
                    request.Content = new ObjectContent<object>(body, new JsonMediaTypeFormatter());
                // Both values must be non-empty; a token without a secret sends neither header.
                if (!string.IsNullOrEmpty(oAuthToken) && !string.IsNullOrEmpty(oAuthSecret))
                {
                    request.Headers.Add("oauth-token", oAuthToken);
                    request.Headers.Add("oauth-secret", oAuthSecret);
                }
                return await _client.SendAsync(request, token);
            }
        }

        private async Task<T> GetResponse<T>(HttpResponseMessage response)
        {

            // Any 2xx status is deserialised into T with the formatters from
            // System.Net.Http.Formatting.
            if (response.IsSuccessStatusCode)
                return await response.Content.ReadAsAsync<T>();
            else
            {
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Expects a body shaped like {"body":{"message":...}}, where the message is
                    // either a plain string or an object with an email field.
                    var msg = JObject.Parse(await response.Content.ReadAsStringAsync())["body"]["message"];
                    string err = "";
                    try
                    {
                        // Example: a message of {"email":"x"} yields "x", and a string message is
                        // used as is. An object without email, or an array, fails the string cast
                        // and falls back to the generic text.
                        if (msg.Type == JTokenType.Object && msg["email"] != null)
                            err = (string)msg["email"];
                        else
                            err = (string)msg;
                    }
                    catch (Exception)
                    {
                        err = "Invalid email or password";
                    }
                   
             
                    throw new UnauthorizedException(err);
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {

                    // A 400 becomes a plain Exception whose text is body.message read through
                    // ServerResponse.
                    throw new Exception((await response.Content.ReadAsAsync<ServerResponse>()).body.message);

                 
                }
                else if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    dynamic msg = JToken.Parse(await response.Content.ReadAsStringAsync());

                    // Every 404, from any endpoint, is reported as RuleNotFoundException with the
                    // server's body.message.
                    throw new RuleNotFoundException((string)msg.body.message);
                }
                else
                    return default(T);
            }

        }

        /// <summary>
        /// Streams the file at uploadMetadata.Path to uploadUrl with PUT, keeping UploadProgress on
        /// the metadata up to date as bytes go out.
        /// </summary>
        public async Task UploadFileAsync(string uploadUrl, UploadMetadata uploadMetadata, CancellationToken token = default(CancellationToken))
        {



            Logger.LogInfo("Uploading file to: " + uploadUrl);

     

            uploadMetadata.UploadProgress = 0;
            // Turns bytes sent into a percentage: 512 of 2048 bytes gives 25. The callback is
            // handed to ProgressableStreamContent below.
            Action<long, long> progress = (sent, total) =>
            {
                uploadMetadata.UploadProgress = (double)sent / total * 100;

            };


            using (var input = new StreamContent(File.OpenRead(uploadMetadata.Path)))
            {
                // Drops any Content-Type already on the content and sends
                // application/octet-stream, so the body goes as raw bytes.
                input.Headers.Remove("Content-Type");
                input.Headers.Add("Content-Type", "application/octet-stream");
                using (var streamableContent = new ProgressableStreamContent(input, progress))
                using (var req = new HttpRequestMessage(HttpMethod.Put, uploadUrl))
                {
                    req.Content = streamableContent;

                    try
                    {
                        // Sent on the shared client without user token headers; the default
                        // consumer and Accept headers still go along.
                        using (HttpResponseMessage resp = await _client.SendAsync(req, token))
                        {
                            // A non-2xx status throws HttpRequestException here, which the general
                            // catch below handles like any other failure.
                            resp.EnsureSuccessStatusCode();
                            await resp.Content.ReadAsStringAsync();
                            // The completion flags change only after a successful status and a
                            // fully read response.
                            uploadMetadata.IsUploading = false;
                            uploadMetadata.IsUploadCompleted = true;
                        }
                    }
                    catch (OperationCanceledException e)
                    {
                        // Cancellation, including the client timeout, marks the upload incomplete
                        // and resets progress to zero before rethrowing.
                        uploadMetadata.IsUploadCompleted = false;
                        uploadMetadata.UploadProgress = 0;
                        throw e;
                    }
                    catch (Exception e)
                    {
                        // Every other failure during the send resets the same fields. Errors from
                        // File.OpenRead above happen outside this try and leave the metadata as it
                        // was.
                        uploadMetadata.IsUploadCompleted = false;
                        uploadMetadata.UploadProgress = 0;
                        throw e;
                    }
                }
            }
        }

        /// <summary>
        /// Fetches item.Path with GET on the shared client, without user token headers, and saves
        /// the body into downloadPath under a name from Utils.GetUniqueFileName.
        /// </summary>
        internal async Task DownloadFileAsync(string downloadPath, Item item, CancellationToken token)
        {

            using (var response = await _client.GetAsync(item.Path, token))
            if (response.IsSuccessStatusCode)
            {
                // GetAsync with its default completion option has already buffered the full body
                // in memory, so this stream reads from that buffer.
                var responseStream = await response.Content.ReadAsStreamAsync();
                string filePath = Utils.GetUniqueFileName(downloadPath, item.Name);

                // FileMode.Create truncates any file already at that path.
                using (var fs = new FileStream(filePath, FileMode.Create))
                    await responseStream.CopyToAsync(fs);

              
            }
        }
    }
}
