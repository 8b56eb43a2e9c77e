namespace calnera.analysis.utils;

/// <summary>
/// Supplies an access token and asynchronously makes sure it is valid, with optional cancellation.
/// </summary>
public interface IAiModelAccessTokenProvider
{
    string GetAccessToken();
    Task EnsureAccessTokenIsValidAsync(CancellationToken token = default);
}
