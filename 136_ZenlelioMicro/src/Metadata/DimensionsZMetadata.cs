/*
 * Describes the Z dimension: a start position plus per-index relative focus positions from a
 * PositionDefinitionMultiZ. XYZ handedness and Z axis direction are held as nullable enum fields,
 * while drive speed, drive mode and axis shear live in the base store. An absolute position is the
 * start position plus an index's relative value, and GetMeanPosition averages these over a range.
 * SetZPositionsAsBinaryList packs raw positions into an attachment that Positions then points at.
 * SynchronizeFrom reloads Positions from a container's attachments.
 */
namespace Zenlelio.Micro.Metadata
{
    using System;
    using System.IO;

    using Zenlelio.Micro.Imaging;
    using Zenlelio.Micro.Utilities;

    public class DimensionsZMetadata : MetadataStore
    {
        private const string AttachmentName = "FocusPositions";

        private const string XyzHandednessXmlElementName = "XYZHandedness";

        private const string ZAxisDirectionXmlElementName = "ZAxisDirection";

        private const ZAxisShear DefaultZAxisShear = Metadata.ZAxisShear.None;

        private const XyzHandedness DefaultXyzHandedness = XyzHandedness.Undefined;

        private const ZAxisDirection DefaultZAxisDirection = ZAxisDirection.Undefined;

        /// <summary>
        /// Null means the element was absent when loading, and it stops the element from being
        /// written on save; a new instance starts at Undefined instead.
        /// </summary>
        private XyzHandedness? xyzHandedness = DefaultXyzHandedness;

        private ZAxisDirection? zAxisDirection = DefaultZAxisDirection;

        private double startPosition;

        private PositionDefinitionMultiZ? positions;

        public bool HasValidData => positions?.HasValidData ?? false;

        public PositionDefinitionMultiZ Positions
        {
            get
            {
                if (positions == null)
                {
                    positions = new PositionDefinitionMultiZ();
                }

                return positions;
            }

            set
            {
                positions = value;
            }
        }

        public XyzHandedness XyzHandedness
        {
            // A null field reads as the enum's default value, which need not be
            // DefaultXyzHandedness.
            get { return xyzHandedness.GetValueOrDefault(); }
            set { xyzHandedness = value; }
        }

        public ZAxisDirection ZAxisDirection
        {
            get { return zAxisDirection.GetValueOrDefault(); }
            set { zAxisDirection = value; }
        }

        public bool HasZAxisShear => HasValue("ZAxisShear");

