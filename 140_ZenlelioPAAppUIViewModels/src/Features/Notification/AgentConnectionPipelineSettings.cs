namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification
{
    using System;

    using Shared.Injection;

    [RegisterAs(InjectionType.Singleton, typeof(AgentConnectionPipelineSettings))]
    public class AgentConnectionPipelineSettings
    {
        /// <summary>
        ///     A typical probing interval.
        /// </summary>
        /// <remarks>
        ///     Depending on requirements this needs to be altered.
        /// </remarks>
        public TimeSpan ProbingInterval { get; set; } = TimeSpan.FromSeconds(5);
    }
}
