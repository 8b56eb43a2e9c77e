namespace Zenlelio.PA.App.UI.ViewModels.Shared.Navigation
{
    /// <summary>How IWindowService opens a window view model.</summary>
    public class OpenConfiguration
    {
        public OpenConfiguration(bool awaitLoad)
        {
            AwaitLoad = awaitLoad;
        }

        /// <summary>The window is shown only after its view model has loaded.</summary>
        public bool AwaitLoad { get; set; }

        /// <summary>A window already showing the same view model instance is reused.</summary>
        public bool OpenOncePerInstance { get; set; } = true;

        /// <summary>Opened modally; OpenAsync completes when the dialog closes.</summary>
        public bool ShowAsDialog { get; set; }
    }
}
