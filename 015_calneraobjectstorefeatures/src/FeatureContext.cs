/*
 * Serves feature calculation for one document by opening an object store through the factory on
 * first use, then caching the commands, the feature store, the last loaded storage object and
 * stored feature records so that repeated lookups skip the store. GetObject, GetDocumentScope and
 * GetDbFeature all go through GetCommands, which goes through Store, so the first such call opens
 * the store. SetRequiredParts controls how much of each object GetObject loads, and SetScope fixes
 * the image that both GetDocumentScope overloads return. Dispose releases the commands, the store
 * and any disposable attached data.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using calnera.ImageAbstraction;
using calnera.objectstore.analysis;

namespace calnera.objectstore.features
{
    /// <summary>
    /// Feature context of a document feature provider.
    /// </summary>
    /// <seealso cref="IFeatureContext" />
    public class FeatureContext : IFeatureContext
    {
        /// <summary>
        /// Document.
        /// </summary>
        private IDocument m_document;

        /// <summary>
        /// Object store.
        /// </summary>
        private IObjectStore m_store;

        /// <summary>
        /// Store factory.
        /// </summary>
        private IObjectStoreFactory m_factory;

        /// <summary>
        /// Store commands.
        /// </summary>
        private IObjectStoreCommands m_commands;

        /// <summary>
        /// Required parts of the storage object.
        /// </summary>
        private ObjectParts m_parts;

        /// <summary>
        /// Storage object.
        /// </summary>
        private StorageObject m_object;

        /// <summary>
        /// Fixed scope of the feature.
        /// </summary>
        private IImage5D m_image;

        /// <summary>
        /// Feature store.
        /// </summary>
        private IFeatureStore m_featureStore;

        /// <summary>
        /// Db feature cache.
        /// </summary>
        private Dictionary<string, DbFeature> m_dbFeatures = new Dictionary<string, DbFeature>();

        /// <summary>
        /// Additional attached data.
        /// </summary>
        private ConcurrentDictionary<object, object> m_attachedData = new ConcurrentDictionary<object, object>();

        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureContext"/> class.
        /// </summary>
        /// <param name="document">Document of the features.</param>
        /// <param name="factory">Store factory.</param>
        /// <param name="featureStoreFactory">Feature store factory.</param>
        /// <param name="parts">Parts of the store objects which must be resolved.</param>
        public FeatureContext(IDocument document, IObjectStoreFactory factory, IFeatureStoreFactory featureStoreFactory, ObjectParts parts)
        {
            // Nothing is opened here; the store, commands and feature store are created only on
            // first use.
            m_document = document;
            m_factory = factory;
            FeatureStoreFactory = featureStoreFactory;
            m_parts = parts;
        }

        /// <inheritdoc/>
        public IObjectStoreFactory Factory => m_factory;

        /// <inheritdoc/>
        public IFeatureStoreFactory FeatureStoreFactory { get; }

        /// <inheritdoc/>
        public IObjectStore Store
        {
            get
            {
                // The store is created once from the factory, so a factory must be set before the
                // first access to Store, GetCommands or any lookup that needs them.
                if (m_store == null)
                {
                    m_store = m_factory.CreateStore();
                }

                return m_store;
            }

            private set
            {
                // Replacing the store disposes the previous one, so this context is treated as the
                // owner of any store it holds.
                if (m_store != null)
                {
                    m_store.Dispose();
                }

                m_store = value;
            }
        }

        /// <inheritdoc/>
        public IDocument Document => m_document;

        /// <inheritdoc />
        public IFeatureStore FeatureStore
        {
            get
            {
                // The feature store is read from the factory once and then reused; without a
                // factory the first access throws instead of returning null.
                if (m_featureStore == null)
                {
                    if (FeatureStoreFactory == null)
                    {
                        throw new Exception($"Cannot create {nameof(FeatureStore)}. FeatureStoreFactory is not set.");
                    }

                    m_featureStore = FeatureStoreFactory.FeatureStore;
                }

                return m_featureStore;
            }
        }

        /// <inheritdoc/>
        public virtual StorageObject GetObject(long id)
        {
            // A cache hit returns the object as it was loaded, so parts required later through
            // SetRequiredParts are not added to it.
            if (m_object != null && m_object.Id == id)
            {
                return m_object;
            }

            var commands = GetCommands();
            var obj = commands.GetObject(id);
            if (obj == null)
            {
                return null;
            }

            // Each part is loaded only if its flag is set; for example, with parts Geometry | Tags
            // both lists are filled, and with None only the base object is returned.
            if ((m_parts & ObjectParts.Geometry) == ObjectParts.Geometry)
            {
                obj.Geometries = commands.GetGeometry(id).ToList();
            }

            if ((m_parts & ObjectParts.Tags) == ObjectParts.Tags)
            {
                obj.Tags = commands.GetTags(id).ToList();
            }

            // Only a found object replaces the cached one; a null result leaves the previous
            // object cached.
            m_object = obj;
            return m_object;
        }

        /// <inheritdoc/>
        public IObjectStoreCommands GetCommands()
        {
            if (m_commands == null)
            {
                // Commands are built once from the store and shared by every lookup until Dispose.
                m_commands = GetStore().CreateCommands();
            }

            return m_commands;
        }

        /// <inheritdoc/>
        public IImage5D GetDocumentScope(StorageObject storageObject)
        {
            // An image set through SetScope takes precedence over any object, including a null
            // object.
            if (m_image != null)
            {
                return m_image;
            }

            if (storageObject == null)
            {
                return null;
            }

            if (m_document == null)
            {
                return null;
            }

            if (GetCommands() == null)
            {
                return null;
            }

            // The image is resolved from the document's image container for the given object.
            return GetCommands().GetImage(m_document.ImageContainer, storageObject);
        }

        /// <inheritdoc/>
        public IImage5D GetDocumentScope(long objectId)
        {
            if (m_image != null)
            {
                return m_image;
            }

            if (m_document == null)
            {
                return null;
            }

            var commands = GetCommands();
            if (commands == null)
            {
                return null;
            }

            // For the current object the image is resolved from the object itself, which avoids
            // the separate scope lookup below.
            if (m_object != null && m_object.Id == objectId)
            {
                return GetCommands().GetImage(m_document.ImageContainer, m_object);
            }

            // GetScope returns a nullable id; without a scope no image can be resolved and null is
            // returned.
            var scopeId = commands.GetScope(objectId);
            if (scopeId != null)
            {
                return commands.GetImage(m_document.ImageContainer, scopeId.Value);
            }

            return null;
        }

        /// <inheritdoc/>
        public DbFeature GetDbFeature(string identifier)
        {
            // A null result from the store is cached as well, so an unknown identifier is queried
            // only once.
            if (m_dbFeatures.TryGetValue(identifier, out var dbFeature))
            {
                return dbFeature;
            }

            dbFeature = GetCommands().GetStoredFeature(identifier);
            m_dbFeatures[identifier] = dbFeature;
            return dbFeature;
        }

        /// <inheritdoc/>
        public IObjectStore GetStore() => Store;

        /// <inheritdoc/>
        public void SetCurrentObject(StorageObject storageObject)
        {
            m_object = storageObject;
        }

        /// <inheritdoc/>
        public void SetRequiredParts(ObjectParts parts)
        {
            m_parts = parts;
        }

        /// <inheritdoc/>
        public void SetScope(IImage5D image)
        {
            m_image = image;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Commands are released before the store they were created from, and both fields are
            // cleared so that a later access would create new ones.
            if (m_commands != null)
            {
                m_commands.Dispose();
                m_commands = null;
            }

            if (m_store != null)
            {
                m_store.Dispose();
                m_store = null;
            }

            if (m_attachedData != null)
            {
                // Attached values are disposed when they implement IDisposable, since this context
                // owns what GetOrAdd stored.
                foreach (var value in m_attachedData.Values)
                {
                    if (value is System.IDisposable disposable)
                    {
                        disposable.Dispose();
                    }
                }

                m_attachedData = null;
            }

            m_factory = null;
        }

        /// <inheritdoc />
        /// <exception cref="InvalidCastException">Data in storage has not the expected type.</exception>
        public TValue GetOrAdd<TValue>(object key, Func<TValue> valueFactory) where TValue : class
        {
            // ConcurrentDictionary.GetOrAdd may run the factory more than once under concurrent
            // calls but keeps only one value; a stored value of a different type yields null
            // through the as cast.
            return m_attachedData.GetOrAdd(key, _ => valueFactory()) as TValue;
        }
    }
}
