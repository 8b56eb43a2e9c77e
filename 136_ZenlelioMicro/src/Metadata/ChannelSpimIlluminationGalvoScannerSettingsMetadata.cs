/*
 * Holds galvo scanner settings for SPIM illumination: a Y-scan amplitude, a frequency and four
 * left/right offsets, each stored as a keyed double. Each value has a Has check that is true only
 * when the value is both stored and not NaN. Clone copies the stored values into a new instance.
 */
using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>Represents storage for an output DOM for Spim illumination settings.</summary>
    public class ChannelSpimIlluminationGalvoScannerSettingsMetadata : MetadataStore
    {
        /// <summary>
        /// These strings are the storage names read and written by the properties below.
        /// </summary>
        private const string keyAmplitudeYScan = "AmplitudeYScan";
        private const string keyFrequency = "Frequency";
        private const string keyOffset1Left = "Offset1Left";
        private const string keyOffset1Right = "Offset1Right";
        private const string keyOffset2Left = "Offset2Left";
        private const string keyOffset2Right = "Offset2Right";

        public bool HasAmplitudeYScan
        {
            // If AmplitudeYScan is set to double.NaN, the entry exists but this still returns
            // false, so a stored NaN counts as absent.
            get { return HasValue(keyAmplitudeYScan) && !double.IsNaN(AmplitudeYScan); }
        }

        public double AmplitudeYScan
        {
            // NaN is returned when nothing is stored, which matches how the Has check treats NaN.
            get { return GetValue(keyAmplitudeYScan, double.NaN); }
            set { SetValue(keyAmplitudeYScan, value); }
        }

        public bool HasFrequency
        {
            get { return HasValue(keyFrequency) && !double.IsNaN(Frequency); }
        }

        public double Frequency
        {
            get { return GetValue(keyFrequency, double.NaN); }
            set { SetValue(keyFrequency, value); }
        }

        public bool HasOffset1Left
        {
            // The four offsets use the same rule, so only stored, non-NaN values report true.
            get { return HasValue(keyOffset1Left) && !double.IsNaN(Offset1Left); }
        }

        public double Offset1Left
        {
            get { return GetValue(keyOffset1Left, double.NaN); }
            set { SetValue(keyOffset1Left, value); }
        }

        public bool HasOffset1Right
        {
            get { return HasValue(keyOffset1Right) && !double.IsNaN(Offset1Right); }
        }

        public double Offset1Right
        {
            get { return GetValue(keyOffset1Right, double.NaN); }
            set { SetValue(keyOffset1Right, value); }
        }

        public bool HasOffset2Left
        {
            get { return HasValue(keyOffset2Left) && !double.IsNaN(Offset2Left); }
        }

        public double Offset2Left
        {
            get { return GetValue(keyOffset2Left, double.NaN); }
            set { SetValue(keyOffset2Left, value); }
        }

        public bool HasOffset2Right
        {
            get { return HasValue(keyOffset2Right) && !double.IsNaN(Offset2Right); }
        }

        public double Offset2Right
        {
            get { return GetValue(keyOffset2Right, double.NaN); }
            set { SetValue(keyOffset2Right, value); }
        }
        /// <summary>Creates a deep copy of this instance.</summary>
        /// <returns>The deep copy of this instance.</returns>
        public ChannelSpimIlluminationGalvoScannerSettingsMetadata Clone()
        {
            var clone = new ChannelSpimIlluminationGalvoScannerSettingsMetadata();
            // The base AddClonedItems copies the keyed values, which are all the state this class
            // holds.
            AddClonedItems(clone);
            return clone;
        }

        /// <summary>Create an array of schema paths. The array is given as xxx.ResolveXmlSchemaPath(out path)". Returns NULL if the path is not valid. </summary>
        protected override string[] GetSchemaPath()
        {
            return new string[] { "SPIMIlluminationGalvoScannerSettings" };
        }
    }
}
