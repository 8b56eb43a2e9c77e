/*
 * Base for tool models whose enabled state follows a viewer context. It re-checks compatibility
 * whenever the context is assigned or raises ViewerTypeChanged. Dispose deactivates the tool and
 * detaches the handler once.
 */
using System;
using calnera.browser;

namespace calnera.analysis.ui.wpf.tools
{
    public abstract class ViewerContextAwareToolModel : ToolModelBase, IViewerContextAwareToolModel
    {
        protected ViewerContext m_context;
        private bool m_isDisposed = false;

        public ViewerContext Context
        {
            get { return m_context; }
            set
            {
                // Detaches from the previous context before switching, so that a replaced context
                // no longer drives this model.
                if (m_context != null)
                {
                    m_context.ViewerTypeChanged -= HandleContextChanged;
                }

                m_context = value;

                if (m_context != null)
                {
                    m_context.ViewerTypeChanged += HandleContextChanged;
                }

                // Runs at once, even when the new context is null, which disables the tool.
                HandleContextChanged(this, EventArgs.Empty);
            }
        }

        protected virtual bool CompatibleWithContext
        {
            get
            {
                if (m_context == null)
                {
                    return false;
                }

                return calnera.browser.preview.PreviewAdapterFactory.SupportsPreviewAdapter(m_context);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (!m_isDisposed)
            {
                if (disposing)
                {
                    DisposeManaged();
                }
                m_isDisposed = true;
            }
        }

        protected virtual void DisposeManaged()
        {
            // Overrides must call this base method to detach the handler from the context.
            IsActive = false;

            if (m_context != null)
            {
                m_context.ViewerTypeChanged -= HandleContextChanged;

                m_context = null;
            }
        }

        private void HandleContextChanged(object sender, EventArgs e)
        {
            if (!CompatibleWithContext)
            {
                // An incompatible context deactivates and disables the tool. A compatible one only
                // re-enables it and does not reactivate it.
                IsActive = false;
                IsEnabled = false;
            }
            else
            {
                IsEnabled = true;
            }
        }
    }
}
