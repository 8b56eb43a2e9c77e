using System;
using System.Windows.Media;
using Zenlelio.Micro.Imaging.Resources;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Describes the UserSettingEventNotes event
    /// </summary>
    public class UserSettingEventMetadata : EventMetadataBase
    {
        #region Fields

        /// <summary>
        /// Name of the event in English, symbolic. For the localized version,
        /// use <see cref="EventMetadataBase.LocalizedEventName" />.
        /// This event has the localized name "UserSetting"
        /// </summary>
        public const string InvariantEventName = "UserSetting";

        /// <summary>
        /// Name of the timeline track to display the event with.
        /// </summary>
        public const string TimelineTrackName = @"UserSetting Track";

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
        /// Gets or sets the type of the event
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

        /// <summary>
        /// Gets or sets the custom color
        /// </summary>
        public Color CustomColor
        {
            get
            {
                // A missing or unparsable string gives DarkGray, and the invariant string form
                // reads back the same in any culture.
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
        public UserSettingEventMetadata Clone()
        {
            UserSettingEventMetadata notes = new UserSettingEventMetadata();
            this.AddClonedItems(notes);

            return notes;
        }

        /// <inheritdoc />
        protected override string GetLocalizedDescription(DateTime time, double duration, DateTime baseTime)
        {
            // The description is just the comment; the type is not included.
            return this.Comment;
        }

        #endregion
    }
}
