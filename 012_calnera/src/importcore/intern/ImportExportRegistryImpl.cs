/*
 * Keeps a registry of operation descriptors keyed by their Identifier. The lookups call checkInit
 * before reading. doInitialize lets each "importexport" extension add its operations through
 * registerOperation, then adds two built-in tile descriptors. ImportExportDefinitionReader
 * resolves every Operator element's id through this registry.
 */
using calnera.browser.importexport;
using calnera.browser.runtime;
using calnera.browser.util;
using calnera.ImageAbstraction;
using System.Collections.Generic;

namespace importcore.intern
{
    class ImportExportRegistryImpl : LazyRefInitialized, ImportExportRegistry
    {
        RefRegistry<string, OperationDescriptor> m_operationRegistry;
        
        public ImportExportRegistryImpl()
        {
            m_operationRegistry = new RefRegistry<string, OperationDescriptor>();
        }

        public OperationDescriptor GetOperationDesriptor(string id)
        {
            checkInit();
            // The result for an unknown id comes from RefRegistry; LoadOperator in the reader
            // treats null as an unknown operator and skips it.
            return m_operationRegistry.getElement(id);
        }

        public ICollection<OperationDescriptor> GetAllOperationDesriptors()
        {
            checkInit();
            return m_operationRegistry.getAllElements();
        }

        public void registerOperation(OperationDescriptor operationDescriptor)
        {
            // Does not call checkInit, so extensions can call it from inside doInitialize without
            // re-entering initialization; the descriptor's Identifier is the key.
            m_operationRegistry.registerElement(operationDescriptor.Identifier,operationDescriptor);
        }

        protected override void doInitialize(IProgressMonitor monitor)
        {
            ExtensionHelper.InitExtensions<IImportExportExtension>("importexport",
                delegate(IImportExportExtension importExportPlugin){
                    // Each extension receives this registry and registers its own descriptors; the
                    // delegate returns nothing.
                    importExportPlugin.registerImportExportOperations(this);
                    return;});

            // build in operation
            registerOperation(new TileScopeOperatorDescriptor());
            // Registered after the extensions, so any clash on identifiers is resolved by
            // RefRegistry in that order.
            registerOperation(new TileSorterSetupOperatorDescriptor());
        }
    }
} // namespace
