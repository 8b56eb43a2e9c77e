using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>Represents storage for an output DOM for Spim illumination settings.</summary>
    public class ChannelSpimIlluminationResonanceScannerSettingsMetadata : MetadataStore
    {
        private const string keyAmplitude = "Amplitude";

        public bool HasAmplitude
        {
            // Present only when a value is stored and is not NaN, so a stored NaN counts as
            // missing.
            get { return HasValue(keyAmplitude) && !double.IsNaN(Amplitude); }
        }

        public double Amplitude
        {
            get { return GetValue(keyAmplitude, double.NaN); }
            set { SetValue(keyAmplitude, value); }
        }
        /// <summary>Creates a deep copy of this instance.</summary>
        /// <returns>The deep copy of this instance.</returns>
        public ChannelSpimIlluminationResonanceScannerSettingsMetadata Clone()
        {
            var clone = new ChannelSpimIlluminationResonanceScannerSettingsMetadata();
            AddClonedItems(clone);
            return clone;
        }

        /// <summary>Create an array of schema paths. The array is given as xxx.ResolveXmlSchemaPath(out path)". Returns NULL if the path is not valid. </summary>
        protected override string[] GetSchemaPath()
        {
            return new string[] { "SPIMIlluminationResonanceScannerSettings" };
        }
    }
}
