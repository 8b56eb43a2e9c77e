/*
 * Arranges child controls below a header in three columns and two rows. The left column holds
 * TopPanel over BottomPanel, the center holds TopContent over BottomContent, and RightPanel spans
 * the full height. The areas are separated by 4-pixel slider gaps. Split positions are stored as
 * fractions, and the nested layout engine turns them into pixel bounds and keeps a LayoutData
 * snapshot in m_layoutData. The mouse handlers use that snapshot to hit-test the gaps, show a
 * floating SplitWindow as a drag preview and clamp it. On release they write the new fraction
 * back, which triggers a layout.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;

namespace calnera.objectstoreui.dialog;

[DesignerCategory("Generic")]
class ContentPanel : Panel {
    /// <summary>
    /// Width and height in pixels of the gaps between columns and between the top and bottom rows;
    /// these sizes are not scaled.
    /// </summary>
    private const int SliderSizeX = 4;
    private const int SliderSizeY = 4;
    /// <summary>
    /// Smallest size in pixels that a neighbouring area may shrink to while a splitter is dragged;
    /// only the drag clamps use it, not the layout itself.
    /// </summary>
    private const int MinComponentSize = 30;

    /// <summary>
    /// Horizontal scale factor from the last width scaling, so the minimum widths grow with it; for
    /// example at 1.5 MinLeftComponentSize is ceil(164 * 1.5) = 246.
    /// </summary>
    private float m_xScaling = 1;

    private bool m_showLeft = true;
    private bool m_showRight = true;
    private bool m_showBottom = true;

    /// <summary>
    /// Minimum left column width, enforced both during layout and while the left splitter is
    /// dragged.
    /// </summary>
    private int MinLeftComponentSize => (int) Math.Ceiling( 164 * m_xScaling );

    /// <summary>
    /// The right column's minimum width switches with IsRightPartLarge between 256 and 520 before
    /// scaling. DefaultRightComponentSize (330) is not a minimum but a target used only by
    /// UpdateRightPanel.
    /// </summary>
    private int MinRightComponentSize => IsRightPartLarge ? LargeRightComponentSize : SmallRightComponentSize;
    private int SmallRightComponentSize => (int) Math.Ceiling( 256 * m_xScaling );
    private int LargeRightComponentSize => (int) Math.Ceiling( 520 * m_xScaling );
    private int DefaultRightComponentSize => (int) Math.Ceiling( 330 * m_xScaling );

    /// <summary>
    /// SplitLeft is the left column width over the client width. SplitRight is where the right
    /// column starts, over the client width. SplitTop is the top row height over the height below
    /// the header. Layout rounds these to pixels and may override them with the minimum widths.
    /// </summary>
    private float m_splitLeft = 0.25f;
    private float m_splitRight = 0.75f;
    private float m_splitTop = 0.5f;

    /// <summary>
    /// Splitter being dragged, or None when no drag is in progress; OnMouseMove uses it to choose
    /// between cursor feedback and moving the preview.
    /// </summary>
    private ContentSplitter m_activeSplit;
    private SplitWindow m_splitWindow;
    /// <summary>
    /// Geometry from the most recent layout. Hit testing, drag clamping and UpdateRightPanel all
    /// read it, so it holds zeros until the first layout has run.
    /// </summary>
    private LayoutData m_layoutData;

    /// <summary>
    /// Client position of the mouse at drag start; the drag offset is measured from here and
    /// applied to the splitter's bounds from the last layout.
    /// </summary>
    private Point m_splitStartPos;

    private bool m_isRightPartLarge;

    /// <summary>
    /// Returns one shared engine instance, which keeps no state of its own.
    /// </summary>
    public override LayoutEngine LayoutEngine => ContentPanelLayout.Instance;

    /// <summary>
    /// The Show setters run a layout only when the value actually changes. In design mode hidden
    /// parts are laid out anyway.
    /// </summary>
    public bool ShowLeft {
        get { return m_showLeft; }
        set {
            if( m_showLeft != value ) {
                m_showLeft = value;
                PerformLayout();
            }
        }
    }

    public bool ShowRight {
        get { return m_showRight; }
        set {
            if( m_showRight != value ) {
                m_showRight = value;
                PerformLayout();
            }
        }
    }

    public bool IsRightPartLarge {
        get => m_isRightPartLarge;
        private set => m_isRightPartLarge = value;
    }

    /// <summary>
    /// Adjusts SplitRight when the right column's content changes. For large content it only
    /// narrows the center, so the right column is at least LargeRightComponentSize wide. At width
    /// 1000 and scale 1, f = (1000 - 520) / 1000 = 0.48, so a SplitRight of 0.75 becomes 0.48.
    /// Otherwise, unless growOnly is set, it halves the right column's share but never shrinks it
    /// below the default width. It divides by the last layout's width, so a layout must have run
    /// first.
    /// </summary>
    public void UpdateRightPanel( bool isLarge, bool showLargeCharts, bool growOnly ) {
        IsRightPartLarge = isLarge;

        if( isLarge || showLargeCharts ) {
            float f = (float) (m_layoutData.Width - LargeRightComponentSize) / (float) m_layoutData.Width;
            if( SplitRight > f ) {
                SplitRight = f;
            }
        } else {
            if( growOnly ) {
                return;
            }
            float f = (float) (m_layoutData.Width - DefaultRightComponentSize) / (float) m_layoutData.Width;
            // Example at width 1000 with SplitRight 0.48: halving gives 1 - 0.52 / 2 = 0.74 and
            // the default limit gives (1000 - 330) / 1000 = 0.67, so SplitRight becomes 0.67 and
            // the right column is 330 pixels wide.
            SplitRight = Math.Min( f, 1 - (1 - SplitRight) / 2 );
        }
    }

    public bool ShowBottom {
        get { return m_showBottom; }
        set {
            if( m_showBottom != value ) {
                m_showBottom = value;
                PerformLayout();
            }
        }
    }

    /// <summary>
    /// A changed fraction triggers a layout at once; the value is not range-checked here.
    /// </summary>
    public float SplitLeft {
        get { return m_splitLeft; }
        set {
            if( m_splitLeft != value ) {
                m_splitLeft = value;
                PerformLayout();
            }
        }
    }

    public float SplitRight {
        get { return m_splitRight; }
        set {
            if( m_splitRight != value ) {
                m_splitRight = value;
                PerformLayout();
            }
        }
    }

    public float SplitTop {
        get { return m_splitTop; }
        set {
            if( m_splitTop != value ) {
                m_splitTop = value;
                PerformLayout();
            }
        }
    }

    /// <summary>
    /// Child controls placed by the layout engine; any that are left null are skipped when bounds
    /// are assigned.
    /// </summary>
    public Control Header { get; set; }
    public Control TopPanel { get; set; }
    public Control TopContent { get; set; }
    public Control BottomPanel { get; set; }
    public Control BottomContent { get; set; }
    public Control RightPanel { get; set; }

    /// <summary>
    /// Records the width factor so the minimum-size properties scale with the form. A factor of 1,
    /// or a scaling without the width flag, keeps the previous value.
    /// </summary>
    protected override void ScaleControl( SizeF factor, BoundsSpecified specified ) {
        base.ScaleControl( factor, specified );

        if( factor.Width != 1 && (specified & BoundsSpecified.Width) == BoundsSpecified.Width ) {
            m_xScaling = factor.Width;
        }
    }

    /// <summary>
    /// Starts a splitter drag: finds the gap under the cursor and shows a preview window over it in
    /// screen coordinates. If no gap was hit, the splitter is None and the window has empty bounds
    /// until mouse up closes it.
    /// </summary>
    protected override void OnMouseDown( MouseEventArgs e ) {
        base.OnMouseDown( e );

        if( e.Button == MouseButtons.Left ) {
            m_activeSplit = m_layoutData.GetSplitPosition( e.Location );
            Rectangle rect = m_layoutData.GetSplitBounds( m_activeSplit );
            rect = RectangleToScreen( rect );
            m_splitWindow = new SplitWindow();
            m_splitWindow.Bounds = rect;
            m_splitWindow.Show();
            // Set again after Show because showing a form can apply its start position and move
            // it.
            m_splitWindow.Bounds = rect;
            m_splitStartPos = e.Location;
        }
    }

    /// <summary>
    /// Without a drag, the cursor shows which splitter is under the mouse; during a drag the
    /// preview follows the clamped position.
    /// </summary>
    protected override void OnMouseMove( MouseEventArgs e ) {
        base.OnMouseMove( e );

        if( m_activeSplit == ContentSplitter.None ) {
            switch( m_layoutData.GetSplitPosition( e.Location ) ) {
                case ContentSplitter.LeftSplit or ContentSplitter.RightSplit:
                    Cursor = Cursors.VSplit;
                    break;
                case ContentSplitter.TopSplit:
                    Cursor = Cursors.HSplit;
                    break;
                default:
                    Cursor = Cursors.Default;
                    break;
            }
        } else if( m_splitWindow != null ) {
            Rectangle rect = GetCheckedSplitPos( e.Location );
            rect = RectangleToScreen( rect );
            m_splitWindow.Bounds = rect;
        }
    }

    /// <summary>
    /// Ends the drag by converting the clamped preview rectangle back to a fraction. For the left
    /// splitter, the gap's left edge becomes the new left width. For the right splitter, the gap's
    /// right edge is where the right column starts. For the top splitter, the gap's top is measured
    /// from the header down.
    /// </summary>
    protected override void OnMouseUp( MouseEventArgs e ) {
        base.OnMouseUp( e );

        if( e.Button == MouseButtons.Left ) {
            Rectangle rect = GetCheckedSplitPos( e.Location );

            switch( m_activeSplit ) {
                case ContentSplitter.LeftSplit:
                    SplitLeft = rect.X / (float) m_layoutData.Width;
                    break;
                case ContentSplitter.RightSplit:
                    SplitRight = rect.Right / (float) m_layoutData.Width;
                    break;
                case ContentSplitter.TopSplit:
                    // Example: topY 30, height 600 and a gap top of 200 give (200 - 30) / 570 ≈
                    // 0.298.
                    SplitTop = (rect.Top - m_layoutData.topY) / (float) (m_layoutData.Height - m_layoutData.topY);
                    break;
            }
            m_activeSplit = ContentSplitter.None;

            if( m_splitWindow != null ) {
                m_splitWindow.Close();
                m_splitWindow.Dispose();
                m_splitWindow = null;
            }
            // Forces a layout even when no fraction changed, for example when the click hit no
            // splitter.
            PerformLayout();
        }
    }

    /// <summary>
    /// Moves the active splitter's gap by the mouse delta since mouse down and clamps it so the
    /// neighbouring areas keep their minimum sizes. When the limits conflict, the outer Math call
    /// wins: the left minimum for the left splitter, the right minimum for the right splitter and
    /// topY + 30 for the top splitter.
    /// </summary>
    private Rectangle GetCheckedSplitPos( Point mousePos ) {
        Rectangle rect = m_layoutData.GetSplitBounds( m_activeSplit );

        switch( m_activeSplit ) {
            case ContentSplitter.LeftSplit: // prevent from moving panels out
                rect.Offset( mousePos.X - m_splitStartPos.X, 0 );
                rect.X = Math.Max(
                    Math.Min( rect.X, m_layoutData.rightX - MinComponentSize ),
                    MinLeftComponentSize );
                break;
            case ContentSplitter.RightSplit:
                rect.Offset( mousePos.X - m_splitStartPos.X, 0 );
                rect.X = Math.Min(
                    Math.Max( rect.X, m_layoutData.centerX + MinComponentSize ),
                    m_layoutData.Width - MinRightComponentSize );
                break;
            case ContentSplitter.TopSplit:
                rect.Offset( 0, mousePos.Y - m_splitStartPos.Y );
                rect.Y = Math.Max(
                    Math.Min( rect.Y, m_layoutData.Height - MinComponentSize ),
                    m_layoutData.topY + MinComponentSize );
                break;
        }

        return rect;
    }

    private enum ContentSplitter {
        None,
        LeftSplit,
        RightSplit,
        TopSplit
    };

    private void InternalSetLayoutData( LayoutData layoutData ) {
        m_layoutData = layoutData;
    }

    /// <summary>
    /// Computes pixel geometry from the panel's client size, flags and split fractions, assigns it
    /// to the child controls and stores it on the panel for hit testing.
    /// </summary>
    private class ContentPanelLayout : LayoutEngine {
        public static ContentPanelLayout Instance = new();

        public override bool Layout( object container, LayoutEventArgs layoutEventArgs ) {
            ContentPanel contentPanel = container as ContentPanel;
            if( contentPanel == null ) {
                return base.Layout( container, layoutEventArgs );
            }

            Size clientSize = contentPanel.ClientSize;
            bool isDesignMode = contentPanel.DesignMode;

            LayoutData layoutData = new( clientSize );

            if( contentPanel.ShowLeft || isDesignMode ) {
                // The left width is the rounded fraction but at least the minimum; with width 1000
                // and SplitLeft 0.25 it is 250, and the center starts at 254. When the left column
                // is hidden, leftW and centerX stay 0.
                layoutData.leftW = (int) Math.Max(
                        contentPanel.MinLeftComponentSize,
                        Math.Round( clientSize.Width * contentPanel.SplitLeft )
                    );
                layoutData.centerX = layoutData.leftW + SliderSizeX;
            }

            if( contentPanel.ShowRight || isDesignMode ) {
                // The right width is whatever lies past the SplitRight position, but at least the
                // minimum. With width 1000 and SplitRight 0.75, 250 is raised to 256, so rightX is
                // 744 and the center is 744 - 4 - 254 = 486 wide.
                layoutData.rightW = Math.Max(
                        contentPanel.MinRightComponentSize,
                        clientSize.Width - (int) Math.Round( clientSize.Width * contentPanel.SplitRight )
                    );
                layoutData.rightX = clientSize.Width - layoutData.rightW;
                layoutData.centerW = layoutData.rightX - SliderSizeX - layoutData.centerX;
            } else {
                layoutData.centerW = layoutData.Width - layoutData.centerX;
            }

            // The header gets its preferred height across the full width, and every other area
            // starts below it.
            layoutData.topY = contentPanel.Header.GetPreferredSize( clientSize ).Height;
            if( contentPanel.ShowBottom || isDesignMode ) {
                // With height 600, topY 30 and SplitTop 0.5: topH = round(570 * 0.5) = 285,
                // bottomY = 319 and bottomH = 281. When the bottom is hidden, the top row takes
                // all the height below the header and bottomY stays at the client height.
                layoutData.topH = (int) Math.Round( (clientSize.Height - layoutData.topY) * contentPanel.SplitTop );
                layoutData.bottomY = layoutData.topY + layoutData.topH + SliderSizeY;
                layoutData.bottomH = clientSize.Height - layoutData.bottomY;
            } else {
                layoutData.topH = clientSize.Height - layoutData.topY;
            }

            if( contentPanel.Header != null ) {
                contentPanel.Header.Bounds = layoutData.HeaderBounds;
            }
            if( contentPanel.TopPanel != null ) {
                contentPanel.TopPanel.Bounds = layoutData.TopPanel;
            }
            if( contentPanel.TopContent != null ) {
                contentPanel.TopContent.Bounds = layoutData.TopContent;
            }
            if( contentPanel.BottomPanel != null ) {
                contentPanel.BottomPanel.Bounds = layoutData.BottomPanel;
            }
            if( contentPanel.BottomContent != null ) {
                contentPanel.BottomContent.Bounds = layoutData.BottomContent;
            }
            if( contentPanel.RightPanel != null ) {
                contentPanel.RightPanel.Bounds = layoutData.RightPanel;
            }

            contentPanel.InternalSetLayoutData( layoutData );

            // False tells the layout system that the container's parent does not need to
            // re-layout.
            return false;
        }
    }

    /// <summary>
    /// Pixel geometry of one layout pass. The constructor makes the whole client area the center
    /// top cell and leaves the left, right and bottom areas empty, so any part the engine does not
    /// set stays collapsed at its edge.
    /// </summary>
    private struct LayoutData {
        public int Width;
        public int Height;

        public int leftX;
        public int leftW;

        public int centerX;
        public int centerW;

        public int rightX;
        public int rightW;

        public int topY;
        public int topH;

        public int bottomY;
        public int bottomH;

        public LayoutData( Size clientSize ) {
            Width = clientSize.Width;
            Height = clientSize.Height;

            leftX = 0;
            leftW = 0;

            centerX = 0;
            centerW = clientSize.Width;

            rightX = clientSize.Width;
            rightW = 0;

            topY = 0;
            topH = clientSize.Height;

            bottomY = clientSize.Height;
            bottomH = 0;
        }

        public Rectangle HeaderBounds => new( 0, 0, Width, topY );

        public Rectangle TopPanel => new( leftX, topY, leftW, topH );
        public Rectangle TopContent => new( centerX, topY, centerW, topH );

        public Rectangle BottomPanel => new( leftX, bottomY, leftW, bottomH );
        public Rectangle BottomContent => new( centerX, bottomY, centerW, bottomH );

        public Rectangle RightPanel => new( rightX, topY, rightW, Height - topY );

        /// <summary>
        /// Tests the right gap first, then the top gap, then the left gap. Where the horizontal gap
        /// crosses the left vertical gap, the top splitter is chosen. The vertical gaps count only
        /// below the header.
        /// </summary>
        public ContentSplitter GetSplitPosition( Point p ) {
            if( p.X >= (centerX + centerW) && p.X <= rightX &&
                p.Y > topY ) {
                return ContentSplitter.RightSplit;
            }

            if( p.X <= (centerX + centerW) && (p.Y >= topY + topH) && p.Y <= bottomY ) {
                return ContentSplitter.TopSplit;
            }

            if( p.X >= (leftX + leftW) && p.X <= centerX &&
                p.Y > topY ) {
                return ContentSplitter.LeftSplit;
            }

            return ContentSplitter.None;
        }

        /// <summary>
        /// Returns a splitter's gap rectangle. The vertical gaps run from the header to the bottom,
        /// the horizontal gap runs from the left edge to the right column, and None gives
        /// Rectangle.Empty.
        /// </summary>
        public Rectangle GetSplitBounds( ContentSplitter position ) {
            switch( position ) {
                case ContentSplitter.LeftSplit:
                    return Rectangle.FromLTRB( leftX + leftW, topY, centerX, Height );
                case ContentSplitter.RightSplit:
                    return Rectangle.FromLTRB( centerX + centerW, topY, rightX, Height );
                case ContentSplitter.TopSplit:
                    return Rectangle.FromLTRB( 0, topY + topH, rightX, bottomY );
                default:
                    return Rectangle.Empty;
            }
        }
    }

    /// <summary>
    /// Borderless dark form used as the drag preview; it is shown without activation, so focus
    /// stays on the dialog, and it stays off the taskbar.
    /// </summary>
    private class SplitWindow : Form {
        protected override bool ShowWithoutActivation => true;

        public SplitWindow() {
            FormBorderStyle = FormBorderStyle.None;
            BackColor = SystemColors.ControlDarkDark;
            ShowInTaskbar = false;
        }
    }
};
