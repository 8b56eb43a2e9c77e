/*
 * Abstract base for operators that run over a list of pixel mappings and hold an
 * OperationDescriptor. The parameterless constructor leaves Descriptor null until it is set.
 */
using System.Collections.Generic;
using calnera.ImageAbstraction;

namespace calnera.browser.importexport
{
    public abstract class OperatorBase : IOperator
    {
        public abstract void run(IList<PixelMapping> mappings, IProgressMonitor monitor);

        public OperatorBase()
        {}
        
        public OperatorBase(OperationDescriptor descriptor)
        {
            m_descriptor = descriptor;
        }

        public virtual OperationDescriptor Descriptor
        {
            get { return m_descriptor; }
            set { m_descriptor = value; }
        }

        private OperationDescriptor m_descriptor;
    }
}
