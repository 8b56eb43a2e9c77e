using calnera.browser;
using calnera.ImageAbstraction;
using calnera.objectstore;

namespace calnera.objecttrackeditor.tools {
    /// <summary>
    /// Receiver for several context information changes
    /// </summary>
    public interface ContextListener {
        /// <summary>
        /// Structure changed, refresh window
        /// </summary>
        void OnStructureChanged(DocumentStructureChangedEventArgs args);

        /// <summary>
        /// Pixelsize changed, scale regions etc.
        /// </summary>
        void OnPixelSizeChanged(ScopeEventArgs args);

        /// <summary>
        /// Document closing (e.g. change z-slice), deactivate but be ready to continue
        /// </summary>
        void OnDocumentClosing(DocumentClosingEventArgs args);

        /// <summary>
        /// Viewer type changing (e.g. to series view), deactivate
        /// </summary>
        void OnViewerTypeChanging(System.EventArgs args);

        /// <summary>
        /// Document changed (e.g. change z-slice), be ready to continue
        /// </summary>
        void OnDocumentChanged(DocumentChangedEventArgs args);

        /// <summary>
        /// Plane changed (e.g. XY to XT), switch visibility of associated layers
        /// </summary>
        void OnPlaneChanged(FramePlaneEventArgs args);

        /// <summary>
        /// Frame changed (e.g. from T=0 to T=1), exchange or sort layers
        /// </summary>
        void OnFrameChanged(FramePlaneEventArgs args);

        /// <summary>
        /// Called when the visible region of the view changes.
        /// </summary>
        void OnViewPortChanged(ViewPortChangedEventArgs e);

        /// <summary>
        /// Called when the scope changes; pixel size changes come separately through
        /// OnPixelSizeChanged.
        /// </summary>
        void OnScopeChanged(ScopeEventArgs e);

        /// <summary>
        /// Notified when an object in the store changes.
        /// </summary>
        void OnObjectChanged(ObjectEventArgs args);
    }
}
