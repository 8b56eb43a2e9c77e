/*
 * Provides the figures and colors the object tools draw with. A brush ellipse follows a center and
 * a radius and reports its area as an elliptic region mask. A region-mask figure tracks selection
 * and a figure type and restyles itself when either changes. ObjectToolsFigureStyle holds the
 * shared palette: its static Current instance supplies preview colors to the other tools, and its
 * UpdateVisuals picks outline, fill, dash and width for a DrawToolFigure.
 */
using calnera.objectstore.regionmask;
using calnera.objectstore.figures;
using geometry = calnera.objectstore.geometry;
using calnera.browser.drawing;
using Drawing = System.Drawing;

namespace calnera.objectstoreui.tools
{
    /// <summary>
    /// Circular brush outline whose bounds are rebuilt from its center and radius, with colors
    /// switched between a brush color and an eraser color.
    /// </summary>
    public class DrawToolBrushFigure : Ellipse, IRegionMaskProvider
    {
        int m_radius;
        /// <summary>drawing.Point centered at device independent origin</summary>
        Drawing.Point m_center = Drawing.Point.Empty;
        /// <summary>
        /// Color used when the eraser style is off; the two defaults are kept so that
        /// ResetBrushBaseColor and the eraser switch can return to them.
        /// </summary>
        Drawing.Color m_brushBaseColor;
        Drawing.Color m_defaultBrushColor, m_defaultEraseColor;

        public DrawToolBrushFigure(Drawing.Color brushColor, Drawing.Color eraseColor)
        {
            m_defaultBrushColor = brushColor;
            m_defaultEraseColor = eraseColor;
            ResetBrushBaseColor();
            Fill = true;
        }

        /// <summary>
        /// Write-only switch. True paints with the eraser default and leaves BrushBaseColor
        /// untouched, false reapplies BrushBaseColor, so switching back restores whatever base
        /// color was last set.
        /// </summary>
        public bool EraserStyle { set => SetBrushColor(value ? m_defaultEraseColor : BrushBaseColor); }

        public Drawing.Color BrushBaseColor
        {
            get => m_brushBaseColor;
            set
            {
                m_brushBaseColor = value;
                SetBrushColor(m_brushBaseColor);
            }
        }

        public void ResetBrushBaseColor() => BrushBaseColor = m_defaultBrushColor;

        /// <summary>
        /// The outline takes the color itself. The fill is the color passed through
        /// ColorUtils.ChangeColorBrightness with -0.2 and given alpha 90, so the fill stays partly
        /// transparent.
        /// </summary>
        private void SetBrushColor(Drawing.Color color)
        {
            ForegroundColor = color;
            BackgroundColor = Drawing.Color.FromArgb(
                90,
                ColorUtils.ChangeColorBrightness(color, -0.2f)
                );
        }

        /// <summary>
        /// Bounds are recomputed only when the value actually changes; assigning the same radius
        /// does nothing.
        /// </summary>
        public int Radius
        {
            get => m_radius;
            set
            {
                if (m_radius != value)
                {
                    m_radius = value;
                    setBounds(GetBoundsCore());
                }
            }
        }

        public Drawing.Point Center
        {
            get => m_center;
            set
            {
                if (m_center != value)
                {
                    m_center = value;
                    setBounds(GetBoundsCore());
                }
            }
        }

        /// <summary>
        /// Square of side 2*radius around the center. Center (10,10) with radius 5 gives a
        /// rectangle at (5,5) with width and height 10; a zero radius gives an empty rectangle at
        /// the center.
        /// </summary>
        private Drawing.Rectangle GetBoundsCore() => new Drawing.Rectangle(
            m_center.X - m_radius,
            m_center.Y - m_radius,
            2 * m_radius,
            2 * m_radius);

        /// <summary>
        /// Builds the mask from the current view bounds, first mapping them into stack coordinates
        /// when a transform is given; with null the bounds are used as they are.
        /// </summary>
        public RegionMask GetRegionMask(Transform? transform)
        {
            geometry.Bounds2D bounds = new(Bounds.Left, Bounds.Top, Bounds.Right, Bounds.Bottom);
            if (transform != null) bounds = transform.ToStack(bounds);
            return EllipseRegionMaskBuilder.GetRegionMask(bounds, 0.0);
        }
    }

    /// <summary>
    /// Region-mask figure for the drawing tools whose colors and line style follow its Selected and
    /// Type state.
    /// </summary>
    public class DrawToolFigure : RegionMaskFigure
    {
        bool m_selected;

        /// <param name="mask">creates a figure ready to edit</param>
        public DrawToolFigure(RegionMask mask) : base(mask)
        {
            CustomLineStylePattern = [2f, 4f];
            FigureStyle = ObjectToolsFigureStyle.Current;
            UpdateVisuals();
        }

        /// <summary>
        /// Only the base state is passed on here; selection, type and Origin start at their
        /// defaults of false, Normal and 0.
        /// </summary>
        public DrawToolFigure(DrawToolFigure other) : base(other) { }

        /// <summary>
        /// Changing the selection restyles and repaints the figure; assigning the current value is
        /// a no-op.
        /// </summary>
        public bool Selected
        {
            get => m_selected;
            set
            {
                if (m_selected != value)
                {
                    m_selected = value;
                    UpdateVisuals();
                    Invalidate();
                }
            }
        }

