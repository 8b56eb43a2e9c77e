/*
 * Fetches and sends proxy settings through tray icon API clients, asking the factory for a client
 * on each call and disposing it once that call's request completes, so a client is never held
 * between calls.
 */
using System;
using System.Threading.Tasks;
using NLog;
using Zenlelio.PA.Infrastructure.SignalR.Client.Abstraction;
using Zenlelio.PA.TWX.Shared.Domain.Configuration;
using Zenlelio.PA.App.UI.ViewModels.Properties;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Settings
{
	[RegisterAs(InjectionType.Singleton, typeof(IAgentSettingsProvider))]
	public class AgentSettingsProvider : IAgentSettingsProvider
	{
		readonly ITrayIconApiClientFactory _clientFactory;

		private static readonly ILogger Log = LogManager.GetLogger("AgentSettingsProvider");

		public AgentSettingsProvider(ITrayIconApiClientFactory clientFactory)
		{
			_clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
		}

		public async Task<ProxySettings> GetSettingsAsync()
		{
			Log.Debug("Loading agent settings.");
			using (var client = await _clientFactory.CreateAsync())
			{
				return await client.RequestProxySettingsAsync();
			}
		}

		/// <summary>
		/// Returns the success flag that SendAsync reports; failures in creating the client or
		/// sending propagate to the caller.
		/// </summary>
		public async Task<bool> TransmitSettingsAsync(ProxySettings settings)
		{
			Log.Debug("Transmitting agent settings.");
			using (var client = await _clientFactory.CreateAsync())
			{
				return await client.SendAsync(settings);
			}
		}
	}
}
