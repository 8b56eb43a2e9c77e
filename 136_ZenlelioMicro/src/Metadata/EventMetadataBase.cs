using System;
using System.Windows.Media;
using Zenlelio.Micro.Imaging.Resources;
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Metadata;


namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    ///     The base class for the event information.
    /// </summary>
    public abstract class EventMetadataBase : MetadataStore
    {
        /// <summary>
        ///     The localized description.
        /// </summary>
        private string localizedDescription;

        /// <summary>
        ///     Gets the invariant event name.
        /// </summary>
        public abstract string EventName { get; }

        /// <summary>
        ///     Gets the event category track name.
        /// </summary>
        public abstract string TrackName { get; }

        /// <summary>
        ///     Gets the localized event name.
        /// </summary>
        public virtual string LocalizedEventName
        {
            get
            {
                // The lookup key is "TimelineEvent_" plus the invariant name, and the invariant
                // name itself is the fallback text.
                return StringPool.GetString("TimelineEvent_" + EventName, EventName, ResourceStrings.ResourceManager);
            }
        }

        /// <summary>
        ///     Gets the display name in timeline.
        /// </summary>
        public virtual string EventDisplayName
        {
            get
            {
                return this.LocalizedEventName;
            }
        }

        /// <summary>
        ///     Gets the display color in timeline.
        /// </summary>
        public virtual Color DisplayColor
        {
            get
            {
                return Colors.DarkGray;
            }
        }

        /// <summary>
        ///     Gets the localized description.
        /// </summary>
        public string LocalizedDescription
        {
            get
            {
                // Stays null until CreateLocalizedDescription has been called.
                return this.localizedDescription;
            }
        }

        /// <summary>
        ///     Converts this instance to XML.
        /// </summary>
        /// <returns>The converted XML storage.</returns>
        public IXStorage ToStorage()
        {
            // The root element is named after the invariant event name, so each subclass writes
            // its own element name.
            var result = new XStorage(this.EventName);
            this.SaveToXml(result);
            return result;
        }

        /// <summary>
        ///     Creates the localized description.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="duration">The duration.</param>
        /// <param name="baseTime">The base time.</param>
        public void CreateLocalizedDescription(DateTime time, double duration, DateTime baseTime)
        {
            // The text is cached once here and is not refreshed when values change afterwards.
            this.localizedDescription = this.GetLocalizedDescription(time, duration, baseTime);
        }

        /// <summary>
        ///     Gets the localized description.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="duration">The duration.</param>
        /// <param name="baseTime">The base time.</param>
        /// <returns>The localized description.</returns>
        protected abstract string GetLocalizedDescription(DateTime time, double duration, DateTime baseTime);
    }
}
