using System;
using System.Drawing;
using System.Linq;
using calnera.ImageAbstraction;

namespace calnera.browser.commands
{
    /// <summary>
    /// Changes what a viewer shows: scope, frame, plane, zoom, offset and visible channels. Each
    /// answers false when the viewer has no stack view model or refuses the value.
    /// </summary>
    public static class StackViewModelCommands
    {
        public static bool SetScope(ViewerContext viewerContext, IImage5D scope)
        {
            StackViewModel model = viewerContext?.getStackViewModel();
            if (model == null || scope == null)
            {
                return false;
            }
            model.setScope(scope);
            return true;
        }

        public static bool SetFrame(ViewerContext viewerContext, int frame)
        {
            StackViewModel model = viewerContext?.getStackViewModel();
            if (model == null || frame < 0 || frame >= model.getTickCount())
            {
                return false;
            }
            model.setTick((uint)frame);
            return true;
        }

        public static bool SetPlane(ViewerContext viewerContext, int plane)
        {
            StackViewModel model = viewerContext?.getStackViewModel();
            if (model == null || plane < 0 || plane >= model.getPlaneCount())
            {
                return false;
            }
            model.setPlane((uint)plane);
            return true;
        }

        /// <param name="keepCenter">True keeps the stack point at the middle of the viewer where it is.</param>
        public static bool SetZoom(ViewerContext viewerContext, double zoom, bool keepCenter = false)
        {
            StackViewModel model = viewerContext?.getStackViewModel();
            if (model == null || !(zoom > 0))
            {
                return false;
            }
            Size view = viewerContext.getViewerBounds().Size;
            double oldZoom = model.getZoomFactor();
            Point offset = model.getViewOffset();
            double centerX = (offset.X + view.Width / 2.0) / oldZoom;
            double centerY = (offset.Y + view.Height / 2.0) / oldZoom;
            model.setZoomFactor(zoom);
            if (keepCenter)
            {
                CenterOn(viewerContext, model, centerX, centerY);
            }
            return true;
        }

        /// <summary>Zooms and puts the stack point (centerX, centerY) at the middle of the viewer.</summary>
        public static bool SetZoom(ViewerContext viewerContext, double zoom, bool keepCenter, int centerX, int centerY)
        {
            if (!SetZoom(viewerContext, zoom, false))
            {
                return false;
            }
            CenterOn(viewerContext, viewerContext.getStackViewModel(), centerX, centerY);
            return true;
        }

        public static bool SetViewOffset(ViewerContext viewerContext, int x, int y)
        {
            StackViewModel model = viewerContext?.getStackViewModel();
            if (model == null)
            {
                return false;
            }
            model.setViewOffset(new Point(x, y));
            return true;
        }

        public static bool SetChannelVisibility(ViewerContext viewerContext, int[] visibleChannels)
        {
            StackViewModel model = viewerContext?.getStackViewModel();
            int count = model?.getChannelNumber() ?? 0;
            if (model == null || visibleChannels == null || visibleChannels.Any(c => c < 0 || c >= count))
            {
                return false;
            }
            model.setVisibleChannels(visibleChannels);
            return true;
        }

        public static bool SetChannelVisibility(ViewerContext viewerContext, uint channel, bool visible)
        {
            StackViewModel model = viewerContext?.getStackViewModel();
            if (model == null || channel >= model.getChannelNumber())
            {
                return false;
            }
            uint[] channels = model.getVisibleChannels();
            channels = visible ? channels.Concat(new[] { channel }).ToArray() : channels.Where(c => c != channel).ToArray();
            model.setVisibleChannels(channels);
            return true;
        }

        private static void CenterOn(ViewerContext viewerContext, StackViewModel model, double centerX, double centerY)
        {
            Size view = viewerContext.getViewerBounds().Size;
            double zoom = model.getZoomFactor();
            model.setViewOffset(new Point((int)Math.Round(centerX * zoom - view.Width / 2.0), (int)Math.Round(centerY * zoom - view.Height / 2.0)));
        }
    }
}
