/*
 * Numeric property model with a selectable display unit. Each change of Value picks the display
 * unit again from the value's magnitude. ValueAsString shows the value divided by the selected
 * unit's factor, and parses text back through UnitValue into a base value.
 */
using System;
using calnera.units;
using calnera.units.text;

namespace calnera.analysis.ui.wpf
{
    public class UnitPropertyModel : UnitPropertyModelBase
    {
        private double m_value;

        public UnitPropertyModel()
        {
            // m_value already holds 0.0, so this assignment returns early, and the explicit
            // ValidateValue call sets the initial error state.
            Value = 0.0;
            ValidateValue();
        }

        public double Value
        {
            get
            {
                return m_value;
            }
            set
            {
                if (value == m_value)
                {
                    return;
                }

                m_value = value;
                SelectBestUnit();
                ValidateValue();
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(SelectedUnitIndex));
                OnUnitSettingBasedPropertiesChanged();
            }
        }

        protected override void ToUnit(int oldUnitIndex, int newUnitIndex)
        {
            // Rescales the stored number between unit factors without picking the unit again:
            // factors 1 and 1000 turn 2 into 2000.
            m_value = Value / UnitItems[oldUnitIndex].Factor * UnitItems[newUnitIndex].Factor;
            ValidateValue();
            OnPropertyChanged(nameof(Value));
        }

        protected override double GetMaximumValue()
        {
            return Math.Abs(Value);
        }

        protected override void ValidateValue()
        {
            if (!AllowsNegativeValues && Value < 0.0)
            {
                SetError(nameof(Value), "Value must be larger than or equal to 0.");
            }
            else
            {
                ClearErrors(nameof(Value));
            }
        }

        public override string ValueAsString
        {
            get
            {
                return ToString(Value / SelectedUnit.Factor);
            }
            set
            {
                // Text that does not parse leaves Value unchanged.
                if (DoublePropertyModelBase.TryParse(value, out double parsed))
                {
                    Value = new UnitValue(parsed, SelectedUnit.Symbol, MeasureInfo).NumericBaseValue;
                }
            }
        }
    }
}
