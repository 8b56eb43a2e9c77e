namespace Zenlelio.PA.App.Service.Modules.Updater
{
    /// <summary>
    /// Defines the contract for certificate validators.
    /// </summary>
    public interface ICertificateValidator
    {
        /// <summary>
        /// Validates the certificate of the file passed as parameter
        /// </summary>
        /// <param name="signedFile">the path to the signed file</param>
        /// <returns>true if valid, false otherwise</returns>
        bool IsCertificateValid(string signedFile);

        /// <summary>
        /// Gets the thumbprint of the file passed as paramater
        /// </summary>
        /// <param name="signedFile">the path to the signed file</param>
        /// <returns>the file thumbprint</returns>
        string GetThumbprint(string signedFile);
    }
}
