/*
 * Bundles what one export run needs: the settings, the thing identifier used in file names and
 * repository paths, the client that uploads files, and the file system. Everything except the file
 * system is required. A missing file system falls back to the real disk through
 * System.IO.Abstractions' FileSystem, which tests can replace.
 */
using System;
using System.IO.Abstractions;

namespace Zenlelio.PA.TWX.Shared.Modules.LogExport
{
    public class LogExportContext
    {
        public LogExportContext(ExportSettings settings, string nameForIdentifier, ITwxVirtualThing client, IFileSystem fileSystem = null)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            ThingIdentifier = nameForIdentifier ?? throw new ArgumentNullException(nameof(nameForIdentifier));
            Client = client ?? throw new ArgumentNullException(nameof(client));
            FileSystem = fileSystem ?? new FileSystem();
        }

        public ExportSettings Settings { get; }
        public string ThingIdentifier { get; }
        public ITwxVirtualThing Client { get; }

        public IFileSystem FileSystem { get; }
    }
}
