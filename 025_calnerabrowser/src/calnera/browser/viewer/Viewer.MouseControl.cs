namespace calnera.browser
{
    public partial class Viewer
    {
        /// <summary>The control of this viewer that receives the mouse; null without a viewer control.</summary>
        public System.Windows.Forms.Control getMouseControl()
        {
            return getViewerControl()?.getMouseControl();
        }
    }
}
