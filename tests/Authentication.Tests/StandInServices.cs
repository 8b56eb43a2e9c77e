using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using Zenlelio.Micro.Authentication.LorlaNia;
using Zenlelio.Micro.Authentication.LorlaNia.Interfaces;
using Zenlelio.Micro.Authentication.SanctionScreening;
using Zenlelio.Services.StandIn;

namespace Authentication.Tests
{
    /// <summary>
    /// The identity server (with its screening service) and the copilot back end, on loopback, for
    /// all tests of the collection.
    /// </summary>
    public sealed class StandInServices : IDisposable
    {
        public const string ClientId = "calnera-test-client";
        public const string ScreeningHost = "screening.identity.zenlelio.com";

        private readonly string? trustFile;

        public StandInServices()
        {
            trustFile = LoopbackCertificate.TrustForMono();
            Identity = new IdentityServerStandIn(ClientId);
            Backend = new CopilotBackendStandIn();
        }

        public IdentityServerStandIn Identity { get; }

        public CopilotBackendStandIn Backend { get; }

        /// <summary>The screening service's fixed host points at the identity stand-in.</summary>
        public Dictionary<string, string> Routes => new() { [ScreeningHost] = Identity.Issuer };

        public RalnoNiaAuthenticationOptions Options() => new()
        {
            ClientId = ClientId,
            OpenIdConfiguration = Identity.OpenIdConfiguration,
            RedirectUri = "http://127.0.0.1:28817/",
            LogoutRedirectUri = Backend.BaseAddress,
            Scope = "openid profile email",
        };

        public StandInAccount NewAccount(string screening, string email = "anna@example.org")
        {
            var account = new StandInAccount { Email = email, GivenName = "Anna", FamilyName = "Berg" };
            if (screening != null)
            {
                Identity.ScreeningResults[account.Subject] = screening;
            }
            Identity.Account = account;
            return account;
        }

        public SanctionsScreeningService Screening() =>
            new(new HttpClient(new LoopbackRoutingHandler(Routes) { InnerHandler = new HttpClientHandler() }), new SanctionsScreeningOptions(), NullLoggerFactory.Instance);

        public void Dispose()
        {
            Identity.Dispose();
            Backend.Dispose();
            LoopbackCertificate.Untrust(trustFile);
        }
    }

    [CollectionDefinition("services")]
    public sealed class ServicesCollection : ICollectionFixture<StandInServices>
    {
    }

    /// <summary>
    /// The factory of the program, with the system browser replaced by the stand-in browser: Mono
    /// here cannot open a URL through Process.Start, so the browser step of
    /// LoginViaDefaultBrowserAsync (open the authorization URL, catch the redirect) is done by
    /// StandInBrowser. Every other call goes to the real RalnoNiaAuthentication.
    /// </summary>
    public sealed class StandInBrowserAuthenticationFactory : IAuthenticationFactory
    {
        private readonly AuthenticationFactory factory = new(NullLoggerFactory.Instance);

        public IRalnoNiaAuthentication CreateAuthentication(RalnoNiaAuthenticationOptions options) => new Authentication(factory.CreateAuthentication(options));

        private sealed class Authentication(IRalnoNiaAuthentication inner) : IRalnoNiaAuthentication
        {
            public async Task<TokenResponse> LoginViaDefaultBrowserAsync(CancellationToken cancellationToken)
            {
                string url = await inner.CreateAuthorizationRequestAsync(cancellationToken);
                string callback = await StandInBrowser.OpenAsync(url, cancellationToken);
                return await inner.CompleteAuthenticationAsync(callback, cancellationToken);
            }

            public Task<TokenResponse> CompleteAuthenticationAsync(string authorizationCodeUrl, CancellationToken cancellationToken) => inner.CompleteAuthenticationAsync(authorizationCodeUrl, cancellationToken);
            public Task<string> CreateAuthorizationRequestAsync(CancellationToken cancellationToken) => inner.CreateAuthorizationRequestAsync(cancellationToken);
            public Task<string> CreateLogoutRequestAsync(string idToken) => inner.CreateLogoutRequestAsync(idToken);
            public Task<bool> LogoutSilentlyAsync(string idToken, CancellationToken cancellationToken) => inner.LogoutSilentlyAsync(idToken, cancellationToken);
            public Task<bool> LogoutSilentlyWithValidationAsync(string idToken, string accessToken, CancellationToken cancellationToken) => inner.LogoutSilentlyWithValidationAsync(idToken, accessToken, cancellationToken);
            public Task<bool> RevokeTokenAsync(string token, string? tokenTypeHint = null, CancellationToken cancellationToken = default) => inner.RevokeTokenAsync(token, tokenTypeHint, cancellationToken);
            public string ParseAuthorizationCodeFromResponse(string responseUrl) => inner.ParseAuthorizationCodeFromResponse(responseUrl);
            public Task<TokenResponse> ExchangeAuthorizationCodeForTokensAsync(string authorizationCode, CancellationToken cancellationToken) => inner.ExchangeAuthorizationCodeForTokensAsync(authorizationCode, cancellationToken);
            public Task<UserInfoResponse> ValidateAccessTokenAndRetrieveUserInfoAsync(string accessToken, CancellationToken cancellationToken) => inner.ValidateAccessTokenAndRetrieveUserInfoAsync(accessToken, cancellationToken);
            public Task<bool> ValidateAccessToken(string accessToken, CancellationToken cancellationToken) => inner.ValidateAccessToken(accessToken, cancellationToken);
            public bool ValidateLogoutResponse(string responseUrl) => inner.ValidateLogoutResponse(responseUrl);
            public Task<TokenResponse> RefreshAccessTokenAsync(string refreshToken, CancellationToken cancellationToken) => inner.RefreshAccessTokenAsync(refreshToken, cancellationToken);
            public IdTokenPayload GetPayloadOfIdToken(string idToken) => inner.GetPayloadOfIdToken(idToken);
            public void Dispose() => inner.Dispose();
        }
    }
}
