using System;

namespace ContainerApps.Containers.Mappings.Directories
{
    /// <summary>
    /// The parameters to configure directory mappings.
    /// This is the type that should be included in you JSON configuration
    /// file if you want to use directory mappings in the container.
    /// </summary>
    public record DirectoryConfigurationParameters
    {
        /// <summary>
        /// Default used by the parameterless constructor. It ends with a slash because the drive
        /// folder name is appended directly, without a separator.
        /// </summary>
        private readonly string insideRootPath = "/var/data/";

        /// <summary>
        /// Default is true, so each mapped directory gets its own drive-letter subfolder under the
        /// root path.
        /// </summary>
        private readonly bool shouldMapOuterDirectory = true;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DirectoryConfigurationParameters"/> class
        /// using the default values.
        /// </summary>
        public DirectoryConfigurationParameters()
        {
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DirectoryConfigurationParameters"/> class
        /// using the given values.
        /// </summary>
        /// <param name="insideRootPath">
        /// Path to use inside the container.
        /// </param>
        /// <param name="shouldMapOuterDirectory">
        /// True if the outer path should be mapped as
        /// a sub-path of inside path;
        /// false if the outer path should be ignored
        /// and recreated as a drive letter path in the inside path.
        /// </param>
        /// <remarks>
        /// If you set shouldMapOuterDirectory to true,
        /// the file system in docker might look like this:
        /// "{insideRootPath}/{hostFreeDriveLetter}/{sub directories}".
        /// The drive letter reflects the letter of the drive
        /// of the mapped directory at host.
        /// This is because docker does not allow mounting into `/`.
        /// If you set shouldMapOuterDirectory to false,
        /// the file system in docker might look like this:
        /// "{insideRootPath}/{sub directories}"
        /// This can lead to problems if you configure more than one
        /// mapped directory because in these cases the directories mount into
        /// the same root path and will propably get mixed up.
        /// This configuration is mainly for compatibility reasons
        /// to model apps build before 1.1.
        /// You will propably prefer to use shouldMapOuterDirectory = true.
        /// </remarks>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="insideRootPath"/> is null.
        /// </exception>
        public DirectoryConfigurationParameters(
            string insideRootPath,
            bool shouldMapOuterDirectory)
        {
            // Empty and whitespace-only paths are rejected too, though the exception reported is
            // ArgumentNullException in every case.
            if (string.IsNullOrWhiteSpace(insideRootPath))
            {
                throw new ArgumentNullException(nameof(insideRootPath));
            }

            // The values are fixed once construction ends; the record exposes no setters.
            this.insideRootPath = insideRootPath;
            this.shouldMapOuterDirectory = shouldMapOuterDirectory;
        }

        /// <summary>
        /// Gets the inside-the-container root path.
        /// </summary>
        public string InsideRootPath
        {
            get
            {
                return this.insideRootPath;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to map the outer directory as a
        /// sub-path of the inside path.
        /// </summary>
        public bool ShouldMapOuterDirectory
        {
            get
            {
                return this.shouldMapOuterDirectory;
            }
        }
    }
}
