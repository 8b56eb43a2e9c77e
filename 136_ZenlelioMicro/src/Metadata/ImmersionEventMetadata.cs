using System;
using System.Windows.Media;
using Zenlelio.Micro.Imaging.Resources;
using Zenlelio.Micro.Localization;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Metadata for the Immersion Event.
    /// </summary>
    public class ImmersionEventMetadata : EventMetadataBase
    {
        #region Fields

        /// <summary>
        /// Name of the event in English, symbolic. For the localized version,
        /// use <see cref="EventMetadataBase.LocalizedEventName" />.
        /// This event has the localized name "Immersion"
        /// </summary>
        public const string InvariantEventName = "Immersion";

        /// <summary>
        /// Name of the timeline track to display the event with.
        /// </summary>
        public const string TimelineTrackName = @"Immersion Track";

        #endregion

        /// <summary>
        /// Defines the supported immersion actions
        /// </summary>
        public enum ImmersionAction
        {
            /// <summary>
            /// No immersion action supported.
            /// </summary>
            None,

            /// <summary>
            /// Other immersion actions.
            /// </summary>
            Other,

            /// <summary>
            /// Refilling of objective immersion.
            /// </summary>
            Refill
        }

        #region Properties

        /// <summary>
        /// Gets or sets the Immersion.
        /// </summary>
        public ImmersionAction Action
        {
            get;
            set;
        }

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
        /// Gets the short string representation.
        /// </summary>
        /// <remarks>
        /// Format is "[Immersion event]: [ImmersionAction]".
        /// </remarks>
        /// <example>
        /// "Immersion: Refill"
        /// </example>
        public string Information
        {
            get
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append(this.LocalizedEventName);
                // None adds no suffix, so the text is just the localized event name.
                if (this.Action != ImmersionAction.None)
                {
                    string key = this.Action.ToString();
                    sb.Append(": ");
                    // The resource key is "ImmersionEventMetadata_" plus the enum name, so
                    // renaming an enum member changes the lookup key. The raw enum name is passed
                    // as the fallback when no resource is found.
                    sb.Append(StringPool.GetString("ImmersionEventMetadata_" + key, key, ResourceStrings.ResourceManager));
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Gets the contents for the TrackEvent.DisplayName.
        /// </summary>
        public override string EventDisplayName
        {
            get
            {
                // The timeline label never includes the action. The action only appears in the
                // description from Information.
                return string.Format(@"{0}", this.LocalizedEventName);
            }
        }

        /// <inheritdoc />
        public override Color DisplayColor
        {
            get { return Colors.Aquamarine; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets a clone of this object.
        /// </summary>
        /// <returns>
        /// Returns a clone of this object.
        /// </returns>
        public ImmersionEventMetadata Clone()
        {
            ImmersionEventMetadata notes = new ImmersionEventMetadata();
            this.AddClonedItems(notes);

            return notes;
        }

        /// <inheritdoc />
        protected override string GetLocalizedDescription(DateTime time, double duration, DateTime baseTime)
        {
            return this.Information;
        }

        /// <inheritdoc />
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            ImmersionEventMetadata data = store as ImmersionEventMetadata;
            if (data != null)
            {
                data.Action = this.Action;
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
                case "Action":
                    // An unreadable value becomes Other, not None, so an Action element that is
                    // present but unreadable still counts as an action.
                    this.Action = st1.GetConvertedValue(ImmersionAction.Other);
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
            // None is never written, and a missing element leaves Action at its default, which is
            // None, so the round trip keeps the value.
            if (Action != ImmersionAction.None)
            {
                st.SetConvertedElementValue("Action", this.Action);
            }
        }

        /// <inheritdoc />
        protected override string[] GetSchemaPath()
        {
            return new[]
            {
                "ImmersionEvent"
            };
        }

        #endregion
    }
}
