/*
 * Routed event arguments that carry a Channel together with the original ContextMenuEventArgs.
 * Both are set once in the constructor and cannot be reassigned afterwards.
 */
namespace Vision.Wpf.Controls {
    using System.Windows;
    using System.Windows.Controls;

    public class ChannelContextMenuEventArgs : RoutedEventArgs {
        public Channel Channel {
            get;
        }

        public ContextMenuEventArgs ContextMenuEventArgs {
            get;
        }

        public ChannelContextMenuEventArgs(RoutedEvent routedEvent, ContextMenuEventArgs originalArgs,
            Channel channel) : base(routedEvent) {
            Channel = channel;
            ContextMenuEventArgs = originalArgs;
        }
    }
}
