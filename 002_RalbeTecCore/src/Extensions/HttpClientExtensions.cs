using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading;
using System.Threading.Tasks;

namespace RalbeTec.Core.Extensions
{
    public static class HttpClientExtensions
    {
        /// <summary>
        /// Sends a DELETE request with value as its JSON body.
        /// </summary>
        public static Task<HttpResponseMessage> DeleteAsJsonAsync<T>(this HttpClient client, string requestUri, T value, CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage(HttpMethod.Delete, requestUri)
            {
                Content = new ObjectContent<T>(value, new JsonMediaTypeFormatter())
            };
            return client.SendAsync(request, cancellationToken);
        }
    }
}
