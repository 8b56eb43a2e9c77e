/*
 * Keeps settings descriptors and editor factories in two lists, in registration order. Initialize
 * first adds the built-in selection entries. It then hands this same instance to every
 * IAnalysisUIExtension found at the registry's extension point, so each extension registers
 * directly into these lists. Nothing rejects duplicates.
 */
using System.Collections.Generic;
using calnera.analysis.core;
// using calnera.analysis.ui.data; (no such namespace; nothing of it is used here)
using calnera.analysis.ui.settings;
using calnera.browser.runtime;

namespace calnera.analysis.ui
{
    internal class AnalysisUIRegistryImpl : AnalysisUIRegistry
    {
        private List<IOperationSettingsDescriptor> m_operationSettings = new List<IOperationSettingsDescriptor>();
        private List<IOperationEditorFactory> m_operationFactory = new List<IOperationEditorFactory>();
        public AnalysisUIRegistryImpl()
        {
        }

        public override void registerOperationSettings(IOperationSettingsDescriptor descriptor)
        {
            m_operationSettings.Add(descriptor);
        }

        public override void RegisterOperationEditorFactory(IOperationEditorFactory factory)
        {
            m_operationFactory.Add(factory);
        }

        public override IOperationSettingsDescriptor FindOperationSettings(OperationAdapter operationAdapter)
        {
            // List.Find returns the first descriptor that supports the adapter, or null when none
            // does. The built-in selection descriptor is registered first, so it wins over any
            // later extension that claims the same operation.
            return m_operationSettings.Find(x => x.SupportsOperation(operationAdapter));
        }

        public override ICollection<IOperationSettingsDescriptor> OperationSettings
        {
            // A read-only wrapper over the live list, so registrations made after this call still
            // show through it.
            get { return m_operationSettings.AsReadOnly(); }
        }

        public override ICollection<IOperationEditorFactory> OperationEditorFactories
        {
            get { return m_operationFactory.AsReadOnly(); }
        }

        internal void Initialize()
        {
            this.registerOperationSettings(new SelectionSettingsDescriptor());
            this.RegisterOperationEditorFactory(new SelectionOperationEditorFactory());

            // Each extension receives the registry while Initialize is still running, which is
            // before the registry becomes reachable through AnalysisUI.
            ExtensionHelper.InitExtensions<IAnalysisUIExtension>(AnalysisUIRegistry.ExtensionPointID, delegate (IAnalysisUIExtension provider)
            {
                provider.RegisterAnalysisUIExtension(this);
            });
        }
    }
}
