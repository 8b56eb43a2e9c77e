/*
 * Opens the application's windows through IWindowService. The settings window reuses one injected
 * view model. Each PDF confirmation gets a fresh view model, and its decision stream is bridged to
 * an awaitable result. OpenPdfConfirmAsync catches its exceptions: argument errors and failures to
 * open are logged and reported as null, the same value as closing without a choice.
 */
using System;
using System.Threading.Tasks;
using NLog;
using Zenlelio.PA.App.UI.ViewModels.Features.Legal;
using Zenlelio.PA.App.UI.ViewModels.Features.Settings;
using Zenlelio.PA.App.UI.ViewModels.Shared;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;
using Zenlelio.PA.App.UI.ViewModels.Shared.Navigation;

namespace Zenlelio.PA.App.UI.ViewModels.Dependencies
{
    /// <summary>
    /// Registered as the IWindowSpawner singleton, so every caller shares the one settings view
    /// model held below.
    /// </summary>
    [RegisterAs(InjectionType.Singleton, typeof(IWindowSpawner))]
    public class WindowSpawner : IWindowSpawner
    {
        private static readonly ILogger Log = LogManager.GetLogger("WindowSpawner");

        private readonly IWindowService _windowService;
        private readonly SettingsWindowViewModel _settingsWindowViewModel;
        private readonly ILoader _loader;
        private readonly IFileDialogService _fileDialogService;
        private readonly IDialogService _dialogService;

        public WindowSpawner(IWindowService windowService, SettingsWindowViewModel settingsWindowViewModel,
            ILoader loader, IFileDialogService fileDialogService, IDialogService dialogService)
        {
            _windowService = windowService ?? throw new ArgumentNullException(nameof(windowService));
            _settingsWindowViewModel = settingsWindowViewModel ?? throw new ArgumentNullException(nameof(settingsWindowViewModel));
            _loader = loader ?? throw new ArgumentNullException(nameof(loader));
            _fileDialogService = fileDialogService ?? throw new ArgumentNullException(nameof(fileDialogService));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
        }

        public async Task<SettingsWindowViewModel> OpenSettingsAsync(bool @await)
        {
            // The flag is passed straight into OpenConfiguration. The same view model instance is
            // opened on each call and returned to the caller.
            await _windowService.OpenAsync(new OpenConfiguration(@await), _settingsWindowViewModel);
            return _settingsWindowViewModel;
        }

        public async Task<bool?> OpenPdfConfirmAsync(string pdfHeaderLine, Uri pdfLocation, bool displayButtons)
        {
            try
            {
                // These checks sit inside the try, so a null argument is logged and returned as
                // null rather than thrown.
                if (pdfHeaderLine == null) throw new ArgumentNullException(nameof(pdfHeaderLine));
                if (pdfLocation == null) throw new ArgumentNullException(nameof(pdfLocation));

                Log.Debug("Displaying PDF confirmation window {Location}", pdfLocation);

                var tcs = new TaskCompletionSource<bool?>();

                // A new view model per call keeps a decision from one confirmation from reaching
                // another call's task.
                var vm = new PdfConfirmWindowViewModel(_loader, _windowService, _fileDialogService, _dialogService);

                vm.IsButtonBarVisible = displayButtons;
                vm.CurrentPdfPath = pdfLocation;
                vm.PdfHeaderText = pdfHeaderLine;

                // TrySetResult keeps only the first decision; later pushes are ignored.
                vm.WhenDecisionMade.Subscribe(d => tcs.TrySetResult(d));

                // Awaited before the null fallback below, so a decision pushed while the window
                // was open wins over that fallback.
                await _windowService.OpenAsync(new OpenConfiguration(true) { OpenOncePerInstance = false, ShowAsDialog = true }, vm);

                // If the window closed without a decision, complete with null.
                tcs.TrySetResult(null);

                // This await completes with the pushed decision, or null if the window closed
                // without one.
                return await tcs.Task;
            }
            catch (Exception e)
            {
                Log.Error(e, "An exception occured while trying to open the window.");

                // Null means the window failed to open or closed without a choice, which is
                // separate from a decision the user made.
                return null;
            }
        }
    }
}
