/*
 * Provides the gallery viewer's settings panel and its view model, which turn the panel's label,
 * display-target, drag and thumbnail-size choices into change events. The view model keeps each
 * setting in a private field and, only when the new value differs, raises PropertyChanged for
 * bindings first and then the setting's own typed event for the viewer. ShowInItems holds the
 * GalleryTypeObject choices the panel lists. ThumbnailSize is the only setting whose value is
 * reshaped, clamped into a fixed range before it is compared or stored.
 */
using calnera.browser;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;

namespace calnera.shareui.controls
{   
    public partial class GalleryViewerSettings : UserControl
    {
        public GalleryViewerSettings()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Pairs a display label with a gallery provider type; list controls show it through ToString,
    /// so the label is the visible text.
    /// </summary>
    public class GalleryTypeObject
    {
        public ImageStackGalleryItemProviderType Type;

        public GalleryTypeObject(string label, ImageStackGalleryItemProviderType type)
        {
            Label = label;
            Type = type;
        }

        public string Label { get; set; }

        public override string ToString()
        {
            return Label;
        }
    }

    /// <summary>
    /// Each setter below follows the same order: compare, store, notify bindings, then raise the
    /// typed event, so handlers of the typed event already see the new value through the getter.
    /// </summary>
    public class GalleryViewerSettingsViewModel : INotifyPropertyChanged
    {
        public event EventHandler<bool> LabelCheckedChanged;

        public event EventHandler<GalleryTypeObject> ShowInSelectedItemChanged;

        public event EventHandler<bool> IsDraggingChanged;

        public event EventHandler<int> ThumbnailSizeChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        private bool m_IsLabelChecked;

        private GalleryTypeObject m_showInSelectedItem;

        private int m_thumbnailSize;

        private bool m_isDragging;

        /// <summary>
        /// The choice list starts empty and is filled by whoever owns the model.
        /// </summary>
        public GalleryViewerSettingsViewModel()
        {
            ShowInItems = new ObservableCollection<GalleryTypeObject>();
        }

        public bool IsLabelChecked
        {
            get { return m_IsLabelChecked; }
            set
            {
                if (m_IsLabelChecked != value)
                {
                    m_IsLabelChecked = value;
                    OnPropertyChanged(nameof(IsLabelChecked));
                    LabelCheckedChanged?.Invoke(this, value);
                }
            }
        }

        public ObservableCollection<GalleryTypeObject> ShowInItems { get; set; }

        /// <summary>
        /// GalleryTypeObject does not override equality, so the comparison is by reference: a new
        /// object with the same label and type still counts as a change.
        /// </summary>
        public GalleryTypeObject ShowInSelectedItem
        {
            get { return m_showInSelectedItem; }
            set
            {
                if (m_showInSelectedItem != value)
                {
                    m_showInSelectedItem = value;
                    OnPropertyChanged(nameof(ShowInSelectedItem));
                    ShowInSelectedItemChanged?.Invoke(this, value);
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

        /// <summary>
        /// The value is clamped to 50..400 before the comparison, so 30 is stored as 50 and 500 as
        /// 400. A request that clamps to the current value, such as 450 while already at 400,
        /// raises no events. The field starts at 0, so the first assignment always fires.
        /// </summary>
        public int ThumbnailSize
        {
            get { return m_thumbnailSize; }
            set
            {
                value = Math.Max(50, Math.Min(400, value));
                if (m_thumbnailSize != value)
                {
                    m_thumbnailSize = value;
                    OnPropertyChanged(nameof(ThumbnailSize));
                    ThumbnailSizeChanged?.Invoke(this, value);
                }
            }
        }

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged only when the default equality comparer
        /// reports a difference, returning true in that case and false otherwise.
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

}
