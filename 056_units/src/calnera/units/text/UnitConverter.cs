using System;
using System.Collections.Generic;

using System.Globalization;

namespace calnera.units.text
{
    /// <summary>
    /// Converts between base-unit numbers and text with unit symbols; items are expected in
    /// ascending factor order with the base unit at BaseUnitIndex.
    /// </summary>
    public static class UnitConverter
    {
        /// <summary>
        /// Converts the given value to a unit string representation, using the current formating provider.
        /// </summary>
        /// <param name="baseValue">The value in base unit.</param>
        /// <param name="measureInfo">The MeasureInfo.</param>
        public static string ToString(double baseValue, MeasureInfo measureInfo)
        {
            return ToString(baseValue, System.Globalization.CultureInfo.CurrentCulture, measureInfo);
        }

        /// <summary>
        /// Converts the given base value to a unit string representation.
        /// </summary>
        /// <param name="baseValue">The value in base unit.</param>
        /// <param name="measureInfo">The MeasureInfo.</param>
        /// <param name="preferredUnit">Preferred unit to be used for representation</param>
        public static string ToString(double baseValue, MeasureInfo measureInfo, UnitItem preferredUnit)
        {
            return ToString(baseValue, System.Globalization.CultureInfo.CurrentCulture, measureInfo, preferredUnit);
        }

        /// <summary>
        /// Converts the given value to a unit string representation, using the specified format provider.
        /// </summary>
        /// <param name="baseValue">The value in base unit.</param>
        /// <param name="measureInfo">The MeasureInfo.</param>
        public static string ToString(double baseValue, IFormatProvider formatProvider, MeasureInfo measureInfo)
        {
            if (baseValue == 0)
            {
                // Zero uses the default unit because no unit fits a zero magnitude.
                return baseValue.ToString(formatProvider) + " " + measureInfo.DefaultUnit.Symbol;
            }

            double value = baseValue;
            double absBaseValue = Math.Abs(baseValue);
            int baseIndex = measureInfo.BaseUnitIndex;

            // The unit is chosen by magnitude, as in findBestUnitItem below, so negative values
            // pick the same unit as their positive counterparts.
            if (absBaseValue < 1)
            {
                // Steps down to the first unit where the value is at least 1, e.g. 0.0012345 with
                // factors 1E-3 and 1E-6 stops at 1E-3 giving 1.2345.
                while (baseIndex > 0)
                {
                    value = absBaseValue / measureInfo.Items[baseIndex - 1].Factor;
                    baseIndex--;
                    if (value >= 1)
                    {
                        break;
                    }
                }
            }
            // Steps up while the next unit's factor still fits, e.g. 12345 with a 1E3 factor unit
            // gives 12.345 in that unit.
            while (baseIndex < measureInfo.ItemCount - 1)
            {
                if (absBaseValue >= measureInfo.Items[baseIndex + 1].Factor)
                {
                    baseIndex++;
                }
                else
                {
                    break;
                }
            }
            value = baseValue / measureInfo.Items[baseIndex].Factor;

            if (measureInfo.NumberFormatString != null)
            {
                return value.ToString(measureInfo.NumberFormatString, formatProvider) + " " + measureInfo.Items[baseIndex].Symbol;
            }

            return value.ToString(formatProvider) + " " + measureInfo.Items[baseIndex].Symbol;
        }

        /// <summary>
        /// Converts the given base value to a unit string representation.
        /// </summary>
        public static string ToString(double baseValue, IFormatProvider formatProvider, MeasureInfo measureInfo, UnitItem preferredUnit)
        {
            double value = baseValue;

            // A null preferred unit means the base unit.
            if (preferredUnit == null)
            {
                preferredUnit = measureInfo.BaseUnit;
            }
            value = baseValue / preferredUnit.Factor;

            if (measureInfo.NumberFormatString != null)
            {
                return value.ToString(measureInfo.NumberFormatString, formatProvider) + " " + preferredUnit.Symbol;
            }

            return value.ToString(formatProvider) + " " + preferredUnit.Symbol;
        }

        /// <summary>
        /// Finds the best suitable measure item for the collection of base values.
        /// </summary>
        public static UnitItem findBestUnitItem(double[] baseValues, MeasureInfo measureInfo)
        {
            // count the number of different measures
            Dictionary<UnitItem, int> count = new Dictionary<UnitItem, int>();
            // Every item starts at zero so the counting below can index any returned unit.
            foreach (UnitItem unitInfo in measureInfo.Items)
            {
                count.Add(unitInfo, 0);
            }

            foreach (double baseValue in baseValues)
            {
                // Zeros are skipped so they do not vote for the default unit.
                if (baseValue != 0)
                {
                    UnitItem tmpItem = findBestUnitItem(baseValue, measureInfo);
                    count[tmpItem]++;
                }
            }

            int max = 0;
            UnitItem bestItem = measureInfo.BaseUnit;
            foreach (UnitItem unitInfo in count.Keys)
            {
                // Strict greater-than keeps the first unit in item order on ties; with no nonzero
                // values the base unit is returned.
                if (count[unitInfo] > max)
                {
                    max = count[unitInfo];
                    bestItem = unitInfo;
                }
            }

            return bestItem;
        }

        /// <summary>
        /// Finds the best suitable measure item for the given base value.
        /// </summary>
        public static UnitItem findBestUnitItem(double baseValue, MeasureInfo measureInfo)
        {
            double unitValue = 0;
            return findBestUnitItem(baseValue, measureInfo, out unitValue);
        }

