using System.Collections.Generic;

namespace ContainerApps.Containers.Mappings
{
    /// <summary>
    /// Provides interface for mapping directories between host filesystem
    /// to inside container filesystem.
    /// </summary>
    public interface IDirectoryMapping
    {
        /// <summary>
        /// Gets the list of directories mapped to container (outer).
        /// </summary>
        IEnumerable<string> MappedDirectories { get; }

        /// <summary>
        /// Transform the path from outside to inside container.
        /// </summary>
        /// <param name="path">
        /// An absolue path to file or directory expressed in host file system.
        /// </param>
        /// <returns>
        /// An absolute path transformed into an inside container file system.
        /// </returns>
        string MapPath(string path);
    }
}
