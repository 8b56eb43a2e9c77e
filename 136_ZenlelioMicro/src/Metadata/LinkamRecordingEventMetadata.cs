using System;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Metadata for the LinkamRecording Event.
    /// </summary>
    public class LinkamRecordingEventMetadata : EventMetadataBase
    {
        #region Fields

        /// <summary>
        /// Name of the event in English, symbolic. For the localized version,
        /// use <see cref="EventMetadataBase.LocalizedEventName" />.
        /// This event has the localized name "LinkamRecording"
        /// </summary>
        public const string InvariantEventName = "LinkamRecording";

        /// <summary>
        /// Name of the timeline track to display the event with.
        /// </summary>
        public const string TimelineTrackName = @"LinkamRecording Track";

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the event. For the localized event name, use
        /// <see cref="EventMetadataBase.LocalizedEventName" />.
        /// </summary>
        public override string EventName
        {
            get
            {
                return InvariantEventName;
            }
        }

        /// <inheritdoc />
        public override string TrackName
        {
            get
            {
                return TimelineTrackName;
            }
        }

        /// <summary>
        /// Gets or sets temperature
        /// </summary>
        public double? Temperature
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets pressure
        /// </summary>
        public double? Pressure
        {
            get;
            set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets a clone of this object.
        /// </summary>
        /// <returns>
        /// Returns a clone of this object.
        /// </returns>
        public LinkamRecordingEventMetadata Clone()
        {
            LinkamRecordingEventMetadata notes = new LinkamRecordingEventMetadata();
            this.AddClonedItems(notes);

            return notes;
        }

        /// <inheritdoc />
        protected override string GetLocalizedDescription(DateTime time, double duration, DateTime baseTime)
        {
            // Nothing is described here, so Temperature and Pressure do not appear in the
            // description.
            return string.Empty;
        }

        /// <inheritdoc />
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            LinkamRecordingEventMetadata data = store as LinkamRecordingEventMetadata;
            if (data != null)
            {
                // The nullable doubles are value types, so a plain assignment copies them fully.
                data.Temperature = this.Temperature;
                data.Pressure = this.Pressure;
            }
        }

        /// <inheritdoc />
        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool isLoaded = true;

            switch (st1.Name)
            {
                case "Temperature":
                    // A present element always gives a value, 0.0 at worst; only a missing element
                    // leaves the property null.
                    this.Temperature = (double?)st1.GetValue(0.0);
                    break;

                case "Pressure":
                    this.Pressure = (double?)st1.GetValue(0.0);
                    break;

                default:
                    isLoaded = false;
                    break;
            }

            return isLoaded;
        }

        /// <inheritdoc />
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            if (this.Temperature.HasValue)
            {
                // Values are written with three decimals, so 21.45678 is reloaded as 21.457.
                st.SetFormattedElementValue("Temperature", (double)this.Temperature, 3);
            }

            if (this.Pressure.HasValue)
            {
                st.SetFormattedElementValue("Pressure", (double)this.Pressure, 3);
            }
        }

        /// <inheritdoc />
        protected override string[] GetSchemaPath()
        {
            return new[]
                {
                    "LinkamRecordingEvent"
                };
        }

        #endregion
    }
}
