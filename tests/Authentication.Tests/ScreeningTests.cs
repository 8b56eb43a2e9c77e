using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using Zenlelio.Micro.Authentication.LorlaNia;
using Zenlelio.Micro.Authentication.SanctionScreening;
using Zenlelio.Services.StandIn;

namespace Authentication.Tests
{
    [Collection("services")]
    public class ScreeningTests(StandInServices services)
    {
        [Theory]
        [InlineData("Ok", ScreeningStatus.Ok, false)]
        [InlineData("Blocked", ScreeningStatus.Blocked, true)]
        [InlineData(null, ScreeningStatus.Unknown, false)]
        public async Task ScreeningAllowsOrRefusesTheSignedInAccount(string? result, ScreeningStatus expected, bool blocked)
        {
            var account = services.NewAccount(result!);
            using var authentication = new AuthenticationFactory(NullLoggerFactory.Instance).CreateAuthentication(services.Options());
            var tokens = await authentication.CompleteAuthenticationAsync(
                await StandInBrowser.OpenAsync(await authentication.CreateAuthorizationRequestAsync(CancellationToken.None)), CancellationToken.None);
            var screening = services.Screening();

            var outcome = await screening.CheckUserScreeningWithRetryAsync(account.Subject, "Bearer " + tokens.AccessToken, 5);

            Assert.Equal(expected, outcome.Status);
            Assert.Equal(blocked, screening.IsUserBlocked);
            Assert.Equal(result == null, outcome.HasError);
        }

        [Fact]
        public async Task AnEmptyAccountIsRejectedBeforeAnyCall()
        {
            await Assert.ThrowsAsync<ArgumentException>(() => services.Screening().CheckUserScreeningAsync(Guid.Empty, "token"));
        }
    }
}
