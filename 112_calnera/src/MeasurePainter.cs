/// <summary>
/// Draws the measurement overlay as soon as it is constructed, handing the caller's graphics,
/// zoomed stack rectangle, region and zoom factors to DrawShape, but only when the context has a
/// stack view model.
/// </summary>
class MeasurePainter : calnera.browser.MeasureShape
{
    public MeasurePainter(calnera.browser.ViewerContext context, System.Drawing.Graphics graphics, System.Drawing.Rectangle zoomedStackRect, System.Drawing.Rectangle regionRect, double zoomX, double zoomY) : base(context)
    {
        if (((calnera.browser.StackViewModelEventHandler)context).getStackViewModel() != null)
            DrawShape(graphics, context, zoomedStackRect, regionRect, zoomX, zoomY);
    }
};
