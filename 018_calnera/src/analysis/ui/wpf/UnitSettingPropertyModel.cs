/*
 * Single-number counterpart of the range model: it holds one UnitSetting and routes every change
 * through the Value setter. That setter maps the type to a length, area or volume measure, calls
 * SelectBestUnit, validates, raises notifications and restores the captured unit index. ToUnit,
 * SelectedDimensionality and the ValueAsString setter all assign a new setting through that
 * setter.
 */
using System;

using calnera.analysis.utils;
using calnera.units;

namespace calnera.analysis.ui.wpf
{
    public class UnitSettingPropertyModel : UnitSettingPropertyModelBase
    {
        #region Constructor
        public UnitSettingPropertyModel()
        {
            // Starts at a zero diameter; going through the property runs the setter, so the
            // measure info and unit are set before use.
            Value = new UnitSetting
            {
                Type = UnitType.Diameter,
                Value = 0,
            };

            ValidateValue();
        }
        #endregion

        #region Properties
        private UnitSetting m_value = null;
        public UnitSetting Value
        {
            get
            {
                return m_value;
            }
            set
            {
                // A null value gets past this check while a value is held, then throws on
                // m_value.Type.
                if(value == m_value)
                    return;

                m_value = value;

                // A Type outside these three cases keeps the previously assigned measure info.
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

                SelectBestUnit();
                // The unit picked by SelectBestUnit is captured and assigned again after UnitItems
                // is announced, so the selection is re-raised against the refreshed unit list.
                int selectedUnitIndex = SelectedUnitIndex;

                ValidateValue();

                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(SelectedDimensionality));
                OnPropertyChanged(nameof(MeasureInfo));
                OnPropertyChanged(nameof(UnitItems));

                SelectedUnitIndex = selectedUnitIndex;
                OnPropertyChanged(nameof(SelectedUnitIndex));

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

                Value = UnitConverter.ToType(m_value, value);
            }
        }

        protected override void ToUnit(int oldUnitIndex, int newUnitIndex)
        {
            // Divides by the old factor, then multiplies by the new one; e.g. 3 with factors 10
            // and 1000 gives 300.
            Value = new UnitSetting()
            {
                Type = m_value.Type,
                Value = (m_value.Value / UnitItems[oldUnitIndex].Factor) * UnitItems[newUnitIndex].Factor,
            };
        }

        protected override double GetMaximumValue()
        {
            // The absolute value in base units, e.g. -4 gives 4.
            return Math.Abs(UnitConverter.AsUnitValue(Value).NumericBaseValue);
        }

        #endregion

        #region PropertyModelBase Members

        protected override void ValidateValue()
        {
            // Zero passes even when negatives are disallowed; with them allowed, any value clears
            // the error.
            if(!AllowsNegativeValues && Value.Value < 0)
            {
                SetError(nameof(Value), "Value must be larger than or equal to 0.");
                return;
            }

            ClearErrors(nameof(Value));
        }

        #endregion

        #region IPropertyModel Members

        public override string ValueAsString
        {
            get
            {
                // Converts the stored number to base units, then divides by the selected unit's
                // factor before formatting.
                return ToString(UnitConverter.AsUnitValue(Value).NumericBaseValue / SelectedUnit.Factor);
            }
            set
            {
                double temp;
                // The parsed number is taken in the selected unit and converted by AsUnitSetting;
                // text that does not parse leaves Value and its errors unchanged.
                if(DoublePropertyModel.TryParse(value, out temp))
                    Value = UnitConverter.AsUnitSetting(new UnitValue(temp, SelectedUnit.Symbol, MeasureInfo, null));
            }
        }

        #endregion

    }
}
