namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification
{
    /// <summary>
    /// Colours of the tray icon. The names are visual, not connection meanings.
    /// </summary>
    public enum TrayIconState
    {
        Green,
        Blue,
        Yellow,
        Grey,

        // The same colours under the names of what they show.
        Default = Green,
        Normal = Green,
        Information = Blue,
        Warning = Yellow,
        Error = Yellow,
        Offline = Grey
    }
}
