/*
 * Declares starting the agent, two status queries, and shutting down with the service set to
 * manual, each reporting a bool.
 */
namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    public interface IAgentController
    {
        bool Start();

        bool IsRunning();

        bool IsServiceActivated();

        bool ShutdownAndSetServiceToManual();
    }
}
