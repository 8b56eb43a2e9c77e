namespace Zenlelio.Micro.Authentication.LorlaNia.Interfaces
{
    /// <summary>
    /// Defines a factory for creating Zenlelio ID 2 authentication instances.
    /// </summary>
    public interface IAuthenticationFactory
    {
        /// <summary>
        /// Creates a new instance of <see cref="IRalnoNiaAuthentication"/> with the specified options.
        /// </summary>
        /// <param name="options">Configuration options for the Zenlelio ID 2 authentication.</param>
        /// <returns>A new <see cref="IRalnoNiaAuthentication"/> instance.</returns>
        IRalnoNiaAuthentication CreateAuthentication(RalnoNiaAuthenticationOptions options);
    }
}
