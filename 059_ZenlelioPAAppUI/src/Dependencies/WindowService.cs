/*
 * Opens and closes windows for window view models. OpenAsync moves to the UI thread and reuses a
 * window already bound to the same view model when the configuration asks for one instance;
 * otherwise the composer builds a new window. It then loads the view model, subscribes to its
 * close requests and shows the window. CloseWindow closes every window whose DataContext equals
 * the requesting view model and disposes that view model if it is IDisposable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using NLog;
using Zenlelio.PA.App.UI.ViewModels.Helpers;
using Zenlelio.PA.App.UI.ViewModels.Shared;
using Zenlelio.PA.App.UI.ViewModels.Shared.Navigation;

namespace Zenlelio.PA.App.UI.Dependencies
{
    public class WindowService : IWindowService
    {
        private static readonly ILogger Log = LogManager.GetLogger("WindowService");
        
        private readonly IWindowComposer _windowComposer;
        private readonly ILoader _loader;

        public WindowService(IWindowComposer windowComposer, ILoader loader)
        {
            _windowComposer = windowComposer ?? throw new ArgumentNullException(nameof(windowComposer));
            _loader = loader ?? throw new ArgumentNullException(nameof(loader));
        }
        
        public async Task OpenAsync(OpenConfiguration configuration, IWindowViewModel windowViewModel)
        {
            // Failures inside this try, including a missing window, are logged here rather than
            // rethrown. Callers therefore do not see them through the returned task.
            try
            {
                // Move to the UIThread
                await UIHelper.Thread;

                // Compose the window
                if (!TryFindWindow(configuration, windowViewModel, out Window window))
                {
                    window = CreateWindow(configuration, windowViewModel);
                }

                if (window == null)
                {
                    throw new Exception($"Failed to create window instance for type {windowViewModel.GetType().Name}");
                }
                
                // Load the window
                Log.Debug("Loading the window");
                // Loading runs before the window is shown, so with AwaitLoad the window appears
                // only after the view model has finished loading.
                await LoadWindow(configuration, windowViewModel);

                // Binding the handlers
                Log.Debug("Binding the viewModel handlers.");
                BindHandlers(windowViewModel, window);

                // Display the window
                Log.Debug("Displaying the window.");
                // With ShowAsDialog this call blocks until the dialog closes, so OpenAsync
                // completes only then.
                ShowWindow(configuration, window);
            }
            catch (Exception e)
            {
                Log.Error(e, "An error occured while opening the window for {Type}", windowViewModel.GetType());
            }
        }

        private void BindHandlers(IWindowViewModel windowViewModel, Window window)
        {
            Log.Debug("Binding handlers.");

            // Binding the close request listener, to allow the windowviewmodel to close the hosting window.

            Log.Debug("Binding close listener to viewModel");
            // ObserveOnDispatcher delivers close requests on the dispatcher of the subscribing
            // thread, which is the thread reached after UIHelper.Thread. This runs on every
            // OpenAsync call, including when an existing window was reused, so each call adds its
            // own subscription.
            windowViewModel.WhenCloseRequested.ObserveOnDispatcher().Subscribe(source =>
            {
                CloseWindow(source);
            });
        }

        private bool TryFindWindow(OpenConfiguration configuration, IWindowViewModel windowViewModel, out Window window)
        {
            Log.Trace("Trying to find the window for {Model}", windowViewModel);
            window = null;
            // Without OpenOncePerInstance no search is made, and a new window is always composed.
            if (!configuration.OpenOncePerInstance)
            {
                return false;
            }

            IEnumerable<(Window window, object context)> source = Application.Current.Windows
                .Cast<Window>()
                .Select(d => (d, d.DataContext));
            // Compares by reference, since both sides are typed as object here. When nothing
            // matches, FirstOrDefault returns a default tuple whose window is null.
            window = source.FirstOrDefault(d => d.context != null && d.context == windowViewModel).window;
            return window != null;
        }

        private Window CreateWindow(OpenConfiguration configuration, IWindowViewModel windowViewModel)
        {
            Log.Trace("Composing window instance for {ViewModel} using configuration {@Configuration}", windowViewModel,
                configuration);
            Window window = _windowComposer.Compose(windowViewModel);
            return window;
        }

        private void CloseWindow(object source)
        {
            Log.Debug("Closing the window for {Object}", source);
            // Close requests carrying anything other than an IWindowViewModel are ignored.
            if (!(source is IWindowViewModel windowViewModel))
            {
                return;
            }

            foreach (System.Windows.Window window in Application.Current.Windows)
            {
                // Uses Equals, unlike the reference match in TryFindWindow. A view model that
                // overrides Equals can therefore close windows bound to an equal but distinct
                // instance.
                if (windowViewModel.Equals(window.DataContext))
                {
                    window.Close();
                    // Disposal follows a matching close, so the view model is disposed only if at
                    // least one window showed it.
                    if (windowViewModel is IDisposable disposable)
                    {
                        disposable.Dispose();
                    }
                }
            }
        }

        private static void ShowWindow(OpenConfiguration configuration, Window composed)
        {
            if (configuration.ShowAsDialog)
            {
                Log.Debug("Showing the window as dialog.");
                composed.ShowDialog();
            }
            else
            {
                Log.Debug("Showing the window with Show+Focus.");
                composed.Show();
                composed.Focus();
            }
        }

        private async Task LoadWindow(OpenConfiguration configuration, IWindowViewModel windowViewModel)
        {
            Log.Debug("Loading the window");

            if (!(windowViewModel is ILoadable loadable))
            {
                return;
            }

            if (configuration.AwaitLoad)
            {
                Log.Debug("Awaiting the window load process.");
                await _loader.LoadAsync(loadable);
            }
            else
            {
                Log.Debug("Fire and forget window loading.");
                // Runs the load on the thread pool without awaiting it, so OpenAsync goes on to
                // show the window at once. Exceptions from this load do not reach the catch in
                // OpenAsync.
                _ = Task.Run(async () => await _loader.LoadAsync(loadable));
            }
        }
    }
}
