/*
 * Declares a store of operation descriptors: register them, then fetch one by identifier or all
 * together.
 */
using System.Collections.Generic;

namespace calnera.browser.importexport
{
    public interface ImportExportRegistry
    {
        OperationDescriptor GetOperationDesriptor(string id);

        ICollection<OperationDescriptor> GetAllOperationDesriptors();

        void registerOperation(OperationDescriptor operationDescriptor);
    }
}
