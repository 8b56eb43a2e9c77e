/*
 * Payload for PopupValueChangedCommand. ApplyPopupValue fills it with the value and the thumb,
 * chosen as Min or Max by template part name.
 */
namespace Vision.Wpf.Controls {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public class PopupValueChangedInfo {
        public ChannelBarThumb Thumb {
            get;
            set;
        }

        public double Value {
            get; set;
        }
    }
}
