/*
 * Plugs operation settings and editors into the analysis UI. The plugin host gets this object
 * through getExtensionObject and calls RegisterAnalysisUIExtension with the registry. The registry
 * receives dedicated settings descriptors, one editor factory, and generic property-control
 * descriptors that pair an operation type with the view model built for it. One descriptor is
 * added only when the license check for object aggregation passes.
 */
using analysis.operations.ui.aggregatefeatures;
using analysis.operations.ui.coloc;
using analysis.operations.ui.featurefilter;
using analysis.operations.ui.generic;
using analysis.operations.ui.grouping;
using analysis.operations.ui.segment;
using analysis.operations.ui.store;

using calnera.analysis.impl;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui;
using calnera.browser.runtime;
using calnera.objectstoreui.actions;
using calnera.analysisoperations.grouping;
using calnera.analysisoperations.store;
using calnera.analysisoperations.labelimage;
using calnera.analysisoperations.tracking;
using calnera.browser;

using System.Windows;

using imagecore.license;

using Microsoft.Extensions.Logging.Abstractions;


namespace analysis.operations.ui
{
    [PluginFeature(PluginFeatureType.AnalysisUIExtension)]
    public class AnalysisOperationsUICS : IPlugin, IAnalysisUIExtension
    {
        #region IPlugin implementation

        /// <summary>
        /// Returns this same instance for any extension point id, so one object fills both the
        /// plugin and UI-extension roles.
        /// </summary>
        object IPlugin.getExtensionObject(string extensionPointId)
        {
            return this;
        }

        #endregion

        #region IAnalysisUIExtension implementation

        void IAnalysisUIExtension.RegisterAnalysisUIExtension(AnalysisUIRegistry registry)
        {
            registry.registerOperationSettings(new FeatureFilterSettingsDescriptor());
            registry.registerOperationSettings(new StoreObjectsControlDescriptor());
            registry.registerOperationSettings(new CompartmentSettingsDescriptor());
            registry.registerOperationSettings(new GroupByFeatureDescriptor());
            registry.RegisterOperationEditorFactory(new CompartmentOperationEditorFactory());

            // Aggregation settings are registered only if the license validates the feature when
            // this method runs; otherwise that operation gets no settings descriptor from here.
            if (LicenseHelper.TryValidateFeature(FeatureIdentifiers.ObjectAggregation))
            {
                registry.registerOperationSettings(new AggregateFeaturesDescriptor());
            }

            // Each generic descriptor is keyed by an operation type and holds a lambda that turns
            // ex and op into that operation's view model. One call registers the descriptor for
            // both settings and editing.
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<VoxelResultOperation>((ex, op) => new VoxelResultViewModel(ex, op)));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<ExportObjectOperation>((ex, op) => new ExportObjectsViewModel(ex, op)));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<ExportLabelImageOperation>((ex, op) => new ExportLabelImageViewModel(ex, op)));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<VolumeMeshExportOperation>((ex, op) => new MeshExportViewModel(ex, op)));
            // Group-by-feature also passes a control factory: for each view model it creates a
            // GenericControl and loads the group definition panel template from a relative
            // component URI in the AnalysisOperationsUICS assembly.
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<GroupByFeatureOperation>((ex, op) => new GroupByFeatureViewModel(ex, op),
                vm =>
                {
                    var control = new GenericControl();
                    control.AddDataTemplate(new Uri("/AnalysisOperationsUICS;component/grouping/GroupDefinitionPanelTemplate.xaml", UriKind.Relative));

                    return control;
                }));
            registry.RegisterOperationSettingAndEditorFactory(new GenericPropertyControlDescriptor<SegmentTrackerOperationBase>(((ex, op) => new SegmentTrackerViewModel(ex, op))));
        }

        #endregion
    }
}
