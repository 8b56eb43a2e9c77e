/*
 * Declares a single sink that receives each connection state to display.
 */
namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification
{
    public interface IAgentConnectionVisualizer
    {
        void Update(IAgentConnectionState state);
    }
}
