/*
 * Adapts an IProgressMonitor to the native progress and cancel delegates. The constructor starts a
 * task with total 1.0 and wraps SetProgress and IsCancellationRequested, and Dispose drops both
 * delegates.
 */
using System;
using calnera.ImageAbstraction;

namespace calnera.processing.itk
{
    unsafe partial class NativeMethods
    {
        internal class ProgressCallback : IDisposable
        {
            readonly IProgressMonitor m_monitor;

            public itk_progress_handler_t? Progress { get; private set; }

            public itk_cancel_source_t? Cancel { get; private set; }
            public ProgressCallback(IProgressMonitor monitor)
            {
                m_monitor = monitor;
                m_monitor.BeginTask(1.0);
                // Holding the delegates in properties keeps them alive while native code may call
                // them; after Dispose they can be collected.
                Progress = new itk_progress_handler_t(SetProgress);
                Cancel = new itk_cancel_source_t(IsCancellationRequested);
            }

            void SetProgress(double progress)
            {
                m_monitor.SetWorkDone(progress);
            }

            private bool IsCancellationRequested()
            {
                return m_monitor.IsCanceled;
            }

            public void Dispose()
            {
                Progress = null;
                Cancel = null;
            }
        }
    }
}
