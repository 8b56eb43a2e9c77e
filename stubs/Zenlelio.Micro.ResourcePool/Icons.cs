// Stand-in for the icon class of the maker's Zenlelio.Micro.ResourcePool assembly (absent from the tree).
// Each icon is looked up as a pack resource of this assembly; the images are absent, so an icon is null.
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Zenlelio.Micro.Resources
{
    public static class Icons
    {
        public static ImageSource AiSegmentedPolygonIcon => Load(nameof(AiSegmentedPolygonIcon));

        public static ImageSource Overlay3PointCircle => Load(nameof(Overlay3PointCircle));

        public static ImageSource OverlayAngle => Load(nameof(OverlayAngle));

        public static ImageSource OverlayArrow => Load(nameof(OverlayArrow));

        public static ImageSource OverlayCaliper => Load(nameof(OverlayCaliper));

        public static ImageSource OverlayCircle => Load(nameof(OverlayCircle));

        public static ImageSource OverlayClosedBezier => Load(nameof(OverlayClosedBezier));

        public static ImageSource OverlayClosedPolyline => Load(nameof(OverlayClosedPolyline));

        public static ImageSource OverlayClosedPolylineHoles => Load(nameof(OverlayClosedPolylineHoles));

        public static ImageSource OverlayDisconnectedAngle => Load(nameof(OverlayDisconnectedAngle));

        public static ImageSource OverlayDistance => Load(nameof(OverlayDistance));

        public static ImageSource OverlayEllipse => Load(nameof(OverlayEllipse));

        public static ImageSource OverlayEvents => Load(nameof(OverlayEvents));

        public static ImageSource OverlayInOutCircle => Load(nameof(OverlayInOutCircle));

        public static ImageSource OverlayLength => Load(nameof(OverlayLength));

        public static ImageSource OverlayLine => Load(nameof(OverlayLine));

        public static ImageSource OverlayMarker => Load(nameof(OverlayMarker));

        public static ImageSource OverlayMultiCaliper => Load(nameof(OverlayMultiCaliper));

        public static ImageSource OverlayMultiDistance => Load(nameof(OverlayMultiDistance));

        public static ImageSource OverlayOpenBezier => Load(nameof(OverlayOpenBezier));

        public static ImageSource OverlayOpenPolyline => Load(nameof(OverlayOpenPolyline));

        public static ImageSource OverlayOutInCircle => Load(nameof(OverlayOutInCircle));

        public static ImageSource OverlayPaletteGraphics => Load(nameof(OverlayPaletteGraphics));

        public static ImageSource OverlayRectangle => Load(nameof(OverlayRectangle));

        public static ImageSource OverlayText => Load(nameof(OverlayText));

        public static ImageSource OverlayTiltRectangle => Load(nameof(OverlayTiltRectangle));

        public static ImageSource OverlayX => Load(nameof(OverlayX));

        private static ImageSource Load(string name)
        {
            try
            {
                return new BitmapImage(new Uri("pack://application:,,,/Zenlelio.Micro.ResourcePool;component/Icons/" + name + ".png", UriKind.Absolute));
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is UriFormatException || ex is NotSupportedException || ex is InvalidOperationException)
            {
                return null;
            }
        }
    }
}
