/*
 * Declares an operator that runs over pixel mappings with progress reporting and exposes its
 * descriptor.
 */
using System.Collections.Generic;
using calnera.ImageAbstraction;


namespace calnera.browser.importexport
{
    public interface IOperator
    {
        void run(IList<PixelMapping> mappings, IProgressMonitor monitor);

        OperationDescriptor Descriptor { get; }
    }
}
