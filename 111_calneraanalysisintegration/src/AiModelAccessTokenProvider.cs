/*
 * Supplies AI model access tokens from the authentication service resolved from the application's
 * service provider. When no such service is registered, validation does nothing and the token is
 * null.
 */
using calnera.browser.cloud;
using calnera.visioncore;
using Microsoft.Extensions.DependencyInjection;

namespace calnera.analysis.integration
{
    class AiModelAccessTokenProvider : calnera.analysis.utils.IAiModelAccessTokenProvider
    {
        IAuthenticationSupport m_authSupport;

        public AiModelAccessTokenProvider()
        {
            // Resolved once, when the object is built, so a service registered afterwards is not
            // seen by this instance.
            m_authSupport = VisionApplication.Current.ServiceProvider.GetService<IAuthenticationSupport>();
        }

        public async System.Threading.Tasks.Task EnsureAccessTokenIsValidAsync(System.Threading.CancellationToken token = default)
        {
            if (m_authSupport is null)
            {
                return;
            }
            await m_authSupport.EnsureAccessTokenIsValidAsync(token);
        }

        public string? GetAccessToken()
        {
            return m_authSupport?.AccessToken;
        }
    }
}
