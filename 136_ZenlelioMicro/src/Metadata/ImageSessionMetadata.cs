using System;
using System.Windows;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Metadata for image session-based information about a image run.
    /// </summary>
    public class ImageSessionMetadata : MetadataStore
    {
        /// <summary>
        /// Provides access to the logger.
        /// </summary>
        private static readonly ILogger Logger = new Logger(typeof(ImageSessionMetadata));

        /// <summary>
        /// XML attribute names.
        /// </summary>
        private const string SessionIdXmlAttributeName = "SessionId";

        /// <summary>
        /// XML attribute names.
        /// </summary>
        private const string SessionNameXmlAttributeName = "SessionName";

        /// <summary>
        /// XML element name.
        /// </summary>
        private const string SessionMatrixXmlElementName = "SessionMatrix";

        /// <summary>
        /// SessionCreation is stored as an attribute. The names that follow are child element
        /// names.
        /// </summary>
        private const string SessionCreationXmlAttributeName = "SessionCreation";
        private const string HolderCwsIdXmlElementName = "HolderCwsId";
        private const string HolderRalnoNiaXmlElementName = "HolderRalnoNia";
        private const string HolderZenlelioNameXmlElementName = "HolderZenlelioName";
        private const string HolderOffsetName = "HolderOffset";
        private const string RotationCenterName = "RotationCenter";
        private const string SessionRotationAtStartName = "SessionRotationAtStart";

        /// <summary>
        /// Null means no session id. It is written only when set.
        /// </summary>
        public Guid? SessionId { get; set; }

        public int SessionCount
        {
            // Stored in the base value store, with 0 when absent.
            get => GetValue("SessionCount", 0);
            set => SetValue("SessionCount", value);
        }

        /// <summary>
        /// Gets or sets the name of the session (if any).
        /// </summary>
        public string SessionName { get; set; }

        /// <summary>
        /// Gets or sets the session creation mode.
        /// </summary>
        public SessionCreationMode SessionCreation { get; set; }

        /// <summary>
        /// Gets or sets the sample transformation matrix.
        /// </summary>
        public double[] SessionMatrix { get; set; }

        /// <summary>
        /// Gets or sets the CWS sample holding device ID used during image acquisition.
        /// </summary>
        public long HolderCwsId
        {
            get => holderCwsId;
            set => holderCwsId = value;
        }

        /// <summary>
        /// Gets or sets the Zenlelio sample holding device ID (e.g. "38_77_C01") used during image acquisition.
        /// </summary>
        public string HolderRalnoNia { get; set; }

        /// <summary>
        /// Gets or sets the Zenlelio sample holding device name (e.g. "LSM770/800: Universal Specimen Holder") used during image acquisition.
        /// </summary>
        public string HolderZenlelioName { get; set; }

        /// <summary>
        /// Gets or sets the current holder offset when image was acquired (in um).
        /// </summary>
        public Point HolderOffset { get; set; }

        /// <summary>
        /// Gets or sets the sample holder rotation angle at the start of acquisition.
        /// </summary>
        public double SessionRotationAtStart { get; set; }

        /// <summary>
        /// Gets or sets the spherical rotation center the sample holder is rotated around when determining the <see cref="SessionRotationAtStart"/>.
        /// </summary>
        public Point RotationCenter { get; set; }

        /// <summary>
        /// Clones all items with deep copy.
        /// </summary>
        /// <returns>The deep copy of all items.</returns>
        public ImageSessionMetadata Clone()
        {
            var ret = new ImageSessionMetadata();
            AddClonedItems(ret);
            return ret;
        }

        /// <summary>
        /// Clones all items with deep copy and plugs it into the provided <paramref name="store"/>.
        /// </summary>
        /// <param name="store">The <see cref="MetadataStore"/> in which all items should be plugged in.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            if (store is ImageSessionMetadata metadata)
            {
                metadata.SessionId = SessionId;
                metadata.SessionName = SessionName;
                metadata.SessionCount = SessionCount;
                // The array is copied, so the clone does not share the matrix with the source.
                metadata.SessionMatrix = (double[])SessionMatrix?.Clone();
                metadata.SessionCreation = SessionCreation;
                metadata.HolderCwsId = HolderCwsId;
                metadata.HolderRalnoNia = HolderRalnoNia;
                metadata.HolderZenlelioName = HolderZenlelioName;
                metadata.SessionRotationAtStart = SessionRotationAtStart;
                // Point is a value type, so assignment copies it.
                metadata.RotationCenter = RotationCenter;
                metadata.HolderOffset = HolderOffset;
            }
        }

        /// <summary>
        /// Populates this session information from a XML element.
        /// </summary>
        /// <param name="st">The <see cref="IXStorage"/> that will be populated.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // A missing or empty attribute leaves SessionId null.
            string sessionIdString = st.GetAttributeValue(SessionIdXmlAttributeName, (string)null);
            if (!string.IsNullOrEmpty(sessionIdString))
            {
                try
                {
                    SessionId = new Guid(sessionIdString);
                }
                catch (Exception e)
                {
                    // An unparsable GUID is logged and treated as absent, and loading continues.
                    Logger.ErrorFormat("LoadFromXml(): Could not load invalid stored correlative session guid '{0}'. Exception: {1}", sessionIdString, e);
                    SessionId = null;
                }
            }
            else
            {
                SessionId = null;
            }

            SessionName = st.GetAttributeValue(SessionNameXmlAttributeName, (string)null);
            // Missing or unrecognised text maps to Unknown.
            SessionCreation = PropertyConverter.GetEnumFromString(st.GetAttributeValue(SessionCreationXmlAttributeName, string.Empty), SessionCreationMode.Unknown);
            SessionMatrix = st.GetConvertedDoubleArrayElementValue(SessionMatrixXmlElementName);

            // -1 marks that no holder id is stored. Saving skips the same value.
            HolderCwsId = st.GetElementValue(HolderCwsIdXmlElementName, -1);
            HolderRalnoNia = st.GetElementValue(HolderRalnoNiaXmlElementName, (string)null);
            HolderZenlelioName = st.GetElementValue(HolderZenlelioNameXmlElementName, (string)null);

            // The offset is replaced only when the element exists. Otherwise the current value is
            // kept.
            IXStorage dataStore = st.GetElement(HolderOffsetName);
            if (dataStore != null)
            {
                // A missing coordinate reads as 0.
                double x = dataStore.GetElementValue("X", .0);
                double y = dataStore.GetElementValue("Y", .0);
                HolderOffset = new Point(x, y);
            }

            IXStorage dataStore2 = st.GetElement(RotationCenterName);
            if (dataStore2 != null)
            {
                double rotationCenterX = dataStore2.GetElementValue("X", .0);
                double rotationCenterY = dataStore2.GetElementValue("Y", .0);
                RotationCenter = new Point(rotationCenterX, rotationCenterY);
            }

            // NaN when absent. Saving skips NaN, so the value round-trips as absent.
            SessionRotationAtStart = st.GetElementValue(SessionRotationAtStartName, double.NaN);
        }

        /// <summary>
        /// Persists this session information to a XML element.
        /// </summary>
        /// <param name="st">The <see cref="IXStorage"/> that contains the element.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            // NEVER EVER CHANGE THIS METHOD TO PASS NULL AS AN OBJECT!
            base.SaveToXmlCore(st);
            // Each optional value below is written only when it holds a set value.
            if (SessionId != null)
            {
                st.SetAttributeValue(SessionIdXmlAttributeName, SessionId);
            }

            if (!string.IsNullOrEmpty(SessionName))
            {
                st.SetAttributeValue(SessionNameXmlAttributeName, SessionName);
            }

            if (SessionCreation != SessionCreationMode.Unknown)
            {
                st.SetAttributeValue(SessionCreationXmlAttributeName, PropertyConverter.GetInvariantStringFromEnum(SessionCreation));
            }

            // The matrix element is removed explicitly when the matrix is null.
            if (SessionMatrix != null)
            {
                st.SetConvertedElementValue(SessionMatrixXmlElementName, SessionMatrix);
            }
            else
            {
                st.RemoveElement(SessionMatrixXmlElementName);
            }

            if (!string.IsNullOrEmpty(HolderZenlelioName))
            {
                st.SetElementValue(HolderZenlelioNameXmlElementName, HolderZenlelioName);
            }

            if (!string.IsNullOrEmpty(HolderRalnoNia))
            {
                st.SetElementValue(HolderRalnoNiaXmlElementName, HolderRalnoNia);
            }

            if (HolderCwsId != -1)
            {
                st.SetElementValue(HolderCwsIdXmlElementName, HolderCwsId);
            }

            // An offset of (0,0) counts as unset and is not written.
            if (HolderOffset != default)
            {
                // An existing element is reused, so repeated saves do not add duplicate offset
                // elements.
                var dataStore = st.GetElement(HolderOffsetName) ?? st.AddElement(HolderOffsetName);
                dataStore.SetElementValue("X", HolderOffset.X);
                dataStore.SetElementValue("Y", HolderOffset.Y);
            }

            if (RotationCenter != default)
            {
                var dataStore = st.GetElement(RotationCenterName) ?? st.AddElement(RotationCenterName);
                dataStore.SetElementValue("X", RotationCenter.X);
                dataStore.SetElementValue("Y", RotationCenter.Y);
            }

            if (!double.IsNaN(SessionRotationAtStart))
            {
                st.SetElementValue(SessionRotationAtStartName, SessionRotationAtStart);
            }
        }

        /// <summary>
        /// Resets the session identity, names, creation mode, matrix and holder id. -1 is the unset
        /// marker for the holder id.
        /// </summary>
        protected override void ClearCore()
        {
            base.ClearCore();

            SessionId = null;
            SessionName = string.Empty;
            SessionCreation = SessionCreationMode.Unknown;
            SessionMatrix = null;
            HolderCwsId = -1;
            HolderRalnoNia = string.Empty;
            HolderZenlelioName = string.Empty;
        }

        /// <summary>
        /// Provides the path to get to the target node.
        /// </summary>
        protected override string[] GetSchemaPath() { return new[] { "Image",SessionIdXmlAttributeName }; }

        /// <summary>
        /// List holder CWS id used for image acquisition.
        /// </summary>
        private long holderCwsId = -1;

    }
}
