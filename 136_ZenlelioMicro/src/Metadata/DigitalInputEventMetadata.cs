using System;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// The event information that represents digital input from devices like hardware trigger.
    /// </summary>
    public class DigitalInputEventMetadata : EventMetadataBase
    {
        #region Public Constants

        /// <summary>
        /// The name of the invariant event.
        /// </summary>
        public const string InvariantEventName = "DigitalInput";

        /// <summary>
        /// The name of the event category track.
        /// </summary>
        public const string TimelineTrackName = "DigitalInput Track";

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the invariant event.
        /// </summary>
        public override string EventName
        {
            get
            {
                return InvariantEventName;
            }
        }

        /// <summary>
        /// Gets the name of the event category track.
        /// </summary>
        public override string TrackName
        {
            get
            {
                return TimelineTrackName;
            }
        }

        /// <summary>
        /// Gets or sets the type name that the triggered device.
        /// </summary>
        public string Name
        {
            get
            {
                return this.GetValue("Name", string.Empty);
            }

            set
            {
                this.SetValue("Name", value);
            }
        }

        /// <summary>
        /// Gets or sets the current value of the device or process.
        /// </summary>
        public string Value
        {
            get
            {
                return this.GetValue("Value", string.Empty);
            }

            set
            {
                this.SetValue("Value", value);
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>The clone.</returns>
        public DigitalInputEventMetadata Clone()
        {
            var result = new DigitalInputEventMetadata();
            this.AddClonedItems(result);
            return result;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the localized description.
        /// </summary>
        /// <param name="time">
        /// The time.
        /// </param>
        /// <param name="duration">
        /// The duration.
        /// </param>
        /// <param name="baseTime">
        /// The base time.
        /// </param>
        /// <returns>
        /// The localized description.
        /// </returns>
        protected override string GetLocalizedDescription(DateTime time, double duration, DateTime baseTime)
        {
            // Time, duration and base time are ignored, so the description shows only the name and
            // the value.
            string result = string.Format("{0} : {1}", this.Name, this.Value);
            return result;
        }

        #endregion
    }
}
