/*
 * Edits a lower/upper pair of numbers of one dimension type, with unit selection, validation and
 * text input for each end or for both at once. Every change goes through the Value setter, which
 * maps the type to a length, area or volume measure, calls SelectBestUnit, validates, raises
 * notifications and restores the unit index it captured. ToUnit, SelectedDimensionality and the
 * three string setters all build a new UnitRangeSetting and assign it there, so none of them
 * writes m_value directly. Unit lists, the measure field, error storage and number formatting come
 * from the base class.
 */
using System;
using System.Linq;

using calnera.analysis.utils;
using calnera.units;

namespace calnera.analysis.ui.wpf
{
    public class UnitRangeSettingPropertyModel : UnitSettingPropertyModelBase
    {
        #region Constructor
        /// <summary>
        /// Starts as a zero-to-zero diameter range; assigning through the property rather than the
        /// field runs the setter, so the measure and unit are chosen before anything reads them.
        /// </summary>
        public UnitRangeSettingPropertyModel()
        {
            Value = new UnitRangeSetting
            {
                Type = UnitType.Diameter,
                LowerValue = 0,
                UpperValue = 0,
            };

            ValidateValue();
        }
        #endregion

        #region Properties
        private UnitRangeSetting m_value = null;
        public UnitRangeSetting Value
        {
            get
            {
                return m_value;
            }
            set
            {
                // Skips all work and notifications when the value equals the current one by
                // whatever == means for UnitRangeSetting. A null value gets past this check while
                // a value is held, then fails on m_value.Type below.
                if(value == m_value)
                    return;

                m_value = value;

                // A Type outside these three cases leaves m_measureInfo at its previous measure.
                switch(m_value.Type)
                {
                    case UnitType.Diameter:
                        m_measureInfo = KnownMeasureInfos.Length;
                        break;
                    case UnitType.Area:
                        m_measureInfo = KnownMeasureInfos.Area;
                        break;
                    case UnitType.Volume:
                        m_measureInfo = KnownMeasureInfos.Volume;
                        break;
                }

                // The index chosen by SelectBestUnit is saved so it can be assigned again after
                // UnitItems is announced as changed; that assignment and its notification come
                // last, once the new unit list is in place.
                SelectBestUnit();
                int selectedUnitIndex = SelectedUnitIndex;

                ValidateValue();

                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(MeasureInfo));
                OnPropertyChanged(nameof(UnitItems));
                OnPropertyChanged(nameof(SelectedDimensionality));

                SelectedUnitIndex = selectedUnitIndex;
                OnPropertyChanged(nameof(SelectedUnitIndex));

                // Raises the notifications for the text properties, which depend on both the value
                // and the selected unit.
                OnUnitSettingBasedPropertiesChanged();
            }
        }
        #endregion

        #region UnitSettingPropertyModelBase Members

        public override UnitType SelectedDimensionality
        {
            get
            {
                return m_value.Type;
            }

            set
            {
                if(value == SelectedDimensionality)
                    return;

                // The conversion to another dimension is left to UnitConverter.ToType; going
                // through Value then switches the measure info and picks a fitting unit for the
                // new type.
                Value = UnitConverter.ToType(m_value, value);
            }
        }

        protected override void ToUnit(int oldUnitIndex, int newUnitIndex)
        {
            // The ratio of the new unit factor to the old one scales both ends; e.g. factors 1 and
            // 1000 give 1000, so a range of 2 to 5 becomes 2000 to 5000.
            double valueFactor = UnitItems[newUnitIndex].Factor / UnitItems[oldUnitIndex].Factor;

            Value = new UnitRangeSetting()
            {
                Type = m_value.Type,
                LowerValue = m_value.LowerValue * valueFactor,
                UpperValue = m_value.UpperValue * valueFactor,
            };
        }

