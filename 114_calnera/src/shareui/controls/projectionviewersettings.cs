/*
 * Provides the projection viewer's settings panel and a view model holding a list of options plus
 * the selected one. The panel binds to Settings and SelectedItem. When SelectedItem changes, the
 * model notifies bindings and then reports the newly selected option, which may be null, through
 * SelectionChanged. Each option carries the text and tooltip the panel shows.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace calnera.shareui.controls
{
    public partial class ProjectionViewerSettings : UserControl
    {
        public ProjectionViewerSettings()
        {
            InitializeComponent();
        }
    }

    public class ProjectionViewerSettingsViewModel : INotifyPropertyChanged
    {
        public event EventHandler<ProjectionViewerOptionViewModel> SelectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        private ProjectionViewerOptionViewModel m_selectedItem;

        public ProjectionViewerSettingsViewModel()
        {
            Settings = new ObservableCollection<ProjectionViewerOptionViewModel>();
        }

        public ObservableCollection<ProjectionViewerOptionViewModel> Settings { get; set; }

        /// <summary>
        /// Compared by reference, so selecting an equal-looking but different option object still
        /// counts as a change and fires both notifications.
        /// </summary>
        public ProjectionViewerOptionViewModel SelectedItem
        {
            get { return m_selectedItem; }
            set
            {
                if (m_selectedItem != value)
                {
                    m_selectedItem = value;
                    OnPropertyChanged(nameof(SelectedItem));
                    SelectionChanged?.Invoke(this, m_selectedItem);
                }
            }
        }

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Assigns and notifies only when the default equality comparer sees a difference, and
        /// returns whether an assignment happened.
        /// </summary>
        protected bool SetProperty<T>(ref T backingField, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            bool changed = false;
            if (!System.Collections.Generic.EqualityComparer<T>.Default.Equals(backingField, value))
            {
                backingField = value;
                OnPropertyChanged(propertyName);
                changed = true;
            }
            return changed;
        }

    }

    /// <summary>
    /// Tooltip and Text are plain auto-properties, so changing them after display raises no
    /// PropertyChanged.
    /// </summary>
    public class ProjectionViewerOptionViewModel : INotifyPropertyChanged
    {
        public string Tooltip { get; set; }

        public string Text { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T backingField, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            bool changed = false;
            if (!System.Collections.Generic.EqualityComparer<T>.Default.Equals(backingField, value))
            {
                backingField = value;
                OnPropertyChanged(propertyName);
                changed = true;
            }
            return changed;
        }
    }
}
