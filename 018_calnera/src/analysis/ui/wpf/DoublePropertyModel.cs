using System;
using System.Globalization;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Base class model for a double property.
    /// </summary>
    public abstract class DoublePropertyModelBase : PropertyModelBase
    {
        string m_unit = string.Empty;
        bool m_useG3Formatting = true;
        double? m_minimum;
        double? m_maximum;

        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        public string Unit
        {
            get { return m_unit; }
            set { SetProperty(ref m_unit, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the value shall be formatted using "G3"
        /// or "0.#####" as format specifier.
        /// </summary>
        public virtual bool UseG3Formatting
        {
            get { return m_useG3Formatting; }
            set
            {
                if (value == m_useG3Formatting) { return; }
                m_useG3Formatting = value;

                OnPropertyChanged(nameof(UseG3Formatting));
                OnPropertyChanged(nameof(ValueAsString));
            }
        }

        /// <summary>
        /// Gets or sets the minimum.
        /// </summary>
        public virtual double? Minimum
        {
            get { return m_minimum; }
            set
            {
                if (value == m_minimum) { return; }
                m_minimum = value;
                // Revalidated immediately so narrowing the range flags a current value that now
                // lies outside it.
                ValidateValue();

                OnPropertyChanged(nameof(Minimum));
                // HasFullRange depends on both bounds, so it is raised whichever bound changes.
                OnPropertyChanged(nameof(HasFullRange));
            }
        }
        /// <summary>
        /// Gets or sets the maximum.
        /// </summary>
        public double? Maximum
        {
            get { return m_maximum; }
            set
            {
                if (value == m_maximum) { return; }
                m_maximum = value;
                ValidateValue();

                OnPropertyChanged(nameof(Maximum));
                OnPropertyChanged(nameof(HasFullRange));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the range between minimum and maximum
        /// is fully specified.
        /// </summary>
        public bool HasFullRange
        {
            get
            {
                return Minimum != null && Maximum != null;
            }
        }

        /// <summary>
        /// Validates the current value against the minimum and maximum.
        /// </summary>
        protected abstract void ValidateValue();

        /// <summary>
        /// Uses the current format specifier to format the given value using the invariant culture.
        /// </summary>
        /// <param name="value">value to format into a string</param>
        /// <returns>Formatted value.</returns>
        public string ToString(double value)
        {
            if (UseG3Formatting)
            {
                // G3 keeps three significant digits, so 12345.678 shows as "1.23E+04" and 0.012345
                // as "0.0123".
                return string.Format(CultureInfo.InvariantCulture, "{0:G3}", value);
            }
            else
            {
                // Fixed-point with up to five decimals and no trailing zeros: 12345.678 gives
                // "12345.678", 0.1234567 gives "0.12346".
                return string.Format(CultureInfo.InvariantCulture, "{0:0.#####}", value);
            }
        }

        /// <summary>
        /// Tries to parse a value from a string using the invariant culture.
        /// </summary>
        /// <param name="invariantString">A floating point formatted using the invariant culture.</param>
        /// <param name="value">The parsed value.</param>
        /// <returns>true, if the new value could be parsed from the invariant string; otherwise, false.</returns>
        public static bool TryParse(string invariantString, out double value)
        {
            // Problem: In german CultureInfo "." is no valid decimal separator.
            invariantString = invariantString.Replace(',', '.');

            // NumberStyles.Any also accepts thousands separators and currency symbols, which the
            // invariant culture reads as "," and "¤".
            if (!double.TryParse(invariantString, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
            {
                return false;
            }
            else
            {
                // Rejected so the stored value is always finite and range checks against Minimum
                // and Maximum remain meaningful.
                if (double.IsNaN(value) || double.IsInfinity(value))
                {
                    // TryParse treats "NaN" and "Infinity" as double.
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Tries to parse a single value or a range of values from a string
        /// using the invariant culture.
        /// </summary>
        /// <param name="invariantString">A floating point formatted using the invariant culture.</param>
        /// <param name="lowerValue">The parsed lower value.</param>
        /// <param name="upperValue">The parsed upper value.</param>
        /// <returns>true, if the new value could be parsed from the invariant string; otherwise, false.</returns>
        public static bool TryParseRange(string invariantString, out double lowerValue, out double upperValue)
        {
            // Outputs are zero whenever parsing fails, but callers only use them on success.
            lowerValue = upperValue = 0;

            invariantString = invariantString.Trim();
            if (string.IsNullOrEmpty(invariantString))
            {
                return false;
            }

            // A value is either a positive value or a range of two positive values.
            // Search for the minus which is not expected at the first character and
            // split there.
            int minusIndex = invariantString.IndexOf('-', 1);
            // A single value with no separating minus, such as "5", is not a range and fails here.
            if (minusIndex < 1)
            {
                return false;
            }

            if (!TryParse(invariantString.Substring(0, minusIndex).Trim(), out lowerValue))
            {
                return false;
            }
            if (!TryParse(invariantString.Substring(minusIndex + 1).Trim(), out upperValue))
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Model for a double property.
    /// </summary>
    public class DoublePropertyModel : DoublePropertyModelBase
    {
        double m_value;
        SelectionRange m_selectionRange;

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public virtual double Value
        {
            get { return m_value; }
            set
            {
                // Exact comparison: any different double, however small the difference,
                // revalidates and notifies.
                if (value == m_value) { return; }

                m_value = value;
                ValidateValue();

                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(ValueAsString));
            }
        }

        /// <summary>
        /// Gets or sets a new selection range.
        /// </summary>
        public SelectionRange SelectionRange
        {
            get { return m_selectionRange; }
            set { SetProperty(ref m_selectionRange, value); }
        }

        /// <inheritdoc/>
        protected override void ValidateValue()
        {
            // Only the first failing check is reported; a value below Minimum does not also test
            // Maximum.
            if (Minimum != null && Value < Minimum)
            {
                string propertyName = nameof(Value);
                // Errors are keyed to Value, not ValueAsString, so bindings must show errors for
                // Value.
                SetError(propertyName, $"Value must be greater than or equal to {Minimum.Value}");
                return;
            }
            else if (Maximum != null && Value > Maximum)
            {
                string propertyName = nameof(Value);
                SetError(propertyName, $"Value must be smaller than or equal to {Maximum.Value}");
                return;
            }

            ClearErrors(nameof(Value));
        }

        /// <inheritdoc/>
        public override string ValueAsString
        {
            get
            {
                return ToString(Value);
            }
            set
            {
                // Unparseable text, NaN and infinity are ignored; the previous value and its error
                // state stay.
                if (TryParse(value, out var doubleValue))
                {
                    Value = doubleValue;
                }
            }
        }
    }

    /// <summary>
    /// Model for a range of double property value.
    /// </summary>
    public class DoubleRangePropertyModel : DoublePropertyModelBase
    {
        double m_lowerValue;
        double m_upperValue;

        /// <inheritdoc/>
        public override bool UseG3Formatting
        {
            get { return base.UseG3Formatting; }
            set
            {
                if (value == base.UseG3Formatting) { return; }
                // The base setter already raises UseG3Formatting and ValueAsString; the separate
                // text forms are raised here.
                base.UseG3Formatting = value;

                OnPropertyChanged(nameof(LowerValueAsString));
                OnPropertyChanged(nameof(UpperValueAsString));
            }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public virtual double LowerValue
        {
            get { return m_lowerValue; }
            set
            {
                if (value == m_lowerValue) { return; }

                m_lowerValue = value;
                // Validation runs after each bound changes alone, so setting both in turn may
                // briefly report an ordering error.
                ValidateValue();

                OnPropertyChanged(nameof(LowerValue));
                OnPropertyChanged(nameof(LowerValueAsString));
                OnPropertyChanged(nameof(ValueAsString));
            }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public virtual double UpperValue
        {
            get { return m_upperValue; }
            set
            {
                if (value == m_upperValue) { return; }

                m_upperValue = value;
                ValidateValue();

                OnPropertyChanged(nameof(UpperValue));
                OnPropertyChanged(nameof(UpperValueAsString));
                OnPropertyChanged(nameof(ValueAsString));
            }
        }

        /// <inheritdoc/>
        protected override void ValidateValue()
        {
            string lowerError = string.Empty;
            string upperError = string.Empty;

            // Minimum applies only to the lower value and Maximum only to the upper value.
            if (Minimum != null && LowerValue < Minimum)
            {
                lowerError = $"Lower value must be greater than or equal to {Minimum.Value}";
            }
            if (Maximum != null && UpperValue > Maximum)
            {
                upperError = $"Upper value must be smaller than or equal to {Maximum.Value}";
            }
            // The ordering error is reported on the lower value, and only if it has no range error
            // already.
            if (string.IsNullOrEmpty(lowerError) && UpperValue < LowerValue)
            {
                lowerError = "Lower value must be smaller than or equal to upper value.";
            }

            if (string.IsNullOrEmpty(lowerError))
            {
                ClearErrors(nameof(LowerValue));
            }
            else
            {
                SetError(nameof(LowerValue), lowerError);
            }

            if (string.IsNullOrEmpty(upperError))
            {
                ClearErrors(nameof(UpperValue));
            }
            else
            {
                SetError(nameof(UpperValue), upperError);
            }
        }

        /// <summary>
        /// Gets or sets the value of <see cref="LowerValue"/>.
        /// </summary>
        public string LowerValueAsString
        {
            get
            {
                return ToString(LowerValue);
            }
            set
            {
                if (TryParse(value, out var doubleValue))
                {
                    LowerValue = doubleValue;
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of <see cref="UpperValue"/>.
        /// </summary>
        public string UpperValueAsString
        {
            get
            {
                return ToString(UpperValue);
            }
            set
            {
                if (TryParse(value, out var doubleValue))
                {
                    UpperValue = doubleValue;
                }
            }
        }

        /// <inheritdoc/>
        public override string ValueAsString
        {
            get
            {
                // Uses " - " so the result parses back with TryParseRange, for example "1.5 - 3".
                return LowerValueAsString + " - " + UpperValueAsString;
            }
            set
            {
                if (TryParseRange(value, out var lower, out var upper))
                {
                    // Lower is set before upper, so going from 1-2 to 5-10 briefly shows an
                    // ordering error that clears once the upper value is set.
                    LowerValue = lower;
                    UpperValue = upper;
                }
            }
        }
    }
}
