/*
 * View model for a window that shows a PDF legal document and collects the user's decision on it.
 * After loading, the confirm and decline buttons stay disabled until SetBottomReached(true) is
 * called. Confirm, decline and the indeterminate command each push true, false or null into
 * WhenDecisionMade and then close the window. SavePdfCommand copies the displayed PDF to a file
 * the user picks.
 */
namespace Zenlelio.PA.App.UI.ViewModels.Features.Legal
{
    using System;
    using System.IO;
    using System.Reactive.Subjects;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using NLog;
    using Shared;
    using Shared.Navigation;
    using Zenlelio.PA.App.UI.ViewModels.Utility;
    using Utility;
    using IAsyncCommand = Zenlelio.PA.Toolkit.Common.Utility.IAsyncCommand<object>;

    public class PdfConfirmWindowViewModel : WindowViewModel
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(PdfConfirmWindowViewModel));

        private readonly IFileDialogService _fileDialogService;

        private readonly IDialogService _dialogService;

        private bool _canButtonsExecute;

        private bool _isButtonBarVisible = true;

        private Uri _currentPdfPath;

        /// <summary>
        /// This is a plain Rx subject with no replay. A subscriber attached after a decision is
        /// pushed does not see that decision, so callers must subscribe before the window can act.
        /// </summary>
        private ISubject<bool?> _whenDecisionMade = new Subject<bool?>();

        private string _pdfHeaderText;

        public bool CanButtonsExecute
        {
            get { return _canButtonsExecute; }
            set { SetValue(ref _canButtonsExecute, value); }
        }

        public bool IsButtonBarVisible
        {
            get { return _isButtonBarVisible; }
            set { SetValue(ref _isButtonBarVisible, value); }
        }

        public Uri CurrentPdfPath
        {
            get { return _currentPdfPath; }
            set { SetValue(ref _currentPdfPath, value); }
        }

        public string PdfHeaderText
        {
            get { return _pdfHeaderText; }
            set { SetValue(ref _pdfHeaderText, value); }
        }

        /// <summary>
        /// Every load disables confirm and decline again, whatever firstTime is, so reaching the
        /// bottom has to be reported again.
        /// </summary>
        public override Task<bool> LoadAsync(bool firstTime)
        {
            CanButtonsExecute = false;
            return Task.FromResult(true);
        }

        private IAsyncCommand _indeterminateCommand;

        private IAsyncCommand _confirmCommand;

        private IAsyncCommand _declineCommand;

        private IAsyncCommand _savePdfCommand;

        public IAsyncCommand IndeterminateCommand
        {
            get { return _indeterminateCommand; }
            set { SetValue(ref _indeterminateCommand, value); }
        }

        public IAsyncCommand ConfirmCommand
        {
            get { return _confirmCommand; }
            set { SetValue(ref _confirmCommand, value); }
        }

        public IAsyncCommand SavePdfCommand
        {
            get { return _savePdfCommand; }
            set { SetValue(ref _savePdfCommand, value); }
        }

        public IAsyncCommand DeclineCommand
        {
            get { return _declineCommand; }
            set { SetValue(ref _declineCommand, value); }
        }

        public IObservable<bool?> WhenDecisionMade
        {
            get { return _whenDecisionMade; }
        }

        public PdfConfirmWindowViewModel([NotNull] ILoader loader, [NotNull] IWindowService windowService, [NotNull] IFileDialogService fileDialogService, IDialogService dialogService)
            : base(loader, windowService)
        {
            _fileDialogService = fileDialogService ?? throw new ArgumentNullException(nameof(fileDialogService));
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

            // Confirm and decline depend on CanButtonsExecute, and saving depends on a PDF path
            // being set. The indeterminate command has no condition.
            this.ConfirmCommand = new TaskCommand<object>(ConfirmExecute, (d) => CanButtonsExecute == true);
            this.DeclineCommand = new TaskCommand<object>(DeclineExecute, (d) => CanButtonsExecute == true);
            this.SavePdfCommand = new TaskCommand(this.SavePdfExecute, obj => CurrentPdfPath != null);
            this.IndeterminateCommand = new TaskCommand<object>(IndeterminateExecute);
        }

        private async Task SavePdfExecute(object arg)
        {
            // The suggested file name is the window title plus .pdf, so a title of Terms gives
            // Terms.pdf.
            var fileDialogSaveSettings = new FileDialogSaveSettings { DefaultExtension = "pdf", DefaultName = WindowTitle + ".pdf" };
            var savePath = await _fileDialogService.GetSavePathAsync(fileDialogSaveSettings);
            // A null path from the dialog means the user cancelled, so nothing is copied.
            if (savePath == null)
            {
                return;
            }

            try
            {
                // File.Copy without the overwrite flag throws if the target already exists. That
                // case, like any other copy failure, shows an error dialog and is logged.
                System.IO.File.Copy(CurrentPdfPath.LocalPath, savePath);
            }
            catch (Exception baseException)
            {
                await this._dialogService.DisplayInformationAsync("Error", $"Saving the file failed");
                Log.Error(baseException, $"File copy failed.");
            }
        }

        private Task IndeterminateExecute(object arg)
        {
            Log.Debug("IndeterminateExecute called.");
            // Pushes null, meaning no decision, before closing the window.
            _whenDecisionMade.OnNext(null);
            this.Close();
            return Task.CompletedTask;
        }

        private Task ConfirmExecute(object arg)
        {
            Log.Debug("ConfirmExecute called.");
            _whenDecisionMade.OnNext(true);
            this.Close();
            return Task.CompletedTask;
        }

        private Task DeclineExecute(object arg)
        {
            Log.Debug("DeclineExecute called.");
            _whenDecisionMade.OnNext(false);
            this.Close();
            return Task.CompletedTask;
        }

        public void SetBottomReached(bool value)
        {
            Log.Debug("Called {Name} with value {Value}", nameof(SetBottomReached), value);

            // Passing false disables the buttons again. InvalidateRequerySuggested makes WPF
            // re-query CanExecute, so the bound buttons update right away.
            CanButtonsExecute = value;
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
