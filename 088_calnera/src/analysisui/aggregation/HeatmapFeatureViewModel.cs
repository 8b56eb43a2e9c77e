using calnera.browser.gradients;
using calnera.ImageAbstraction;
using calnera.objectstore.features.aggregation;
using calnera.units;
using Vision.Wpf.Controls;

using Windows = System.Windows;

namespace calnera.analysisui.aggregation
{
    /// <summary>
    /// Heatmap settings for one feature column. The fixed range keeps the values it was constructed
    /// with; the auto range and the displayed texts follow the data.
    /// </summary>
    internal class HeatmapFeatureViewModel(string name, UnitValue rangeMin, UnitValue rangeMax, bool autoRange) : PropertyChangedModel
    {
        private GradientDescriptor? m_gradient;

        private readonly UnitValue m_fixedMinRange = rangeMin;
        private readonly UnitValue m_fixedMaxRange = rangeMax;
        private UnitValue m_autoMinRange = rangeMin;
        private UnitValue m_autoMaxRange = rangeMax;

        /// <summary>
        /// Gets the name of this feature.
        /// </summary>
        public string Name { get; } = name;

        /// <summary>
        /// Gets the internal name of this feature, used for data aggregation.
        /// </summary>
        public string InternalName { get; } = AggregationData.ConvertToAllowedColumnName(name);

        /// <summary>
        /// Gets the text used for this feature's minimum gradient range value.
        /// </summary>
        public string GradientRangeMinText
        {
            get => m_minRangeText;
            private set
            {
                if (m_minRangeText != value)
                {
                    m_minRangeText = value;
                    OnPropertyChanged(nameof(GradientRangeMinText));
                }
            }
        }
        /// <summary>
        /// Starts from the fixed range text; it changes once SetAutoGradientRangeValues runs.
        /// </summary>
        private string m_minRangeText = rangeMin.StringValue;

        /// <summary>
        /// Gets the text used for this feature's maximum gradient range value.
        /// </summary>
        public string GradientRangeMaxText
        {
            get => m_maxRangeText;
            private set
            {
                if (m_maxRangeText != value)
                {
                    m_maxRangeText = value;
                    OnPropertyChanged(nameof(GradientRangeMaxText));
                }
            }
        }
        private string m_maxRangeText = rangeMax.StringValue;

        public bool AreMinAndMaxEqual
        {
            // Only an automatic range is reported as degenerate; for a fixed range this is always
            // false.
            get => this.UseAutomaticRange && this.GradientRangeMaxText == this.GradientRangeMinText;
        }

        /// <summary>
        /// Gets or sets the gradient to use for this feature's heatmap column.
        /// </summary>
        public GradientDescriptor? Gradient
        {
            get => m_gradient;
            set
            {
                if (m_gradient != value)
                {
                    m_gradient = value;

                    SetGradientFirstColor(m_gradient);

                    OnPropertyChanged(nameof(Gradient));
                }
            }
        }

        public Windows.Media.Color GradientFirstColor
        {
            get => m_gradientFirstColor;
            private set
            {
                if (m_gradientFirstColor != value)
                {
                    m_gradientFirstColor = value;

                    OnPropertyChanged(nameof(GradientFirstColor));
                }
            }
        }
        private Windows.Media.Color m_gradientFirstColor;

        /// <summary>
        /// Gets a value that indicates whether or not the heatmap of this feature uses a fixed gradient range or if it is determined automatically from the current aggregation data range.
        /// </summary>
        public bool UseAutomaticRange { get; } = autoRange;

        /// <summary>
        /// The values are base-unit numbers, not numbers in the displayed unit.
        /// </summary>
        public (double min, double max) GetFixedGradientRangeValues() => (this.m_fixedMinRange.NumericBaseValue, m_fixedMaxRange.NumericBaseValue);

        public void SetAutoGradientRangeValues(double min, double max, string stringValueFormat)
        {
            // Auto values are given in the measure's default unit, taken from the fixed max range,
            // so both ends share one unit.
            var measureUnit = this.m_fixedMaxRange.MeasureInfo.DefaultUnit.Symbol;

            this.m_autoMinRange = new UnitValue(min, measureUnit, this.m_fixedMinRange.MeasureInfo, stringValueFormat);
            this.m_autoMaxRange = new UnitValue(max, measureUnit, this.m_fixedMaxRange.MeasureInfo, stringValueFormat);

            this.GradientRangeMinText = this.m_autoMinRange.StringValue;
            this.GradientRangeMaxText = this.m_autoMaxRange.StringValue;
        }

        private void SetGradientFirstColor(GradientDescriptor? gradientDescriptor)
        {
            // Reads the field m_gradient, not the parameter; the result is the same, since the
            // setter passes m_gradient.
            var gradientPoint = this.m_gradient?.Gradient?.ControlPoints?.FirstOrDefault();
            if (gradientPoint.HasValue)
            {
                var col = gradientPoint.Value.Color;
                this.GradientFirstColor = Windows.Media.Color.FromArgb(col.A, col.R, col.G, col.B);
            }
            else
            {
                // With no gradient or no control points, the colour is reset to default, which is
                // transparent black.
                this.GradientFirstColor = default;
            }
        }
    }
}
