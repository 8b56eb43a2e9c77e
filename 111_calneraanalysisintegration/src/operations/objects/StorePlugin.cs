/*
 * Hands itself out for every extension point id. When asked to register, it always adds the store
 * operations, and adds the aggregation operations only when the object aggregation feature passes
 * license validation.
 */
using calnera.analysisoperations;
using calnera.browser.runtime;
using imagecore.license;

namespace calnera.analysis.integration.operations.objects
{
	[PluginFeature(PluginFeature.Pipelines)]
	public class StorePlugin : IPlugin, AnalysisExtensionProvider
	{
		public object getExtensionObject(string extensionPointId)
		{
			return this;
		}

		void AnalysisExtensionProvider.RegisterAnalysisExtensions(AnalysisExtensionRegistry analysisRegistry)
		{
			new StoreOperationProvider().RegisterAnalysisExtensions(analysisRegistry);

			if (LicenseHelper.TryValidateFeature(calnera.browser.FeatureIdentifiers.ObjectAggregation))
			{
				new AggregationOperationProvider().RegisterAnalysisExtensions(analysisRegistry);
			}
		}
	}
}
