using System.Threading;
using System.Threading.Tasks;

namespace calnera.browser.cloud
{
    /// <summary>
    /// The signed-in user's access to the maker's cloud services (AI model store): its access
    /// token, renewed before use.
    /// </summary>
    public partial interface IAuthenticationSupport
    {
        string AccessToken { get; }

        Task EnsureAccessTokenIsValidAsync(CancellationToken token = default);
    }
}
