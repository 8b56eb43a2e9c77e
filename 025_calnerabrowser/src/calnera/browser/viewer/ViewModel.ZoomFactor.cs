namespace calnera.browser
{
    public partial class ViewModel
    {
        /// <summary>The zoom factor of the view; 1 for views that do not zoom.</summary>
        public virtual double getZoomFactor()
        {
            return 1.0;
        }
    }
}
