namespace Zenlelio.PA.App.Service.Modules.Updater
{
    /// <summary>
    /// Over The Air Config Package Extractor interface
    /// </summary>
    public interface IOTACPackageExtractor
    {

        /// <summary>
        /// Extracts to temporary directory the content of the OTA Config package.
        /// </summary>
        /// <param name="otaPackagePath">The ota package path.</param>
        /// <returns>Returns the path to the temporary directory containing the extracted content.</returns>
        string ExtractToTempDirectory(string otaPackagePath);
    }
}
