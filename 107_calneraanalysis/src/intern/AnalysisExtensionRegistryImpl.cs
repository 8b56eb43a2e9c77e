using System;
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;

namespace calnera.analysis.intern
{
    /// <summary>
    /// Implementation of the AnalysisExtensionRegistry
    /// </summary>
    internal class AnalysisExtensionRegistryImpl : AnalysisExtensionRegistry
    {
        /// <summary>
        /// Operations are grouped by category. Registration order within a category is kept, and
        /// duplicates are not rejected.
        /// </summary>
        private readonly Dictionary<OperationCategory, List<OperationDescriptor>> m_operations = new Dictionary<OperationCategory, List<OperationDescriptor>>();
        private bool m_initialized;

        /// <summary>
        /// All registered operations
        /// </summary>
        public OperationDescriptor[] Operations => m_operations.Values.SelectMany(list => list).ToArray();

        /// <summary>
        /// All registered categories
        /// </summary>
        public System.Collections.Generic.ICollection<OperationCategory> Categories => m_operations.Keys;

        /// <summary>
        /// Returns the OperationDescriptor with the given id (or null if none is registered with the given id)
        /// </summary>
        /// <param name="id">the operation identifier</param>
        /// <returns>operation descriptor for the given identifier, or null</returns>
        public OperationDescriptor GetOperationDescriptor(string id)
        {
            // Does a linear scan. If several descriptors share an id, the first one registered in
            // the first category enumerated wins.
            return m_operations.Values.SelectMany(list => list).FirstOrDefault(descriptor => descriptor.Identifier == id);
        }

        /// <summary>
        /// Returns all registered operation for the given category. If none are registered, returns an empty array.
        /// </summary>
        /// <param name="category">the category</param>
        /// <returns>all registered operation descriptors for the given category, or an empty array</returns>
        public OperationDescriptor[] GetOperations(OperationCategory category)
        {
            if (category != null && m_operations.TryGetValue(category, out List<OperationDescriptor> descriptors))
                return descriptors.ToArray();
            return new OperationDescriptor[0];
        }

        /// <summary>
        /// Registers an operation
        /// </summary>
        /// <param name="descriptor">the operation's descriptor</param>
        public void RegisterOperation(OperationDescriptor descriptor)
        {
            // A null descriptor is ignored silently, but a null Category would throw as a
            // dictionary key.
            if (descriptor == null)
                return;

            if (!m_operations.TryGetValue(descriptor.Category, out List<OperationDescriptor> descriptors))
            {
                descriptors = new List<OperationDescriptor>();
                m_operations.Add(descriptor.Category, descriptors);
            }

            descriptors.Add(descriptor);
        }

        /// <summary>
        /// Registers an operation
        /// </summary>
        /// <param name="operationType">the new operation's type</param>
        public void RegisterOperation(Type operationType)
        {
            // Only strict subclasses qualify; Operation itself is rejected.
            if (operationType == null || !operationType.IsSubclassOf(typeof(Operation)))
                throw new ArgumentException("invalid operation type");

            RegisterOperation(OperationDescriptor.CreateFromType(operationType));
        }

        /// <summary>
        /// Initializes the registry with the given extension providers.
        /// </summary>
        /// <param name="providers">all extension providers</param>
        public void Initialize(IEnumerable<AnalysisExtensionProvider> providers)
        {
            // Providers register in enumeration order. Calling this again registers everything
            // twice, and m_initialized is never set.
            foreach (var provider in providers)
            {
                provider.RegisterAnalysisExtensions(this);
            }
        }
    }
}