        FigureType m_type = FigureType.Normal;
        /// <summary>
        /// Like Selected, a change of type restyles and repaints the figure. Besides the colors,
        /// the type also decides dash style and line width in ObjectToolsFigureStyle.UpdateVisuals.
        /// </summary>
        public FigureType Type
        {
            get => m_type;
            set
            {
                if (m_type != value)
                {
                    m_type = value;
                    UpdateVisuals();
                    Invalidate();
                }
            }
        }

        public long Origin { get; internal set; }

        /// <summary>
        /// Any new mask turns the figure back into a normal one. Through the Type setter this also
        /// restyles and repaints the figure when its type was different.
        /// </summary>
        protected override void OnRegionMaskChanged()
        {
            base.OnRegionMaskChanged();
            Type = FigureType.Normal;
        }
    }

    public class ObjectToolsFigureStyle : ShapeStyle
    {
        public static readonly Drawing.Color DefaultSelectedShapeColor = Drawing.Color.FromArgb(255, 109, 182, 255);
        public static readonly float DefaultSelectionBightnessChange = -0.2f;

        public static readonly Drawing.Color DefaultProposalColor = Drawing.Color.FromArgb(255, 204, 204, 204);
        /// <summary>
        /// Proposal fill is the proposal gray passed through ChangeColorBrightness with -0.2 and
        /// given alpha 70; the roi box fill below is derived the same way.
        /// </summary>
        public static readonly Drawing.Color DefaultProposalFillColor = Drawing.Color.FromArgb(
            70,
            ColorUtils.ChangeColorBrightness(DefaultProposalColor, -0.2f));
        public static readonly Drawing.Color BrushDefaultColor = Drawing.Color.FromArgb(255, 255, 204, 0);

        public static readonly Drawing.Color EraserColor = Drawing.Color.FromArgb(255, 255, 124, 0);
        public static readonly Drawing.Color PreviewColor = Drawing.Color.FromArgb(255, 0, 255, 0);
        public static readonly Drawing.Color RoiBoxColor = Drawing.Color.FromArgb(255, 255, 202, 6);
        public static readonly Drawing.Color RoiBoxFillColor = Drawing.Color.FromArgb(
            70,
            ColorUtils.ChangeColorBrightness(RoiBoxColor, -0.2f));

        /// <summary>
        /// Shared, replaceable instance whose colors the tools copy into their preview figures when
        /// they create them, so a change here only reaches figures created afterwards.
        /// </summary>
        public static ObjectToolsFigureStyle Current = new ObjectToolsFigureStyle(DefaultShapeColor, DefaultSelectedShapeColor);

        /// <summary>
        /// Selection colors come from the given selected color, while proposals use the fixed
        /// default gray pair.
        /// </summary>
        public ObjectToolsFigureStyle(Drawing.Color shapeColor, Drawing.Color selectedShapeColor) : base(shapeColor)
        {
            SelectionOutlineColor = selectedShapeColor;
            SelectionFillColor = Drawing.Color.FromArgb(
                70,
                ColorUtils.ChangeColorBrightness(SelectionOutlineColor, -0.2f));
            ProposalColor = DefaultProposalColor;
            ProposalFillColor = DefaultProposalFillColor;
        }

        /// <summary>
        /// Derives every color from one base color. The selection outline is the base color changed
        /// by DefaultSelectionBightnessChange, proposals use the base color itself, and each fill
        /// is its outline changed by -0.2 with alpha 70.
        /// </summary>
        public ObjectToolsFigureStyle(Drawing.Color color) : base(color)
        {
            SelectionOutlineColor = ColorUtils.ChangeColorBrightness(color, DefaultSelectionBightnessChange);
            SelectionFillColor = Drawing.Color.FromArgb(
                70,
                ColorUtils.ChangeColorBrightness(SelectionOutlineColor, -0.2f));

            ProposalColor = color;
            ProposalFillColor = Drawing.Color.FromArgb(
                70,
                ColorUtils.ChangeColorBrightness(ProposalColor, -0.2f));
        }

        public Drawing.Color ProposalColor { get; init; }
        public Drawing.Color ProposalFillColor { get; init; }

        public Drawing.Color SelectionOutlineColor { get; init; }
        public Drawing.Color SelectionFillColor { get; init; }

        /// <summary>
        /// The shape must be a DrawToolFigure, or the cast throws InvalidCastException. Selection
        /// wins over type for colors: a selected proposal gets the selection colors but keeps the
        /// 1-pixel dashed line, because dash and width depend on Type alone.
        /// </summary>
        public override void UpdateVisuals(calnera.browser.drawing.Shape shape)
        {
            var figure = (DrawToolFigure)shape;

            if (figure.Selected)
            {
                figure.ForegroundColor = SelectionOutlineColor;
                figure.BackgroundColor = SelectionFillColor;
            }
            else
            {
                if (figure.Type == FigureType.Proposal)
                {
                    figure.ForegroundColor = ProposalColor;
                    figure.BackgroundColor = ProposalFillColor;
                }
                else
                {
                    figure.ForegroundColor = ShapeOutlineColor;
                    figure.BackgroundColor = ShapeFillColor;
                }
            }

            // Only Normal figures draw solid. Every other type uses the figure's custom pattern,
            // which is 2,4 for DrawToolFigure instances built from a mask.
            figure.LineStyle = figure.Type == FigureType.Normal ?
                Drawing.Drawing2D.DashStyle.Solid : Drawing.Drawing2D.DashStyle.Custom;
            figure.LineWidth = figure.Type == FigureType.Proposal ? 1f : 2f;
        }
    }
}
