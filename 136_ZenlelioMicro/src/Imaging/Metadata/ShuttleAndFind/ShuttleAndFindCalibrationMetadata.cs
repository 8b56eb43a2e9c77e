using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging.Metadata.ShuttleAndFind
{
    /// <summary>
    /// Calibration data for relocating a sample: up to three markers, their sample positions, stage
    /// orientation and an optional link to a correlative session.
    /// </summary>
    public class ShuttleAndFindCalibrationMetadata : MetadataStore
    {
        #region fields

        /// <summary>
        /// Class for storing the information about the link to the correlative session
        /// </summary>
        private CorrelativeSessionMetadata correlativeSession = new CorrelativeSessionMetadata();

        #region XML element names

        private const string CorrelativeSessionName = "CorrelativeSession";
        private const string MarkerInMrcsName = "MarkerInMrcs";
        private const string MarkersName = "Markers";
        private const string StageOrientationName = "StageOrientation";

        #endregion

        /// <summary>
        /// Collection of calibration markers.
        /// </summary>
        private CalibrationMarkerMetadataCollection markers = new CalibrationMarkerMetadataCollection();

        /// <summary>
        /// Collection of markers' positions in the specimen coordinate system.
        /// </summary>
        private MarkerInMrcsMetadataCollection markersInMrcs = new MarkerInMrcsMetadataCollection();

        /// <summary>
        /// Orientation of the stage.
        /// </summary>
        private CalibrationStageOrientationMetadata stageOrientation = new CalibrationStageOrientationMetadata();
        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the metadata providing a link to the correlated session or sample for EM data
        /// </summary>
        public CorrelativeSessionMetadata CorrelativeSession
        {
            get { return this.correlativeSession; }
            set { this.correlativeSession = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has or has not a correlative session.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has correlative session; otherwise, <c>false</c>.
        /// </value>
        public bool HasCorrelativeSession
        {
            // The field starts as an empty instance, so this stays true unless a caller assigns
            // null; it does not mean a session id is set.
            get { return this.correlativeSession != null; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has or has not a specimen holder.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has holder; otherwise, <c>false</c>.
        /// </value>
        public bool HasHolder
        {
            // Checks only that a value is stored; the Holder getter returns an empty string when
            // none is.
            get { return this.HasValue("Holder"); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has or has not calibration markers.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has calibration markers; otherwise, <c>false</c>.
        /// </value>
        public bool HasMarkers
        {
            get { return this.markers != null && this.markers.Count > 0; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has markers in MRCS.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has markers in MRCS; otherwise, <c>false</c>.
        /// </value>
        private bool HasMarkersInMrcs
        {
            get { return this.markersInMrcs != null && this.markersInMrcs.Count > 0; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has or has not a microscope type.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has microscope type; otherwise, <c>false</c>.
        /// </value>
        public bool HasMicroscopeType
        {
            get { return this.HasValue("MicroscopeType"); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has or has not a StageOrientation.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has StageOrientation; otherwise, <c>false</c>.
        /// </value>
        public bool HasStageOrientation
        {
            // Like HasCorrelativeSession, true from construction unless the property is set to
            // null.
            get { return this.stageOrientation != null; }
        }

        /// <summary>
        /// Gets or sets the specimen holder.
        /// </summary>
        /// <value>
        /// The specimen holder.
        /// </value>
        public string Holder
        {
            get { return this.GetValue("Holder", string.Empty); }
            set { this.SetValue("Holder", value); }
        }

        /// <summary>
        /// Gets or sets the calibration markers.
        /// </summary>
        /// <value>
        /// The calibration markers.
        /// </value>
        public CalibrationMarkerMetadataCollection Markers
        {
            get { return this.markers; }
            set { this.markers = value; }
        }

        /// <summary>
        /// Gets or sets the calibration markers' positions in MRCS.
        /// </summary>
        /// <value>
        /// The calibration markers' positions in MRCS.
        /// </value>
        public MarkerInMrcsMetadataCollection MarkersInMrcs
        {
            get { return this.markersInMrcs; }
            set { this.markersInMrcs = value; }
        }

        /// <summary>
        /// Gets or sets the type of the microscope.
        /// </summary>
        /// <value>
        /// The type of the microscope.
        /// </value>
        public string MicroscopeType
        {
            // Without a stored value the microscope type reads as "LM", so HasMicroscopeType is
            // the only way to tell a default from an explicit value.
            get { return this.GetValue("MicroscopeType", "LM"); }
            set { this.SetValue("MicroscopeType", value); }
        }

        /// <summary>
        /// Gets or sets the stage orientation.
        /// </summary>
        /// <value>
        /// The stage orientation.
        /// </value>
        public CalibrationStageOrientationMetadata StageOrientation
        {
            get { return this.stageOrientation; }
            set { this.stageOrientation = value; }
        }
        #endregion

        #region methods

        /// <summary>
        /// Creates a deep copy of the this instance and store the copy in the specified store object.
        /// </summary>
        /// <param name="store"></param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            var sfc = store as ShuttleAndFindCalibrationMetadata;
            if (sfc != null)
            {
                // Null checks keep a null-assigned member from throwing; the clone then keeps the
                // fresh empty instance created by its own field initializer rather than null.
                if (this.markers != null)
                {
                    sfc.markers = this.markers.Clone();
                }

                if (this.markersInMrcs != null)
                {
                    sfc.markersInMrcs = this.markersInMrcs.Clone();
                }

                if (this.stageOrientation != null)
                {
                    sfc.stageOrientation = this.stageOrientation.Clone();
                }

                if (this.correlativeSession != null)
                {
                    sfc.correlativeSession = this.correlativeSession.Clone();
                }
            }
        }

        /// <summary>
        /// Return deep copy 
        /// </summary>
        public new ShuttleAndFindCalibrationMetadata Clone()
        {
            var pdp = new ShuttleAndFindCalibrationMetadata();
            this.AddClonedItems(pdp);
            return pdp;
        }

        /// <summary>
        /// Gets the schema that describes this calibration metadata.
        /// The schema consists of ordered array of nodes.
        /// Each node element can be named by any string up to <cref>StorageConstants.nameMaxLength</cref> characters in length.
        /// </summary>
        protected override string[] GetSchemaPath()
        {
            return new[] { "ShuttleAndFindCalibration" };
        }

        /// <summary>
        /// Loads the single element.
        /// </summary>
        /// <param name="st1">The storage element</param>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            // Elements the base class understands are consumed first; only unknown ones reach the
            // switch below.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            var ret = true;
            switch (st1.Name)
            {
                case MarkerInMrcsName:
                    st1.LoadElementData(this.MarkersInMrcs);
                    break;
                case MarkersName:
                    st1.LoadElementData(this.Markers);
                    break;
                case StageOrientationName:
                    st1.LoadElementData(this.StageOrientation);
                    break;
                case CorrelativeSessionName:
                    st1.LoadElementData(this.CorrelativeSession);
                    break;
                // Returning false leaves an unrecognized element to the caller's own handling
                // instead of silently claiming it.
                default:
                    ret = false;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Saves the metadata in a xml-format.
        /// </summary>
        /// <param name="st">xml-storage element</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // Empty marker lists remove their element instead of writing an empty one, so a reload
            // sees no element and keeps an empty collection.
            XStorageExtensions.SaveElementDataOrRemoveElement(st, MarkerInMrcsName, this.markersInMrcs, this.HasMarkersInMrcs);
            XStorageExtensions.SaveElementDataOrRemoveElement(st, MarkersName, this.markers, this.HasMarkers);
            // Stage orientation is passed without a condition and so follows the helper's default
            // handling.
            XStorageExtensions.SaveElementDataOrRemoveElement(st, StageOrientationName, this.stageOrientation);
            // The session element is written only when an id exists; this dereferences
            // CorrelativeSession and throws if it was set to null.
            XStorageExtensions.SaveElementDataOrRemoveElement(st, CorrelativeSessionName, this.CorrelativeSession,  this.CorrelativeSession.CorrelativeSessionId != null);
        }
        #endregion
    }
}
