using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using calnera.browser.commands;
using calnera.browser.drawing;
using calnera.browser.image;
using calnera.ImageAbstraction;

namespace calnera.browser
{
    /// <summary>
    /// The host's 2D stack viewer, the viewer type documents open in: one plane of the shown
    /// image set at a time.
    /// </summary>
    public class StackViewerFactory : ViewerFactory
    {
        public StackViewerFactory()
        {
            Id = ViewerManager.DefaultViewerId;
            Label = "2D Viewer";
            ShortLabel = "2D";
            SortLabel = "000-" + Label;
            ShowInViewToolbar = true;
        }

        public override ViewModel createViewModel(ViewModelEventHandler viewModelEventHandler)
        {
            return new StackViewModel(viewModelEventHandler);
        }

        public override ViewerControl createViewerControl(ViewerContext viewerContext)
        {
            return new StackViewerControl(viewerContext);
        }

        public override void disposeViewerControl(ViewerControl viewerControlToDispose)
        {
            if (viewerControlToDispose is StackViewerControl control)
            {
                control.dispose();
                control.Dispose();
            }
        }
    }

    /// <summary>
    /// The control of the 2D viewer: the canvas showing the current plane of the view model's
    /// scope (each visible channel in its colour and display range, as the image core renders
    /// it) at the view model's zoom and offset, with the layers the tools draw on; below it the
    /// plane and time point sliders, above it the active tool's options. The tools take their
    /// mouse and key input from the canvas.
    /// </summary>
    public partial class StackViewerControl : Panel, ViewerControl
    {
        private readonly ViewerContext m_viewerContext;
        private readonly Canvas m_canvas;
        private readonly LayeredPane m_layeredPane;
        private readonly TrackBar m_planeSlider = new TrackBar { Dock = DockStyle.Fill, TickStyle = TickStyle.None, Minimum = 0, SmallChange = 1, LargeChange = 1 };
        private readonly TrackBar m_timeSlider = new TrackBar { Dock = DockStyle.Fill, TickStyle = TickStyle.None, Minimum = 0, SmallChange = 1, LargeChange = 1 };
        private readonly Label m_planeLabel = new Label { Dock = DockStyle.Left, Width = 110, TextAlign = ContentAlignment.MiddleLeft };
        private readonly Label m_timeLabel = new Label { Dock = DockStyle.Left, Width = 110, TextAlign = ContentAlignment.MiddleLeft };
        private readonly Panel m_planeBar = new Panel { Dock = DockStyle.Bottom, Height = 30 };
        private readonly Panel m_timeBar = new Panel { Dock = DockStyle.Bottom, Height = 30 };
        private readonly Panel m_toolOptions = new Panel { Dock = DockStyle.Top, Height = 30, Visible = false };
        private Document m_document;
        private bool m_updatingSliders;

        public StackViewerControl(ViewerContext viewerContext)
        {
            m_viewerContext = viewerContext;
            m_canvas = new Canvas(this) { Dock = DockStyle.Fill };
            m_layeredPane = new LayeredPane(m_canvas);
            m_planeBar.Controls.Add(m_planeSlider);
            m_planeBar.Controls.Add(m_planeLabel);
            m_timeBar.Controls.Add(m_timeSlider);
            m_timeBar.Controls.Add(m_timeLabel);
            Controls.Add(m_canvas);
            Controls.Add(m_planeBar);
            Controls.Add(m_timeBar);
            Controls.Add(m_toolOptions);
            m_planeSlider.ValueChanged += (s, e) =>
            {
                if (!m_updatingSliders)
                    StackViewModelCommands.SetPlane(m_viewerContext, m_planeSlider.Value);
            };
            m_timeSlider.ValueChanged += (s, e) =>
            {
                if (!m_updatingSliders)
                    StackViewModelCommands.SetFrame(m_viewerContext, m_timeSlider.Value);
            };

            m_viewerContext.DocumentChanged += onDocumentChanged;
            m_viewerContext.ScopeChanged += onViewChanged;
            m_viewerContext.FrameChanged += onViewChanged;
            m_viewerContext.PlaneChanged += onViewChanged;
            m_viewerContext.ViewPortChanged += onViewChanged;
            m_viewerContext.ChannelVisibilityChanged += onChannelVisibilityChanged;
            m_viewerContext.ToolChanged += onToolChanged;
            m_viewerContext.ObjectSettingsChanged += onViewChanged;
            Browser.JobManager.JobChanged += onJobChanged;
            setDocument(m_viewerContext.getDocument());
            updateSliders();
        }

