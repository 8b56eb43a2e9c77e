/*
 * Plugs the tracing UI into the analysis UI host: each extension point asks for an extension
 * object and gets this same instance back, and the host then calls RegisterAnalysisUIExtension on
 * it. That call registers the settings descriptors for tracing, spine tracing and trace-to-segment
 * operations. It then reassigns every tracing preference its own current value.
 */
using calnera.analysis.tracing;
using calnera.analysis.tracing.spineTracer;
using calnera.analysis.tracing.traceToSegment;
using calnera.analysis.ui.tracing.neuronTracer;
using calnera.analysis.ui.wpf;
using calnera.browser.runtime;

namespace calnera.analysis.ui.tracing
{
	/// <summary>
	/// Two plugin features are declared on the class, one for UI settings and one for menu entries;
	/// both are served by the one instance that getExtensionObject returns.
	/// </summary>
	[PluginFeature("080F0BD7-688C-4222-8E29-FFBB5E04B7F0", "Tracing UI", PluginVendorData.AppId_DeveloperCopy, PluginConstants.Analysis_Extensionpoints_UISettings)]
	[PluginFeature("00740d01-7471-4568-9e67-9b71e1ed0558", "Menu entries for Tracing operations", PluginVendorData.AppId_DeveloperCopy, PluginConstants.AnalyisUI_CoreExtensions)]
	public class Plugin : IPlugin, IAnalysisUIExtension
	{
		/// <summary>
		/// The id is not examined, so every extension point gets this object, whatever the id.
		/// </summary>
		public object getExtensionObject(string extensionPointId)
		{
			return this;
		}

		public void RegisterAnalysisUIExtension(AnalysisUIRegistry registry)
		{
			registry.registerOperationSettings(new TracingControlDescriptor());
			// The lambda runs only when the host needs an editor, and it builds a new view model
			// for that experiment and spine tracer.
			registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<SpineTracer>((ex, tracer) => new spineTracer.SpineTracerViewModel(ex, tracer)));
			// Same pattern for TraceToSegmentOperation, whose view model is defined in
			// TraceToSegmentViewModel.cs.
			registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<TraceToSegmentOperation>((ex, op) => new TraceToSegmentViewModel(ex, op)));


			// Each preference below is set to the value its own getter returns, so whatever its
			// setter does on assignment runs once at registration time with the current value.
			TracingPreferences.VTraceRadiusFactor = TracingPreferences.VTraceRadiusFactor;
			TracingPreferences.SigmaToRadius = TracingPreferences.SigmaToRadius;

			TracingPreferences.MeanshiftEpsilon = TracingPreferences.MeanshiftEpsilon;
			TracingPreferences.MeanshiftIterations = TracingPreferences.MeanshiftIterations;
			TracingPreferences.GroupingRadius = TracingPreferences.GroupingRadius;
			TracingPreferences.MinimumTreeSize = TracingPreferences.MinimumTreeSize;
			TracingPreferences.NumIterations = TracingPreferences.NumIterations;
			TracingPreferences.NumParticles = TracingPreferences.NumParticles;
			TracingPreferences.PredictionStep = TracingPreferences.PredictionStep;
			TracingPreferences.SimplificationThresholdRate = TracingPreferences.SimplificationThresholdRate;
			TracingPreferences.MaxNumSmoothIterations = TracingPreferences.MaxNumSmoothIterations;
			TracingPreferences.AutoGammaModifier = TracingPreferences.AutoGammaModifier;
			TracingPreferences.RadiusModifier = TracingPreferences.RadiusModifier;
			TracingPreferences.ResolvePixelSizeAware = TracingPreferences.ResolvePixelSizeAware;
			TracingPreferences.SRRatio = TracingPreferences.SRRatio;
			TracingPreferences.MaxNodeConverageRatio = TracingPreferences.MaxNodeConverageRatio;
			TracingPreferences.AcceptBreaks = TracingPreferences.AcceptBreaks;
			TracingPreferences.ExportPerTileRawData = TracingPreferences.ExportPerTileRawData;
			TracingPreferences.UseViewBoundsForAutoThreshold = TracingPreferences.UseViewBoundsForAutoThreshold;
			TracingPreferences.DefaultThresholdRatio = TracingPreferences.DefaultThresholdRatio;
			
		}
	}
}
