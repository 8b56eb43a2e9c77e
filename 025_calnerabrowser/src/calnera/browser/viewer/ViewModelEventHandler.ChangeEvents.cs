namespace calnera.browser
{
    public partial interface ViewModelEventHandler
    {
        /// <summary>The view model shows another document (or none).</summary>
        event DocumentChangedEventHandler DocumentChanged;
    }

    public partial interface StackViewModelEventHandler
    {
        /// <summary>The stack view model shows another image set of its document.</summary>
        event ScopeEventHandler ScopeChanged;
    }
}
