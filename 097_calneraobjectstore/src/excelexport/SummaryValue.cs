/*
 * Wraps one statistic as an IFeature, so summary cells can be read like feature values. Every
 * value index returns the same number.
 */
using System;
using calnera.objectstore.features;

namespace calnera.objectstore.excelexport
{
    internal class SummaryValue : IFeature
    {
        private readonly double m_value;

        public SummaryValue(double value)
        {
            m_value = value;
        }

        public double GetDoubleValue(int index)
        {
            return m_value;
        }

        public long? GetInt64Value(int index)
        {
            // Math.Round uses banker's rounding here, so 2.5 becomes 2 and 3.5 becomes 4.
            return (long)Math.Round(m_value);
        }

        public string GetStringValue(int index)
        {
            return m_value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
