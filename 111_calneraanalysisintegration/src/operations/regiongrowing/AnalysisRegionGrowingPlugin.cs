/*
 * Registers region growing analysis extensions by passing the registry to a newly created region
 * growing operation provider on each call.
 */
using calnera.analysis.regiongrowing;
using calnera.browser.runtime;

namespace calnera.analysis.integration.operations.regiongrowing
{
	[PluginFeature(PluginFeature.Pipelines)]
	public class AnalysisRegionGrowingPlugin : AnalysisExtensionProvider
	{
		public void RegisterAnalysisExtensions(AnalysisExtensionRegistry registry)
		{
			new AnalysisRegionGrowingOperationProvider().RegisterAnalysisExtensions(registry);
		}
	}
}
