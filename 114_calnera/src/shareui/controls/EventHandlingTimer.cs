/*
 * Throttles work so that it runs about once per interval. Do stores one pending action and, when
 * the interval has passed since the last run and fire-in-between is on, runs it at once; otherwise
 * it arms the timer for the time that remains. When a configured document's command stack changes
 * or an acquisition finishes, the pending action runs immediately. The pending slot is swapped
 * through Interlocked, so an action passed while another is pending is dropped.
 */
namespace calnera.shareui.controls
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using System.Timers;
    using calnera.browser;

    public class EventHandlingTimer
    {
        private Stopwatch m_stopwatch;
        private int m_intervalMilliSeconds;
        /// <summary>
        /// Starts equal to the interval so the first Do runs at once; Do resets it to 0, and a run
        /// that finds nothing pending restores the full interval.
        /// </summary>
        private int m_offset;
        private System.Timers.Timer m_timer;
        private Action m_action;
        private Document m_document;
        private bool m_fireInBetween = true;

        public EventHandlingTimer(int intervalMilliSeconds)
        {
            m_timer = new System.Timers.Timer();
            m_timer.Interval = intervalMilliSeconds;
            m_timer.Elapsed += HandleTimerElapsed;
            m_stopwatch = Stopwatch.StartNew();
            m_intervalMilliSeconds = intervalMilliSeconds;
            m_offset = intervalMilliSeconds;
        }

        public void ConfigureUpdateOnEndOperation(Document document, bool fireInBetween)
        {
            if (m_document != null)
            {
                m_document.CommandStackChanged -= HandleFinishingOperation;
                m_document.AcquisitionFinished -= HandleFinishingOperation;
            }

            m_fireInBetween = fireInBetween;
            m_document = document;

            if (m_document != null)
            {
                m_document.CommandStackChanged += HandleFinishingOperation;
                m_document.AcquisitionFinished += HandleFinishingOperation;
            }
        }

        private bool RunAction()
        {
            m_stopwatch.Restart();

            // Clears the slot atomically, so Do can store a new action while this one runs.
            var action = Interlocked.Exchange(ref m_action, null);

            if (action != null)
            {
                action();

                return true;
            }

            m_offset = m_intervalMilliSeconds;

            return false;
        }

        /// <summary>
        /// With fire-in-between on, a tick runs the pending action and keeps the full interval, or
        /// stops the timer when nothing was pending. With it off, a tick only resets the interval.
        /// </summary>
        private void HandleTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (m_fireInBetween && !RunAction())
            {
                m_timer.Stop();
            }
            else
            {
                m_timer.Interval = m_intervalMilliSeconds;
            }
        }

        /// <summary>
        /// Runs the action whatever the fire-in-between setting is, then stops the timer.
        /// </summary>
        private void HandleFinishingOperation(object sender, EventArgs e)
        {
            RunAction();
            m_timer.Stop();
        }

        public void Do(Action action)
        {
            if (Interlocked.CompareExchange(ref m_action, action, null) != null)
            {
                return;
            }

            // Example: interval 30000, 5000 ms since the last run, offset 0 gives diff -25000, so
            // the timer is armed for 25000 ms.
            var diff = m_stopwatch.ElapsedMilliseconds + m_offset - m_intervalMilliSeconds;

            if (diff >= 0)
            {
                if (m_fireInBetween)
                {
                    RunAction();
                }
            }
            else if (!m_timer.Enabled)
            {
                m_timer.Interval = Math.Min(-diff, m_intervalMilliSeconds);
                m_timer.Enabled = true;
            }

            m_offset = 0;
        }
    }
}