        /// <summary>
        /// Unlike the other values, the shear lives only in the base storage, and assigning null
        /// removes its element there.
        /// </summary>
        public ZAxisShear? ZAxisShear
        {
            get
            {
                if (!HasZAxisShear)
                {
                    return null;
                }

                return Storage.GetConvertedElementValue("ZAxisShear", DefaultZAxisShear);
            }

            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("ZAxisShear");
                }
                else
                {
                    SetValue("ZAxisShear", value);
                }
            }
        }

        public double StartPosition
        {
            get { return startPosition; }
            set { startPosition = value; }
        }

        /// <summary>
        /// A stored NaN counts as absent, matching the getter's NaN fallback.
        /// </summary>
        public bool HasZDriveSpeed => HasValue("ZDriveSpeed") && !double.IsNaN(ZDriveSpeed);

        public double ZDriveSpeed
        {
            get
            {
                return GetValue("ZDriveSpeed", double.NaN);
            }

            set
            {
                SetValue("ZDriveSpeed", value);
            }
        }

        /// <summary>
        /// A stored empty string counts as absent, just like a missing element.
        /// </summary>
        public bool HasZDriveMode => HasValue("ZDriveMode") && !string.IsNullOrEmpty(ZDriveMode);

        public string? ZDriveMode
        {
            get
            {
                return GetValue("ZDriveMode", (string?)null);
            }

            set
            {
                SetValue("ZDriveMode", value);
            }
        }

        /// <summary>
        /// Returns NaN when positions lack valid data or either value is NaN; a start of 100 with a
        /// relative 2.5 gives 102.5.
        /// </summary>
        public double GetAbsolutePosition(int index)
        {
            if (HasValidData)
            {
                double relativePosition = GetRelativePosition(index);
                if (!double.IsNaN(startPosition) && !double.IsNaN(relativePosition))
                {
                    return startPosition + relativePosition;
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// Averages indices start through start + size - 1 and skips NaN entries, so values 1, NaN
        /// and 3 give 2. A size of zero or less, or a range with no usable values, returns NaN.
        /// </summary>
        public double GetMeanPosition(int start, int size, bool isRelative = false)
        {
            // Don't use LINQ to avoid allocations
            double cnt = 0.0;
            double sum = 0.0;

            for (int i = start; i < start + size; ++i)
            {
                double z = isRelative ? GetRelativePosition(i) : GetAbsolutePosition(i);
                if (!double.IsNaN(z))
                {
                    sum += z;
                    cnt++;
                }
            }

            if (cnt > 0)
            {
                return sum / cnt;
            }

            return double.NaN;
        }


        public double GetAbsolutePositionWithString(string index) => GetAbsolutePosition(Convert.ToInt32(index));

        public double GetRelativePosition(int index)
        {
            if (!HasValidData)
            {
                return double.NaN;
            }

            // The null-forgiving operator holds because HasValidData is false whenever positions
            // is null.
            return positions!.GetValue(index);
        }

        public double GetRelativePositionWithString(string index) => GetRelativePosition(Convert.ToInt32(index));

        /// <summary>
        /// Uses the same layout as the T timestamps: an int byte count for what follows, an int
        /// element count, then each double, little-endian. Two values give 20, then 2, then 16
        /// bytes.
        /// </summary>
        public void SetZPositionsAsBinaryList(BinaryDataCollection attachments, double[] data)
        {
            BinaryData zPositions = new BinaryData();
            zPositions.Name = AttachmentName;

            using (MemoryStream yourStream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(yourStream);

                writer.Write((data.Length * 8) + 4);
                writer.Write(data.Length);
                foreach (double dat in data)
                {
                    writer.Write(dat);
                }

                writer.Flush();

                yourStream.Seek(0, SeekOrigin.Begin);

                zPositions.SetData(yourStream);
                zPositions.DataFormat = "CZFOC";

                // Positions is pointed at the same BinaryData object that is added to the
                // attachments below.
                Positions.BinaryList.Data = zPositions;
            }

            attachments.AddIfAttachmentNameDoesNotExist(zPositions);
        }

        public void SynchronizeFrom(IImageContainer imageContainer) => Positions.SynchronizeFrom(imageContainer.Attachments, AttachmentName);

        public DimensionsZMetadata Clone()
        {
            DimensionsZMetadata target = new DimensionsZMetadata();
            AddClonedItems(target);

            return target;
        }

        /// <summary>
        /// The enum elements are read before base.LoadFromXmlCore. A missing element yields null,
        /// and the class default is passed to the converter as its fallback argument.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            string? textValue = st.GetElementValue(XyzHandednessXmlElementName, (string?)null);
            xyzHandedness = textValue != null ?
                PropertyConverter.GetEnumFromString(textValue, DefaultXyzHandedness) :
                null;

            textValue = st.GetElementValue(ZAxisDirectionXmlElementName, (string?)null);
            zAxisDirection = textValue != null ?
                PropertyConverter.GetEnumFromString(textValue, DefaultZAxisDirection) :
                null;

            textValue = st.GetElementValue("ZAxisShear", (string?)null);
            // Goes through the property, so a missing element removes any shear already held in
            // storage.
            ZAxisShear = textValue != null ?
                PropertyConverter.GetEnumFromString(textValue, DefaultZAxisShear) :
                null;

            base.LoadFromXmlCore(st);
        }

        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool isElementLoaded = true;

            switch (st1.Name)
            {
                case "StartPosition":
                    startPosition = st1.GetValue(startPosition);
                    break;

                case "Positions":
                    st1.LoadElementData(Positions);
                    break;

                default:
                    isElementLoaded = false;
                    break;
            }

            return isElementLoaded;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            if (store is DimensionsZMetadata target)
            {
                // The nullable fields are copied as they are, so a null handedness or direction
                // stays null on the clone.
                target.xyzHandedness = xyzHandedness;
                target.zAxisDirection = zAxisDirection;
                target.startPosition = startPosition;
                if (positions != null)
                {
                    target.positions = positions.Clone();
                }

                if (HasZAxisShear)
                {
                    // The shear is copied through the property setter into the target's storage.
                    target.ZAxisShear = ZAxisShear;
                }
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // Null enum fields are skipped rather than having their elements removed.
            if (xyzHandedness.HasValue)
            {
                st.SetElementValue(XyzHandednessXmlElementName, PropertyConverter.GetInvariantStringFromEnum(XyzHandedness));
            }

            if (zAxisDirection.HasValue)
            {
                st.SetElementValue(ZAxisDirectionXmlElementName, PropertyConverter.GetInvariantStringFromEnum(ZAxisDirection));
            }

            st.SetElementValue("StartPosition", startPosition);
            st.SaveElementDataOrRemoveElement("Positions", positions, HasValidData);

            if (HasZAxisShear)
            {
                st.SetElementValue("ZAxisShear", ZAxisShear);
            }
        }

        protected override void ClearCore()
        {
            base.ClearCore();

            // Resets to the non-null defaults, so a cleared instance writes Undefined values on
            // save.
            xyzHandedness = DefaultXyzHandedness;
            zAxisDirection = DefaultZAxisDirection;
            positions = null;
            startPosition = 0;
            // Through the setter this removes the shear element from storage after the base clear.
            ZAxisShear = null;
        }

        protected override string[] GetSchemaPath() => ["Dimensions", "Z"];
    }
}
