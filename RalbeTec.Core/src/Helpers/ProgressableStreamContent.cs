/*
 * HttpContent decorator that copies the inner content to the request stream in chunks of
 * BufferSize bytes. After each chunk it calls the progress callback with the bytes written so far
 * and the total. Length and disposal are passed through to the inner content.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace RalbeTec.Core.Helpers
{
    /// <summary>
    /// Wraps another content and reports (bytes sent, total bytes) while it is written out. The
    /// inner content's headers are kept.
    /// </summary>
    public class ProgressableStreamContent : HttpContent
    {
        private const int BufferSize = 81920;
        private readonly HttpContent _content;
        private readonly Action<long, long> _progress;

        public ProgressableStreamContent(HttpContent content, Action<long, long> progress)
        {
            _content = content;
            _progress = progress;
            foreach (var header in content.Headers)
                Headers.TryAddWithoutValidation(header.Key, header.Value);
        }

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            // When the inner length is unknown, total stays 0 and every callback receives 0 as the
            // total.
            TryComputeLength(out long total);
            long sent = 0;
            var buffer = new byte[BufferSize];
            using (var input = await _content.ReadAsStreamAsync())
            {
                int read;
                while ((read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    await stream.WriteAsync(buffer, 0, read);
                    sent += read;
                    _progress?.Invoke(sent, total);
                }
            }
        }

        /// <summary>
        /// Reads the inner Content-Length header, which a StreamContent computes from its stream;
        /// returning false tells HttpClient the length is unknown.
        /// </summary>
        protected override bool TryComputeLength(out long length)
        {
            long? inner = _content.Headers.ContentLength;
            length = inner ?? 0;
            return inner.HasValue;
        }

        /// <summary>
        /// The wrapper owns the inner content, so disposing it also disposes the StreamContent that
        /// GoogleDriveClient wraps.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _content.Dispose();
            base.Dispose(disposing);
        }
    }
}
