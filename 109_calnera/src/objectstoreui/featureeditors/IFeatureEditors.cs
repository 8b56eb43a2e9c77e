using System.Windows.Forms;
using calnera.objectstore;
using calnera.objectstore.features;

namespace calnera.objectstoreui.featureeditors
{
    /// <summary>
    /// Interface of a feature editor provider
    /// </summary>
    public interface IFeatureEditorProvider
    {
        /// <summary>
        /// Registeres all available feature editors
        /// </summary>
        /// <param name="registry">Feature editor registry</param>
        void RegisterFeatureEditors(IFeatureEditorRegistry registry);
    }

    /// <summary>
    /// Interface of an feature editor registry
    /// </summary>
    public interface IFeatureEditorRegistry
    {
        /// <summary>
        /// Add an feature editor
        /// </summary>
        /// <param name="editor">Editor to register</param>
        void AddFeatureEditor(IFeatureEditor editor);

        /// <summary>
        /// Add an feature viewer
        /// </summary>
        /// <param name="viewer">Viewr to register</param>
        void AddFeatureViewer(IFeatureViewer viewer);
    }

    /// <summary>
    /// Interface of a feature editor
    /// </summary>
    public interface IFeatureEditor
    {
        /// <summary>
        /// Test if the editor accepts the feature factory
        /// </summary>
        bool CanCreate(IFeatureDescriptorFactory<IFeature> factory);

        /// <summary>
        /// Handle feature creation
        /// </summary>
        /// <param name="request">Feature creation request</param>
        void CreateFeature(CreateFeatureRequest request);
    }

    /// <summary>
    /// Interface of a feature viewer
    /// </summary>
    public interface IFeatureViewer
    {
        /// <summary>
        /// Test if the viewer accepts the feature factory
        /// </summary>
        bool CanView(IFeatureDescriptorFactory<IFeature> factory);

        /// <summary>
        /// Handle feature viewing
        /// </summary>
        void ViewFeature(
            IWin32Window owner, 
            IFeatureDescriptorFactory<IFeature> factory,
            ICustomFeatureDescriptor<IFeature> featureDescriptor);
    }
}
