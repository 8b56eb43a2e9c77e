/*
 * Declares setting the agent's startup mode, answering with a bool.
 */
namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    public interface IAgentConfigurationService
    {
        bool SetStartupMode(StartupMode status);
    }
}
