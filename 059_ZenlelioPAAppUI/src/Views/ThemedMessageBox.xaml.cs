using System.Collections.ObjectModel;
using System.Windows;
using Zenlelio.PA.App.UI.ViewModels.Features.Notification;
using Zenlelio.PA.App.UI.ViewModels.Shared;

namespace Zenlelio.PA.App.UI.Views
{
    /// <summary>
    /// Message box of the tray application: a message, an icon state for its colour and one button
    /// per command, shown in the order the commands were added.
    /// </summary>
    public partial class ThemedMessageBox : Window
    {
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register(nameof(Message), typeof(string), typeof(ThemedMessageBox), new PropertyMetadata(null));

        public static readonly DependencyProperty IconStateProperty =
            DependencyProperty.Register(nameof(IconState), typeof(TrayIconState), typeof(ThemedMessageBox), new PropertyMetadata(TrayIconState.Default));

        public ThemedMessageBox()
        {
            InitializeComponent();
        }

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public TrayIconState IconState
        {
            get => (TrayIconState)GetValue(IconStateProperty);
            set => SetValue(IconStateProperty, value);
        }

        public ObservableCollection<MessageBoxCommand> ButtonCommands { get; } = new ObservableCollection<MessageBoxCommand>();
    }
}