        protected override double GetMaximumValue()
        {
            // The larger absolute base-unit value of the two ends; e.g. ends of -7 and 3 give 7.
            return Math.Max(Math.Abs(UnitConverter.AsUnitValue(Value.Type, Value.LowerValue).NumericBaseValue), Math.Abs(UnitConverter.AsUnitValue(Value.Type, Value.UpperValue).NumericBaseValue));
        }

        /// <summary>
        /// Adds the two per-end strings to the notifications the base raises, so editors bound to
        /// either end refresh after any value or unit change.
        /// </summary>
        protected override void OnUnitSettingBasedPropertiesChanged()
        {
            base.OnUnitSettingBasedPropertiesChanged();

            OnPropertyChanged(nameof(LowerValueAsString));
            OnPropertyChanged(nameof(UpperValueAsString));
        }

        #endregion

        #region PropertyModelBase Members

        /// <summary>
        /// The order check comes first, so a range of 5 to -1 reports the order error even when
        /// negatives are disallowed; the default 0 to 0 passes. Only LowerValue is checked for
        /// sign, because by then the upper end is at least the lower one.
        /// </summary>
        protected override void ValidateValue()
        {
            if(Value.UpperValue < Value.LowerValue)
            {
                SetError(nameof(Value), "Lower value must be smaller than or equal to upper value.");
            }
            else if(!AllowsNegativeValues && Value.LowerValue < 0)
            {
                SetError(nameof(Value), "Value must be larger than or equal to 0.");
            }
            else
            {
                ClearErrors(nameof(Value));
            }
        }

        #endregion

        public string LowerValueAsString
        {
            get
            {
                // The stored number is turned into base units by AsUnitValue, then divided by the
                // selected unit's factor before formatting.
                return ToString(UnitConverter.AsUnitValue(Value.Type, Value.LowerValue).NumericBaseValue / SelectedUnit.Factor);
            }
            set
            {
                double temp;
                // Text that does not parse is dropped: Value stays as it was and no error is set.
                // A parsed number is read in the selected unit, converted, and replaces only the
                // lower end; the type and upper end are kept.
                if(DoublePropertyModel.TryParse(value, out temp))
                {
                    UnitSetting tempSetting = UnitConverter.AsUnitSetting(new UnitValue(temp, SelectedUnit.Symbol, MeasureInfo, null));
                    Value = new UnitRangeSetting()
                    {
                        Type = m_value.Type,
                        LowerValue = tempSetting.Value,
                        UpperValue = m_value.UpperValue,
                    };
                }
            }
        }
        public string UpperValueAsString
        {
            get
            {
                return ToString(UnitConverter.AsUnitValue(Value.Type, Value.UpperValue).NumericBaseValue / SelectedUnit.Factor);
            }
            set
            {
                double temp;
                // Mirror of the lower-end setter: a parsed number replaces only the upper end, and
                // text that does not parse changes nothing.
                if(DoublePropertyModel.TryParse(value, out temp))
                {
                    UnitSetting tempSetting = UnitConverter.AsUnitSetting(new UnitValue(temp, SelectedUnit.Symbol, MeasureInfo, null));
                    Value = new UnitRangeSetting()
                    {
                        Type = m_value.Type,
                        LowerValue = m_value.LowerValue,
                        UpperValue = tempSetting.Value,
                    };
                }
            }
        }

        #region IPropertyModel Members

        public override string ValueAsString
        {
            get
            {
                // Joins the two per-end strings with " - ", so each end is shown in the selected
                // unit.
                return $"{LowerValueAsString} - {UpperValueAsString}";
            }
            set
            {
                double lowerValue, upperValue;
                // Both parsed ends are read in the selected unit and converted together by
                // AsUnitRangeSetting; if TryParseRange fails, Value is left untouched.
                if(DoublePropertyModel.TryParseRange(value, out lowerValue, out upperValue))
                    Value = UnitConverter.AsUnitRangeSetting(new UnitValue(lowerValue, SelectedUnit.Symbol, MeasureInfo, null), new UnitValue(upperValue, SelectedUnit.Symbol, MeasureInfo, null));
            }
        }

        #endregion
    }
}
