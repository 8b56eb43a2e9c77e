using calnera.eve.model;
using System;
using System.Threading;

namespace calnera.eveviewer.Services
{
    /// <summary>
    /// Base class for all 4D viewer services providing centralized render model notification.
    /// 
    /// This class implements a thread-safe notification batching pattern that allows services
    /// to accumulate multiple model changes and fire a single coordinated update event.
    /// </summary>
    internal class ServiceBase
    {
        protected readonly EveViewerModel m_viewerModel;
        /// <summary>
        /// Bit set of pending EveModelChanges flags, cleared when an update fires.
        /// </summary>
        private int m_changes;
        /// <summary>
        /// Nesting depth of SuspendUpdate; notices fire only at zero.
        /// </summary>
        private int m_suspended;
        public ServiceBase(EveViewerModel viewModel)
        {
            m_viewerModel = viewModel;
        }

        protected IServiceProvider ServiceProvider => m_viewerModel;

        protected EveModel EveModel => m_viewerModel.InternalModel;

        #region Change Queueing System
        /// <summary>
        /// Suspends update notifications. All change notifications will be queued but not fired
        /// until <see cref="ResumeUpdate"/> is called.
        /// </summary>
        /// <remarks>
        /// This is useful for performing multiple changes atomically without triggering
        /// intermediate render notifications.
        /// </remarks>
        public void SuspendUpdate()
        {
            Interlocked.Increment(ref m_suspended);
        }

        /// <summary>
        /// Resumes update notifications and processes any queued changes.
        /// </summary>
        public void ResumeUpdate()
        {
            // Only the outermost Resume flushes queued changes; an extra Resume drives the count
            // below zero and later notices stay queued.
            if (Interlocked.Decrement(ref m_suspended) == 0)
            {
                Update();
            }
        }

        /// <summary>
        /// Notifies the render system that one or more render model properties have changed.
        /// </summary>
        /// <param name="changes">The type(s) of changes that occurred.</param>
        protected void NotifyRenderModelChanged(EveModelChanges changes)
        {
            int changesInt = (int)changes;

            int oldChanges = m_changes;
            int expectedChanges;
            do
            {
                // Skip the compare-exchange when every requested flag is already pending.
                if ((oldChanges & changesInt) == changesInt)
                    break;

                expectedChanges = oldChanges;
                // Retry until the OR lands on an unchanged value, so flags set concurrently by
                // another thread are never lost.
                oldChanges = Interlocked.CompareExchange(ref m_changes, expectedChanges | changesInt, expectedChanges);
            }
            while (expectedChanges != oldChanges);

            if (m_suspended == 0)
            {
                Update();
            }
        }

        /// <summary>
        /// Resets the change accumulator and fires the render update.
        /// </summary>
        protected void Update()
        {
            // Exchange reads and clears atomically, so each pending flag is raised exactly once
            // even if two threads update together.
            int changes = Interlocked.Exchange(ref m_changes, 0);

            if (changes != 0)
            {
                // With no model the pending flags are still discarded.
                EveModel?.RaiseModelChanges((EveModelChanges)changes);
            }
        }
        #endregion
    }
}
