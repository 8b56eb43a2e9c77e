namespace calnera.browser
{
    public delegate void ActiveStateChangedEventHandler(bool activated);

    public delegate void ToolChangedEventHandler(string toolId);

    // The active state of a viewer (through the viewer manager), zoom notifications and tool changes.
    public partial class ViewerContext
    {
        private ActiveStateChangedEventHandler m_activeStateChanged;

        /// <summary>Raised with true when this viewer becomes the active one, with false when it stops being it.</summary>
        public event ActiveStateChangedEventHandler ActiveStateChanged
        {
            add
            {
                if (m_activeStateChanged == null)
                {
                    calnera.BrowserUI.ViewerManager.ViewerContextActivated += onViewerContextActivated;
                    calnera.BrowserUI.ViewerManager.ViewerContextDeactivated += onViewerContextDeactivated;
                }
                m_activeStateChanged += value;
            }
            remove
            {
                m_activeStateChanged -= value;
                if (m_activeStateChanged == null)
                {
                    calnera.BrowserUI.ViewerManager.ViewerContextActivated -= onViewerContextActivated;
                    calnera.BrowserUI.ViewerManager.ViewerContextDeactivated -= onViewerContextDeactivated;
                }
            }
        }

        /// <summary>Raised when the viewer's tool changes (the id of the new tool).</summary>
        public event ToolChangedEventHandler ToolChanged;

        public bool isActive()
        {
            return calnera.BrowserUI.ViewerManager.getActiveViewerContext() == this;
        }

        /// <summary>Tells the listeners that the zoom of the viewer changed.</summary>
        public void fireZoomChanged(double zoomFactor)
        {
            fireViewPortChanged(new ViewPortChangedEventArgs(ViewPortChange.ZoomFactor));
        }

        public void fireToolChanged(string toolId)
        {
            ToolChanged?.Invoke(toolId);
        }

        private void onViewerContextActivated(ViewerContext viewerContext)
        {
            if (viewerContext == this)
                m_activeStateChanged?.Invoke(true);
        }

        private void onViewerContextDeactivated(ViewerContext viewerContext)
        {
            if (viewerContext == this)
                m_activeStateChanged?.Invoke(false);
        }
    }
}
