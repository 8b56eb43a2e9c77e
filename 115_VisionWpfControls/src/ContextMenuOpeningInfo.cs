/*
 * Payload for ContextMenuOpeningCommand, holding the sender and arguments of the grid's
 * ContextMenuOpening event.
 */
namespace Vision.Wpf.Controls {
    using System.Windows;

    public class ContextMenuOpeningInfo {
        public object Sender {
            get;
            set;
        }

        public RoutedEventArgs Args {
            get;
            set;
        }
    }
}
