/*
 * Provides the well viewer's settings panel and a view model for zoom, dragging, circular-well
 * display and field selection. Every setter stores the value and notifies bindings only when it
 * changes, then raises its typed event; AreFieldsEnabled raises only PropertyChanged. CreateFields
 * fills Fields with 1-based field numbers and selects the first one, which reaches listeners
 * through OnFieldSelected.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;

namespace calnera.shareui.controls
{
    public partial class WellViewerSettings : UserControl
    {
        public WellViewerSettings()
        {
            InitializeComponent();
        }
    }

    public class WellViewerSettingsViewModel : INotifyPropertyChanged
    {

        public event EventHandler<int> OnZoomSizeChanged;

        public event EventHandler<bool> IsDraggingChanged;

        public event EventHandler<bool> OnCircularWellChecked;

        public event EventHandler<int> OnFieldSelected;

        /// <summary>
        /// Setting the flag to true changes it from the default false and raises its notifications,
        /// but no handlers can be attached yet, so only the stored value matters.
        /// </summary>
        public WellViewerSettingsViewModel()
        {
            Fields = new ObservableCollection<int>();
            IsCircularWellChecked = true;
        }

        #region Properties

        private int m_zoomSize;

        private bool m_isDragging;

        /// <summary>
        /// Holds the circular-well flag exposed by IsCircularWellChecked.
        /// </summary>
        private bool m_IsLabelChecked;

        private int m_selectedField;

        private bool m_areFieldsEnabled;

        /// <summary>
        /// No range is enforced; any integer is stored and passed on.
        /// </summary>
        public int ZoomSize
        {
            get { return m_zoomSize; }
            set
            {
                if (m_zoomSize != value)
                {
                    m_zoomSize = value;
                    OnPropertyChanged(nameof(ZoomSize));
                    OnZoomSizeChanged?.Invoke(this, value);
                }
            }
        }

        public bool IsDragging
        {
            get { return m_isDragging; }
            set
            {
                if (m_isDragging != value)
                {
                    m_isDragging = value;
                    OnPropertyChanged(nameof(IsDragging));
                    IsDraggingChanged?.Invoke(this, value);
                }
            }
        }

        public bool IsCircularWellChecked
        {
            get { return m_IsLabelChecked; }
            set
            {
                if (m_IsLabelChecked != value)
                {
                    m_IsLabelChecked = value;
                    OnPropertyChanged(nameof(IsCircularWellChecked));
                    OnCircularWellChecked?.Invoke(this, value);
                }
            }
        }

        public ObservableCollection<int> Fields { get; set;  }

        /// <summary>
        /// Computed on each read from Fields, with no change notification of its own.
        /// </summary>
        public int FieldsCount => Fields.Count;

        /// <summary>
        /// Fields are numbered from 1, so a count of 3 gives 1, 2 and 3. A count of zero or less
        /// leaves the list empty and the selection unchanged. If field 1 was already selected, the
        /// assignment below raises no event.
        /// </summary>
        public void CreateFields(int numberOfFields)
        {
            Fields.Clear();
            for(int i = 1; i <= numberOfFields; i++)
            {
                Fields.Add(i);
            }

            if(numberOfFields > 0)
            {
                SelectedWellField = 1;
            }
        }

        public int SelectedWellField
        {
            get { return m_selectedField; }
            set
            {
                if(m_selectedField != value)
                {
                    m_selectedField = value;
                    OnPropertyChanged(nameof(SelectedWellField));
                    OnFieldSelected?.Invoke(this, value);
                }
            }
        }

        /// <summary>
        /// Only bindings are notified; there is no typed event for this setting.
        /// </summary>
        public bool AreFieldsEnabled
        {
            get { return m_areFieldsEnabled; }
            set
            {
                if(m_areFieldsEnabled != value)
                {
                    m_areFieldsEnabled = value;
                    OnPropertyChanged(nameof(AreFieldsEnabled));
                }
            }
        }


        #endregion

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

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

        #endregion
    }

}
