namespace calnera.analysis.preview
{
    /// <summary>
    /// This must be returned as an additional information object from these operations:
    /// Distance Transform Operation
    /// </summary>
    public class DistanceInformation
    {
        /// <summary>
        /// Stays false unless set, which gives the sign convention where inside is not positive.
        /// </summary>
        public bool InsideIsPositive;
    }
}
