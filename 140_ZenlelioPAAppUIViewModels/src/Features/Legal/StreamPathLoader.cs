/*
 * Copies a stream into a new temporary file with the requested extension and returns that file's
 * absolute path as a Uri.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Legal
{
    [RegisterAs(InjectionType.Singleton, typeof(IStreamPathLoader))]
    public class StreamPathLoader : IStreamPathLoader
    {
        private static readonly NLog.ILogger Log = NLog.LogManager.GetLogger(nameof(StreamPathLoader));

        /// <summary>
        /// Takes ownership of stream, which is disposed when the copy finishes or fails. Example: a
        /// temp file "tmpA1.tmp" with fileExtension ".pdf" is renamed to "tmpA1.pdf" before
        /// writing.
        /// </summary>
        public async Task<Uri> GetPathAsync(Stream stream, string fileExtension)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            var path = Path.GetTempFileName();
            var destFileName = Path.ChangeExtension(path, fileExtension);
            // Renames the file GetTempFileName already created rather than creating another.
            // File.Move throws if a file with the new name already exists.
            File.Move(path, destFileName);
            
            Log.Trace("Created temporary file at {Path}", destFileName);

            using (stream)
            using (var writer = File.Open(destFileName, FileMode.Open))
            {
                Log.Debug("Writing stream contents to {Path}", destFileName);

                await stream.CopyToAsync(writer);

                return new Uri(destFileName, UriKind.Absolute);
            }
        }
    }
}
