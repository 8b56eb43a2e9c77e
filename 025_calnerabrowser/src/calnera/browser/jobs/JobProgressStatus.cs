using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace calnera.browser.jobs
{
    /// <summary>
    /// A status bar item that shows the progress of the newest running job of a job manager (system
    /// jobs left out); it hides while no such job runs. It reads the jobs' monitors on the UI thread, a few times a second.
    /// </summary>
    public class JobProgressStatus : ToolStripProgressBar
    {
        private readonly IJobManager m_jobManager;
        private readonly List<Job> m_running = new List<Job>();
        private readonly Timer m_timer = new Timer { Interval = 200 };

        public JobProgressStatus(IJobManager jobManager)
        {
            m_jobManager = jobManager;
            Visible = false;
            Minimum = 0;
            Maximum = 100;
            m_jobManager.JobChanged += OnJobChanged;
            m_timer.Tick += (s, e) => ShowProgress();
            m_timer.Start();
        }

        /// <summary>The job whose progress is shown; null while none runs.</summary>
        public Job ShownJob
        {
            get
            {
                lock (m_running)
                {
                    return m_running.LastOrDefault();
                }
            }
        }

        private void OnJobChanged(JobChangedEventArgs args)
        {
            lock (m_running)
            {
                if (args.Job is ISystemJob)
                {
                    return;
                }
                if (args.State == JobState.Running)
                {
                    m_running.Add(args.Job);
                }
                else
                {
                    m_running.Remove(args.Job);
                }
            }
        }

        private void ShowProgress()
        {
            Job job = ShownJob;
            Visible = job != null;
            if (job?.ProgressMonitor != null)
            {
                int percentage = Math.Max(0, Math.Min(100, job.ProgressMonitor.Percentage));
                Value = percentage;
                ToolTipText = job.Name + " (" + percentage + "%)";
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_jobManager.JobChanged -= OnJobChanged;
                m_timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
