/*
 * Lookups by operation id for fixed status and descriptor, plus a collection of pipeline
 * migrations.
 */
using System.Collections.Generic;
using calnera.analysis.core;

namespace calnera.analysis.xml
{
    public interface IPipelineOverrides
    {
        bool IsFixedOperation(string id);
        OperationDescriptor GetOperationDescriptor(string id);
        ICollection<IPipelineMigration> GetMigrations();
    }
}
