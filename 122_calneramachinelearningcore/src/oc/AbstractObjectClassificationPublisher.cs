/*
 * Base for publishers that write classification results back to the object store. The constructor
 * opens one commands object from the factory. When a stored feature descriptor is given, it also
 * builds a helper bound to that feature's id. Finish disposes the commands object and clears the
 * field, so it has to come after all use of the commands or helper.
 */
using calnera.objectstore;
using calnera.objectstore.features;

namespace calnera.machinelearning.core.oc
{
    public class AbstractObjectClassificationPublisher
    {
        protected IObjectStoreFactory m_objectStoreFactory = null;
        protected IObjectStoreCommands m_objectStoreCommands = null;
        protected StoredFeatureDescriptor m_storedFeature = null;
        protected StoredFeatureHelper m_helper = null;

        protected AbstractObjectClassificationPublisher(IObjectStoreFactory factory, StoredFeatureDescriptor storedFeature = null)
        {
            m_objectStoreFactory = factory;
            m_storedFeature = storedFeature;
            m_objectStoreCommands = m_objectStoreFactory.CreateCommands();

            if (m_storedFeature != null)
            {
                m_helper = new StoredFeatureHelper(m_objectStoreCommands, m_storedFeature.Id);
            }
        }

        public virtual void Finish()
        {
            m_objectStoreCommands.Dispose();
            m_objectStoreCommands = null;
        }
    }
}
