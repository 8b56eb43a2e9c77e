using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Runs work on a background STA thread with its own WPF dispatcher, so bitmap sources and
    /// WIC codecs can be used off the UI thread.
    /// </summary>
    public sealed class BackgroundDispatcherTaskScheduler
    {
        private static readonly Lazy<BackgroundDispatcherTaskScheduler> defaultScheduler =
            new Lazy<BackgroundDispatcherTaskScheduler>(() => new BackgroundDispatcherTaskScheduler("BackgroundDispatcher"));

        private readonly Dispatcher dispatcher;

        public BackgroundDispatcherTaskScheduler(string name)
        {
            using (var ready = new ManualResetEventSlim())
            {
                Dispatcher created = null;
                var thread = new Thread(() =>
                {
                    created = Dispatcher.CurrentDispatcher;
                    ready.Set();
                    Dispatcher.Run();
                });
                thread.Name = name;
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.Wait();
                dispatcher = created;
            }
        }

        public static BackgroundDispatcherTaskScheduler Default => defaultScheduler.Value;

        /// <summary>Queues the action on the background thread.</summary>
        public Task Start(Action action)
        {
            if (dispatcher.CheckAccess())
            {
                action();
                return Task.CompletedTask;
            }

            return dispatcher.InvokeAsync(action).Task;
        }

        /// <summary>Queues the action on the default background thread.</summary>
        public static Task Run(Action action)
        {
            return Default.Start(action);
        }

        /// <summary>Runs the action on the default background thread and waits for it.</summary>
        public static void Invoke(Action action)
        {
            Default.Start(action).Wait();
        }
    }
}
