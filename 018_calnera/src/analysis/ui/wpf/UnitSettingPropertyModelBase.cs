/*
 * Base for property models that pair a value with a selectable unit and a dimensionality:
 * SelectedDimensionality is a UnitType supplied by subclasses. It also holds display options: a
 * label switch, whether the unit type may be changed, and the captions for diameter, area and
 * volume. Unit handling follows the same pattern as UnitPropertyModelBase. The subclass rescales
 * on a unit switch and supplies the magnitude used to pick a unit, while this base tracks the
 * selected index and formats numbers with three significant digits. Unlike that class, setting
 * MeasureInfo here only stores and announces it, and picking a unit again is left to the caller
 * through SelectBestUnit.
 */
using calnera.analysis.utils;
// using calnera.analysis.utils.xml.model; (no such namespace; nothing of it is used here)
using calnera.units;
using calnera.units.text;
using UnitConverter = calnera.units.text.UnitConverter;

namespace calnera.analysis.ui.wpf
{
    public abstract class UnitSettingPropertyModelBase : PropertyModelBase
    {
        private bool m_showLabel = true;
        private bool m_allowsNegativeValues = false;
        private bool m_unitTypeChangeable = true;
        /// <summary>
        /// Default captions; each can be replaced through its property and is announced on change.
        /// </summary>
        private string m_diameterString = "Diameter";
        private string m_areaString = "Area";
        private string m_volumeString = "Volume";
        private int m_selectedUnitIndex = 0;
        protected MeasureInfo m_measureInfo = KnownMeasureInfos.Unitless;

        protected abstract void ToUnit(int oldUnitIndex, int newUnitIndex);

        protected abstract double GetMaximumValue();

        public abstract UnitType SelectedDimensionality { get; set; }

        public bool ShowLabel
        {
            get
            {
                return m_showLabel;
            }
            set
            {
                SetProperty(ref m_showLabel, value);
            }
        }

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

        public bool UnitTypeChangeable
        {
            get
            {
                return m_unitTypeChangeable;
            }
            set
            {
                SetProperty(ref m_unitTypeChangeable, value);
            }
        }

        public string DiameterString
        {
            get
            {
                return m_diameterString;
            }
            set
            {
                SetProperty(ref m_diameterString, value);
            }
        }

        public string AreaString
        {
            get
            {
                return m_areaString;
            }
            set
            {
                SetProperty(ref m_areaString, value);
            }
        }

        public string VolumeString
        {
            get
            {
                return m_volumeString;
            }
            set
            {
                SetProperty(ref m_volumeString, value);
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
                // The selected index is kept as it is, so a subclass that swaps MeasureInfo must
                // call SelectBestUnit or set SelectedUnitIndex itself, since the old index refers
                // to the previous unit list.
                SetProperty(ref m_measureInfo, value);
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

                // Rescaling uses the old index before the field is overwritten; a negative index
                // is treated as the first unit.
                ToUnit(Math.Max(0, m_selectedUnitIndex), Math.Max(0, value));
                m_selectedUnitIndex = value;
                OnPropertyChanged(nameof(SelectedUnitIndex));
                OnUnitSettingBasedPropertiesChanged();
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
            // A best unit missing from UnitItems falls back to index 0; no rescaling or
            // notification happens here.
            m_selectedUnitIndex = Math.Max(0, Array.IndexOf(UnitItems, best));
        }

        protected virtual void OnUnitSettingBasedPropertiesChanged()
        {
            OnPropertyChanged(nameof(ValueAsString));
        }

        protected string ToString(double value)
        {
            // Same invariant G3 format as the unit base: 0.5 gives 0.5, and 123456 gives 1.23E+05.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:G3}", value);
        }
    }
}
