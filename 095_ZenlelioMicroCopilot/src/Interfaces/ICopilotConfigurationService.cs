using System.Threading.Tasks;
using Zenlelio.Micro.Authentication.LorlaNia;
using Zenlelio.Micro.Copilot.ViewModels;

namespace Zenlelio.Micro.Copilot.Interfaces
{
    /// <summary>
    /// The copilot endpoints, the sign-in options and the environment the copilot runs against.
    /// </summary>
    public interface ICopilotConfigurationService
    {
        RalnoNiaAuthenticationOptions RalnoNiaAuthenticationOptions { get; }

        CopilotConfiguration CopilotConfiguration { get; }

        string CopilotEnvironment { get; }

        /// <summary>
        /// Refreshes the endpoints from the configuration address.
        /// </summary>
        Task ReadLatestEndpointsAsync();
    }
}
