using System;
using System.Drawing;
using System.Linq;
using calnera.ImageAbstraction;

namespace calnera.browser
{
    /// <summary>
    /// The view of an image stack: the shown scope, frame (tick) and plane, the visible channels,
    /// zoom and offset.
    /// </summary>
    public partial class StackViewModel : ViewModel
    {
        /// <summary>What a viewer of the stack lets the user control.</summary>
        [Flags]
        public enum ViewModelFeatures
        {
            Empty = 0,
            ControlFrames = 1,
            ControlPlanes = 2,
            ControlChannels = 4,
            ControlZoom = 8,
            All = ControlFrames | ControlPlanes | ControlChannels | ControlZoom
        }

        private IImage5D m_scope;
        private uint m_tick;
        private uint m_plane;
        private int[] m_visibleChannels = new int[0];
        private double m_zoomFactor = 1;
        private Point m_viewOffset;

        public StackViewModel(ViewModelEventHandler viewModelEventHandler) : base(viewModelEventHandler)
        {
        }

        public ViewModelFeatures SupportedFeatures { get; set; } = ViewModelFeatures.All;

        private StackViewModelEventHandler Events => ViewModelEventHandler as StackViewModelEventHandler;

        public IImage5D getScope()
        {
            return m_scope;
        }

        /// <summary>
        /// Shows the scope from its first frame and plane with all channels visible.
        /// </summary>
        public void setScope(IImage5D scope)
        {
            if (ReferenceEquals(m_scope, scope))
            {
                return;
            }
            m_scope = scope;
            m_tick = 0;
            m_plane = 0;
            m_visibleChannels = scope == null ? new int[0] : Enumerable.Range(0, scope.Bounds.SizeC).ToArray();
            Events?.fireScopeChanged(scope);
        }

        public uint getTick()
        {
            return m_tick;
        }

        public uint getTickCount()
        {
            return m_scope == null ? 0u : (uint)m_scope.Bounds.SizeT;
        }

        public uint getPlane()
        {
            return m_plane;
        }

        public uint getPlaneCount()
        {
            return m_scope == null ? 0u : (uint)m_scope.GetSizeZ((int)m_tick);
        }

        /// <summary>The last frame; wraps to uint.MaxValue when there are no frames.</summary>
        public virtual uint getTickMax()
        {
            return getTickCount() - 1;
        }

        /// <summary>The last plane of the shown frame; wraps to uint.MaxValue when there are no planes.</summary>
        public virtual uint getPlaneMax()
        {
            return getPlaneCount() - 1;
        }

        /// <summary>The last plane of the given frame; wraps to uint.MaxValue when there are no planes.</summary>
        public virtual uint getPlaneMax(uint tick)
        {
            return m_scope == null ? uint.MaxValue : (uint)m_scope.GetSizeZ((int)tick) - 1;
        }

        public int getChannelNumber()
        {
            return m_scope == null ? 0 : m_scope.Bounds.SizeC;
        }

        /// <summary>Shows the given frame; frames outside the scope are refused.</summary>
        public void setTick(uint tick)
        {
            if (tick >= getTickCount())
            {
                throw new ArgumentOutOfRangeException(nameof(tick));
            }
            if (tick == m_tick)
            {
                return;
            }
            m_tick = tick;
            Events?.fireFrameChanged(tick);
        }

        /// <summary>Shows the given plane; planes outside the scope are refused.</summary>
        public void setPlane(uint plane)
        {
            if (plane >= getPlaneCount())
            {
                throw new ArgumentOutOfRangeException(nameof(plane));
            }
            if (plane == m_plane)
            {
                return;
            }
            m_plane = plane;
            Events?.firePlaneChanged(plane);
        }

        public int[] getVisibleChannels()
        {
            return (int[])m_visibleChannels.Clone();
        }

        public void setVisibleChannels(int[] channels)
        {
            int count = getChannelNumber();
            if (channels.Any(c => c < 0 || c >= count))
            {
                throw new ArgumentOutOfRangeException(nameof(channels));
            }
            m_visibleChannels = channels.Distinct().OrderBy(c => c).ToArray();
            Events?.fireChannelVisibilityChanged(getVisibleChannels());
        }

        public double getZoomFactor()
        {
            return m_zoomFactor;
        }

        public void setZoomFactor(double zoomFactor)
        {
            if (!(zoomFactor > 0))
            {
                throw new ArgumentOutOfRangeException(nameof(zoomFactor));
            }
            if (zoomFactor == m_zoomFactor)
            {
                return;
            }
            m_zoomFactor = zoomFactor;
            ViewModelEventHandler.fireViewPortChanged(new ViewPortChangedEventArgs(ViewPortChange.ZoomFactor));
        }

        public Point getViewOffset()
        {
            return m_viewOffset;
        }

        public void setViewOffset(Point offset)
        {
            if (offset == m_viewOffset)
            {
                return;
            }
            m_viewOffset = offset;
            ViewModelEventHandler.fireViewPortChanged(new ViewPortChangedEventArgs(ViewPortChange.Offset));
        }

        /// <summary>The xy bounds of the shown scope.</summary>
        public Rectangle getStackBounds()
        {
            return m_scope == null ? Rectangle.Empty : m_scope.Bounds.Bounds2D;
        }
    }
}
