using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using calnera.browser;
using calnera.browser.runtime;
using Microsoft.Extensions.Logging;

namespace calnera
{
    /// <summary>
    /// The user interface of the running program: its main window, the UI thread and the
    /// registries the plug-ins contribute to.
    /// </summary>
    public static partial class BrowserUI
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(BrowserUI));

        /// <summary>The main window, once it is created.</summary>
        public static Form MainWindow { get; private set; }

        /// <summary>Raised once, when the main window is shown for the first time.</summary>
        public static event EventHandler MainWindowInitialized;

        /// <summary>Opens dialogs and windows over the main window.</summary>
        public static calnera.browser.ui.BrowserWindowManager WindowManager { get; } = new calnera.browser.ui.BrowserWindowManager();

        /// <summary>The preference pages the plug-ins contribute.</summary>
        public static PreferencePageRegistry PreferencePageRegistry { get; private set; } = new PreferencePageRegistry();

        /// <summary>
        /// Collects the UI contributions of the plug-ins from their extension points into fresh
        /// registries.
        /// </summary>
        public static void InitContributions()
        {
            PreferencePageRegistry pages = new PreferencePageRegistry();
            ExtensionHelper.InitExtensions<IPreferencePageProvider>(ExtensionPoints.PreferencePages, p => p.registerPreferencePages(pages));
            PreferencePageRegistry = pages;
            InitContributionsPartial();
        }

        static partial void InitContributionsPartial();

        /// <summary>
        /// Makes the form the main window; <see cref="MainWindowInitialized"/> is raised when it
        /// is first shown.
        /// </summary>
        public static void SetMainWindow(Form window)
        {
            MainWindow = window;
            window.Shown += OnMainWindowShown;
        }

        private static void OnMainWindowShown(object sender, EventArgs e)
        {
            ((Form)sender).Shown -= OnMainWindowShown;
            MainWindowInitialized?.Invoke(sender, EventArgs.Empty);
        }

        private static bool MustInvoke
        {
            get
            {
                Form window = MainWindow;
                return window != null && !window.IsDisposed && window.IsHandleCreated && window.InvokeRequired;
            }
        }

        /// <summary>Whether the caller is off the UI thread (and must go through RunUI/RunAsync).</summary>
        public static bool InvokeRequired => MustInvoke;

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public static void RunUI(Action action)
        {
            if (MustInvoke)
                MainWindow.Invoke(action);
            else
                action();
        }

        /// <summary>Runs the function on the UI thread and returns its result.</summary>
        public static T RunUI<T>(Func<T> function)
        {
            if (MustInvoke)
                return (T)MainWindow.Invoke(function);
            return function();
        }

        /// <summary>Runs the method with the arguments on the UI thread and returns its result.</summary>
        public static object RunUI(Delegate method, params object[] args)
        {
            if (MustInvoke)
                return MainWindow.Invoke(method, args);
            return method.DynamicInvoke(args);
        }

        /// <summary>Runs the action with the argument on the UI thread and waits for it.</summary>
        public static void RunUI<T>(Action<T> action, T arg)
        {
            RunUI(() => action(arg));
        }

        /// <summary>Runs the action with the arguments on the UI thread and waits for it.</summary>
        public static void RunUI<T1, T2>(Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            RunUI(() => action(arg1, arg2));
        }

        /// <summary>Runs the action with the argument on the UI thread without waiting.</summary>
        public static Task RunAsync<T>(Action<T> action, T arg)
        {
            return RunAsync(() => action(arg));
        }

        /// <summary>Runs the action with the arguments on the UI thread without waiting.</summary>
        public static Task RunAsync<T1, T2>(Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            return RunAsync(() => action(arg1, arg2));
        }

        /// <summary>Runs the action on the UI thread without waiting.</summary>
        public static Task RunAsync(Action action)
        {
            return RunAsync<object>(() => { action(); return null; });
        }

        /// <summary>Runs the function on the UI thread without waiting.</summary>
        public static Task<T> RunAsync<T>(Func<T> function)
        {
            TaskCompletionSource<T> completion = new TaskCompletionSource<T>();
            Action run = () =>
            {
                try
                {
                    completion.SetResult(function());
                }
                catch (Exception ex)
                {
                    completion.SetException(ex);
                }
            };
            Form window = MainWindow;
            if (window != null && !window.IsDisposed && window.IsHandleCreated)
                window.BeginInvoke(run);
            else
                run();
            return completion.Task;
        }

        /// <summary>Runs the method with the arguments on the UI thread without waiting.</summary>
        public static Task<object> RunAsync(Delegate method, params object[] args)
        {
            return RunAsync(() => method.DynamicInvoke(args));
        }
    }
}
