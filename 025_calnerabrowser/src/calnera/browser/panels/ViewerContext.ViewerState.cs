namespace calnera.browser
{
    public partial class ViewerContext
    {
        static ViewerContext()
        {
            BrowserUI.ViewerManager.ViewerContextDisposing += viewerContext => viewerContext.IsDisposed = true;
        }

        /// <summary>Raised when the viewer's colour bar is shown, hidden or changed.</summary>
        public event System.EventHandler ColorBarStateChanged;

        public void fireColorBarStateChanged()
        {
            ColorBarStateChanged?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>Whether the viewer of this context has been closed.</summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Asks the parts working on this viewer whether its document may close, without letting
        /// go of it; returns false when one of them refuses.
        /// </summary>
        public bool CanCloseDocument(object userData)
        {
            if (m_document == null)
            {
                return true;
            }
            var args = new DocumentClosingEventArgs(m_document, this);
            DocumentClosing?.Invoke(this, args);
            return !args.Cancel;
        }
    }
}
