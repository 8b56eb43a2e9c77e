using System;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Metadata for the IncubationRecording Event.
    /// </summary>
    public class IncubationRecordingEventMetadata : EventMetadataBase
    {
        #region Fields

        /// <summary>
        /// Name of the event in English, symbolic. For the localized version,
        /// use <see cref="EventMetadataBase.LocalizedEventName" />.
        /// This event has the localized name "IncubationRecording"
        /// </summary>
        public const string InvariantEventName = "IncubationRecording";

        /// <summary>
        /// Name of the timeline track to display the event with.
        /// </summary>
        public const string TimelineTrackName = @"IncubationRecording Track";

        /// <summary>
        /// The field is created lazily and stays null until something reads Components, so save and
        /// clone can tell "never used" apart from "empty".
        /// </summary>
        private IncubationComponentsMetadata components;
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
        /// Gets the incubation components.
        /// </summary>
        public IncubationComponentsMetadata Components
        {
            get
            {
                // Reading this property creates the instance, so internal code uses the field
                // where null must stay null.
                return components ?? (components = new IncubationComponentsMetadata());
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets a clone of this object.
        /// </summary>
        /// <returns>
        /// Returns a clone of this object.
        /// </returns>
        public IncubationRecordingEventMetadata Clone()
        {
            IncubationRecordingEventMetadata notes = new IncubationRecordingEventMetadata();
            this.AddClonedItems(notes);

            return notes;
        }

        /// <inheritdoc />
        protected override string GetLocalizedDescription(DateTime time, double duration, DateTime baseTime)
        {
            // Nothing is described here, so this event gives an empty description.
            return string.Empty;
        }

        /// <inheritdoc />
        protected override void ClearCore()
        {
            base.ClearCore();

            // Going back to null, instead of clearing the object in place, means a cleared record
            // saves no Components element.
            this.components = null;
        }

        /// <inheritdoc />
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            IncubationRecordingEventMetadata data = store as IncubationRecordingEventMetadata;
            // With null components the clone keeps its own null field, so it also stays lazy.
            if (data != null && this.components != null )
            {
                data.components = this.components.Clone();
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
                case "Components":
                    // Loading goes through the property, so the instance is created before data is
                    // read into it.
                    st1.LoadElementData(this.Components);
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

            // Using the field lets a null value remove the element instead of writing an empty
            // one.
            st.SaveElementDataOrRemoveElement("Components", this.components);
        }

        /// <inheritdoc />
        protected override string[] GetSchemaPath()
        {
            return new[]
                {
                    "IncubationRecordingEvent"
                };
        }

        #endregion
    }
}
