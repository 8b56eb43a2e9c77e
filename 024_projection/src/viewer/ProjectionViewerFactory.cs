/*
 * Lets the browser create and release the projection viewer. Its id is the one the 3D section
 * action places in cell (1,0). It pairs a ProjectionViewerModel with a ProjectionViewerControl and
 * frees each one on disposal.
 */
using calnera.browser;

using BrowserControls;

using System.Drawing;

namespace projection.viewer
{
    internal class ProjectionViewerFactory:ViewerFactory
    {
        public ProjectionViewerFactory()
        {
            this.Id = "projectionmodule.viewer.projection";
            this.Label = "Projection Viewer";
            this.ShortLabel = "Projection";
            // Gives the @2x image as the high-resolution version of the icon.
            this.image = new MultiresolutionImage(Resources.ProjectionIcon, new Image[] { Resources.ProjectionIcon_2x });
            this.ShowInViewToolbar = true;
        }

        public override ViewModel createViewModel(ViewModelEventHandler eventHandler)
        {
            return new ProjectionViewerModel(eventHandler);
        }

        /// <summary>
        /// A model of any other type becomes null and is skipped.
        /// </summary>
        public override void disposeViewModel(ViewModel viewModelToDispose)
        {
            (viewModelToDispose as ProjectionViewerModel)?.Free();
        }

        public override ViewerControl createViewerControl(ViewerContext viewerContext)
        {
            return new ProjectionViewerControl(viewerContext);
        }

        public override void disposeViewerControl(ViewerControl viewerControl)
        {
            // The direct cast throws InvalidCastException for a foreign control. Free runs before
            // Dispose.
            ProjectionViewerControl control = (ProjectionViewerControl)viewerControl;
            control.Free();
            control?.Dispose();
        }
    }
}
