namespace calnera.support
{
    /// <summary>
    /// Kinds of values the formatter knows; each has its unit table in ValueFormatConstants and
    /// takes its value in the base unit (second, metre, square metre, cubic metre, byte).
    /// </summary>
    class ValueFormat
    {
        public enum EFormatType
        {
            Time,
            Distance,
            Area,
            Volume,
            Byte
        }
    }
}
