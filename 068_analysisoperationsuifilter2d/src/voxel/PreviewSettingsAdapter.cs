/*
 * Preview settings adapter for the 2D filter preview that exposes opacity as its only control and
 * reports every other capability flag as false. Opacity is clamped to the range 0 to 1 and raises
 * a property change notification only when the stored value actually changes.
 */
using System;
using calnera.analysis.preview;
using calnera.analysis.ui;
using calnera.objectstore.styles;
using Vision.Wpf.Controls;

namespace analysis.operations.ui.filter2d.voxel
{
    /// <summary>
    /// Implements a preview-settings adapter for filter
    /// that uses the 2D buffer for preview rendering.
    /// </summary>
    internal class PreviewSettingsAdapter : PropertyChangedModel,
                                            IPreviewSettingsAdapter
    {
        #region Fields

       
        /// <summary>
        /// Starts fully opaque, matching the default opacity of a FilterPreview.
        /// </summary>
        private double m_opacity = 1;

        #endregion


        #region Implementation of IPreviewSettingsAdapter

        // we have an opacity
        public Boolean HasOpacity => true;


        public double Opacity
        {
            get
            {
                return m_opacity;
            }
            set
            {
                // Clamps to the range 0 to 1; for example, 1.5 is stored as 1.0 and -0.2 as 0.0. A
                // clamped value equal to the current one raises no notification.
                double new_value = Math.Min(Math.Max(value, 0.0), 1.0);
                if (m_opacity != new_value)
                {
                    m_opacity = new_value;
                    OnPropertyChanged("Opacity");
                }
            }
        }
        
        /// <summary>
        /// No layers are offered, so the active layer reads as null and the setter ignores any
        /// value.
        /// </summary>
        public String[] Layers => null;

        String IPreviewSettingsAdapter.LayersTooltip => null;

        public String ActiveLayer
        {
            get { return null; }
            set { }
        }

        public PreviewLayerType ActiveLayerType => PreviewLayerType.Channel;

        Boolean IPreviewSettingsAdapter.HasAccuracy => false;


        /// <summary>
        /// This and the following settings are auto-properties that store whatever is assigned;
        /// their Has flags return false and nothing in this class reads them.
        /// </summary>
        double IPreviewSettingsAdapter.Accuracy { get; set; }

        Boolean IPreviewSettingsAdapter.HasZProjection => false;


        double IPreviewSettingsAdapter.ZProjection { get; set; }

        Boolean IPreviewSettingsAdapter.HasUseOutputStyle => false;

        Boolean IPreviewSettingsAdapter.UseOutputStyle { get; set; }


        Boolean IPreviewSettingsAdapter.HasOutputColor => false;


        DynamicColoringOptions IPreviewSettingsAdapter.OutputColor { get; set; }

        Boolean IPreviewSettingsAdapter.HasDisplayStyle => false;


        ObjectVisualization IPreviewSettingsAdapter.DisplayStyle { get; set; }

        Boolean IPreviewSettingsAdapter.HasShowFilteredParts => false;


        Boolean IPreviewSettingsAdapter.ShowFilteredParts { get; set; }


        Boolean IPreviewSettingsAdapter.ShowMultipleOutputColorsWarning { get; set; }

        Boolean IPreviewSettingsAdapter.ShowCustomDimensionalityWarning { get; set; }

        // we're always working in 2D
        Boolean IPreviewSettingsAdapter.IsWorkingIn2D => true;

        #endregion
    }
}
