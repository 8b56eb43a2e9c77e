/*
 * Wraps a channel identifier for display in a channel selection list. It exposes a short name and
 * a long name that adds the operation name. A change to IsSelected raises PropertyChanged and also
 * makes the owning group re-evaluate its own selection state. ToInfo copies the channel and its
 * IsLatest flag into a separate info object.
 */
using NotifyPropertyChangedBase = System.ComponentModel.INotifyPropertyChanged;
using co = calnera.analysis.core;

namespace calnera.analysis.ui.settings
{
    /// <summary>
    /// A view model for a channel identifier.
    /// </summary>
    internal class ChannelItem
        : NotifyPropertyChangedBase
    {
        public ChannelItem(co.ChannelIdentifier channel)
        {
            // The operation name is read once here, so OperationName keeps this value even if the
            // channel's own OperationName changes later.
            OperationName = channel.OperationName;
            Channel = channel;
        }

        public bool Invalid { get; set; }

        public bool IsLatest { get; set; }

        public co.ChannelIdentifier Channel { get; }

        public string OperationName { get; }

        public string ShortName
        {
            get
            {
                return Channel.Name;
            }
        }

        public string LongName
        {
            get
            {
                // For example, Name "A" with OperationName "Op" gives "A (Op)", while a null or
                // empty operation name gives just "A".
                if (!string.IsNullOrEmpty(OperationName))
                {
                    return Channel.Name + " (" + OperationName + ")";
                }
                else
                {
                    return Channel.Name;
                }
            }
        }

        private bool m_isSelected;

        public bool IsSelected
        {
            get
            {
                return m_isSelected;
            }
            set
            {
                // Assigning the current value again raises no event and does not notify the group.
                if (m_isSelected != value)
                {
                    m_isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));

                    // Group is null until a ChannelSelectionGroupItem adopts this item, and
                    // ungrouped items only raise their own event.
                    Group?.NotifySelectionChanged(this);
                }
            }
        }

        /// <summary>
        /// Assigned by the ChannelSelectionGroupItem constructor for each of its children.
        /// </summary>
        internal ChannelSelectionGroupItem Group { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        internal ChannelItemInfo ToInfo()
        {
            return new ChannelItemInfo
            {
                Channel = Channel,
                IsLatest = IsLatest
            };
        }
    }
}
