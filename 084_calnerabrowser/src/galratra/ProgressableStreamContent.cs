/*
 * HTTP content that copies a source stream into the request stream in fixed-size chunks, calling a
 * progress handler after each chunk is read and before it is written. The instance owns the source
 * stream: serialisation wraps it in a using block, and Dispose disposes it too. Length is taken
 * from the stream, which lets HttpClient send a Content-Length header. PrepareContent marks the
 * content as consumed and rewinds a seekable stream before a repeat serialisation.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;
using Log4NetCompatibility = Microsoft.Extensions.Logging.Log4NetCompatibility;
using LogManager = Microsoft.Extensions.Logging.LogManager;

namespace calnera.browser.galratra
{
    class ProgressableStreamContent : HttpContent
    {
        private static readonly ILogger Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// A 10,000-byte file takes three reads of 4096, 4096 and 1808 bytes with three progress
        /// calls; a fourth read returns 0 and ends the copy.
        /// </summary>
        private const int defaultBufferSize = 4096;
        private Stream content;
        private int bufferSize;
        private bool contentConsumed;

        private readonly ProgressHandler handler;

        public ProgressableStreamContent(Stream content, ProgressHandler handler)
            : this(content, defaultBufferSize, handler) {}

        /// <summary>
        /// Rejects a null stream and a buffer size of zero or less before anything is stored.
        /// </summary>
        public ProgressableStreamContent(Stream content, int bufferSize, ProgressHandler handler)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }
            if (bufferSize <= 0)
            {
                throw new ArgumentOutOfRangeException("bufferSize");
            }

            this.content = content;
            this.bufferSize = bufferSize;
            this.handler = handler;
        }

        protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            PrepareContent();

            // Task.Run moves the blocking Read and Write loop onto the thread pool and returns its
            // task to HttpClient.
            return Task.Run(() =>
            {
                byte[] buffer = new byte[this.bufferSize];
                var size = content.Length;
                long uploaded = 0;

                // The source stream is disposed when the loop ends, whether it finishes normally
                // or with an exception.
                using (this.content)
                {
                    while (true)
                    {
                        try
                        {
                            int length = this.content.Read(buffer, 0, buffer.Length);
                            if (length <= 0) return;

                            uploaded += (long)length;
                            // Called with the running byte total and the full length before the
                            // chunk is written, so the last call reports 100 percent.
                            this.handler((long)uploaded, this.content.Length);

                            stream.Write(buffer, 0, length);
                        }
                        catch (Exception e)
                        {
                            // A cancelled web request ends the copy quietly; every other read or
                            // write error is logged and rethrown to the sender.
                            var webException = e as WebException;
                            // Read and write errors are logged and rethrown. A
                            // cancelled request returns without logging.
                            if(webException != null && webException.Status == WebExceptionStatus.RequestCanceled)
                            {
                                return;
                            }

                            Log4NetCompatibility.Error(Logger, "Something went wrong while piping data to upstream.", e);
                            throw;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Reads Length from the source stream, so the stream has to support Length.
        /// </summary>
        protected override bool TryComputeLength(out long length)
        {
            length = this.content.Length;
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.content.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// On the first call this only sets the flag; a later call rewinds a seekable stream to 0
        /// and throws InvalidOperationException for any other stream.
        /// </summary>
        private void PrepareContent()
        {
            if (this.contentConsumed)
            {
                if (this.content.CanSeek)
                {
                    this.content.Position = 0;
                }
                else
                {
                    throw new InvalidOperationException("SR.net_http_content_stream_already_read");
                }
            }

            this.contentConsumed = true;
        }

        /// <summary>
        /// bytesSent is the total sent so far and bytesToBeSent is the full stream length, not a
        /// per-chunk size.
        /// </summary>
        public delegate void ProgressHandler(long bytesSent, long bytesToBeSent);
    }
}
