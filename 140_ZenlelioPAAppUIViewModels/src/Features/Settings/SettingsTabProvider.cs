/*
 * Resolves all registered ISettingsTab instances from the service provider on every call. If the
 * provider returns null or an object of another type, the as-cast yields null instead of throwing.
 */
using System;
using System.Collections.Generic;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Settings
{
	[RegisterAs(InjectionType.Singleton, typeof(ISettingsTabProvider))]
	public class SettingsTabProvider : ISettingsTabProvider
	{
		readonly IServiceProvider _serviceProvider;

		public SettingsTabProvider(IServiceProvider serviceProvider)
		{
			_serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
		}

		public IEnumerable<ISettingsTab> GetTabs()
		{
			return _serviceProvider.GetService(typeof(IEnumerable<ISettingsTab>)) as IEnumerable<ISettingsTab>;
		}
	}
}
