/*
 * Declares three startup modes, which are passed to IAgentConfigurationService.SetStartupMode.
 */
namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    public enum StartupMode
    {
        Manual,
        AutoDelay,
        Disabled,
    }
}
