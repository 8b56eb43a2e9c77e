using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using ContainerApps.Containers.Mappings.Ports;

namespace ContainerApps.Containers.Mappings.Directories
{
    /// <summary>
    /// The directory mapping to support mapping Windows directories to
    /// Unix directories inside the container.
    /// </summary>
    public class WindowsToUnixDirectoryMapping : IDirectoryMapping
    {
        private readonly IFileSystem fileSystem;
        private readonly Func<IDriveInfo[]> getDrives;

        /// <summary>
        /// Keys are host directories; values are the matching container paths. Keys compare by
        /// reference, so lookups only succeed with the same DirectoryInfo instances stored here.
        /// </summary>
        private IDictionary<DirectoryInfo, string> directoryMappings =
            new Dictionary<DirectoryInfo, string>();

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="WindowsToUnixDirectoryMapping"/> class.
        /// </summary>
        /// <remarks>
        /// After initialization no directories are mapped.
        /// Directory mappings are set outside this constructor using
        /// the <see cref="DirectoryMappings"/> setter.
        /// This is easier to set up because <see cref="CreateMapping"/>
        /// has side effects and readable code reduces the risk of bugs.
        /// </remarks>
        internal WindowsToUnixDirectoryMapping(
            IFileSystem fileSystem,
            Func<IDriveInfo[]> getDrives)
        {
            this.fileSystem = fileSystem ??
                throw new ArgumentNullException(nameof(fileSystem));
            this.getDrives = getDrives ??
                throw new ArgumentNullException(nameof(getDrives));
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="WindowsToUnixDirectoryMapping"/> class.
        /// </summary>
        /// <param name="hostDirectories">
        /// The directories at host to map unconditionally from host to inside
        /// container.
        /// </param>
        /// <param name="fileSystem">The file system.</param>
        /// <param name="getDrives">
        /// Action to retrieve all fixed drives in the host OS.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="fileSystem"/> is null or
        /// <paramref name="hostDirectories"/> is null or
        /// <paramref name="getDrives"/> is null.
        /// </exception>
        internal WindowsToUnixDirectoryMapping(
            IDictionary<string, DirectoryConfigurationParameters> hostDirectories,
            IFileSystem fileSystem,
            Func<IDriveInfo[]> getDrives)
        {
            if (hostDirectories == null)
            {
                throw new ArgumentNullException(nameof(hostDirectories));
            }

            this.fileSystem = fileSystem ??
                throw new ArgumentNullException(nameof(fileSystem));
            this.getDrives = getDrives ??
                throw new ArgumentNullException(nameof(getDrives));

            foreach (var entry in hostDirectories)
            {
                // Only this branch checks the drive, checks that the directory exists and checks
                // overlap. The other branch stores the root path unchanged, so several entries can
                // share it.
                if (entry.Value.ShouldMapOuterDirectory)
                {
                    var insideMappedPath = this.CreateMapping(
                        entry.Key,
                        entry.Value.InsideRootPath);
                    // Add throws if the key is already present. Overlap between entries is
                    // rejected earlier by CreateMapping.
                    this.directoryMappings.Add(
                        new DirectoryInfo(entry.Key),
                        insideMappedPath);
                }
                else
                {
                    this.directoryMappings.Add(
                        new DirectoryInfo(entry.Key),
                        entry.Value.InsideRootPath);
                }
            }
        }

        /// <summary>
        /// Gets the list of directories mapped to container (outer).
        /// </summary>
        public IEnumerable<string> MappedDirectories
        {
            get
            {
                return this.DirectoryMappings
                    .Select(d => d.Key.ToString());
            }
        }

        /// <summary>
        /// Map the given path from host to inside container file system.
        /// </summary>
        /// <param name="pathToMap">The path to map.</param>
        /// <returns>The mapped path.</returns>
        public string MapPath(string pathToMap)
        {
            // Uri throws on relative paths, so callers must pass an absolute host path.
            var pathUri = new Uri(pathToMap);

            var mappedDirectory = this.FindMappedParentDirectory(pathUri);

            // Directories outside every mapping throw instead of passing through unchanged.
            if (mappedDirectory == null)
            {
                throw new ArgumentException($"The path {pathToMap} is not mapped inside the container.");
            }

            var mappedDirectoryUri = new Uri(
                mappedDirectory.FullName.TrimEnd(Path.DirectorySeparatorChar)
                + Path.DirectorySeparatorChar);

            // For mapped directory C:\data\ and path C:\data\a b.txt the relative Uri is
            // "a%20b.txt". It is unescaped before being appended.
            var relativeUri = mappedDirectoryUri.MakeRelativeUri(pathUri);

            // An empty relative Uri means the path is the mapped directory itself, so the
            // container root path is returned alone.
            if (string.IsNullOrEmpty(relativeUri.ToString()))
            {
                return this.directoryMappings[mappedDirectory];
            }
            else
            {
                // The mapped value is joined to the relative path with exactly one slash; the
                // mapped directory Uri ends with a separator.
                return this.directoryMappings[mappedDirectory].TrimEnd(Path.AltDirectorySeparatorChar)
                    + Path.AltDirectorySeparatorChar
                    + Uri.UnescapeDataString(relativeUri.ToString());
            }
        }

        internal IDictionary<DirectoryInfo, string> DirectoryMappings
        {
            get
            {
                return this.directoryMappings;
            }

            set
            {
                this.directoryMappings = value;
            }
        }

        internal string CreateMapping(
            string outerDirectory,
            string defaultInsideRootPath)
        {
            // For C:\data\x this gives "C:\", which must match a DriveInfo name exactly to count
            // as a fixed drive.
            var driveName = this.fileSystem.Path.GetPathRoot(outerDirectory);

            var isDriveLetterOnRoot = this.getDrives()
                .Where(d => d.DriveType == DriveType.Fixed)
                .Select(d => d.Name)
                .Contains(driveName);

            if (!isDriveLetterOnRoot)
            {
                throw new ArgumentException($"Docker can only work with "
                    + $"fixed drives and {outerDirectory} is not "
                    + "on a fixed drive.");
            }

            // The order matters: the fixed-drive check runs first, then the existence check, then
            // the overlap check against mappings already added.
            if (!this.fileSystem.Directory.Exists(outerDirectory))
            {
                throw new ArgumentException($"Directory {outerDirectory} "
                    + "does not exist.");
            }

            this.VerifyDirectoryIsNotRelatedToMappedDirectories(outerDirectory);

            // Example: root "C:\" has length 3, so C:\data\x gives relative path "data\x".
            var rootLength = Path.GetPathRoot(driveName).Length;
            var relativePath = outerDirectory.Substring(rootLength);

            return BuildInnerDirectoryPath(
                defaultInsideRootPath,
                driveName,
                relativePath);
        }

        internal static string BuildInnerDirectoryPath(
            string defaultInsideRootPath,
            string driveName,
            string relativePath)
        {
            // Only the first character of the drive name is kept, lowercased. For "C:\" this gives
            // "c".
            var driveFolderPath = driveName
                .Substring(0, 1)
                .ToLowerInvariant();

            // Example: "/var/data/" + "c" + "/" + "data/x" gives "/var/data/c/data/x". The root
            // path must end with a slash.
            var insidePath = defaultInsideRootPath + driveFolderPath +
                Path.AltDirectorySeparatorChar +
                relativePath.Replace(
                    Path.DirectorySeparatorChar,
                    Path.AltDirectorySeparatorChar);

            return insidePath;
        }

        internal void VerifyDirectoryIsNotRelatedToMappedDirectories(string pathToCheck)
        {
            foreach (var mappedDirectory in this.directoryMappings.Keys)
            {
                var checkUri = new Uri(pathToCheck);
                var mappedDirectoryUri = new Uri(mappedDirectory.FullName);

                // Both directions are checked, so neither a parent nor a child of an existing
                // mapping can be mounted. Two mounts would otherwise cover the same files.
                if (checkUri.IsBaseOf(mappedDirectoryUri)
                    || mappedDirectoryUri.IsBaseOf(checkUri))
                {
                    throw new ArgumentException(string.Format(
                        "Cannot mount path {0} because it has a parent-child "
                        + "relationship with {1}.",
                        pathToCheck,
                        mappedDirectory));
                }
            }
        }

        internal DirectoryInfo FindMappedParentDirectory(Uri pathUri)
        {
            // The first matching key is returned. Overlapping keys can only exist when entries
            // were set directly or added with ShouldMapOuterDirectory false.
            return this.directoryMappings.Keys
                .FirstOrDefault(d => new Uri(d.FullName).IsBaseOf(pathUri));
        }
    }
}
