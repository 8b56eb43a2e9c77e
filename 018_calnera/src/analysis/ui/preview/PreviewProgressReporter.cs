// using calnera.analysis.core.precisepixel; (no such namespace; nothing of it is used here)
using calnera.browser;
// using calnera.objectstore.contracts; (no such namespace; nothing of it is used here)
// using calnera.objectstore.jobs; (no such namespace; nothing of it is used here)

namespace calnera.analysis.ui.preview
{
    /// <summary>
    /// Passes job progress and text to the preview's adapter as notifications, but only while
    /// CurrentJob is the same object as Preview.PreviewJob. Updates from any other job still change
    /// the stored values without reaching the display.
    /// </summary>
    internal class PreviewProgressReporter : IProgressControl, ITextControl
    {
        private string m_text = string.Empty;
        private int m_percentCompleted = 0;
        private Preview m_preview;
        /// <summary>
        /// This is compared by reference before every notification, so when left null it matches
        /// only a preview with no job.
        /// </summary>
        public calnera.browser.jobs.Job CurrentJob;

        public Preview Preview
        {
            get => m_preview;
            // The value must not be null, because its adapter is read at once to show a
            // zero-percent notification.
            set
            {
                m_preview = value;
                m_preview.PreviewAdapter?.ShowProgressNotification("Calculating Preview", 0);
            }
        }

        public int PercentComplete
        {
            get => m_percentCompleted;
            set
            {
                if (PercentComplete != value)
                {
                    m_percentCompleted = value;

                    if (CurrentJob == this.Preview.PreviewJob)
                    {
                        this.Preview.PreviewAdapter?.ShowProgressNotification(Text, PercentComplete);
                    }
                }
            }
        }
        public string Text
        {
            get => m_text;
            set
            {
                if (Text != value)
                {
                    m_text = value;
                    if (CurrentJob == this.Preview.PreviewJob)
                    {
                        // Before any percentage arrives, only the text is shown; once
                        // PercentComplete is above zero, for example 40, both are shown together.
                        if (PercentComplete > 0)
                        {
                            this.Preview.PreviewAdapter?.ShowProgressNotification(Text, PercentComplete);
                        }
                        else
                        {
                            this.Preview.PreviewAdapter?.ShowTextNotification(Text);
                        }
                    }
                }
            }
        }
        public bool IsDisposed => Preview.IsDisposed;

        /// <summary>
        /// Both values are reset without going through the setters, so assigning the old text or
        /// percentage afterwards counts as a change again.
        /// </summary>
        public void Clear()
        {
            m_percentCompleted = 0;
            m_text = string.Empty;

            if (CurrentJob == this.Preview.PreviewJob)
            {
                this.Preview.PreviewAdapter?.HideNotifications();
            }
        }

        public void Hide()
        {
            if (CurrentJob == this.Preview.PreviewJob)
            {
                this.Preview.PreviewAdapter?.HideNotifications();
            }
        }
    }
}
