/*
 * Shared base for numeric models that show a value in one of the units of a MeasureInfo. A
 * subclass supplies the value's magnitude for choosing a unit, the rescaling done on a unit
 * switch, and validation. This base keeps the selected index, the negative-value rule and the
 * invariant G3 formatting. Changing MeasureInfo picks the best unit again and announces the unit
 * list and the text form.
 */
using calnera.units;
using calnera.units.text;

namespace calnera.analysis.ui.wpf
{
    public abstract class UnitPropertyModelBase : PropertyModelBase
    {
        private bool m_allowsNegativeValues = false;
        private int m_selectedUnitIndex = 0;
        protected MeasureInfo m_measureInfo = KnownMeasureInfos.Unitless;

        protected abstract void ToUnit(int oldUnitIndex, int newUnitIndex);

        protected abstract double GetMaximumValue();

        protected abstract void ValidateValue();

        public bool AllowsNegativeValues
        {
            get
            {
                return m_allowsNegativeValues;
            }
            set
            {
                if (m_allowsNegativeValues != value)
                {
                    m_allowsNegativeValues = value;
                    ValidateValue();
                    OnPropertyChanged(nameof(AllowsNegativeValues));
                }
            }
        }

        public MeasureInfo MeasureInfo
        {
            get
            {
                return m_measureInfo;
            }
            set
            {
                if (SetProperty(ref m_measureInfo, value))
                {
                    SelectBestUnit();
                    OnPropertyChanged(nameof(UnitItems));
                    OnPropertyChanged(nameof(HasUnits));
                    OnPropertyChanged(nameof(SelectedUnitIndex));
                    OnUnitSettingBasedPropertiesChanged();
                }
            }
        }

        public UnitItem[] UnitItems
        {
            get
            {
                return MeasureInfo.Items;
            }
        }

        public int SelectedUnitIndex
        {
            get
            {
                return m_selectedUnitIndex;
            }
            set
            {
                if (value == m_selectedUnitIndex)
                {
                    return;
                }

                // The subclass rescales using the old index before the field changes; any negative
                // index is treated as the first unit on both sides.
                ToUnit(Math.Max(0, m_selectedUnitIndex), Math.Max(0, value));
                m_selectedUnitIndex = value;
                OnPropertyChanged(nameof(SelectedUnitIndex));
                OnUnitSettingBasedPropertiesChanged();
            }
        }

        public bool HasUnits
        {
            get
            {
                return UnitItems.Length > 1;
            }
        }

        protected UnitItem SelectedUnit
        {
            get
            {
                // An index of -1 reads as the first unit.
                if (m_selectedUnitIndex != -1)
                {
                    return UnitItems[m_selectedUnitIndex];
                }
                else
                {
                    return UnitItems[0];
                }
            }
        }

        protected void SelectBestUnit()
        {
            var best = UnitConverter.findBestUnitItem(GetMaximumValue(), MeasureInfo);
            // A unit not found in UnitItems gives -1 and falls back to index 0. The field is
            // written directly, so no rescaling or notification happens here, and callers announce
            // SelectedUnitIndex themselves.
            m_selectedUnitIndex = Math.Max(0, Array.IndexOf(UnitItems, best));
        }

        protected virtual void OnUnitSettingBasedPropertiesChanged()
        {
            OnPropertyChanged(nameof(ValueAsString));
        }

        protected string ToString(double value)
        {
            // Three significant digits in invariant culture: 0.012345 gives 0.0123 and 1234.5
            // gives 1.23E+03.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:G3}", value);
        }
    }
}