        public Control getControl()
        {
            return this;
        }

        public Control getKeyControl()
        {
            return m_canvas;
        }

        public Control getMouseControl()
        {
            return m_canvas;
        }

        public object GetViewerSettings()
        {
            return null;
        }

        public LayeredPane getLayeredPane()
        {
            return m_layeredPane;
        }

        /// <summary>Lets go of the viewer context's and the document's events.</summary>
        public void dispose()
        {
            m_viewerContext.DocumentChanged -= onDocumentChanged;
            m_viewerContext.ScopeChanged -= onViewChanged;
            m_viewerContext.FrameChanged -= onViewChanged;
            m_viewerContext.PlaneChanged -= onViewChanged;
            m_viewerContext.ViewPortChanged -= onViewChanged;
            m_viewerContext.ChannelVisibilityChanged -= onChannelVisibilityChanged;
            m_viewerContext.ToolChanged -= onToolChanged;
            m_viewerContext.ObjectSettingsChanged -= onViewChanged;
            Browser.JobManager.JobChanged -= onJobChanged;
            setDocument(null);
            watchSelection(null);
            m_layeredPane.dispose();
        }

        private void setDocument(Document document)
        {
            if (m_document != null)
            {
                m_document.RegionModified -= onRegionModified;
                m_document.ColorSettingsChanged -= onColorSettingsChanged;
                m_document.StructureChanged -= onStructureChanged;
                m_document.ObjectChanged -= onObjectChanged;
            }
            m_document = document;
            if (m_document != null)
            {
                m_document.RegionModified += onRegionModified;
                m_document.ColorSettingsChanged += onColorSettingsChanged;
                m_document.StructureChanged += onStructureChanged;
                m_document.ObjectChanged += onObjectChanged;
            }
        }

        private void onDocumentChanged(ViewModel sender, DocumentChangedEventArgs e)
        {
            setDocument(e.NewDocument);
            refreshView();
        }

        private void onViewChanged(object sender, EventArgs e)
        {
            refreshView();
        }

        private void onChannelVisibilityChanged(StackViewModel sender, ChannelVisibilityChangedEventArgs e)
        {
            refreshView();
        }

        private void onRegionModified(object sender, RegionModifiedEventArgs e)
        {
            refreshView();
        }

        private void onColorSettingsChanged(object sender, ColorSettingsEventArgs e)
        {
            refreshView();
        }

        private void onStructureChanged(object sender, DocumentStructureChangedEventArgs e)
        {
            refreshView();
        }

        private void onObjectChanged(object sender, ObjectEventArgs e)
        {
            refreshView();
        }

        /// <summary>A job that wrote pixels without telling of them (e.g. an import) has finished.</summary>
        private void onJobChanged(calnera.browser.jobs.JobChangedEventArgs args)
        {
            if (args.State == calnera.browser.jobs.JobState.Completed)
                refreshView();
        }

        /// <summary>Above the canvas the options bar of the tool active in this viewer, while there is one.</summary>
        private void onToolChanged(string toolId)
        {
            BrowserUI.RunUI(() =>
            {
                m_toolOptions.Controls.Clear();
                Tool tool = BrowserUI.ToolManager.getActiveTool();
                bool shown = tool != null && ReferenceEquals(tool.getViewerContext(), m_viewerContext) && tool.OptionsBar.Container.Controls.Count > 0;
                if (shown)
                    m_toolOptions.Controls.Add(tool.OptionsBar.Container);
                m_toolOptions.Visible = shown;
            });
        }

