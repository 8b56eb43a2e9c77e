using System.Drawing;
using System.Windows.Forms;
using calnera.browser.interop;

namespace calnera.browser
{
    /// <summary>The keyboard, picking and feedback markers of a 3D view for an active tool.</summary>
    public partial interface IToolAdapter3d
    {
        event MouseEventHandler MouseWheel;

        event KeyEventHandler KeyDown;

        event KeyEventHandler KeyUp;

        /// <summary>Raised when the view removed feedback markers (e.g. when it cleared its scene).</summary>
        event FeedbackMarkerEventHandler FeedbackMarkerRemoved;

        /// <summary>The voxel under the view location, or <see cref="DataPosition.Invalid"/>.</summary>
        DataPosition TransformToDataPosition(Point point2D);

        IFeedbackMarker AddPointFeedbackMarker(MarkerType type, Vector3 stackPoint3D, float size);

        IFeedbackMarker AddObjectFeedbackMarker(ObjectRef objectRef);

        IFeedbackMarker AddLineFeedbackMarker(Vector3 fromStackPoint3D, Vector3 toStackPoint3D);

        void RemoveFeedbackMarker(IFeedbackMarker marker);

        void RemoveAllFeedbackMarker();

        /// <summary>The id of the object under the view location, or 0.</summary>
        long FindObjectAt(Point point2D);

        /// <summary>Selects the object under the view location; false when there is none.</summary>
        bool SelectObjectAt(Point point2D);
    }
}
