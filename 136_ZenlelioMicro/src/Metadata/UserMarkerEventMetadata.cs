using System;
using System.Windows.Media;
using Zenlelio.Micro.Imaging.Resources;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Describes the UserMarkerEventNotes event
    /// </summary>
    public class UserMarkerEventMetadata : EventMetadataBase
    {
        #region Fields

        /// <summary>
        /// Name of the event in English, symbolic. For the localized version,
        /// use <see cref="EventMetadataBase.LocalizedEventName" />.
        /// This event has the localized name "UserMarker"
        /// </summary>
        public const string InvariantEventName = "UserMarker";

        /// <summary>
        /// Name of the timeline track to display the event with.
        /// </summary>
        public const string TimelineTrackName = @"UserMarker Track";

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
        /// Gets or sets the type of the marker.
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

        /// <inheritdoc />
        public override string EventDisplayName
        {
            get
            {
                // The label is the marker type, which is empty until it is set.
                return this.Type;
            }
        }

        /// <summary>
        /// Gets or sets the comment.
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
                // A missing or unparsable colour string falls back to Teal, not to the DarkGray
                // used by the other events.
                return PropertyConverter.GetColorFromInvariantString(this.GetValue("CustomColor", string.Empty), Colors.Teal);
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
        public UserMarkerEventMetadata Clone()
        {
            UserMarkerEventMetadata notes = new UserMarkerEventMetadata();
            this.AddClonedItems(notes);

            return notes;
        }

        /// <inheritdoc />
        protected override string GetLocalizedDescription(DateTime time, double duration, DateTime baseTime)
        {
            // The description is just the comment, so an event with no comment has an empty
            // description.
            return this.Comment;
        }

        #endregion
    }
}
