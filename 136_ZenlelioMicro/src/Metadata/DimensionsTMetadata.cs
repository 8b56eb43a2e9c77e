/*
 * Keeps the T dimension's start time and per-index time offsets in seconds. The offsets are read
 * from a PositionDefinition that may hold a regular interval or a binary list of stamps.
 * GetDateTime adds an index's offset to the start time, and the string variants parse the index
 * first. SetTimestampsAsBinaryList packs raw offsets into an attachment and points Positions at
 * it. SynchronizeFrom reloads Positions from a container's attachments and then derives a regular
 * interval increment from the stamps that cover the container's T range.
 */
namespace Zenlelio.Micro.Metadata
{
    using System;
    using System.IO;

    using Zenlelio.Micro.Imaging;
    using Zenlelio.Micro.Utilities;

    public class DimensionsTMetadata : MetadataStore
    {
        private const string AttachmentName = "TimeStamps";

        private DateTime startTime;

        private PositionDefinition? positions;

        public PositionDefinition Positions
        {
            get
            {
                if (positions == null)
                {
                    positions = new PositionDefinition();
                }

                return positions;
            }

            set
            {
                positions = value;
            }
        }

        public DateTime StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        /// <summary>
        /// False when Positions was never created, so reading this flag never allocates one.
        /// </summary>
        public bool HasValidData => positions?.HasValidData ?? false;

        /// <summary>
        /// Returns DateTime.MinValue when there are no positions, but the bare start time when the
        /// offset is NaN; a start of 10:00:00 with an offset of 2.5 gives 10:00:02.5.
        /// </summary>
        public DateTime GetDateTime(int index)
        {
            DateTime time = startTime;

            if (positions == null)
            {
                return DateTime.MinValue;
            }

            double offset = GetTimestamp(index);
            if (!double.IsNaN(offset))
            {
                time += TimeSpan.FromSeconds(offset);
            }

            return time;
        }

        public DateTime GetDateTimeWithString(string indexString) => GetDateTime(Convert.ToInt32(indexString));

        public double GetTimestamp(int index)
        {
            double offset = double.NaN;
            if (positions == null)
            {
                return offset;
            }

            return positions.GetValue(index);
        }

        /// <summary>
        /// An index that cannot be parsed falls back to 0, and a NaN offset becomes a zero span
        /// instead of being passed on.
        /// </summary>
        public TimeSpan GetRelativeTimeSpanWithString(string index)
        {
            double offset = GetTimestamp(PropertyConverter.GetInt32FromString(index, 0));
            if (double.IsNaN(offset))
            {
                return TimeSpan.FromSeconds(0);
            }

            return TimeSpan.FromSeconds(offset);
        }

        /// <summary>
        /// BinaryWriter writes an int byte count of what follows it, an int element count, then
        /// each double, all little-endian; three values give 28, then 3, then 24 bytes of doubles,
        /// 32 bytes in all.
        /// </summary>
        public void SetTimestampsAsBinaryList(BinaryDataCollection attachments, double[] data)
        {
            BinaryData timeStamps = new BinaryData();
            timeStamps.Name = AttachmentName;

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

                timeStamps.SetData(yourStream);
                timeStamps.DataFormat = "CZTIMS";

                // Positions is pointed at the same BinaryData object that is added to the
                // attachments below.
                Positions.BinaryList.Data = timeStamps;
            }

            attachments.AddIfAttachmentNameDoesNotExist(timeStamps);
        }

        public DimensionsTMetadata Clone()
        {
            DimensionsTMetadata target = new DimensionsTMetadata();
            AddClonedItems(target);

            return target;
        }

        /// <summary>
        /// The last T index is inclusive, so StartT 2 with SizeT 10 gives the range 2 to 11.
        /// </summary>
        public void SynchronizeFrom(IImageContainer imageContainer)
        {
            Positions.SynchronizeFrom(imageContainer.Attachments, AttachmentName);

            int startT = imageContainer.Bounds.StartT;
            int lastT = startT + imageContainer.Bounds.SizeT - 1;

            ModifyTimeIntervalFromBinaryList(startT, lastT);
        }

        /// <summary>
        /// Spreads the elapsed seconds evenly over the index gaps: indices 0 and 4 with 10 s
        /// between them give an increment of 2.5 s. Equal indices assign the whole span as the
        /// increment. A zero or negative span leaves the increment untouched.
        /// </summary>
        public void ModifyTimeInterval(int firstIndex, DateTime firstTime, int lastIndex, DateTime lastTime)
        {
            int numberOfTIntervals = lastIndex - firstIndex;
            TimeSpan tTimeSpan = lastTime - firstTime;
            var tTimeInSeconds = tTimeSpan.TotalSeconds;

            if (tTimeInSeconds > 0)
            {
                double timeInterval = 0;
                if (numberOfTIntervals > 0)
                {
                    timeInterval = tTimeInSeconds / numberOfTIntervals;
                }
                else
                {
                    timeInterval = tTimeInSeconds;
                }

                Positions.Interval.Increment = timeInterval;
            }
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
                case "StartTime":
                    startTime = st1.GetValue(startTime);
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

            if (store is DimensionsTMetadata target)
            {
                // Positions is deep-copied through its own Clone, and a null field stays null on
                // the target.
                target.startTime = startTime;
                if (positions != null)
                {
                    target.positions = positions.Clone();
                }
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            st.SetElementValue("StartTime", startTime);
            // StartTime is written every time, while Positions is written only when it holds valid
            // data and is removed otherwise.
            st.SaveElementDataOrRemoveElement("Positions", positions, HasValidData);
        }

        protected override void ClearCore()
        {
            base.ClearCore();

            positions = null;
            startTime = DateTime.MinValue;
        }

        protected override string[] GetSchemaPath() => ["Dimensions", "T"];

        /// <summary>
        /// Subtracts an 8-byte header and divides by 8 bytes per double to count the stored stamps,
        /// matching the layout SetTimestampsAsBinaryList writes; 48 bytes give 5 stamps.
        /// </summary>
        private void ModifyTimeIntervalFromBinaryList(int firstIndex, int lastIndex)
        {
            if (Positions.HasBinaryList)
            {
                long numberOfTimeStamps = (Positions.BinaryList.Data.Length - 8) / 8;
                // When the requested range runs past the stored stamps, the increment is taken
                // from firstIndex to the last stored stamp; with 5 stamps and lastIndex 9,
                // maxIndex is 4.
                if (lastIndex >= numberOfTimeStamps)
                {
                    int maxIndex = (int)numberOfTimeStamps - 1;
                    if (firstIndex < maxIndex)
                    {
                        DateTime firstTime = GetDateTime(firstIndex);
                        DateTime lastTime = GetDateTime(maxIndex);
                        if (lastTime > firstTime)
                        {
                            ModifyTimeInterval(firstIndex, firstTime, maxIndex, lastTime);
                        }
                    }

                    // Release binary data as ModifyTimeInterval has updated the time interval
                    Positions.BinaryList.Data = null;
                }
            }

            // Runs only while an interval and a binary list are both reported present, and
            // recomputes the increment over the full requested range.
            if (Positions.HasInterval && Positions.HasBinaryList)
            {
                DateTime firstTime = GetDateTime(firstIndex);
                DateTime lastTime = GetDateTime(lastIndex);
                if (lastTime > firstTime)
                {
                    ModifyTimeInterval(firstIndex, firstTime, lastIndex, lastTime);
                }
            }
        }
    }
}
