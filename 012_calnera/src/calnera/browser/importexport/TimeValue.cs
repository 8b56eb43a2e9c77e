/*
 * Holds a time in seconds and converts it to and from invariant text of the form "2.5 s", built
 * and read through UnitValues.
 */
namespace calnera.browser.importexport
{
    public enum TimeUnitTypes
    {
        second
    };

    public struct TimeValue
    {
        public TimeValue(TimeUnitTypes unit, double value)
        {
            Unit = unit;
            Value = value;
        }

        public TimeUnitTypes Unit { get; set; }

        public double Value { get; set; }

        public static string ToInvariantString(TimeValue value)
        {
            return UnitValues.ToString(value.Value, "s");
        }

        public static TimeValue FromInvariantString(string invariantString)
        {
            double doubleValue = 0;
            string unitValue = null;
            // The unit text after the number is never compared, so the value is always taken as
            // seconds; empty or unparsable text gives 0 s.
            if (!UnitValues.Parse(invariantString, ref doubleValue, ref unitValue))
            {
                return new TimeValue(TimeUnitTypes.second, 0);
            }

            return new TimeValue(TimeUnitTypes.second, doubleValue);
        }
    }
}
