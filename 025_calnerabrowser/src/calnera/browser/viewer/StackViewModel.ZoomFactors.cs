namespace calnera.browser
{
    public partial class StackViewModel
    {
        /// <summary>Screen pixels per image pixel across; the stack view zooms both axes alike.</summary>
        public double ZoomFactorX => getZoomFactor();

        /// <summary>Screen pixels per image pixel down; the stack view zooms both axes alike.</summary>
        public double ZoomFactorY => getZoomFactor();
    }
}
