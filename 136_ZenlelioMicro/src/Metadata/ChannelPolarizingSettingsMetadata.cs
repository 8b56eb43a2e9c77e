using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>Represents storage for metadata for a channel polarizing settings.</summary>
    public class ChannelPolarizingSettingsMetadata : MetadataStore
    {
        #region Constants

        /// <summary>
        /// Known values for PolarizationType. The setter accepts any string.
        /// </summary>
        public static readonly string PolarizationTypeXPol = "xPol";
        public static readonly string PolarizationTypeCPol = "cPol";
        public static readonly string PolarizationTypePPol = "pPol";

        #endregion

        #region Keys

        private static readonly string PolarizationTypeKey = "PolarizationType";
        private static readonly string PolarizerAngleKey = "PolarizerAngle";
        private static readonly string AnalyzerAngleKey = "AnalyzerAngle";

        #endregion

        #region Properties

        public string PolarizationType
        {
            // An empty string means no polarization type is stored.
            get { return GetValue(PolarizationTypeKey, string.Empty); }
            set { SetValue(PolarizationTypeKey, value); }
        }

        public double PolarizerAngle
        {
            // NaN marks an angle that was not stored.
            get { return GetValue(PolarizerAngleKey, double.NaN); }
            set { SetValue(PolarizerAngleKey, value); }
        }

        public double AnalyzerAngle
        {
            get { return GetValue(AnalyzerAngleKey, double.NaN); }
            set { SetValue(AnalyzerAngleKey, value); }
        }

        #endregion
        /// <summary>Creates a deep copy of this instance.</summary>
        /// <returns>The deep copy of this instance.</returns>
        public ChannelPolarizingSettingsMetadata Clone()
        {
            var clone = new ChannelPolarizingSettingsMetadata();
            AddClonedItems(clone);
            return clone;
        }

        /// <summary>Create an array of schema paths. The array is given as xxx.ResolveXmlSchemaPath(out path)". Returns NULL if the path is not valid. </summary>
        protected override string[] GetSchemaPath()
        {
            return new string[] { "PolarizingSettings" };
        }
    }
}
