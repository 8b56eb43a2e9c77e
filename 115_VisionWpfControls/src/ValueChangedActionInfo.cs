/*
 * Payload for ValueChangingCommand, holding the targeted thumb and whether the Up key (Increase)
 * or the Down key (Decrease) was pressed.
 */
namespace Vision.Wpf.Controls {
    using System.Windows;

    public class ValueChangedActionInfo {
        public ChannelBarThumb Thumb {
            get;
            set;
        }
        public ValueChangeAction ValueChangeAction {
            get;
            set;
        }
    }
}