        /// <summary>
        /// Finds the best suitable MeasureInfo for the given base quantity value.
        /// </summary>
        /// <param name="baseValue">The value in base unit.</param>
        public static UnitItem findBestUnitItem(double baseValue, MeasureInfo measureInfo, out double unitValue)
        {
            // Zero, NaN and infinity have no meaningful magnitude, so they map to the default unit
            // and keep their own value.
            if (baseValue == 0 || double.IsNaN(baseValue) || double.IsInfinity(baseValue))
            {
                unitValue = baseValue;
                return measureInfo.DefaultUnit;
            }
            // The search runs on the magnitude and the sign is restored at the end, so -0.002 and
            // 0.002 pick the same unit.
            int sign = Math.Sign(baseValue);
            double absBaseValue = Math.Abs(baseValue);
            double value = absBaseValue;
            int baseIndex = measureInfo.BaseUnitIndex;

            if (absBaseValue < 1)
            {
                while (baseIndex > 0)
                {
                    value = absBaseValue / measureInfo.Items[baseIndex - 1].Factor;
                    baseIndex--;

                    if (value >= 1)
                    {
                        break;
                    }
                }
            }
            while (baseIndex < measureInfo.ItemCount - 1)
            {
                if (absBaseValue >= measureInfo.Items[baseIndex + 1].Factor)
                {
                    baseIndex++;
                }
                else
                {
                    break;
                }
            }
            value = absBaseValue / measureInfo.Items[baseIndex].Factor;
            unitValue = sign < 0 ? -value : value;

            return measureInfo.Items[baseIndex];
        }


        public static void ParseValue(string s, IFormatProvider formatProvider, MeasureInfo measureInfo, out double doubleValue, out int unitIndex)
        {
            FormatException ex = InternalParseValue(s, formatProvider, measureInfo, out doubleValue, out unitIndex);
            if (ex != null)
            {
                // Exceptions are built in InternalParseValue and thrown only here, so
                // TryParseValue can fail without throwing.
                throw ex;
            }
        }

        public static bool TryParseValue(string s, MeasureInfo measureInfo, out double doubleValue, out int unitIndex)
        {
            return TryParseValue(s, CultureInfo.CurrentCulture, measureInfo, out doubleValue, out unitIndex);
        }

        /// <summary>
        /// Tries to parse a unit value. 
        /// </summary>
        /// <param name="s">The string rep</param>
        /// <param name="measureInfo">The MeasureInfo.</param>
        /// <param name="doubleValue">The parsed double value.</param>
        /// <param name="unitIndex">The parsed unit symbol index within the items of the MeasureInfo.</param>
        public static bool TryParseValue(string s, IFormatProvider formatProvider, MeasureInfo measureInfo, out double doubleValue, out int unitIndex)
        {
            // Null is handled here because InternalParseValue trims without a null check.
            if (s == null)
            {
                doubleValue = 0;
                unitIndex = -1;
                return false;
            }
            return InternalParseValue(s, formatProvider, measureInfo, out doubleValue, out unitIndex) == null;
        }

        public static bool TryParseBaseValue(string s, MeasureInfo measureInfo, out double baseValue)
        {
            double value;
            int unitIndex;

            if (TryParseValue(s, CultureInfo.CurrentCulture, measureInfo, out value, out unitIndex) == true)
            {
                baseValue = BaseValue(value, unitIndex, measureInfo);
                return true;
            }

            // NaN marks a failed parse in addition to the false return.
            baseValue = double.NaN;
            return false;

        }

        public static double BaseValue(double value, string unit, MeasureInfo measureInfo)
        {
            int index = measureInfo.SymbolIndex(unit);
            if (index == -1)
            {
                throw new ArgumentException(string.Format("{0} is not a valid unit", unit));
            }

            return value * measureInfo.Items[index].Factor;
        }

        public static double BaseValue(double value, int unitIndex, MeasureInfo measureInfo)
        {
            // No range check; unitIndex must come from a successful parse.
            return value * measureInfo.Items[unitIndex].Factor;
        }


        /// <summary>
        /// Parses the given string and returns its value in base unit.
        /// </summary>
        public static double BaseValueFromString(string stringValue, IFormatProvider formatProvider, MeasureInfo measureInfo)
        {
            double doubleValue;
            int unitIndex;

            ParseValue(stringValue, formatProvider, measureInfo, out doubleValue, out unitIndex);
            return doubleValue * measureInfo.Items[unitIndex].Factor;
        }

        private static FormatException InternalParseValue(string stringValue, IFormatProvider formatProvider, MeasureInfo measureInfo, out double doubleValue, out int unitIndex)
        {
            stringValue = stringValue.Trim();

            string unitString;
            // A unit symbol is required; a bare number fails.
            if (!measureInfo.EndsWithSymbol(stringValue, out unitString, out unitIndex))
            {
                doubleValue = 0;
                unitIndex = -1;
                return new FormatException(string.Format("{0} is not a valid unit. Required format: [decimal value][space][unit]", stringValue));
            }

            string valueString = stringValue.Substring(0, stringValue.Length - unitString.Length);

            // ignore the number separators
            string decimalSeparator = NumberFormatInfo.GetInstance(formatProvider).NumberDecimalSeparator;
            valueString = valueString.Replace(".", decimalSeparator);
            valueString = valueString.Replace(",", decimalSeparator);

            // NumberStyles.Float allows surrounding whitespace, so the space before the unit needs
            // no trimming.
            if (double.TryParse(valueString, NumberStyles.Float, formatProvider, out doubleValue) == false)
            {
                doubleValue = 0;
                unitIndex = -1;
                return new FormatException(string.Format("{0} is not a valid decimal value. Required format: [decimal value][space][unit]", valueString));
            }

            return null;
        }
    }
}
