using calnera.ImageAbstraction;
using System.Collections.Generic;

namespace calnera.objectstore.features
{
    /// <summary>
    /// Factory for creating feature contexts.
    /// </summary>
    public static class FeatureContextFactory
    {
        /// <summary>
        /// Gets an IFeatureContextFactory specific for the given document and analysis mode.
        /// </summary>
        /// <param name="document">Document for which a context should be created.</param>
        /// <param name="useAnalysis">True when the analysis database should be used.</param>
        /// <returns>An IFeatureContextFactory specific for given document and analysis mode.</returns>
        public static IFeatureContextFactory GetFactory(IDocument document, bool useAnalysis)
        {
            return new FeatureContextFactory1(document, useAnalysis);
        }

        /// <summary>
        /// Gets an IFeatureContextFactory specific for the given document and analysis mode.
        /// </summary>
        /// <param name="document">Document for which a context should be created.</param>
        /// <param name="factory">IObjectStoreFactory for the scope database.</param>
        /// <param name="featureStoreFactory">IFeatureStoreFactory for the scope database.</param>
        /// <returns>An IFeatureContextFactory specific for given document and analysis mode.</returns>
        public static IFeatureContextFactory GetFactory(IDocument document, IObjectStoreFactory factory, IFeatureStoreFactory featureStoreFactory)
        {
            return new FeatureContextFactory2(document, factory, featureStoreFactory);
        }

        /// <summary>
        /// Creates a IFeatureContext with ObjectParts depending on the given descriptors.
        /// </summary>
        /// <param name="document">Document for which a context should be created.</param>
        /// <param name="useAnalysis">True when the analysis database should be used.</param>
        /// <param name="features">Descriptors for which a context should be created.</param>
        /// <returns>IFeatureContext</returns>
        public static IFeatureContext ForDocument(IDocument document, bool useAnalysis, params IFeatureDescriptor<IFeature>[] features)
        {
            // The cast selects the IEnumerable overload, so the params array call does not recurse
            // into itself.
            return ForDocument(document, useAnalysis, (IEnumerable<IFeatureDescriptor<IFeature>>)features);
        }

        /// <summary>
        /// Creates a IFeatureContext with ObjectParts depending on the given descriptors.
        /// </summary>
        /// <param name="document">Document for which a context should be created.</param>
        /// <param name="useAnalysis">True when the analysis database should be used.</param>
        /// <param name="features">Descriptors for which a context should be created.</param>
        /// <returns>IFeatureContext</returns>
        public static IFeatureContext ForDocument(IDocument document, bool useAnalysis, IEnumerable<IFeatureDescriptor<IFeature>> features)
        {
            // Uses the registry's global storage provider, which may be null.
            var storageProvider = FeatureRegistry.Instance.StorageProvider;
            return ForDocument(document, storageProvider, useAnalysis, features);
        }

        /// <summary>
        /// Creates a IFeatureContext with ObjectParts depending on the given descriptors.
        /// </summary>
        /// <param name="document">Document for which a context should be created.</param>
        /// <param name="storageProvider">Storage provider for the document.</param>
        /// <param name="useAnalysis">True when the analysis database should be used.</param>
        /// <param name="features">Descriptors for which a context should be created.</param>
        /// <returns>IFeatureContext</returns>
        public static IFeatureContext ForDocument(IDocument document, IStoreFactoryProvider storageProvider, bool useAnalysis, IEnumerable<IFeatureDescriptor<IFeature>> features)
        {
            // Without a provider the context gets no factories, and accessing Store or
            // FeatureStore later will fail.
            if (storageProvider != null)
            {
                var objectStoreFactory = storageProvider.GetObjectStoreFactory(document, useAnalysis);
                var featureStoreFactory = storageProvider.GetFeatureStoreFactory(document, useAnalysis);
                return Create(document, objectStoreFactory, featureStoreFactory, features);
            }

            // Callers still get a context; only the storage-backed members are unusable.
            return Create(document, null, null, features);
        }

