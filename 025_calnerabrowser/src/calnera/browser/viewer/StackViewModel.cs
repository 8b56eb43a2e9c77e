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
            m_document = viewModelEventHandler?.getDocument();
            if (m_document != null)
            {
                m_document.StructureChanged += OnDocumentStructureChanged;
            }
        }

        private Document m_document;

        public ViewModelFeatures SupportedFeatures { get; set; } = ViewModelFeatures.All;

        private calnera.visionui.ObjectViewSettings m_objectSettings = new calnera.visionui.ObjectViewSettings { ShowObjects = true, Primary = new calnera.visionui.ObjectFilterSettings() }; // all objects: an empty filter (the tools read its tags)

        /// <summary>Which objects the view shows and how they are filtered; a change is told to the viewer context.</summary>
        public calnera.visionui.ObjectViewSettings ObjectSettings
        {
            get => m_objectSettings;
            set
            {
                if (m_objectSettings == value)
                {
                    return;
                }
                m_objectSettings = value;
                Events?.fireObjectSettingsChanged();
            }
        }

        private StackViewModelEventHandler Events => ViewModelEventHandler as StackViewModelEventHandler;

        public IImage5D getScope()
        {
            return m_scope;
        }

        /// <summary>
        /// Shows the scope from its first frame and plane with all channels visible.
        /// </summary>
        public virtual void setScope(IImage5D scope)
        {
            if (ReferenceEquals(m_scope, scope))
            {
                return;
            }
            m_scope = scope;
            m_tick = getTickMin();
            m_plane = getPlaneMin();
            m_visibleChannels = new int[0];
            if (scope != null)
            {
                updateConstraints(true);
            }
            Events?.fireScopeChanged(scope);
        }

        /// <summary>
        /// Brings frame, plane, channels and zoom back into what the scope has: a frame or plane past
        /// the last goes to the last, channels the scope lacks are hidden; resetChannelVisibility shows
        /// all channels. Called when the scope or its structure changes.
        /// </summary>
        protected virtual void updateConstraints(bool resetChannelVisibility)
        {
            if (resetChannelVisibility)
            {
                m_visibleChannels = Enumerable.Range(0, getChannelNumber()).ToArray();
            }
            else
            {
                m_visibleChannels = m_visibleChannels.Where(c => c < getChannelNumber()).ToArray();
            }
            m_tick = Clamp(m_tick, getTickMin(), getTickMax());
            m_plane = Clamp(m_plane, getPlaneMin(), getPlaneMax(m_tick));
            m_zoomFactor = Math.Min(Math.Max(m_zoomFactor, getZoomFactorMin()), getZoomFactorMax());
        }

        /// <summary>value within [min, max]; min when the range is empty (max wrapped below min).</summary>
        private static uint Clamp(uint value, uint min, uint max)
        {
            if (max == uint.MaxValue || max < min || value < min)
            {
                return min;
            }
            return Math.Min(value, max);
        }

        public uint getTick()
        {
            return m_tick;
        }

        /// <summary>The first frame the viewer can show.</summary>
        public virtual uint getTickMin()
        {
            return 0;
        }

        /// <summary>The first plane the viewer can show.</summary>
        public virtual uint getPlaneMin()
        {
            return 0;
        }

        public virtual uint getTickCount()
        {
            return m_scope == null ? 0u : (uint)m_scope.Bounds.SizeT;
        }

        public uint getPlane()
        {
            return m_plane;
        }

        public virtual uint getPlaneCount()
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

        /// <summary>
        /// Shows the given frame; frames outside the scope are refused. A frame with fewer planes
        /// brings the plane to its last one.
        /// </summary>
        public virtual void setTick(uint tick)
        {
            if (tick < getTickMin() || tick >= getTickCount())
            {
                throw new ArgumentOutOfRangeException(nameof(tick));
            }
            if (tick == m_tick)
            {
                return;
            }
            m_tick = tick;
            uint plane = Clamp(m_plane, getPlaneMin(), getPlaneMax(tick));
            Events?.fireFrameChanged(tick);
            if (plane != m_plane)
            {
                m_plane = plane;
                Events?.firePlaneChanged(plane);
            }
        }

        /// <summary>Shows the given plane; planes outside the scope are refused.</summary>
        public virtual void setPlane(uint plane)
        {
            if (plane < getPlaneMin() || plane >= getPlaneCount())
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

        public uint[] getVisibleChannels()
        {
            return m_visibleChannels.Select(c => (uint)c).ToArray();
        }

        public void setVisibleChannels(int[] channels)
        {
            if (channels.Any(c => c < 0))
            {
                throw new ArgumentOutOfRangeException(nameof(channels));
            }
            setVisibleChannels(channels.Select(c => (uint)c).ToArray());
        }

        /// <summary>Shows the given channels, hides the others; channels the scope lacks are refused.</summary>
        public virtual void setVisibleChannels(uint[] channels)
        {
            uint count = (uint)getChannelNumber();
            if (channels.Any(c => c >= count))
            {
                throw new ArgumentOutOfRangeException(nameof(channels));
            }
            m_visibleChannels = channels.Distinct().OrderBy(c => c).Select(c => (int)c).ToArray();
            Events?.fireChannelVisibilityChanged(getVisibleChannels());
        }

        public bool isChannelVisible(uint channel)
        {
            return m_visibleChannels.Contains((int)channel);
        }

        /// <summary>Shows or hides one channel; a channel the scope lacks is refused.</summary>
        public virtual void setChannelVisible(uint channel, bool visible)
        {
            if (channel >= getChannelNumber())
            {
                throw new ArgumentOutOfRangeException(nameof(channel));
            }
            if (visible == isChannelVisible(channel))
            {
                return;
            }
            var channels = m_visibleChannels.Select(c => (uint)c);
            setVisibleChannels((visible ? channels.Concat(new[] { channel }) : channels.Where(c => c != channel)).ToArray());
        }

        public override double getZoomFactor()
        {
            return m_zoomFactor;
        }

        /// <summary>The smallest zoom factor; no limit unless a viewer sets one.</summary>
        public virtual double getZoomFactorMin()
        {
            return double.Epsilon;
        }

        /// <summary>The largest zoom factor; no limit unless a viewer sets one.</summary>
        public virtual double getZoomFactorMax()
        {
            return double.MaxValue;
        }

        /// <summary>Sets the zoom, brought into the viewer's zoom range; zero or less is refused.</summary>
        public void setZoomFactor(double zoomFactor)
        {
            if (!(zoomFactor > 0))
            {
                throw new ArgumentOutOfRangeException(nameof(zoomFactor));
            }
            zoomFactor = Math.Min(Math.Max(zoomFactor, getZoomFactorMin()), getZoomFactorMax());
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

        /// <summary>The largest view bounds: all of the stack.</summary>
        public virtual Rectangle getViewBoundsMax()
        {
            return getStackBounds();
        }

        /// <summary>
        /// The stack point under a viewer point: viewer pixels plus the view offset, divided by the
        /// zoom, from the stack's origin. Invalid without a scope or outside the stack.
        /// </summary>
        public virtual ImageStackLocation TransformViewerLocation(Point viewerLocation)
        {
            return TransformViewerRectangle(new Rectangle(viewerLocation, Size.Empty));
        }

        /// <summary>The stack region round the given viewer points.</summary>
        public virtual ImageStackLocation TransformViewerPoints(Point[] viewerPoints)
        {
            if (viewerPoints == null || viewerPoints.Length == 0)
            {
                return ImageStackLocation.Invalid;
            }
            int left = viewerPoints.Min(p => p.X);
            int top = viewerPoints.Min(p => p.Y);
            return TransformViewerRectangle(Rectangle.FromLTRB(left, top, viewerPoints.Max(p => p.X), viewerPoints.Max(p => p.Y)));
        }

        /// <summary>The stack region under a viewer rectangle, cut to the stack; Invalid when none of it is on the stack.</summary>
        public virtual ImageStackLocation TransformViewerRectangle(Rectangle viewerRectangle)
        {
            double zoom = getZoomFactor();
            if (m_scope == null || !(zoom > 0))
            {
                return ImageStackLocation.Invalid;
            }
            Point offset = getViewOffset();
            Rectangle stack = getStackBounds();
            int left = stack.X + (int)Math.Floor((viewerRectangle.Left + offset.X) / zoom);
            int top = stack.Y + (int)Math.Floor((viewerRectangle.Top + offset.Y) / zoom);
            int right = stack.X + (int)Math.Floor((viewerRectangle.Right + offset.X) / zoom);
            int bottom = stack.Y + (int)Math.Floor((viewerRectangle.Bottom + offset.Y) / zoom);
            Rectangle bounds = Rectangle.FromLTRB(left, top, right, bottom);
            if (bounds.Width == 0 && bounds.Height == 0)
            {
                if (!stack.Contains(bounds.Location))
                {
                    return ImageStackLocation.Invalid;
                }
            }
            else
            {
                bounds.Intersect(stack);
                if (bounds.IsEmpty)
                {
                    return ImageStackLocation.Invalid;
                }
            }
            return new ImageStackLocation
            {
                Image = m_scope,
                Tick = m_tick,
                Plane = m_plane,
                Bounds = bounds,
                VisibleChannels = getVisibleChannels()
            };
        }

        /// <summary>
        /// The viewer rectangle showing a stack region; null when the region is of another scope,
        /// frame or plane than the shown one.
        /// </summary>
        public virtual Rectangle? TransformStackRectangle(ImageStackLocation location)
        {
            double zoom = getZoomFactor();
            if (location == null || location.IsInvalid || !ReferenceEquals(location.Image, m_scope) || location.Tick != m_tick || location.Plane != m_plane)
            {
                return null;
            }
            Point offset = getViewOffset();
            Rectangle b = location.Bounds;
            b.Offset(-getStackBounds().X, -getStackBounds().Y);
            int left = (int)Math.Round(b.Left * zoom) - offset.X;
            int top = (int)Math.Round(b.Top * zoom) - offset.Y;
            return Rectangle.FromLTRB(left, top, (int)Math.Round(b.Right * zoom) - offset.X, (int)Math.Round(b.Bottom * zoom) - offset.Y);
        }

        /// <summary>Takes the scope, frame, plane, channels, zoom and offset of another stack view.</summary>
        public override void copyState(ViewModel anotherViewModel)
        {
            base.copyState(anotherViewModel);
            if (!(anotherViewModel is StackViewModel other))
            {
                return;
            }
            setDocument(other.getDocument());
            setScope(other.getScope());
            if (other.getTick() < getTickCount())
            {
                setTick(other.getTick());
            }
            if (other.getPlane() < getPlaneCount())
            {
                setPlane(other.getPlane());
            }
            if (other.getChannelNumber() == getChannelNumber())
            {
                setVisibleChannels(other.getVisibleChannels());
            }
            setZoomFactor(other.getZoomFactor());
            setViewOffset(other.getViewOffset());
            ObjectSettings = other.ObjectSettings;
        }

        protected override void OnDocumentChanged(Document oldDocument, Document newDocument)
        {
            base.OnDocumentChanged(oldDocument, newDocument);
            if (m_document != null)
            {
                m_document.StructureChanged -= OnDocumentStructureChanged;
            }
            m_document = newDocument;
            if (m_document != null)
            {
                m_document.StructureChanged += OnDocumentStructureChanged;
            }
        }

        private void OnDocumentStructureChanged(object sender, DocumentStructureChangedEventArgs args)
        {
            if (m_scope == null || !ReferenceEquals(args.Image, m_scope))
            {
                return;
            }
            switch (args.Change)
            {
                case DocumentStructureChangedType.ChannelsInserted:
                    onChannelsInserted(args);
                    break;
                case DocumentStructureChangedType.ChannelsRemoved:
                    OnChannelsDeleted(args);
                    break;
                case DocumentStructureChangedType.FramesInserted:
                    onTicksInserted(args);
                    break;
                case DocumentStructureChangedType.RemovedTimePoints:
                    onTicksDeleted(args);
                    break;
                default:
                    updateConstraints(false);
                    break;
            }
        }

        /// <summary>Channels were inserted into the shown scope: visible channels behind them move up.</summary>
        protected virtual void onChannelsInserted(DocumentStructureChangedEventArgs args)
        {
            m_visibleChannels = m_visibleChannels.Select(c => c >= args.Index ? c + args.Count : c).ToArray();
            updateConstraints(false);
            Events?.fireChannelVisibilityChanged(getVisibleChannels());
        }

        /// <summary>Channels were deleted from the shown scope: they are hidden, those behind them move down.</summary>
        protected virtual void OnChannelsDeleted(DocumentStructureChangedEventArgs args)
        {
            m_visibleChannels = m_visibleChannels.Where(c => c < args.Index || c >= args.Index + args.Count)
                .Select(c => c >= args.Index + args.Count ? c - args.Count : c).ToArray();
            updateConstraints(false);
            Events?.fireChannelVisibilityChanged(getVisibleChannels());
        }

        /// <summary>Frames were inserted into the shown scope: the shown frame keeps its content.</summary>
        protected virtual void onTicksInserted(DocumentStructureChangedEventArgs args)
        {
            if (args.Index <= m_tick)
            {
                m_tick += (uint)args.Count;
            }
            updateConstraints(false);
            Events?.fireFrameChanged(m_tick);
        }

        /// <summary>Frames were deleted from the shown scope: a frame behind them moves down, a deleted one goes to the frame now in its place (or the last).</summary>
        protected virtual void onTicksDeleted(DocumentStructureChangedEventArgs args)
        {
            if (m_tick >= args.Index + args.Count)
            {
                m_tick -= (uint)args.Count;
            }
            else if (m_tick >= args.Index)
            {
                m_tick = (uint)args.Index;
            }
            updateConstraints(false);
            Events?.fireFrameChanged(m_tick);
        }

        public override void Free()
        {
            if (m_document != null)
            {
                m_document.StructureChanged -= OnDocumentStructureChanged;
                m_document = null;
            }
            base.Free();
        }
    }
}