        /// <summary>Draws the plane and its objects anew and brings the sliders to the view model, from any thread.</summary>
        private void refreshView()
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                if (IsHandleCreated)
                    BeginInvoke((Action)refreshView);
                return;
            }
            updateSliders();
            updateBounds();
            updateObjectLayer();
            m_canvas.InvalidatePlane();
        }

        private void updateSliders()
        {
            StackViewModel model = m_viewerContext.getStackViewModel();
            int planes = model == null ? 0 : (int)model.getPlaneCount();
            int ticks = model == null ? 0 : (int)model.getTickCount();
            m_updatingSliders = true;
            try
            {
                updateSlider(m_planeBar, m_planeSlider, m_planeLabel, "Plane", planes, model == null ? 0 : (int)model.getPlane());
                updateSlider(m_timeBar, m_timeSlider, m_timeLabel, "Time Point", ticks, model == null ? 0 : (int)model.getTick());
            }
            finally
            {
                m_updatingSliders = false;
            }
        }

        /// <summary>A slider shows only when there is more than one plane or time point to choose.</summary>
        private static void updateSlider(Panel bar, TrackBar slider, Label label, string what, int count, int value)
        {
            bar.Visible = count > 1;
            slider.Maximum = Math.Max(0, count - 1);
            slider.Value = Math.Min(Math.Max(0, value), slider.Maximum);
            label.Text = what + " " + (value + 1) + "/" + count;
        }

        /// <summary>
        /// The viewer context's bounds are the canvas' client area; the view model's view bounds
        /// the part of the zoomed stack it shows.
        /// </summary>
        private void updateBounds()
        {
            Rectangle client = new Rectangle(Point.Empty, m_canvas.ClientSize);
            m_viewerContext.setViewerBounds(client);
            StackViewModel model = m_viewerContext.getStackViewModel();
            model?.setViewBounds(new Rectangle(model.getViewOffset(), client.Size));
        }

        /// <summary>The current plane at the view model's zoom and offset, as large as the area; null when nothing is shown.</summary>
        private Bitmap renderPlane(Size size)
        {
            StackViewModel model = m_viewerContext.getStackViewModel();
            ScopeBasePtr scope = model == null ? ScopeBasePtr.Zero : model.getScope().TryGetScope();
            if (scope.IsNull || size.Width <= 0 || size.Height <= 0 || model.getPlaneCount() == 0)
                return null;
            double zoom = model.getZoomFactor();
            Rectangle stack = model.getStackBounds();
            Point offset = model.getViewOffset();
            Rectangle zoomed = new Rectangle((int)Math.Round(stack.X * zoom), (int)Math.Round(stack.Y * zoom),
                Math.Max(1, (int)Math.Round(stack.Width * zoom)), Math.Max(1, (int)Math.Round(stack.Height * zoom)));
            Rectangle region = new Rectangle(zoomed.X + offset.X, zoomed.Y + offset.Y, size.Width, size.Height);
            int[] channels = model.getVisibleChannels().Select(c => (int)c).ToArray();
            Bitmap bitmap = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
            if (channels.Length > 0)
            {
                Interpolation interpolation = zoom < 1 ? Browser.BrowserSettings.ImageInterpolation : Interpolation.Nearest;
                scope.readRegion(zoomed, region, bitmap, (int)model.getTick(), (int)model.getPlane(), interpolation, channels);
            }
            // Outside the stack nothing is drawn.
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Region outside = new Region(new Rectangle(Point.Empty, size)))
            {
                outside.Exclude(new Rectangle(-offset.X, -offset.Y, zoomed.Width, zoomed.Height));
                g.FillRegion(SystemBrushes.AppWorkspace, outside);
            }
            return bitmap;
        }

        /// <summary>The canvas: the plane, then the layers (the objects' layer at the bottom); it takes the focus when clicked, so the tools get the keys.</summary>
        private class Canvas : Control
        {
            private readonly StackViewerControl m_viewer;
            private Bitmap m_plane;
            private bool m_planeValid;

            public Canvas(StackViewerControl viewer)
            {
                m_viewer = viewer;
                SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.Selectable, true);
                BackColor = Color.Black;
            }

            /// <summary>The plane is drawn anew at the next paint.</summary>
            public void InvalidatePlane()
            {
                m_planeValid = false;
                Invalidate();
            }

            protected override void OnResize(EventArgs e)
            {
                base.OnResize(e);
                m_planeValid = false;
                m_viewer.updateBounds();
                m_viewer.updateObjectLayer();
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    m_plane?.Dispose();
                base.Dispose(disposing);
            }

            protected override void OnMouseDown(MouseEventArgs e)
            {
                Focus();
                Viewer viewer = BrowserUI.ViewerManager.getViewer(m_viewer.m_viewerContext);
                if (viewer != null)
                    BrowserUI.ViewerManager.activateViewer(viewer);
                base.OnMouseDown(e);
            }

            /// <summary>The arrow keys reach the tools too.</summary>
            protected override bool IsInputKey(Keys keyData)
            {
                return true;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                if (!m_planeValid)
                {
                    m_plane?.Dispose();
                    m_plane = m_viewer.renderPlane(ClientSize);
                    m_planeValid = true;
                }
                if (m_plane != null)
                    e.Graphics.DrawImageUnscaled(m_plane, 0, 0);
                else
                    e.Graphics.Clear(SystemColors.AppWorkspace);
                // The Paint event draws the layers over the plane: the objects' figures first.
                base.OnPaint(e);
            }
        }
    }
}
