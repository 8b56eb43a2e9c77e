/*
 * A lazily built singleton that records feature editors and viewers and picks one for a given
 * factory. On first access to Instance, the constructor asks every provider at ExtensionPointID to
 * register through AddFeatureEditor and AddFeatureViewer. The static lookups then scan these lists
 * in registration order, so when two editors accept the same factory, the one registered first is
 * used.
 */
using calnera.browser.runtime;
using calnera.objectstore.features;
using calnera.objectstoreui.featureeditors;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace calnera.objectstoreui.featureeditors
{
    class FeatureEditorSupport : IFeatureEditorRegistry
    {
        public const string ExtensionPointID = "objectstoreui.featureeditor";
        static FeatureEditorSupport m_instance;
        /// <summary>
        /// Lock object for creating the singleton.
        /// </summary>
        static object m_syncRoot = new object();

        List<IFeatureEditor> m_editors = new List<IFeatureEditor>();
        List<IFeatureViewer> m_viewers = new List<IFeatureViewer>();

        private FeatureEditorSupport()
        {
            // Registration runs inside the constructor, so both lists are complete before
            // m_instance is assigned.
            ExtensionHelper.InitExtensions<IFeatureEditorProvider, IFeatureEditor>(ExtensionPointID, provider =>
               provider.RegisterFeatureEditors(this));
        }

        void IFeatureEditorRegistry.AddFeatureEditor(IFeatureEditor editor)
        {
            m_editors.Add(editor);
        }

        void IFeatureEditorRegistry.AddFeatureViewer(IFeatureViewer viewer)
        {
            m_viewers.Add(viewer);
        }

        public static FeatureEditorSupport Instance
        {
            get {
                // Double-checked locking: the outer check skips the lock once created, and the
                // inner check stops a second thread that waited on the lock from building another
                // instance.
                if (m_instance == null)
                {
                    lock (m_syncRoot)
                    {
                        if (m_instance == null)
                            m_instance = new FeatureEditorSupport();
                    }
                }
                return m_instance;
            }
        }

        public static bool CanCreate(IFeatureDescriptorFactory<IFeature> factory)
        {
            // Unlike GetEditor, this passes a null factory straight on to each editor's CanCreate.
            return Instance.m_editors.Any(e => e.CanCreate(factory));
        }

        public static bool CanView(IFeatureDescriptorFactory<IFeature> factory)
        {
            return Instance.m_viewers.Any(e => e.CanView(factory));
        }

        public static IFeatureEditor GetEditor(IFeatureDescriptorFactory<IFeature> factory)
        {
            if (factory == null)
                return null;
            // Returns null when no registered editor accepts the factory.
            return Instance.m_editors.FirstOrDefault(e => e.CanCreate(factory));
        }

        public static IFeatureViewer GetViewer(IFeatureDescriptorFactory<IFeature> factory)
        {
            if (factory == null)
                return null;
            return Instance.m_viewers.FirstOrDefault(e => e.CanView(factory));
        }
    }
}
