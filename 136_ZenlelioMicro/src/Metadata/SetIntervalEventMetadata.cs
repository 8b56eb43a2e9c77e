using System;
using System.Windows.Media;
using Zenlelio.Micro.Imaging.Resources;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Describes the SetInterval event
    /// </summary>
    public class SetIntervalEventMetadata : EventMetadataBase
    {
        #region Fields

        /// <summary>
        /// Name of the event in English, symbolic. For the localized version,
        /// use <see cref="EventMetadataBase.LocalizedEventName" />.
        /// This event has the localized name "SetInterval"
        /// </summary>
        public const string InvariantEventName = "SetInterval";

        /// <summary>
        /// Name of the timeline track to display the event with.
        /// </summary>
        public const string TimelineTrackName = @"SetInterval Track";

        #endregion

        #region Properties


        /// <summary>
        /// Gets the EventName name of the event. For the localized event name, use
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
        /// Gets or sets the interval value
        /// </summary>
        public double Interval
        {
            get
            {
                // NaN marks "never set", so the description then shows "NaN ms".
                return this.GetValue("Interval", double.NaN);
            }
            set
            {
                // The values live in the base store under these keys, so renaming a key makes
                // stored data unreadable.
                this.SetValue("Interval", value);
            }
        }

        /// <summary>
        /// Gets or sets the comment
        /// </summary>
        public string Comment
        {
            get
            {
                return this.GetValue("Comment", string.Empty);
            }
            set
            {
                this.SetValue("Comment", value);
            }
        }

        /// <inheritdoc />
        public override Color DisplayColor
        {
            get
            {
                // The timeline colour always follows CustomColor, with dark gray as the fallback.
                return this.CustomColor;
            }
        }

        /// <summary>
        /// Gets or sets the custom color
        /// </summary>
        public Color CustomColor
        {
            get
            {
                // A missing or unparsable string gives DarkGray. The colour is kept as an
                // invariant string, so it reads back the same whatever the culture.
                return PropertyConverter.GetColorFromInvariantString(this.GetValue("CustomColor", string.Empty), Colors.DarkGray);
            }
            set
            {
                this.SetValue("CustomColor", PropertyConverter.GetInvariantStringFromColor(value));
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
        public SetIntervalEventMetadata Clone()
        {
            SetIntervalEventMetadata notes = new SetIntervalEventMetadata();
            // Values are kept only in the base store, so the base clone step is expected to copy
            // them all.
            this.AddClonedItems(notes);

            return notes;
        }

        /// <inheritdoc />
        protected override string GetLocalizedDescription(DateTime time, double duration, DateTime baseTime)
        {
            // This uses the current culture, so the decimal separator of the interval depends on
            // the user's settings.
            string interval = string.Format("Set Interval to {0} ms", this.Interval);
            if (!string.IsNullOrEmpty(this.Comment))
            {
                interval += Environment.NewLine + this.Comment;
            }

            return interval;
        }

        #endregion
    }
}
