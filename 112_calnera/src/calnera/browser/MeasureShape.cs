using System.Drawing;
using calnera.browser.drawing;
using calnera.ImageAbstraction;
namespace calnera.browser;
/// <summary>
/// A shape drawing overlay for measurements on the current stack view.
/// </summary>
public partial class MeasureShape : Shape
{
    private ViewerContext le;
    /// <summary>
    /// Creates a new MeasureShape with the specified context.
    /// </summary>
    public MeasureShape(ViewerContext context)
    {
        Context = context;
        ((Figure)this).ForegroundColor = Color.White;
        LineWidth = 3f;
    }
    /// <summary>
    /// The viewer context used for coordinate calculations.
    /// </summary>
    public ViewerContext Context
    {
        get { return le; }
        set { le = value; }
    }
    /// <summary>
    /// Draws the shape outline using document and scope parameters.
    /// </summary>
    protected override void outlineShape(Graphics graphics, Rectangle clipRectangle)
    {
        // Without a context or an open document there is nothing to measure, so nothing is drawn.
        if (Context == null || !Context.hasDocument())
            return;
        StackViewModel stackViewModel = ((StackViewModelEventHandler)Context).getStackViewModel();
        if (stackViewModel == null)
            return;

        // Both axes start from the same zoom, and only the axis with the larger pixel size is
        // stretched. Example: pixel size 2×1 at zoom 0.5 gives horizontal 2*0.5/1 = 1.0 and
        // vertical 0.5.
        double num = stackViewModel.getZoomFactor();
        double zoomY = stackViewModel.getZoomFactor();
        PixelSize pixelSize = stackViewModel.getScope().PixelSize;
        double x;
        double y;
        // Equal pixel sizes leave both zoom factors as they are.
        if (pixelSize.X > pixelSize.Y)
        {
            x = pixelSize.X;
            y = pixelSize.Y;
            num = x * num / y;
        }
        else if (pixelSize.X < pixelSize.Y)
        {
            x = pixelSize.X;
            y = pixelSize.Y;
            zoomY = y * zoomY / x;
        }
        Rectangle stackBounds = stackViewModel.getStackBounds();
        // The bounds are scaled by the same per-axis factors passed to DrawShape, so the overlay
        // and the rectangle stay aligned.
        RectUtil.Zoom(ref stackBounds, num, zoomY);
        DrawShape(graphics, Context, stackBounds, clipRectangle, num, zoomY);
    }
    /// <summary>
    /// Fills no shape content - measurement only.
    /// </summary>
    protected override void fillShape(Graphics graphics, Rectangle clipRectangle) { }
}
