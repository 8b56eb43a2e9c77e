using static calnera.BrowserUI;

namespace calnera.browser.objectclassification
{
    public class SingleInstanceClassification
    {
        private static readonly object instanceCreationLock = new object();
        private static ObjectClassificationController m_instance;

        /// <summary>
        /// Returns null unless the context, its document and its scope all exist. Otherwise it
        /// returns the single shared controller and creates it on first use.
        /// </summary>
        public static ObjectClassificationController GetInstance(ViewerContext viewerContext)
        {
            if (viewerContext is not null && viewerContext.getDocument() is not null && viewerContext.getStackViewModel().getScope() is not null)
            {
                lock (instanceCreationLock)
                { // get a lock so that there is no second view active at the moment
                    if (m_instance == null)
                    { // if we don't have an instance
                        m_instance = new ObjectClassificationController(viewerContext); // create one with the current viewer context
                        // Subscribes only when an instance is created, so at most one handler is
                        // attached while an instance exists.
                        calnera.BrowserUI.ViewerManager.ViewerContextDisposing += OnViewerContextDisposing;
                    }
                }
                return m_instance;
            }
            else return null;
        }

        /// <summary>
        /// Drops the shared controller only when its own context is disposed. Other contexts
        /// closing leave it in place.
        /// </summary>
        private static void OnViewerContextDisposing(ViewerContext viewerContext)
        {
            lock (instanceCreationLock)
            {
                if (ReferenceEquals(viewerContext, m_instance.ViewerContext))
                { //if the current viewer context gets closed we have to reset the instance and viewercontext
                    m_instance.ViewerContext = null;
                    m_instance = null;
                    // Unsubscribing here allows the next created instance to subscribe again
                    // without doubling the handler.
                    calnera.BrowserUI.ViewerManager.ViewerContextDisposing -= OnViewerContextDisposing; //if there is a new instance we have to remove this eventhandler and readd one to the new instance
                }
            }
        }


    }
}
