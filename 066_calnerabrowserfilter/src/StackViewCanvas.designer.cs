using calnera;
using calnera.browser;
using calnera.browser.drawing;
using calnera.browser.image;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;

namespace calnera.browser.filter
{
    public class StackViewCanvas : System.Windows.Forms.Control
    {
        private ImageViewMode m_ViewMode;
        private int m_SplitAxisX;
        private int m_SplitAxisY;
        private System.Drawing.Image m_OrginalImage;
        protected bool m_drawImage = true;
        protected bool m_isDirty = false;
        private StackViewModel m_stackViewModel = null;
        private Layer m_overlay = null;
        private InfoFigure m_infoFigure = null;
        private ProgressFigure m_progressFigure;
        private System.Drawing.Bitmap m_backBuffer;

        public StackViewCanvas() : base()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            m_overlay = new Layer();
            m_infoFigure = new InfoFigure();
            m_overlay.add(m_infoFigure);
            m_progressFigure = new ProgressFigure();
            m_overlay.add(m_progressFigure);
            m_overlay.Repaint += OnPaintOverlay;
            ViewMode = ImageViewMode.Original;
        }

        public StackViewModel StackViewModel
        {
            get
            {
                return m_stackViewModel;
            }
            set
            {
                checked
                {
                    if (m_stackViewModel != null && ReferenceEquals(m_stackViewModel.getDocument(), null) == false)
                    {
                        Document document;
                        document = m_stackViewModel.getDocument();
                        document.RegionModified -= onRegionModified;
                        document.StructureChanged -= onDocumentStructureChanged;
                    }
                    m_stackViewModel = value;
                    if (value != null && ReferenceEquals(m_stackViewModel.getDocument(), null) == false)
                    {
                        Document document2;
                        document2 = m_stackViewModel.getDocument();
                        document2.RegionModified += onRegionModified;
                        document2.StructureChanged += onDocumentStructureChanged;
                    }
                    GC.KeepAlive(this);
                }
            }
        }

        public InfoFigure InfoFigure
        {
            get
            {
                return m_infoFigure;
            }
        }

        public ProgressFigure ProgressFigure
        {
            get
            {
                return m_progressFigure;
            }
        }

        public ImageViewMode ViewMode
        {
            get
            {
                return m_ViewMode;
            }
            set
            {
                m_ViewMode = value;
            }
        }

        public int SplitAxisX
        {
            get
            {
                return m_SplitAxisX;
            }
            set
            {
                m_SplitAxisX = value;
            }
        }

        public int SplitAxisY
        {
            get
            {
                return m_SplitAxisY;
            }
            set
            {
                m_SplitAxisY = value;
            }
        }

        public System.Drawing.Image OrginalImage
        {
            get
            {
                return m_OrginalImage;
            }
            set
            {
                m_OrginalImage = value;
            }
        }

        public void ForceRefresh()
        {
            Monitor.Enter(this);
            try
            {
                m_isDirty = true;
            }
            finally
            {
                Monitor.Exit(this);
            }
            BrowserUI.RunUI(Refresh);
            GC.KeepAlive(this);
        }

