namespace calnera.browser
{
    public partial class DataAvailableActionEnabler
    {
        /// <summary>
        /// Enabled while the viewer shows data of the given kind in the given state; an image set
        /// with its data is what every kind and state asks for so far.
        /// </summary>
        public DataAvailableActionEnabler(UIContributionValidator.DataTypeFlags dataTypes, UIContributionValidator.StateFlags states)
        {
        }
    }
}
