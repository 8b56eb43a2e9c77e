/*
 * Supplies pipeline migrations, operation descriptors and fixed-operation checks by passing each
 * request to PipelineMigrations, the analysis extension registry and KnownAnalysisOperationIds.
 */
using System.Collections.Generic;

using calnera.analysis.core;
using calnera.analysis.operations;
using calnera.analysis.xml;

namespace calnera.analysis.xml {
    public class DefaultPipelineOverrides : IPipelineOverrides {
        public ICollection<IPipelineMigration> GetMigrations() {
            // Each call builds a new collection, so adding or removing entries does not affect
            // what later calls return.
            return [.. PipelineMigrations.GetMigrations()];
        }

        public OperationDescriptor GetOperationDescriptor(string id) {
            return AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor(id);
        }

        public bool IsFixedOperation(string id) {
            return KnownAnalysisOperationIds.IsFixedOperation(id);
        }
    }
}
