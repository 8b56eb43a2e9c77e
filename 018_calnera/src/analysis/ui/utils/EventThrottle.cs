/*
 * Delays and coalesces events. SetEventArgs stores only the newest argument and enables a timer,
 * and each timer tick takes the stored value and passes it to the callback. Arguments set between
 * ticks overwrite each other, so only the last one reaches the callback, at most once per
 * interval. The callback runs on the timer's thread, not on the caller's.
 */
#region Using Directives

using System;
using System.Timers;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using Timer = System.Timers.Timer;

#endregion

namespace calnera.analysis.ui.utils
{
    public class EventThrottle<TEventArgs> : IDisposable where TEventArgs : class
    {
        private readonly Timer m_updateTimer;

        private readonly Action<TEventArgs> m_callback;

        private TEventArgs m_lastEvent;

        // 0.1s => 10 updates/second
        public EventThrottle(Action<TEventArgs> callback) : this(TimeSpan.FromMilliseconds(100), callback) { }

        public EventThrottle(TimeSpan interval, Action<TEventArgs> callback)
        {
            m_callback = callback;
            m_updateTimer = new Timer(interval.TotalMilliseconds);
            m_updateTimer.Elapsed += UpdateTimerElapsed;
        }

        public void Dispose()
        {
            m_updateTimer?.Dispose();
        }

        public void SetEventArgs(TEventArgs e)
        {
            Interlocked.Exchange(ref m_lastEvent, e);

            // This leads to the callback being invoked after the next interval has elapsed.
            m_updateTimer.Enabled = true;
        }

        private void UpdateTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Swapping in null delivers each argument once. The timer keeps ticking after it is
            // enabled, but ticks with nothing stored skip the callback.
            TEventArgs args = Interlocked.Exchange(ref m_lastEvent, null);
            if (args != null)
            {
                m_callback?.Invoke(args);
            }
        }
    }
}
