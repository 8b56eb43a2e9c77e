using System;
using System.Threading.Tasks;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Runs an action on the thread pool after pushes, at most once per <see cref="UpdateInterval"/>:
    /// pushes that arrive while a run is pending are merged into it; a push during the run asks for
    /// another one.
    /// </summary>
    public sealed class PushNotificationTask
    {
        private readonly Action action;
        private readonly object sync = new object();
        private bool isPending;
        private DateTime lastRunUtc = DateTime.MinValue;

        public PushNotificationTask(Action action)
        {
            this.action = action ?? throw new ArgumentNullException(nameof(action));
        }

        public TimeSpan UpdateInterval { get; set; }

        public void Push()
        {
            TimeSpan wait;
            lock (this.sync)
            {
                if (this.isPending)
                {
                    return;
                }

                this.isPending = true;
                wait = this.lastRunUtc == DateTime.MinValue ? TimeSpan.Zero : this.lastRunUtc + this.UpdateInterval - DateTime.UtcNow;
            }

            Task.Delay(wait > TimeSpan.Zero ? wait : TimeSpan.Zero).ContinueWith(_ => this.Run(), TaskScheduler.Default);
        }

        private void Run()
        {
            lock (this.sync)
            {
                this.isPending = false;
                this.lastRunUtc = DateTime.UtcNow;
            }

            this.action();
        }
    }
}
