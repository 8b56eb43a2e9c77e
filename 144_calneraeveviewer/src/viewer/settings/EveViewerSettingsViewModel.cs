/*
 * Bindable state behind the viewer's settings panel. Every setter goes through SetProperty, which
 * stores the value and raises PropertyChanged only when the default equality comparer sees a
 * difference. IsModeSelectorEnabled is computed and is re-announced whenever IsVolumeChecked or
 * SelectedMode is set. VolumeModes maps each selectable render mode to one VolumeRenderMode entry,
 * and VolumeModeOptions exposes those same entries for a selector.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using calnera.eveviewer;

namespace calnera.eveviewer.viewer.settings
{
    internal class EveViewerSettingsViewModel : INotifyPropertyChanged
    {
        private bool m_isVolumeChecked;
        private bool m_isObjectsChecked;
        private bool m_isMeasureBoxChecked;
        private bool m_isOrientationCrossChecked;
        private bool m_isLegendChecked;
        private bool m_isScaleBarChecked;
        private bool m_isMomentumChecked;
        private bool m_isLookatChecked;        
        private bool m_isClippingPlane1Checked;
        private bool m_isClippingPlane2Checked;
        private bool m_isClippingPlane3Checked;
        private VolumeRenderMode m_selectedMode;
        private bool m_isObjectsVisible;
        private bool m_isModeSelectorEnabled;
        private Brush m_clippingPlane1Color;
        private Brush m_clippingPlane2Color;
        private Brush m_clippingPlane3Color;
        private Brush m_clippingPlaneBorder;
        /// <summary>
        /// Plain auto-property that raises no notification, so a change shows in
        /// IsModeSelectorEnabled only after IsVolumeChecked or SelectedMode is next set.
        /// </summary>
        public bool IsModeSelectionAllowed { get; set; } = true;
        public event PropertyChangedEventHandler PropertyChanged;

        internal EveViewerSettingsViewModel()
        {
            // There is no entry for RenderMode.None, so indexing with None throws
            // KeyNotFoundException.
            VolumeModes = new Dictionary<RenderMode, VolumeRenderMode>
            {
                { RenderMode.Mip, new VolumeRenderMode(RenderMode.Mip, "Maximum Intensity") },
                { RenderMode.Volumetric, new VolumeRenderMode(RenderMode.Volumetric, "Volumetric") },
                { RenderMode.Transparency, new VolumeRenderMode(RenderMode.Transparency, "Transparency") }
            };

            // Holds the same record instances as the dictionary values.
            VolumeModeOptions = new ObservableCollection<VolumeRenderMode>(VolumeModes.Values);

            // Raised during construction, before anyone can subscribe, so no listener sees this
            // default.
            SelectedMode = VolumeModes[RenderMode.Mip];
        }

        public ObservableCollection<VolumeRenderMode> VolumeModeOptions { get; set; }

        public VolumeRenderMode SelectedMode
        {
            get => m_selectedMode;
            set
            {
                // IsModeSelectorEnabled is announced on every set, even when SetProperty found no
                // change.
                SetProperty(ref m_selectedMode, value);
                OnPropertyChanged(nameof(IsModeSelectorEnabled));
            }
        }

        public Dictionary<RenderMode, VolumeRenderMode> VolumeModes { get; private set; }

        /// <summary>
        /// Example: volume checked, Mip selected and selection allowed gives true. Unchecking
        /// volume gives false.
        /// </summary>
        public bool IsModeSelectorEnabled => IsVolumeChecked && SelectedMode.RenderMode != RenderMode.None && IsModeSelectionAllowed;

        public bool IsVolumeChecked
        {
            get => m_isVolumeChecked;
            set
            {
                SetProperty(ref m_isVolumeChecked, value);
                OnPropertyChanged(nameof(IsModeSelectorEnabled));
            }
        }

        public bool IsObjectsChecked
        {
            get => m_isObjectsChecked;
            set => SetProperty(ref m_isObjectsChecked, value);
        }

        public bool IsObjectsVisible
        {
            get => m_isObjectsVisible;
            set => SetProperty(ref m_isObjectsVisible, value);
        }

        public bool IsMeasureBoxChecked
        {
            get => m_isMeasureBoxChecked;
            set => SetProperty(ref m_isMeasureBoxChecked, value);
        }

        public bool IsOrientationCrossChecked
        {
            get => m_isOrientationCrossChecked;
            set => SetProperty(ref m_isOrientationCrossChecked, value);
        }

        public bool IsLegendChecked
        {
            get => m_isLegendChecked;
            set => SetProperty(ref m_isLegendChecked, value);
        }

        public bool IsScaleBarChecked
        {
            get => m_isScaleBarChecked;
            set => SetProperty(ref m_isScaleBarChecked, value);
        }

        public bool IsMomentumChecked
        {
            get => m_isMomentumChecked;
            set => SetProperty(ref m_isMomentumChecked, value);
        }

        public bool IsLookatChecked
        {
            get => m_isLookatChecked;
            set => SetProperty(ref m_isLookatChecked, value);
        }

        public bool IsClippingPlane1Checked
        {
            get => m_isClippingPlane1Checked;
            set => SetProperty(ref m_isClippingPlane1Checked, value);
        }
        public Brush ClippingPlane1Color
        {
            get => m_clippingPlane1Color;
            set => SetProperty(ref m_clippingPlane1Color, value);
        }

        public bool IsClippingPlane2Checked
        {
            get => m_isClippingPlane2Checked;
            set => SetProperty(ref m_isClippingPlane2Checked, value);
        }
        public Brush ClippingPlane2Color
        {
            get => m_clippingPlane2Color;
            set => SetProperty(ref m_clippingPlane2Color, value);
        }

        public bool IsClippingPlane3Checked
        {
            get => m_isClippingPlane3Checked;
            set => SetProperty(ref m_isClippingPlane3Checked, value);
        }

        public Brush ClippingPlane3Color
        {
            get => m_clippingPlane3Color;
            set => SetProperty(ref m_clippingPlane3Color, value);
        }

        public Brush ClippingPlaneBorder
        {
            get => m_clippingPlaneBorder;
            set => SetProperty(ref m_clippingPlaneBorder, value);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns true only when the value was stored and announced. VolumeRenderMode is a record,
        /// so a new instance with the same mode and label counts as equal and raises nothing. WPF
        /// brushes compare by reference, so every new brush counts as a change.
        /// </summary>
        protected bool SetProperty<T>(ref T backingField, T value, [CallerMemberName] string propertyName = "")
        {
            bool changed = false;
            if (!EqualityComparer<T>.Default.Equals(backingField, value)) 
            {
                backingField = value;
                OnPropertyChanged(propertyName);
                changed = true;
            }
            return changed;
        }
    }
}
