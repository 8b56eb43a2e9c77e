/*
 * Groups channel items under a name and keeps the group's IsSelected true while any child is
 * selected. The constructor links each child back to this group and computes the starting state.
 * Each child calls NotifySelectionChanged when its own selection flips. The group then recomputes
 * its state and raises PropertyChanged only if the result differs.
 */
using NotifyPropertyChangedBase = System.ComponentModel.INotifyPropertyChanged;
using System.Collections.Generic;
using System.Linq;

namespace calnera.analysis.ui.settings
{
    /// <summary>
    /// A view model for a channel selection group.
    /// </summary>
    internal class ChannelSelectionGroupItem
        : NotifyPropertyChangedBase
    {
        public ChannelSelectionGroupItem(string name, List<ChannelItem> children)
        {
            Name = name;
            m_children = children;
            foreach (ChannelItem child in children)
                child.Group = this;

            // The field is set directly, so constructing the group raises no event.
            m_isSelected = m_children.Any(child => child.IsSelected);
        }

        public string Name { get; }

        private List<ChannelItem> m_children;

        private bool m_isSelected;

        public bool IsSelected
        {
            get
            {
                return m_isSelected;
            }
            // The setter is private, so the group's state can only follow its children.
            private set
            {
                if (m_isSelected != value)
                {
                    m_isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        internal void NotifySelectionChanged(ChannelItem source)
        {
            // The state is recomputed over all children; for example, with two children selected,
            // deselecting one keeps the group selected and raises nothing.
            IsSelected = m_children.Any(child => child.IsSelected);
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
