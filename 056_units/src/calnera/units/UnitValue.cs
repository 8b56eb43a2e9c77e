/*
 * Holds one editable quantity as three linked views: the entered number, its unit symbol, and the
 * value in base unit, plus a cached display string. Each public setter changes one view and then
 * recomputes the others through the private Update/InternalSet helpers. Each helper raises
 * PropertyChanged only when its field really changes, so bound views are notified once per changed
 * property. The MeasureInfo passed in is kept for the object's lifetime and supplies the allowed
 * symbols and their factors.
 */
using calnera.units.text;

using System;
using System.ComponentModel;
using System.Linq;

using System.Runtime.CompilerServices;

namespace calnera.units
{
    public class UnitValue : INotifyPropertyChanged
    {
        bool m_isValid = false;

        string m_stringValue;
        double m_numericBaseValue;
        private double m_numericValue;
        private string m_symbol;

        private MeasureInfo m_measureInfo;

        /// <summary>
        /// Up to 15 decimals and no group separators, so 2.5 prints as "2.5" and 2 as "2".
        /// </summary>
        private string m_numberFormat = "0.###############";

        public UnitValue(double value, string symbol, MeasureInfo measureInfo, string numberFormat = null)
        {
            m_numericValue = value;
            m_symbol = symbol;
            m_measureInfo = measureInfo;
            if (numberFormat != null)
            {
                m_numberFormat = numberFormat;
            }

            // Valid only when the symbol belongs to the MeasureInfo and the number is not NaN.
            m_isValid = measureInfo.SymbolIndex(symbol) != -1 && !double.IsNaN(value);

            // cache the string Value;
            UpdateStringValue();

            // Calculate the Base Value
            UpdateNumericBaseValue();
        }

        public UnitValue(double baseValue, MeasureInfo measureInfo)
        {
            m_numericBaseValue = baseValue;
            m_measureInfo = measureInfo;

            // The unit is picked by magnitude, so a base value of 0.002 with an item of factor
            // 1E-3 becomes 2 in that unit; the base value is stored as given rather than
            // recomputed.
            UnitItem bestUnitItem = UnitConverter.findBestUnitItem(baseValue, measureInfo);
            m_symbol = bestUnitItem.Symbol;
            m_numericValue = baseValue / bestUnitItem.Factor;

            m_isValid = !double.IsNaN(baseValue);

            UpdateStringValue();
        }

        public bool IsValid
        {
            get { return m_isValid; }
            private set
            {
                if (m_isValid != value)
                {
                    m_isValid = value;
                    OnPropertyChanged();
                }
            }
        }
        public string StringValue
        {
            get { return m_stringValue; }
            set
            {
                // Returning early means assigning the same text raises no event and does not
                // re-parse.
                if (m_stringValue == value)
                {
                    return;
                }

                m_stringValue = value;

                // Parse the Value
                try
                {
                    double dValue;
                    int iIndex;
                    // Parsing uses the current culture, and both '.' and ',' are taken as the
                    // decimal separator.
                    if (UnitConverter.TryParseValue(value, m_measureInfo, out dValue, out iIndex))
                    {
                        IsValid = true;
                        InternalSetNumericValue(dValue);
                        InternalSetSymbol(m_measureInfo.Items[iIndex].Symbol);
                        UpdateNumericBaseValue();
                    }
                    else
                    {
                        // On failure the typed text is kept while number, symbol and base value
                        // keep their last valid values.
                        IsValid = false;
                    }
                }
                catch (Exception)
                {
                    IsValid = false;

                }

                // Raised on every real change, whether the parse succeeded or not, so the binding
                // sees the typed text.
                OnPropertyChanged();
            }
        }

        public string GetFormatedStringValue(string numberFormat)
        {
            if (string.IsNullOrEmpty(numberFormat))
            {
                // Returns the stored text, which after StringValue is set is the text as typed,
                // not a reformatted value.
                return StringValue;
            }
            if (string.IsNullOrEmpty(m_symbol))
            {
                return GetFormatedNumericValue(numberFormat);
            }

            return GetFormatedNumericValue(numberFormat) + " " + m_symbol;
        }


        public double NumericValue
        {
            get { return m_numericValue; }
            set
            {
                // NaN never equals itself, so assigning NaN always passes this check and marks the
                // value invalid.
                if (m_numericValue == value)
                {
                    return;
                }

                // The cached text is refreshed and a StringValue change is raised when it differs.
                InternalSetNumericValue(value);

                // Update the other properties
                UpdateStringValue();
                UpdateNumericBaseValue();

                IsValid = !double.IsNaN(value);
            }
        }

        public string FormatedNumericValue
        {
            // Formats with the current culture, since no format provider is passed.
            get { return m_numericValue.ToString(m_numberFormat); }
        }

        public string GetFormatedNumericValue(string numberFormat)
        {
            if (string.IsNullOrEmpty(numberFormat))
            {
                return FormatedNumericValue;
            }
            return m_numericValue.ToString(numberFormat);
        }

        public double NumericBaseValue
        {
            get { return m_numericBaseValue; }
        }

        public string Symbol
        {
            get { return m_symbol; }
            set
            {
                if (m_symbol == value)
                {
                    return;
                }

                // Get the corresponding NumericValue and update it
                if (m_measureInfo.SymbolIndex(value) != -1)
                {
                    InternalSetSymbol(value);
                    UpdateStringValue();
                    UpdateNumericBaseValue();
                }
            }
        }

        public string[] Symbols
        {
            // Symbols come in the MeasureInfo's item order, the same order that SymbolIndex
            // indexes.
            get { return m_measureInfo.Items.Select(x => x.Symbol).ToArray(); }
        }

        public bool HasUnit
        {
            get { return m_measureInfo.ItemCount > 0; }
        }

        public MeasureInfo MeasureInfo
        {
            get { return m_measureInfo; }
        }


        // enabling data binding

        public event PropertyChangedEventHandler PropertyChanged;

        private void UpdateNumericBaseValue()
        {
            // The base value is the number times the symbol's factor, e.g. 2 with factor 1E-3
            // gives 0.002.
            double dNewBaseValue = UnitConverter.BaseValue(m_numericValue, m_symbol, m_measureInfo);
            if (dNewBaseValue != m_numericBaseValue)
            {
                m_numericBaseValue = dNewBaseValue;
                OnPropertyChanged("NumericBaseValue");
            }
        }

        private void InternalSetNumericValue(double value)
        {
            if (m_numericValue != value)
            {
                m_numericValue = value;
                OnPropertyChanged("NumericValue");
            }
        }

        private void InternalSetSymbol(string symbol)
        {
            if (m_symbol != symbol)
            {
                m_symbol = symbol;
                OnPropertyChanged("Symbol");
            }
        }

        private void UpdateStringValue()
        {
            string newStringValue;
            if (string.IsNullOrEmpty(m_symbol))
            {
                newStringValue = FormatedNumericValue;
            }
            else
            {
                newStringValue = FormatedNumericValue + " " + m_symbol;
            }
            if (m_stringValue != newStringValue)
            {
                m_stringValue = newStringValue;
                OnPropertyChanged("StringValue");
            }
        }

        /// <summary>
        /// Calls without an argument, such as from the IsValid and StringValue setters, get the
        /// calling property's name filled in.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
