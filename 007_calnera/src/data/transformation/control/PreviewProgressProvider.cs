// using calnera.browser.steps; (not in this code base; nothing of it is used here)
using calnera.browser.jobs;
using projection;
using System.Threading.Tasks;
using calnera.ImageAbstraction;

#nullable enable

namespace calnera.data.transformation.control
{
    /// <summary>
    /// Display progress of a preview in a <see cref="ProgressFigure"/>
    /// </summary>
    class PreviewProgressProvider : IJobProgressProvider
    {
        private ProgressFigure m_progressFigure;

        public PreviewProgressProvider(ProgressFigure progressFigure)
        {
            m_progressFigure = progressFigure;
        }

        /// <summary>
        /// Subscribes to the monitor's progress events; EndProgress must be called with the same
        /// monitor to detach the handler.
        /// </summary>
        public void BeginProgress(JobProgressMonitor jobProgressMonitor)
        {
            jobProgressMonitor.ProgressChanged += JobProgressMonitor_ProgressChanged;
        }

        public void EndProgress(JobProgressMonitor jobProgressMonitor)
        {
            jobProgressMonitor.ProgressChanged -= JobProgressMonitor_ProgressChanged;
        }

        private void JobProgressMonitor_ProgressChanged(IProgressMonitor sender, ProgressChangedEventArgs args)
        {
            // Updates and repaints the figure only when the task text or the percentage differs,
            // so repeated identical reports cause no redraw.
            if (m_progressFigure.ProgressText != sender.Task || m_progressFigure.PercentComplete != sender.Percentage) {
                m_progressFigure.ProgressText = sender.Task;
                m_progressFigure.PercentComplete = sender.Percentage;
                m_progressFigure.Invalidate();
                m_progressFigure.update();
            }
        }
    }
}
