/*
 * Declares screening statuses and a contract for checking an account with an access token, either
 * once or retrying within a wait limit, while keeping the last result, a blocked flag and a reset.
 */
namespace Zenlelio.Micro.Authentication.SanctionScreening
{
    public enum ScreeningStatus
    {
        Unknown,
        Pending,
        Ok,
        Blocked
    }

    public interface ISanctionsScreening
    {
        bool IsUserBlocked { get; }
        ScreeningResult? LastScreeningResult { get; }
        Task<ScreeningResult?> CheckUserScreeningAsync(Guid accountId, string accessToken, CancellationToken cancellationToken = default);
        Task<ScreeningResult?> CheckUserScreeningWithRetryAsync(Guid accountId, string accessToken, int maxWaitTimeSeconds = 60, CancellationToken cancellationToken = default);
        void Reset();
    }
}
