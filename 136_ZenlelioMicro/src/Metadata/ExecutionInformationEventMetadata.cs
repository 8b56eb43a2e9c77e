using System;
using System.Windows.Media;
using Zenlelio.Micro;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    ///     The execution information event.
    /// </summary>
    public class ExecutionInformationEventMetadata : EventMetadataBase
    {
        /// <summary>
        ///     The name of the invariant event.
        /// </summary>
        public const string InvariantEventName = "ExecutionInformation";

        /// <summary>
        ///     The name of the event category track.
        /// </summary>
        public const string TimelineTrackName = "ExecutionInformation Track";

        /// <summary>
        ///     Gets the name of the invariant event.
        /// </summary>
        public override string EventName
        {
            get
            {
                return InvariantEventName;
            }
        }

        /// <summary>
        ///     Gets the name of the event category track.
        /// </summary>
        public override string TrackName
        {
            get
            {
                return TimelineTrackName;
            }
        }

        /// <summary>
        ///     Gets the display name in timeline view.
        /// </summary>
        public override string EventDisplayName
        {
            get
            {
                // The display name is the raw Type string, not a localized name, and it is empty
                // when Type is not set.
                return this.Type;
            }
        }

        /// <summary>
        ///     Gets or sets the execution information type.
        /// </summary>
        public string Type
        {
            get
            {
                return this.GetValue("Type", string.Empty);
            }

            set
            {
                this.SetValue("Type", value);
            }
        }

        /// <summary>
        ///     Gets the display color in timeline view.
        /// </summary>
        public override Color DisplayColor
        {
            get
            {
                return this.CustomColor;
            }
        }

        /// <summary>
        ///     Gets or sets the custom color.
        /// </summary>
        /// <value>
        ///     The custom color.
        /// </value>
        public Color CustomColor
        {
            get
            {
                string colorString = GetValue("CustomColor", string.Empty);
                // Falls back to DarkGray, the base display color, when no custom color is stored.
                return PropertyConverter.GetColorFromInvariantString(colorString, Colors.DarkGray);
            }

            set
            {
                string colorString = PropertyConverter.GetInvariantStringFromColor(value);
                SetValue("CustomColor", colorString);
            }
        }

        /// <summary>
        ///     Gets or sets the comment.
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

        /// <summary>
        ///     Clone
        /// </summary>
        /// <returns>The execution information event.</returns>
        public ExecutionInformationEventMetadata Clone()
        {
            var result = new ExecutionInformationEventMetadata();
            this.AddClonedItems(result);
            return result;
        }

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
            // The duration and times are not used. The text is the localized event name, the type
            // and the comment.
            string result = string.Format("{0}: {1} {2}", this.LocalizedEventName, this.Type, this.Comment);
            return result;
        }
    }
}
