using System;
using System.Collections.Generic;
using calnera.browser.drawing;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.styles;

namespace calnera.browser.preview
{
    /// <summary>The viewer layers a preview adapter draws on.</summary>
    public enum ViewerLayer
    {
        Overlay,
        Preview,
        Tool,
        All,
    }

    /// <summary>How a viewer position is turned into image data coordinates.</summary>
    public enum ImageDataLocationStrategy
    {
        getCoordinatesFromViewerLocation,
        ClampToRegion,
        NearestRegion,
    }

    public enum FeedbackMessageType
    {
        Info,
        Warning,
        Error,
    }

    /// <summary>One line of feedback a preview shows over the viewer.</summary>
    public class FeedbackMessage
    {
        public FeedbackMessageType Type { get; set; }

        public string Text { get; set; }
    }

    /// <summary>The layer of temporary (not stored) objects a viewer shows while a preview or tool runs.</summary>
    public interface ITemporaryObjectLayer
    {
    }

    /// <summary>
    /// The temporary object layer of a 3D viewer: it also carries the box that limits the region a
    /// preview is computed for.
    /// </summary>
    public interface ITemporaryObjectLayer3d
    {
        event EventHandler PreviewBoxBoundsChanged;
        event EventHandler PreviewBoxBoundsChanging;

        bool IsPreviewBoxEnabled { get; set; }

        GeometryBounds PreviewBoxMaxBounds { get; set; }

        GeometryBounds PreviewBoxBounds { get; set; }
    }

    /// <summary>
    /// What a preview or analysis tool needs from the viewer it works on: temporary objects with
    /// their styles, notifications and messages, its feedback layer and the mapping between viewer
    /// and image data positions.
    /// </summary>
    public interface IPreviewAdapter
    {
        string PreviewName { get; set; }

        ViewerContext ViewerContext { get; }

        bool Is2D { get; }

        Layer FeedbackLayer { get; }

        bool HasObjects { get; }

        void BeginEdit(IEnumerable<StorageObject> objects, params IEngineRule[] styleRules);

        void EndEdit();

        void UpdateStyles(params IEngineRule[] styleRules);

        long[] FindObjects(ImageDataCoordinates location);

        long[] FindObjects(int viewerX, int viewerY);

        void ShowTextNotification(string text);

        void ShowProgressNotification(string text, int percentComplete);

        void HideNotifications();

        void ShowMessages(FeedbackMessage[] messages);

        void HideMessages();

        ITemporaryObjectLayer GetTemporaryObjectLayer();

        void RefreshObjects(long[] objectIds);

        StorageObject GetObject(long objectId);

        void ClearTemporaryObjects();

        ImageDataCoordinates? GetImageDataLocation(int viewerX, int viewerY, ImageDataLocationStrategy strategy = ImageDataLocationStrategy.getCoordinatesFromViewerLocation);

        System.Drawing.Point? GetViewerLocation(ImageDataCoordinates location);
    }
}
