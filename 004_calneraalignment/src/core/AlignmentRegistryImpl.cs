/*
 * Collects algorithm and optimizer descriptors contributed by plugins under the browser's
 * "alignment" extension point, and serves lookups and defaults from them. Every public member
 * calls checkInit before touching the two lists, and doInitialize fills them through the
 * lazy-initialization base class. Lookups compare identifiers by exact string equality and return
 * the first match in registration order. Defaults use the identifiers stored in
 * AlignmentCoreSettings and fall back to the first registered descriptor. The Default* instance
 * properties create a new object from that descriptor on each call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using calnera.browser.runtime;
using calnera.ImageAbstraction;

namespace calnera.alignment.core
{
    internal class AlignmentRegistryImpl : LazyRefInitialized, AlignmentRegistry
    {
        /// <summary>
        /// Filled only by doInitialize, in extension order. Duplicates are kept, so a later
        /// descriptor with a repeated identifier is never returned by a lookup.
        /// </summary>
        private readonly List<AlgorithmDescriptor> m_algorithms = new List<AlgorithmDescriptor>();

        private readonly List<OptimizerDescriptor> m_optimizers = new List<OptimizerDescriptor>();

        #region Exported members
        #region Methods

        #region AlgorithmDescriptor

        public virtual AlgorithmDescriptor get_AlgorithmDescriptor(string algorithmIdentifier)
        {
            checkInit();

            foreach (AlgorithmDescriptor descriptor in m_algorithms)
            {
                if (descriptor.Identifier == algorithmIdentifier)
                {
                    return descriptor;
                }
            }

            return null;
        }
        #endregion

        #region OptimizerDescriptor

        /// <summary>
        /// IndexerName changes the compiled name of this indexer as seen from other languages. C#
        /// callers still write registry[id], as AlignmentXmlSettings does.
        /// </summary>
        [IndexerName("OptimizerDescriptor")]
        public virtual OptimizerDescriptor this[string identifier]
        {
            get
            {
                checkInit();

                foreach (OptimizerDescriptor descriptor in m_optimizers)
                {
                    if (descriptor.Identifier == identifier)
                    {
                        return descriptor;
                    }
                }

                return null;
            }
        }
        #endregion

        public virtual AlgorithmDescriptor DefaultAlgorithmDescriptor
        {
            get
            {
                checkInit();

                AlgorithmDescriptor descriptor;
                descriptor = get_AlgorithmDescriptor(AlignmentCoreSettings.DefaultAlgorithmId);
                // Example: if the saved id matches no plugin and three descriptors are registered,
                // the first one added is returned. If none are registered, the result is null.
                if (descriptor == null  &&  m_algorithms.Count > 0)
                {
                    descriptor = m_algorithms[0];
                }

                return descriptor;
            }
        }

        public virtual AlignmentAlgorithm DefaultAlgorithm
        {
            get
            {
                checkInit();

                AlgorithmDescriptor descriptor = DefaultAlgorithmDescriptor;
                if (descriptor != null)
                {
                    AlignmentAlgorithm result = descriptor.CreateInstance();
                    // KeepAlive keeps the registry from becoming eligible for collection until
                    // after CreateInstance has returned.
                    GC.KeepAlive(this);
                    return result;
                }

                return null;
            }
        }

        public virtual OptimizerDescriptor DefaultOptimizerDescriptor
        {
            get
            {
                checkInit();

                OptimizerDescriptor descriptor;
                descriptor = this[AlignmentCoreSettings.DefaultOptimizerId];
                if (descriptor == null  &&  m_optimizers.Count > 0)
                {
                    descriptor = m_optimizers[0];
                }

                return descriptor;
            }
        }

        public virtual AlignmentOptimizer DefaultOptimizer
        {
            get
            {
                checkInit();

                OptimizerDescriptor descriptor = DefaultOptimizerDescriptor;
                if (descriptor != null)
                {
                    AlignmentOptimizer result = descriptor.CreateInstance();
                    GC.KeepAlive(this);
                    return result;
                }

                return null;
            }
        }

        public virtual ICollection<AlgorithmDescriptor> AllAlgorithms
        {
            get
            {
                checkInit();

                // AsReadOnly wraps the live list instead of copying it, so callers cannot modify
                // it but see the same contents.
                ReadOnlyCollection<AlgorithmDescriptor> result = m_algorithms.AsReadOnly();
                GC.KeepAlive(this);
                return result;
            }
        }

        public virtual ICollection<OptimizerDescriptor> AllOptimizers
        {
            get
            {
                checkInit();

                ReadOnlyCollection<OptimizerDescriptor> result = m_optimizers.AsReadOnly();
                GC.KeepAlive(this);
                return result;
            }
        }
        #endregion
        #endregion

        protected override void doInitialize(IProgressMonitor monitor)
        {
            const string ALIGNMENT_ID = "alignment";

            IExtensionPoint extensionPoint = Browser.ExtensionRegistry.getExtensionPoint(ALIGNMENT_ID);
            // Without this extension point both lists stay empty, so every lookup and default
            // returns null.
            if (extensionPoint == null)
            {
                return;
            }

            foreach (IExtension extension in extensionPoint.Extensions)
            {
                // Extensions whose object is not an IAlignmentPlugin are skipped. A plugin may
                // also return null for either collection, which adds nothing of that kind.
                IAlignmentPlugin plugin = (extension.getExtensionObject() as IAlignmentPlugin);
                if (plugin != null)
                {
                    ICollection<AlgorithmDescriptor> algorithms = plugin.GetAlgorithms();
                    if (algorithms != null)
                    {
                        m_algorithms.AddRange(algorithms);
                    }

                    ICollection<OptimizerDescriptor> optimizers = plugin.GetOptimizers();
                    if (optimizers != null)
                    {
                        m_optimizers.AddRange(optimizers);
                    }
                }
            }
        }
    }
}
