/*
 * Races a ping task against a delay of the given timeout and returns true only if the ping task
 * finishes first and its result is true.
 */
using System;
using System.Threading.Tasks;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification
{
    [RegisterAs(InjectionType.Singleton, typeof(IAgentConnectionVerifier))]
    [Obsolete("Remove this type + interface - No longer used")]
    public class AgentConnectionVerifier:IAgentConnectionVerifier
    {
        public async Task<bool> PingAsync(TimeSpan timeout)
        {
            Task<bool> pingAgent = Task.Run (() => false);
            Task wait = Task.Delay(timeout);
            return (await Task.WhenAny(new Task[] { pingAgent, wait }) == pingAgent) && pingAgent.IsCompleted && pingAgent.Result;
        }
    }
}
