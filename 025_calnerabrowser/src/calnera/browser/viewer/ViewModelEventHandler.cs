namespace calnera.browser
{
    /// <summary>
    /// What a view model reports its changes to; the viewer context of the view model.
    /// </summary>
    public partial interface ViewModelEventHandler
    {
        Document getDocument();

        void fireViewPortChanged(ViewPortChangedEventArgs args);
    }

    /// <summary>
    /// What a stack view model reports its changes to.
    /// </summary>
    public partial interface StackViewModelEventHandler : ViewModelEventHandler
    {
        void fireScopeChanged(calnera.ImageAbstraction.IImage5D scope);

        void fireFrameChanged(uint frame);

        void firePlaneChanged(uint plane);

        void fireChannelVisibilityChanged(uint[] visibleChannels);

        /// <summary>The object view settings of the stack view changed.</summary>
        event System.EventHandler ObjectSettingsChanged;

        void fireObjectSettingsChanged();

        StackViewModel getStackViewModel();
    }
}
