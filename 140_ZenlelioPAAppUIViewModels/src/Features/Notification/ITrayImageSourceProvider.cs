/*
 * Declares choosing an image for each tray icon state. Warning and Error share Yellow's value, so
 * both get the same image.
 */
using System.Windows.Media;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification
{
    public interface ITrayImageSourceProvider
    {
        ImageSource Provide(TrayIconState state);
    }
}
