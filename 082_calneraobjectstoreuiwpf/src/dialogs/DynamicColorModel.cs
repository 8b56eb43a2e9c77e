/*
 * Holds the settings for coloring objects by a numeric feature value: the chosen feature value, a
 * gradient, a minimum and maximum range with units, and a parent type and tag filter. The
 * constructor restores the feature, gradient and range from StyleDialogPreferences. Where nothing
 * usable was saved, it falls back to the first entry of the site's lists. Range bounds are
 * UnitValue instances whose measure follows the selected feature. Every path that changes a bound
 * ends in ValidateRange, which sets or clears the data errors that the owning style model reads.
 * Errors are reported only after SetColorMode has switched the model into dynamic color mode.
 */
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.styles;
using calnera.units;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstoreui.wpf.dialogs
{
    internal class DynamicColorModel : Vision.Wpf.Controls.DataErrorInfoModel
    {
        /// <summary>
        /// May be null; then Feature and Gradient stay null, and only the parent type list and the
        /// range are initialised.
        /// </summary>
        private readonly IObjectStyleSite m_site;
        /// <summary>
        /// Copy of the owning model's mode, pushed in through SetColorMode; it decides whether
        /// ValidateRange reports anything.
        /// </summary>
        private ObjectColoringMode m_colorMode;
        private FeatureValueItem m_feature;

        /// <summary>
        /// Both bounds start unitless at zero and are replaced in the constructor once the saved
        /// range is loaded.
        /// </summary>
        private UnitValue m_minValue = new UnitValue(0, KnownMeasureInfos.Unitless);

        private UnitValue m_maxValue = new UnitValue(0, KnownMeasureInfos.Unitless);
        private calnera.browser.gradients.GradientDescriptor m_gradient;
        private ParentTypeItem m_parentType;
        private string m_parentTags;

        public DynamicColorModel(IObjectStyleSite site)
        {
            m_site = site;

            if (m_site != null)
            {
                var defaultFeature = StyleDialogPreferences.Feature;
                if (defaultFeature != null)
                {
                    // A saved reference matches only when both the descriptor Id and the value
                    // index agree. SaveLatestValues is still false here, so restoring does not
                    // write the preference back.
                    Feature = m_site.FeatureList.FirstOrDefault(x => x.Descriptor.Id == defaultFeature.FeatureId && x.ValueIndex == defaultFeature.ValueIndex);
                }
                // Falls back to the site's first feature when nothing was saved or the saved one
                // is no longer listed; an empty list leaves Feature null.
                Feature = Feature ?? m_site.FeatureList.FirstOrDefault();

                var defaultGradient = StyleDialogPreferences.Gradient;
                // Guid.Empty means no gradient was saved, so the lookup is skipped.
                if (defaultGradient != Guid.Empty)
                {
                    Gradient = m_site.GradientList.FirstOrDefault(x => x.Id == defaultGradient);
                }
                Gradient = Gradient ?? m_site.GradientList.FirstOrDefault();
            }

            ParentTypeList = new List<ParentTypeItem>
            {
                new ParentTypeItem {Id=80, Name="Any"},
                new ParentTypeItem {Id=60, Name=ObjectTypes.GetName(60) },
                new ParentTypeItem {Id=30, Name=ObjectTypes.GetName(30)},
                new ParentTypeItem {Id=40, Name=ObjectTypes.GetName(40)},
                new ParentTypeItem {Id=50, Name=ObjectTypes.GetName(50)},
            };
            // The first entry, "Any", becomes the default selection.
            ParentType = ParentTypeList.FirstOrDefault();

            var featureRange = StyleDialogPreferences.FeatureRange;
            // Saved bounds that are NaN or infinite are replaced by 0 and 1000, so a stored (NaN,
            // 250) becomes 0..250.
            var minValue = double.IsNaN(featureRange.Item1) || double.IsInfinity(featureRange.Item1) ? 0 : featureRange.Item1;
            var maxValue = double.IsNaN(featureRange.Item2) || double.IsInfinity(featureRange.Item2) ? 1000 : featureRange.Item2;
            // Runs after Feature is set, so the bounds get the selected feature's default unit.
            InitializeDefaultFeatureRange(minValue, maxValue);
        }

        public IObjectStyleSite Site => m_site;

        public FeatureValueItem Feature
        {
            get => m_feature;
            set
            {
                // Reference comparison: a different instance describing the same feature value
                // still counts as a change.
                if (!ReferenceEquals(m_feature, value))
                {
                    m_feature = value;
                    OnPropertyChanged(nameof(Feature));
                    if (SaveLatestValues && value != null)
                    {
                        StyleDialogPreferences.Feature = new FeatureValueReference(value.Descriptor.Id, value.ValueIndex);
                    }

                    // Re-creates both bounds in the new feature's measure, reusing each bound's
                    // current NumericValue, so switching features keeps the numbers but changes
                    // the unit they carry.
                    InitializeDefaultFeatureRange(m_minValue.NumericValue, m_maxValue.NumericValue);
                }
            }
        }

        public string MinValueText
        {
            get => m_minValue.StringValue;
            set
            {
                if (m_minValue.StringValue != value)
                {
                    // The text is stored on the UnitValue itself; ValidateRange then checks
                    // IsValid to decide whether it is an error.
                    m_minValue.StringValue = value;

                    OnPropertyChanged(nameof(MinValueText));
                    ValidateRange();
                }
            }
        }

        public string MaxValueText
        {
            get => m_maxValue.StringValue;
            set
            {
                var _ = m_maxValue.IsValid;
                if (m_maxValue.StringValue != value)
                {
                    m_maxValue.StringValue = value;

                    OnPropertyChanged(nameof(MaxValueText));
                    ValidateRange();
                }
            }
        }

        public calnera.browser.gradients.GradientDescriptor Gradient
        {
            get => m_gradient;
            set
            {
                if (!ReferenceEquals(m_gradient, value))
                {
                    m_gradient = value;
                    OnPropertyChanged(nameof(Gradient));

                    if (SaveLatestValues && value != null)
                    {
                        // Only the Id is stored; the constructor looks the gradient up again by
                        // that Id.
                        StyleDialogPreferences.Gradient = value.Id;
                    }
                }
            }
        }

        public List<ParentTypeItem> ParentTypeList { get; }

        public ParentTypeItem ParentType
        {
            get => m_parentType;
            set
            {
                if (!ReferenceEquals(m_parentType, value))
                {
                    m_parentType = value;
                    OnPropertyChanged(nameof(ParentType));
                }
            }
        }
        public string ParentTags
        {
            get => m_parentTags;
            set
            {

                if (m_parentTags != value)
                {
                    m_parentTags = value;
                    OnPropertyChanged(nameof(ParentTags));
                }
            }
        }

        /// <summary>
        /// Defaults to false, so nothing reaches StyleDialogPreferences during construction;
        /// callers must set it before user edits are to be remembered.
        /// </summary>
        public bool SaveLatestValues { get; set; }

        /// <summary>
        /// Assigns through the public setters so notifications and validation run. Feature goes
        /// first because its setter rebuilds the range, which SetFeatureRange then overwrites.
        /// </summary>
        public void CopyFrom(DynamicColorModel source)
        {
            Feature = source.Feature;
            Gradient = source.Gradient;
            SetFeatureRange(source.m_minValue.NumericBaseValue, source.m_maxValue.NumericBaseValue);
            ParentTags = source.ParentTags;
            if (source.ParentType != null)
            {
                // Each model builds its own ParentTypeList, so the match is by Id rather than by
                // instance; an unknown Id or a null source type falls back to the first entry.
                ParentType = ParentTypeList.FirstOrDefault(x => x.Id == source.ParentType.Id);
            }
            if (ParentType == null)
            {
                ParentType = ParentTypeList.FirstOrDefault();
            }
        }

        public void SetFeatureRange(double minValue, double maxValue)
        {
            // Keeps each bound's current measure, so only the numbers change.
            SetFeatureRange(new UnitValue(minValue, m_minValue.MeasureInfo), new UnitValue(maxValue, m_maxValue.MeasureInfo));
        }

        public Tuple<UnitValue, UnitValue> GetFeatureRange()
        {
            // Builds new UnitValue instances from each bound's base value and measure.
            return new Tuple<UnitValue, UnitValue>(new UnitValue(m_minValue.NumericBaseValue, m_minValue.MeasureInfo), new UnitValue(m_maxValue.NumericBaseValue, m_maxValue.MeasureInfo));
        }

        /// <summary>
        /// Called by the owning model on each mode change; revalidating makes range errors appear
        /// or vanish with dynamic mode.
        /// </summary>
        internal void SetColorMode(ObjectColoringMode colorMode)
        {
            m_colorMode = colorMode;

            ValidateRange();
        }

        private void InitializeDefaultFeatureRange(double minValue, double maxValue)
        {
            var measureInfo = m_feature?.MeasureInfo;
            UnitValue min, max;
            // Without a feature, with a unitless measure, or with a measure lacking a default
            // unit, both bounds are unitless; otherwise they carry the default unit's symbol.
            if (measureInfo == null || measureInfo == KnownMeasureInfos.Unitless || measureInfo.DefaultUnit == null)
            {
                min = new UnitValue(minValue, KnownMeasureInfos.Unitless);
                max = new UnitValue(maxValue, KnownMeasureInfos.Unitless);
            }
            else
            {
                min = new UnitValue(minValue, measureInfo.DefaultUnit.Symbol, measureInfo, null);
                max = new UnitValue(maxValue, measureInfo.DefaultUnit.Symbol, measureInfo, null);
            }
            SetFeatureRange(min, max);
        }

        /// <summary>
        /// Both text properties are raised before validation, so bound views refresh even when
        /// validation returns early.
        /// </summary>
        private void SetFeatureRange(UnitValue minValue, UnitValue maxValue)
        {
            m_minValue = minValue;
            m_maxValue = maxValue;

            OnPropertyChanged(nameof(MinValueText));
            OnPropertyChanged(nameof(MaxValueText));

            ValidateRange();
        }

        private void ValidateRange()
        {
            // Outside dynamic color mode the range does not matter, so any earlier errors are
            // cleared.
            if (m_colorMode != ObjectColoringMode.DynamicColor)
            {
                ClearErrors(nameof(MinValueText));
                ClearErrors(nameof(MaxValueText));
                return;
            }

            if (!m_minValue.IsValid)
            {
                SetError(nameof(MinValueText), "Invalid minimum range value");
            }
            else
            {
                ClearErrors(nameof(MinValueText));
            }

            if (m_maxValue.IsValid)
            {
                // Max must be strictly above min, so min 5 with max 5 fails. The comparison is
                // skipped while min is invalid, since min already carries its own error.
                if (m_minValue.IsValid && m_maxValue.NumericBaseValue <= m_minValue.NumericBaseValue)
                {
                    SetError(nameof(MaxValueText), "Maximum range must be greater than minimum range");
                    return;
                }
                ClearErrors(nameof(MaxValueText));
                // The range is saved only once max is valid, converted to default-unit numbers so
                // the constructor can reload it.
                if (SaveLatestValues)
                {
                    var testMinValue = GetDefaultUnitValue(m_minValue);
                    var testMaxValue = GetDefaultUnitValue(m_maxValue);
                    StyleDialogPreferences.FeatureRange = new Tuple<double, double>(testMinValue, testMaxValue);
                }
                return;
            }
            SetError(nameof(MaxValueText), "Invalid maximum range value");
        }

        private double GetDefaultUnitValue(UnitValue unitValue)
        {
            // Divides the base value by the default unit's factor: base 1500 with factor 1000
            // gives 1.5. Without a unit, the base value is returned as is.
            if (unitValue.HasUnit)
            {
                return unitValue.NumericBaseValue / unitValue.MeasureInfo.DefaultUnit.Factor;
            }
            return unitValue.NumericBaseValue;
        }
    }
}
