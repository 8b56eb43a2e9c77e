namespace calnera.browser.interop
{
    /// <summary>
    /// Shape of a feedback marker a tool places in a 3D view.
    /// </summary>
    public enum MarkerType
    {
        Box,
        Line,
        Object,
        Sphere,
        Region
    }

    /// <summary>
    /// A marker a tool placed in a 3D view; position and size are in stack coordinates.
    /// </summary>
    public interface IFeedbackMarker
    {
        int Id { get; }

        MarkerType Type { get; }

        Vector3 Position { get; set; }

        Vector3 Size { get; set; }

        bool Visibility { get; set; }
    }

    /// <summary>
    /// An object of the object store to be shown as a feedback marker.
    /// </summary>
    public class ObjectRef
    {
        public long ObjectId { get; set; }
        public Vector3 Position { get; set; }
        public Vector3 Size { get; set; }
    }

    /// <summary>
    /// The markers a 3D view removed.
    /// </summary>
    public class FeedbackMarkerEventArgs : System.EventArgs
    {
        public IFeedbackMarker[] Markers { get; set; }
    }

    public delegate void FeedbackMarkerEventHandler(IToolAdapter3d sender, FeedbackMarkerEventArgs e);
}
