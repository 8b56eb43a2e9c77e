namespace Zenlelio.PA.App.Service.Modules.Updater
{
    /// <summary>
    /// Validator for Over The Air configuration packages
    /// </summary>
    public interface IOTACValidator
    {
        /// <summary>
        /// Determines whether [is valid for specific agent version].
        /// </summary>
        /// <param name="metadataFile">The metadata file.</param>
        /// <returns>
        /// true if it is valid, false otherwise.
        /// </returns>
        bool isValidForAgentVersion(string metadataFile);

        /// <summary>
        /// Determines whether [is valid signature] based on the received ota package.
        /// </summary>
        /// <param name="otaPackageFile">The ota package file.</param>
        bool isValidSignature(string otaPackageFile);

        /// <summary>
        /// Gets the package version from its metadata file.
        /// </summary>
        /// <param name="metadataFile">The metadata file.</param>
        /// <returns>Returns the package version.</returns>
        string GetPackageVersion(string metadataFile);
    }
}
