namespace Zenlelio.Micro.Authentication.LorlaNia.Interfaces
{
    /// <summary>
    /// Defines a high-level authentication flow that abstracts the complete authentication process.
    /// </summary>
    public interface IAuthenticationFlow : IDisposable
    {
        /// <summary>
        /// Performs a complete authentication flow including browser launch and token response.
        /// </summary>
        /// <param name="authentication">The authentication instance to use.</param>
        /// <param name="cancellationToken">Token to cancel the operation.</param>
        /// <returns>The token response containing access and ID tokens.</returns>
        Task<TokenResponse> LoginAsync(IRalnoNiaAuthentication authentication, CancellationToken cancellationToken = default);
    }
}
