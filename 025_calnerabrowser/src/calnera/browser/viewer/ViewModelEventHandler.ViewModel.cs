namespace calnera.browser
{
    public partial interface ViewModelEventHandler
    {
        /// <summary>The view model whose changes this handler receives, or null before the viewer made it.</summary>
        ViewModel getViewModel();
    }
}
