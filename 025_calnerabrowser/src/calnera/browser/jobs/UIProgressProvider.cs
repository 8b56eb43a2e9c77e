using System.Collections.Generic;
using System.Linq;
using System.Threading;
using calnera.ImageAbstraction;

namespace calnera.browser.jobs
{
    /// <summary>
    /// Where the progress controls of a UIProgressProvider are shown.
    /// </summary>
    public enum ProgressControlSettings
    {
        Default,
        ModalDialog,
    }

    /// <summary>
    /// Shows a job's progress in progress and text controls. The controls are updated on the
    /// thread that created the provider (the UI thread), not on the job's thread.
    /// </summary>
    public class UIProgressProvider : IJobProgressProvider
    {
        private readonly SynchronizationContext m_context;
        private readonly List<IProgressControl> m_progressControls = new List<IProgressControl>();
        private readonly List<ITextControl> m_taskControls = new List<ITextControl>();

        public UIProgressProvider()
            : this(ProgressControlSettings.Default)
        {
        }

        public UIProgressProvider(ProgressControlSettings settings)
        {
            Settings = settings;
            m_context = SynchronizationContext.Current;
        }

        public ProgressControlSettings Settings { get; }

        public void setProgressControl(IProgressControl control)
        {
            lock (m_progressControls)
            {
                m_progressControls.Add(control);
            }
        }

        public void setTaskControl(ITextControl control)
        {
            lock (m_taskControls)
            {
                m_taskControls.Add(control);
            }
        }

        public void removeAllControls()
        {
            lock (m_progressControls)
            {
                m_progressControls.Clear();
            }
            lock (m_taskControls)
            {
                m_taskControls.Clear();
            }
        }

        public void BeginProgress(JobProgressMonitor jobProgressMonitor)
        {
            jobProgressMonitor.ProgressChanged += OnProgressChanged;
            Post(() =>
            {
                foreach (IProgressControl control in ProgressControls())
                {
                    control.Clear();
                    control.PercentComplete = jobProgressMonitor.Percentage;
                }
                SetTask(jobProgressMonitor);
            });
        }

        public void EndProgress(JobProgressMonitor jobProgressMonitor)
        {
            jobProgressMonitor.ProgressChanged -= OnProgressChanged;
            Post(() =>
            {
                foreach (IProgressControl control in ProgressControls())
                {
                    control.Hide();
                }
            });
        }

        private void OnProgressChanged(IProgressMonitor sender, ProgressChangedEventArgs e)
        {
            Post(() =>
            {
                foreach (IProgressControl control in ProgressControls())
                {
                    control.PercentComplete = sender.Percentage;
                }
                SetTask(sender);
            });
        }

        private void SetTask(IProgressMonitor monitor)
        {
            string task = string.IsNullOrEmpty(monitor.SubTask) ? monitor.Task : monitor.SubTask;
            ITextControl[] controls;
            lock (m_taskControls)
            {
                controls = m_taskControls.ToArray();
            }
            foreach (ITextControl control in controls)
            {
                control.Text = task;
            }
        }

        private IProgressControl[] ProgressControls()
        {
            lock (m_progressControls)
            {
                return m_progressControls.Where(c => !c.IsDisposed).ToArray();
            }
        }

        private void Post(System.Action action)
        {
            if (m_context != null)
            {
                m_context.Post(_ => action(), null);
            }
            else
            {
                action();
            }
        }
    }
}
