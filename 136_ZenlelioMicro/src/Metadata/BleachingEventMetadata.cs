namespace Zenlelio.Micro.Metadata
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Windows.Media;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// The bleaching event information.
    /// </summary>
    public class BleachingEventMetadata : EventMetadataBase
    {
        #region Public Constants

        /// <summary>
        /// The name of the invariant event.
        /// </summary>
        public const string InvariantEventName = "Bleaching";

        /// <summary>
        /// The name of the event category track.
        /// </summary>
        public const string TimelineTrackName = "Bleaching Track";

        #endregion

        #region Fields

        /// <summary>
        /// The bleaching region metadata collection.
        /// </summary>
        private BleachingRegionMetadataCollection regions;
        #endregion

        #region Properties

        /// <summary>
        /// Gets the name.
        /// </summary>
        public override string EventName
        {
            get
            {
                return InvariantEventName;
            }
        }

        /// <summary>
        /// Gets the name in the event catetory track.
        /// </summary>
        public override string TrackName
        {
            get
            {
                return TimelineTrackName;
            }
        }

        /// <summary>
        /// Gets the bleaching information.
        /// </summary>
        public string Information
        {
            get
            {
                return LocalizedDescription;
            }
        }

        /// <summary>
        /// Gets or sets the bleaching type.
        /// </summary>
        public BleachingType Type
        {
            get
            {
                BleachingType result;
                // A stored value that cannot be parsed makes TryParse leave the result at the
                // enum's default value, not TimedBleaching.
                Enum.TryParse<BleachingType>(this.GetValue("BleachingType", BleachingType.TimedBleaching.ToString()), out result);
                return result;
            }

            set
            {
                this.SetValue("BleachingType", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the extension name.
        /// </summary>
        public string ExtensionName
        {
            get
            {
                return this.GetValue("ExtensionName", string.Empty);
            }

            set
            {
                this.SetValue("ExtensionName", value);
            }
        }

        /// <summary>
        /// Gets the bleaching pseudo color.
        /// </summary>
        public Color BleachingPseudoColor
        {
            get
            {
                string colorString = GetValue("BleachingPseudoColor", string.Empty);
                // An empty or unreadable color string falls back to LawnGreen.
                return PropertyConverter.GetColorFromInvariantString(colorString, Colors.LawnGreen);
            }

            set
            {
                string colorString = PropertyConverter.GetInvariantStringFromColor(value);
                SetValue("BleachingPseudoColor", colorString);
            }
        }
        /// <summary>
        /// Gets the display color in timeline view.
        /// </summary>
        /// <value>
        /// The display color.
        /// </value>
        public override Color DisplayColor
        {
            get
            {
                return BleachingPseudoColor;
            }
        }
        /// <summary>
        /// Gets the display name in timeline view.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public override string EventDisplayName
        {
            get
            {
                string localizedTypeName = Type.ToLocalizedString();
                string result = string.Format("{0} ({1})", localizedTypeName, this.ExtensionName);
                return result;
            }
        }

        /// <summary>
        /// Gets the bleaching regions.
        /// </summary>
        public BleachingRegionMetadataCollection Regions
        {
            get
            {
                // Created on first access, so reading Regions or HasRegions allocates an empty
                // collection.
                return this.regions ?? (this.regions = new BleachingRegionMetadataCollection());
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has regions.
        /// </summary>
        public bool HasRegions
        {
            get
            {
                return this.Regions.Count > 0;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>
        /// The clone.
        /// </returns>
        public BleachingEventMetadata Clone()
        {
            var result = new BleachingEventMetadata();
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
            if (double.IsNaN(duration))
            {
                duration = 0.0;
            }

            StringBuilder builder = new StringBuilder();
            if (baseTime != DateTime.MinValue)
            {
                double t1 = (time - baseTime).TotalSeconds;
                double t2 = (time.AddSeconds(duration) - baseTime).TotalSeconds;
                builder.AppendLine(string.Format("{0:0.00}s - {1:0.00}s", t1, t2));
            }
            else
            {
                builder.AppendLine(string.Format("{0:HH:mm:ss.fff}-{1:HH:mm:ss.fff}", time, time.AddSeconds(duration)));
            }

            if (HasRegions)
            {
                builder.AppendLine();
                foreach (BleachingRegionMetadata region in this.Regions)
                {
                    if (region.Laserlines != null && region.Laserlines.Any())
                    {
                        if (string.IsNullOrEmpty(region.Name))
                        {
                            builder.AppendLine();
                        }
                        else
                        {
                            builder.AppendLine(string.Format("{0}:", region.Name));
                        }

                        foreach (LaserlineMetadata ll in region.Laserlines)
                        {
                            if (ll.Intensity > 0.0)
                            {
                                builder.AppendLine(string.Format("    {0:n0}nm: {1:n1}%", ll.Wavelength, ll.Intensity));
                            }
                        }
                    }
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        protected override void ClearCore()
        {
            base.ClearCore();
            // Set to null rather than cleared, so the next access creates a fresh collection.
            this.regions = null;
        }

        /// <summary>
        /// Adds clones this instance
        /// </summary>
        /// <param name="store">metadata store</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            var clone = store as BleachingEventMetadata;
            if (clone != null && this.regions != null && this.regions.Count > 0)
            {
                clone.regions = new BleachingRegionMetadataCollection();
                foreach (BleachingRegionMetadata item in this.regions)
                {
                    // Each region is cloned, so editing a region of the clone leaves the
                    // original's regions unchanged.
                    clone.regions.Add(item.Clone());
                }
            }
        }

        /// <summary>
        /// Loads from a single element.
        /// </summary>
        /// <param name="st1">The single storage</param>
        /// <returns>True if successfully loaded, otherwise false.</returns>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            // The base class handles its own elements first. Only names it does not know reach the
            // switch.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool result = true;
            string name = st1.Name;
            switch (name)
            {
                case "BleachingRegions":
                    st1.LoadElementData(this.Regions);
                    break;
                default:
                    result = false;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Saves to XML.
        /// </summary>
        /// <param name="st">The XML storage to save to.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            // Before saving, the pseudo color is recomputed from the first region only, as the
            // intensity-weighted mean wavelength. For example, 488nm at 1 and 561nm at 3 gives
            // (488+1683)/4 = 542.75nm.
            if (this.HasRegions)
            {
                double sumWL = 0.0;
                double sumWN = 0.0;
                foreach (LaserlineMetadata laserline in this.Regions.First().Laserlines)
                {
                    if (!double.IsNaN(laserline.Wavelength)
                        && !double.IsNaN(laserline.Intensity))
                    {
                        sumWL += laserline.Wavelength * laserline.Intensity;
                        sumWN += laserline.Intensity;
                    }
                }

                // With no positive summed intensity, the stored color is kept unchanged.
                if (sumWN > 0.0)
                {
                    double averageWL = sumWL / sumWN;
                    byte rgbRred;
                    byte rgbGreen;
                    byte rgbBlue;
                    WavelengthToRgb.Calculate(averageWL, out rgbRred, out rgbGreen, out rgbBlue, false);
                    this.BleachingPseudoColor = Color.FromRgb(rgbRred, rgbGreen, rgbBlue);
                    // Written explicitly here so the value just computed is in the storage before
                    // the base saves.
                    st.SetElementValue("BleachingPseudoColor", this.GetValue("BleachingPseudoColor", string.Empty));
                }
            }

            base.SaveToXmlCore(st);

            // An empty or null region collection is passed as it is, which lets the storage remove
            // the element.
            st.SaveElementDataOrRemoveElement("BleachingRegions", this.regions);
        }

        #endregion
    }
}
