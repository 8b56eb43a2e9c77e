/*
 * Hands itself out for every extension point id, and registers by passing the analysis registry to
 * a new tracker operation provider.
 */
using calnera.analysis;
using calnera.analysisoperations;
using calnera.browser.runtime;

namespace calnera.analysis.integration.operations.objects
{
	[PluginFeature(PluginFeature.Tracking)]
	public class TrackingPlugin : IPlugin, AnalysisExtensionProvider
	{
		public object getExtensionObject(string extensionPointId)
		{
			return this;
		}

		void AnalysisExtensionProvider.RegisterAnalysisExtensions(AnalysisExtensionRegistry analysisRegistry)
		{
			new TrackerOperationProvider().RegisterAnalysisExtensions(analysisRegistry);
		}
	}
}
