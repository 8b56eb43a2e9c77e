/*
 * Holds a length in micron and converts it to and from invariant text of the form "12.5 µm", built
 * and read through UnitValues.
 */
namespace calnera.browser.importexport
{
    public enum LengthUnitTypes
    {
        micron
    };

    public struct LengthValue
    {
        public LengthValue(LengthUnitTypes unit, double value)
        {
            Unit = unit;
            Value = value;
        }

        public LengthUnitTypes Unit { get; set; }

        public double Value { get; set; }

        public static string ToInvariantString(LengthValue value)
        {
            return UnitValues.ToString(value.Value, "µm");
        }

        public static LengthValue FromInvariantString(string invariantString)
        {
            double doubleValue = 0;
            string unitValue = null;
            // The unit text after the number is read but never compared, so any parsed number is
            // taken as micron; empty or unparsable text gives 0 µm.
            if (!UnitValues.Parse(invariantString, ref doubleValue, ref unitValue))
            {
                return new LengthValue(LengthUnitTypes.micron, 0);
            }

            return new LengthValue(LengthUnitTypes.micron, doubleValue);
        }
    }
}
