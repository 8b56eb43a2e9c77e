/*
 * Declares reading the agent's proxy settings and transmitting settings back, with the
 * transmission answering with a bool.
 */
using System.Threading.Tasks;
using Zenlelio.PA.TWX.Shared.Domain.Configuration;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Settings
{
    public interface IAgentSettingsProvider
    {
        Task<ProxySettings> GetSettingsAsync();

        Task<bool> TransmitSettingsAsync(ProxySettings settings);
    }
}
