/*
 * Two plugins, each tied to its own plugin feature, forward registration of analysis extensions to
 * a new provider. The pipelines plugin uses the segmentation operations provider, and the label
 * image editor plugin uses the label image operation provider.
 */
using calnera.analysis.segmentation;
using calnera.browser.runtime;

namespace calnera.analysis.integration.operations.segmentation
{
	[PluginFeature(PluginFeature.Pipelines)]
	public class AnalysisSegmentationOperationsPlugin : AnalysisExtensionProvider
	{
		public void RegisterAnalysisExtensions(AnalysisExtensionRegistry registry)
		{
			new AnalysisSegmentationsOperationsProvider().RegisterAnalysisExtensions(registry);
		}
	}

	[PluginFeature(PluginFeature.LabelImageEditor)]
	public class LabelImageSegmentationPlugin : AnalysisExtensionProvider
	{
		void calnera.analysis.AnalysisExtensionProvider.RegisterAnalysisExtensions(AnalysisExtensionRegistry registry)
		{
			new LabelImageOperationProvider().RegisterAnalysisExtensions(registry);
		}
	}
}
