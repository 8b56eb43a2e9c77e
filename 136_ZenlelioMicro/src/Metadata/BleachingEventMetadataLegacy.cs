using System;
using System.Text;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    ///     The Photomanipulation event information.
    /// </summary>
    public class BleachingEventMetadataLegacy : BleachingEventMetadata
    {
        /// <summary>
        ///     The LaserlineCollection.
        /// </summary>
        private LaserlineMetadataCollection laserlines;

        /// <summary>
        ///     Gets the laserlines.
        /// </summary>
        public LaserlineMetadataCollection Laserlines
        {
            get
            {
                if (laserlines == null)
                {
                    laserlines = new LaserlineMetadataCollection();
                }

                return laserlines;
            }
        }

        /// <summary>
        ///     Gets a value indicating whether this instance has laserlines.
        /// </summary>
        public bool HasLaserlines
        {
            // Unlike the Laserlines getter, this check never allocates.
            get { return laserlines != null && laserlines.Count > 0; }
        }

        /// <summary>
        ///     Clones this instance.
        /// </summary>
        /// <returns>The clone.</returns>
        public new BleachingEventMetadataLegacy Clone()
        {
            var result = new BleachingEventMetadataLegacy();
            AddClonedItems(result);
            return result;
        }

        /// <summary>
        ///     Gets the localized description.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="duration">The duration.</param>
        /// <param name="baseTime">The base time.</param>
        /// <returns>The localized description.</returns>
        protected override string GetLocalizedDescription(DateTime time, double duration, DateTime baseTime)
        {
            if (double.IsNaN(duration))
            {
                duration = 0.0;
            }

            var builder = new StringBuilder();
            if (baseTime != DateTime.MinValue)
            {
                var t1 = (time - baseTime).TotalSeconds;
                var t2 = (time.AddSeconds(duration) - baseTime).TotalSeconds;
                // The type is prefixed here, unlike the base description, and laser lines of every
                // intensity are listed.
                builder.AppendLine(string.Format("{0}: {1:0.00}s - {2:0.00}s", Type, t1, t2));
            }
            else
            {
                builder.AppendLine(string.Format("{0}: {1:HH:mm:ss.fff}-{2:HH:mm:ss.fff}", Type, time, time.AddSeconds(duration)));
            }

            if (HasLaserlines)
            {
                builder.AppendLine();
                foreach (var ll in Laserlines)
                {
                    builder.AppendLine(string.Format("{0:n0}nm: {1:n1}%", ll.Wavelength, ll.Intensity));
                }
            }

            return builder.ToString();
        }

        /// <summary>
        ///     Clears this instance.
        /// </summary>
        protected override void ClearCore()
        {
            base.ClearCore();
            laserlines = null;
        }

        /// <summary>
        ///     Adds the cloned items.
        /// </summary>
        /// <param name="store">The store.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            var clone = store as BleachingEventMetadataLegacy;
            if (clone != null && laserlines != null && laserlines.Count > 0)
            {
                // As the regions in the base class, the laser lines are cloned and not shared.
                clone.laserlines = laserlines.Clone();
            }
        }

        /// <summary>
        ///     Loads a metadata store stored in XML into this instance.
        /// </summary>
        /// <param name="st1">The XML storage.</param>
        /// <returns>True if load is successful, otherwise false.</returns>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            var result = true;
            var name = st1.Name;
            switch (name)
            {
                case "Laserlines":
                    st1.LoadElementData(Laserlines);
                    break;
                default:
                    result = false;
                    break;
            }

            return result;
        }

        /// <summary>
        ///     Saves to the XML storage.
        /// </summary>
        /// <param name="st">The XML storage.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // Base elements, including the regions, are written first, and the laser lines follow.
            st.SaveElementDataOrRemoveElement("Laserlines", laserlines);
        }
    }
}
