/*
 * Forwards each displayed connection state to the tray icon: Update logs the state and hands its
 * Icon value to the tray controller, which turns it into the tray image.
 */
#region Resources

using System;
using Zenlelio.PA.App.UI.ViewModels.Features.Notification.States;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;
using Zenlelio.PA.App.UI.ViewModels.Shared.Navigation;
using Zenlelio.PA.App.UI.ViewModels.Features.Notification;
using Zenlelio.PA.App.UI.ViewModels.Utility;
using Zenlelio.PA.App.UI.ViewModels.Resources;
using Zenlelio.PA.App.UI.ViewModels.Shared;

#endregion

namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification
{
    [RegisterAs(InjectionType.Singleton, typeof(IAgentConnectionVisualizer))]
    public class AgentConnectionVisualizer : IAgentConnectionVisualizer
    {
        private static readonly NLog.ILogger Log = NLog.LogManager.GetLogger("AgentConnectionVisualizer");
        private readonly ITrayIconController _trayIconController;

        #region ctor

        public AgentConnectionVisualizer(ITrayIconController trayIconController)
        {
            _trayIconController = trayIconController ?? throw new ArgumentNullException(nameof(trayIconController));
        }

        #endregion

        public void Update(IAgentConnectionState state)
        {
            Log.Debug("Setting state to {@State}.", state);

            // The returned task is not awaited, so Update returns at once while the controller
            // switches to the UI thread and assigns the new image.
            _trayIconController.UpdateAsync(state.Icon);
        }
    }
}
