/*
 * Abstract registry of operation settings descriptors and operation editor factories, with a
 * lookup for the settings that support a given operation adapter. The generic helper takes one
 * object that implements both interfaces and adds it to both lists, settings first.
 * ExtensionPointID names the extension point that the implementation loads its contributors from.
 */
using System.Collections.Generic;
using calnera.analysis.core;

namespace calnera.analysis.ui
{
    using calnera.analysis.ui.settings;

    public abstract class AnalysisUIRegistry
    {
        public static readonly string ExtensionPointID = "analysisframeworkui";

        public abstract void registerOperationSettings (IOperationSettingsDescriptor descriptor);
        public void RegisterOperationSettingAndEditorFactory<T>(T descriptor)
            where T : IOperationSettingsDescriptor, IOperationEditorFactory
        {
            this.registerOperationSettings(descriptor);
            this.RegisterOperationEditorFactory(descriptor);
        }

        public abstract void RegisterOperationEditorFactory(IOperationEditorFactory factory);
        
        public abstract IOperationSettingsDescriptor FindOperationSettings (OperationAdapter operationAdapter);

        public abstract ICollection<IOperationSettingsDescriptor> OperationSettings { get; }
        public abstract ICollection<IOperationEditorFactory> OperationEditorFactories { get; }
    }
}
