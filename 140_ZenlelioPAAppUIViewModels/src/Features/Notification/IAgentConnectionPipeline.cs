using System;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification
{
    /// <summary>
    /// Represents a linking pipeline which takes inputs from different
    /// sources and pushes the acquired agent state. A pipeline can have
    /// different state sources assigned to which will be taken into
    /// account.
    /// </summary>
    public interface IAgentConnectionPipeline
    {
        void Start();

        /// <summary>
        /// Emits when Start has run.
        /// </summary>
        IObservable<bool> WhenStarted { get; }

        IAgentConnectionState Current { get; }

        IObservable<IAgentConnectionState> WhenStateChanged { get; }

        /// <summary>
        /// Pushes a state from outside alongside the assigned sources.
        /// </summary>
        void PushState(IAgentConnectionState state);
    }
}