        protected override void OnPaint(PaintEventArgs args)
        {
            Rectangle rectangle9 = new Rectangle(0, 0, Width, Height);
            Monitor.Enter(this);
            try
            {
                if (m_drawImage && m_isDirty)
                {
                    updateBackBuffer(rectangle9);
                    m_isDirty = false;
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
            switch (ViewMode)
            {
                case ImageViewMode.Original:
                    global::FilterModuleFunctions.DrawImageOrBlack(args.Graphics, OrginalImage, ref rectangle9);
                    break;
                case ImageViewMode.Cache:
                    global::FilterModuleFunctions.DrawImageOrBlack(args.Graphics, m_backBuffer, ref rectangle9);
                    break;
                case ImageViewMode.Split_Horizontal:
                    {
                        Rectangle upper = new Rectangle(rectangle9.Left, rectangle9.Top, rectangle9.Width, SplitAxisY);
                        Rectangle lower = new Rectangle(rectangle9.Left, SplitAxisY + rectangle9.Top, rectangle9.Width, rectangle9.Height - SplitAxisY);
                        global::FilterModuleFunctions.DrawImageOrBlack(args.Graphics, m_backBuffer, ref upper);
                        global::FilterModuleFunctions.DrawImageOrBlack(args.Graphics, OrginalImage, ref lower);
                        args.Graphics.DrawLine(Pens.White, rectangle9.Left, SplitAxisY - 1, rectangle9.Right, SplitAxisY - 1);
                        args.Graphics.DrawLine(Pens.LightGray, rectangle9.Left, SplitAxisY, rectangle9.Right, SplitAxisY);
                        args.Graphics.DrawLine(Pens.DarkGray, rectangle9.Left, SplitAxisY + 1, rectangle9.Right, SplitAxisY + 1);
                        break;
                    }
                case ImageViewMode.Split_Vertical:
                    {
                        Rectangle left = new Rectangle(rectangle9.Left, rectangle9.Top, SplitAxisX, rectangle9.Height);
                        Rectangle right = new Rectangle(SplitAxisX + rectangle9.Left, rectangle9.Top, rectangle9.Width - SplitAxisX, rectangle9.Height);
                        global::FilterModuleFunctions.DrawImageOrBlack(args.Graphics, m_backBuffer, ref left);
                        global::FilterModuleFunctions.DrawImageOrBlack(args.Graphics, OrginalImage, ref right);
                        args.Graphics.DrawLine(Pens.White, SplitAxisX - 1, rectangle9.Top, SplitAxisX - 1, rectangle9.Bottom);
                        args.Graphics.DrawLine(Pens.LightGray, SplitAxisX, rectangle9.Top, SplitAxisX, rectangle9.Bottom);
                        args.Graphics.DrawLine(Pens.DarkGray, SplitAxisX + 1, rectangle9.Top, SplitAxisX + 1, rectangle9.Bottom);
                        break;
                    }
            }
            m_overlay.paint(args.Graphics, rectangle9);
            GC.KeepAlive(this);
        }

        protected override void OnPaintBackground(PaintEventArgs args)
        {
        }

        protected override void OnResize(EventArgs e)
        {
            m_infoFigure.Width = Width;
            m_progressFigure.Bounds = new Rectangle(10, checked(Height - 30), checked(Width - 20), 20);
            base.OnResize(e);
        }

        protected void OnPaintOverlay(object? sender, RepaintEventArgs e)
        {
            BrowserUI.RunAsync(Refresh);
            GC.KeepAlive(this);
        }

        private void onRegionModified(object sender, RegionModifiedEventArgs args)
        {
            Monitor.Enter(this);
            try
            {
                m_isDirty = true;
            }
            finally
            {
                Monitor.Exit(this);
            }
            BrowserUI.RunUI(Refresh);
            GC.KeepAlive(this);
        }

        private void onDocumentStructureChanged(object? __unnamed000, DocumentStructureChangedEventArgs args)
        {
            Monitor.Enter(this);
            try
            {
                m_isDirty = true;
            }
            finally
            {
                Monitor.Exit(this);
            }
            BrowserUI.RunUI(Refresh);
            GC.KeepAlive(this);
        }

        private void updateBackBuffer(Rectangle region)
        {
            if (m_backBuffer != null)
            {
                m_backBuffer.Dispose();
                m_backBuffer = null;
            }
            if (m_stackViewModel != null && ReferenceEquals(m_stackViewModel.getDocument(), null) == false)
            {
                ScopeBasePtr scope;
                scope = Image5DExtensions.TryGetScope(this.m_stackViewModel.getScope());
                double num;
                num = scope.PixelX / scope.PixelY;
                Rectangle rectangle2;
                rectangle2 = scope.BoundingRectangle;
                RectUtil.Zoom(ref rectangle2, num, 1.0);
                double width;
                width = region.Width;
                double num2;
                num2 = width / (double)rectangle2.Width;
                double height;
                height = region.Height;
                double num3;
                num3 = height / (double)rectangle2.Height;
                double num4;
                num4 = Math.Min(1.0, Math.Min(num2, num3));
                RectUtil.Zoom(ref rectangle2, num4, num4);
                int num5;
                num5 = rectangle2.Y + region.Y;
                int num6;
                num6 = rectangle2.X + region.X;
                Rectangle rectangle3;
                rectangle3 = new Rectangle(num6, num5, region.Width, region.Height);
                Bitmap bitmap2;
                bitmap2 = new Bitmap(rectangle3.Width, rectangle3.Height, PixelFormat.Format32bppArgb);
                if (rectangle2.Width * rectangle2.Height != 0)
                {
                    scope.readRegion(rectangle2, rectangle3, bitmap2, (int)this.m_stackViewModel.getTick(), (int)this.m_stackViewModel.getPlane(), calnera.Browser.BrowserSettings.ImageInterpolation, null);
                }
                m_backBuffer = bitmap2;
                return;
            }
            GC.KeepAlive(this);
        }
    }
}
