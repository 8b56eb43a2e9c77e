/*
 * Holds a number together with its display text and unit.
 */
namespace calnera.support
{
    internal class FormatedValue
    {
        public double Value = 0.0;
        public string ValueString = "";
        public string Unit = "";
        /// <summary>
        /// Shared placeholder with value 0, display text unknown and an empty unit.
        /// </summary>
        public static readonly FormatedValue Empty = new FormatedValue(0.0, "unknown", "");
        /// <summary>
        /// Copies field by field; a null argument throws NullReferenceException.
        /// </summary>
        public FormatedValue(FormatedValue other)
        {
            this.Value = other.Value;
            this.ValueString = other.ValueString;
            this.Unit = other.Unit;
        }

        public FormatedValue(double v, string val, string unit)
        {
            this.Value = v;
            this.ValueString = val;
            this.Unit = unit;
        }

    }
}
