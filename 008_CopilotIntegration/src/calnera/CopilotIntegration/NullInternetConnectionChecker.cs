using Zenlelio.Micro.Copilot.Interfaces;

namespace calnera.CopilotIntegration;

/// <summary>
/// Internet connection checker that always reports the internet as available.
/// </summary>
internal class NullInternetConnectionChecker : IInternetConnectionChecker
{
    /// <summary>
    /// Always reports internet as available, so the Copilot's connectivity check is skipped.
    /// </summary>
    public Task<bool> IsInternetAvailableAsync()
    {
        return Task.FromResult(true);
    }
}
