namespace calnera.browser
{
    public partial class ViewerContext : ViewerContextEventHandler
    {
    }
}
