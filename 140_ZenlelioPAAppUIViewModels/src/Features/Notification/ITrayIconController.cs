/*
 * Declares the tray icon's bindable surface: visibility, a tooltip in two parts, and a settable
 * image. It also covers an asynchronous update from a TrayIconState, show and hide, and left and
 * double clicks, which are offered both as observable streams and as settable commands. It extends
 * INotifyPropertyChanged so that bound views can follow these values.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Notification
{
    public interface ITrayIconController : INotifyPropertyChanged
    {
        bool IsVisible { get; }

        string TooltipFront { get; }

        string TooltipEnd { get; }
        
        ImageSource IconSource { get; set; }

        Task UpdateAsync(TrayIconState state);

        void Hide();

        void Show();

        IObservable<ITrayIconController> WhenLeftClicked { get; }
        IObservable<ITrayIconController> WhenDoubleClicked { get; }

        ICommand LeftClickCommand { get; set; }
        ICommand DoubleClickCommand { get; set; }
    }
}
