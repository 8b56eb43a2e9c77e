using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging.Metadata.ShuttleAndFind
{
    /// <summary>
    /// Marker metadata that is used in a sample in correlative microscopy.
    /// </summary>
    /// <status>conceptmode</status>
    public class MarkerInMrcsMetadata : MetadataStore
    {
        #region xml name constants

        private const string AttributeNameId = "Id";
        private const string ElementNameMarker = "Marker";
        private const string ElementNameMarkerInMRCS = "MarkerInMrcs";
        private const string AttributeNamePositionXInMRCS = "PositionXInMRCS";
        private const string AttributeNamePositionYInMRCS = "PositionYInMRCS";
        private const string ElementNameShuttleAndFindCalibration = "ShuttleAndFindCalibration";

        #endregion
        #region properties

        /// <summary>
        /// Gets or sets the identifier of the marker. 
        /// A string of "1", "2" or "3".
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string Id { get; set; } = "1";

        /// <summary>
        /// The x position of the calibration marker in the final MRCS.
        /// </summary>
        public double PositionXInMRCS { get; set; }

        /// <summary>
        /// The y position of the calibration marker in the final MRCS.
        /// </summary>
        public double PositionYInMRCS { get; set; }

        #endregion

        #region "clone"

        /// <summary>
        /// Creates new clone of this instance.
        /// </summary>
        public new MarkerInMrcsMetadata Clone()
        {
            // Cloning through a new instance lets the overridden AddClonedItems copy the id and
            // both positions.
            var cmi = new MarkerInMrcsMetadata();
            this.AddClonedItems(cmi);
            return cmi;
        }

        #endregion

        #region methods

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // N2 uses the current culture, so this text is for display only, unlike the invariant
            // strings written to XML.
            return $"(Id: {this.Id}, {this.PositionXInMRCS:N2}, {this.PositionYInMRCS:N2})";
        }

        /// <summary>
        /// Creates a deep copy of the this instance and store the copy in the specified store object.
        /// </summary>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            var cmi = store as MarkerInMrcsMetadata;
            if (cmi != null)
            {
                cmi.Id = this.Id;
                cmi.PositionXInMRCS = this.PositionXInMRCS;
                cmi.PositionYInMRCS = this.PositionYInMRCS;
            }
        }

        /// <summary>
        /// Gets the schema that describes the singleton metadata store of <see cref="MarkerInMrcsMetadata"/>.
        /// The schema consists of an ordered array of nodes.
        /// Each node element can be named by any string up to <c>StorageConstants.nameMaxLength</c> characters in length.
        /// </summary>
        protected override string[] GetSchemaPath()
        {
            // Three-level path: calibration, then MarkerInMrcs list, then one Marker element.
            return new[] { ElementNameShuttleAndFindCalibration, ElementNameMarkerInMRCS, ElementNameMarker };
        }

        /// <summary>
        /// Loads the persisted metadata from the given element for this instance.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // A missing Id loads as an empty string, not the default "1" a new instance gets.
            this.Id = st.GetAttributeValue(AttributeNameId, string.Empty);
            // Missing positions load as NaN so an absent coordinate is distinguishable from a real
            // 0.
            this.PositionXInMRCS = st.GetAttributeValue(AttributeNamePositionXInMRCS, double.NaN);
            this.PositionYInMRCS = st.GetAttributeValue(AttributeNamePositionYInMRCS, double.NaN);
        }

        /// <summary>
        /// Saves this instance in the element of the given file location.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            st.SetAttributeValue(AttributeNameId, this.Id);
            // Doubles are written in invariant form so files read the same whatever the machine's
            // decimal separator.
            st.SetAttributeValue(AttributeNamePositionXInMRCS, PropertyConverter.GetInvariantStringFromDouble(this.PositionXInMRCS));
            st.SetAttributeValue(AttributeNamePositionYInMRCS, PropertyConverter.GetInvariantStringFromDouble(this.PositionYInMRCS));
        }

        #endregion
    }
}