        /// <summary>
        /// Creates a IFeatureContext with ObjectParts depending on the given descriptors.
        /// </summary>
        /// <param name="document">Document for which a context should be created.</param>
        /// <param name="factory">Object store factory for access to score storage.</param>
        /// <param name="featureStoreFactory">Feature store factory for access to feature storage.</param>
        /// <param name="features">Descriptors for which a context should be created.</param>
        /// <returns>IFeatureContext</returns>
        public static IFeatureContext Create(IDocument document, IObjectStoreFactory factory, IFeatureStoreFactory featureStoreFactory, IEnumerable<IFeatureDescriptor<IFeature>> features)
        {
            // The context starts with no required parts, and the descriptors then widen them.
            var context = new FeatureContext(document: document, factory: factory, featureStoreFactory: featureStoreFactory, ObjectParts.None);
            context.SetRequiredParts(features);
            return context;
        }

        /// <summary>
        /// Creates a IFeatureContext with ObjectParts depending on the given descriptor.
        /// </summary>
        /// <param name="document">Document for which a context should be created.</param>
        /// <param name="factory">Object store factory for access to score storage.</param>
        /// <param name="featureStoreFactory">Feature store factory for access to feature storage.</param>
        /// <param name="feature">Descriptors for which a context should be created.</param>
        /// <returns>IFeatureContext</returns>
        public static IFeatureContext Create(IDocument document, IObjectStoreFactory factory, IFeatureStoreFactory featureStoreFactory, IFeatureDescriptor<IFeature> feature)
        {
            // A null descriptor leaves the required parts at None.
            var context = new FeatureContext(document: document, factory: factory, featureStoreFactory: featureStoreFactory, ObjectParts.None);
            context.SetRequiredParts(feature);
            return context;
        }

        /// <summary>
        /// IFeatureContextFactory implementation for document store
        /// </summary>
        /// <seealso cref="calnera.objectstore.features.IFeatureContextFactory" />
        private class FeatureContextFactory1 : IFeatureContextFactory
        {
            private calnera.ImageAbstraction.IDocument document;
            private bool useAnalysis;

            /// <summary>
            /// Initializes a new instance of the <see cref="FeatureContextFactory"/> class.
            /// </summary>
            /// <param name="document">Document to create a context for.</param>
            /// <param name="useAnalysis">True to use the analysis database.</param>
            public FeatureContextFactory1(IDocument document, bool useAnalysis)
            {
                this.document = document;
                this.useAnalysis = useAnalysis;
            }

            /// <inheritDoc />
            public IFeatureContext Create(IEnumerable<IFeatureDescriptor<IFeature>> features)
            {
                // Settings are captured at construction, and the storage provider is read again on
                // each Create call.
                return FeatureContextFactory.ForDocument(document, useAnalysis, features);
            }
        }

        /// <summary>
        /// IFeatureContextFactory implementation for arbitrary stores.
        /// </summary>
        /// <seealso cref="calnera.objectstore.features.IFeatureContextFactory" />
        private class FeatureContextFactory2 : IFeatureContextFactory
        {
            private calnera.ImageAbstraction.IDocument document;
            private IObjectStoreFactory factory;
            private IFeatureStoreFactory featureStoreFactory;

            /// <summary>
            /// Initializes a new instance of the <see cref="FeatureContextFactory"/> class.
            /// </summary>
            /// <param name="document">Document to create a context for.</param>
            /// <param name="factory">Object store factory for access to score storage.</param>
            /// <param name="featureStoreFactory">Feature store factory for access to feature storage.</param>
            public FeatureContextFactory2(IDocument document, IObjectStoreFactory factory, IFeatureStoreFactory featureStoreFactory)
            {
                this.document = document;
                this.factory = factory;
                this.featureStoreFactory = featureStoreFactory;
            }

            /// <inheritDoc />
            public IFeatureContext Create(IEnumerable<IFeatureDescriptor<IFeature>> features)
            {
                // Every context created here shares the same factory instances passed in at
                // construction.
                return FeatureContextFactory.Create(document, factory, featureStoreFactory, features);
            }
        }
    }
}
