using System;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using Zenlelio.Micro.Authentication.LorlaNia;
using Zenlelio.Services.StandIn;

namespace Authentication.Tests
{
    [Collection("services")]
    public class SignInTests(StandInServices services)
    {
        [Fact]
        public async Task SignsInRefreshesAndSignsOutAgainstTheIdentityServer()
        {
            var account = services.NewAccount("Ok");
            using var authentication = new AuthenticationFactory(NullLoggerFactory.Instance).CreateAuthentication(services.Options());

            string callback = await StandInBrowser.OpenAsync(await authentication.CreateAuthorizationRequestAsync(CancellationToken.None));
            TokenResponse tokens = await authentication.CompleteAuthenticationAsync(callback, CancellationToken.None);

            Assert.Equal(account.Subject.ToString(), authentication.GetPayloadOfIdToken(tokens.IdToken).Subject);
            Assert.Equal(account.Email, (await authentication.ValidateAccessTokenAndRetrieveUserInfoAsync(tokens.AccessToken, CancellationToken.None)).Email);

            TokenResponse refreshed = await authentication.RefreshAccessTokenAsync(tokens.RefreshToken, CancellationToken.None);
            Assert.NotEqual(tokens.AccessToken, refreshed.AccessToken);
            Assert.True(await authentication.ValidateAccessToken(refreshed.AccessToken, CancellationToken.None));

            Assert.True(await authentication.LogoutSilentlyAsync(tokens.IdToken, CancellationToken.None));
            Assert.True(await authentication.RevokeTokenAsync(refreshed.AccessToken, "access_token"));
            Assert.False(await authentication.ValidateAccessToken(refreshed.AccessToken, CancellationToken.None));
        }

        [Theory]
        [InlineData("error=access_denied&state={state}", typeof(OAuthException))]
        [InlineData("code=abc&state=other", typeof(AuthenticationException))]
        [InlineData("state={state}", typeof(AuthenticationException))]
        public async Task RefusesABadRedirect(string query, Type expected)
        {
            services.NewAccount("Ok");
            using var authentication = new AuthenticationFactory(NullLoggerFactory.Instance).CreateAuthentication(services.Options());
            string url = await authentication.CreateAuthorizationRequestAsync(CancellationToken.None);
            string state = System.Text.RegularExpressions.Regex.Match(url, "[?&]state=([^&]+)").Groups[1].Value;

            var error = await Record.ExceptionAsync(() => authentication.CompleteAuthenticationAsync("http://127.0.0.1:28817/?" + query.Replace("{state}", state), CancellationToken.None));

            Assert.IsType(expected, error);
        }
    }
}
