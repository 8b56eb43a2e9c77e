namespace projection
{
    /// <summary>
    /// The values of a range slider control.
    /// </summary>
    internal struct RangeControlGroupValues
    {
        public int Minimum;
        public int Maximum;
        /// <summary>
        /// Value is read from the slider but not applied by the RangeValues setter.
        /// </summary>
        public int Value;
        public int LeftValue;
        public int RightValue;
    }
}
