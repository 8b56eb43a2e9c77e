using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>Represents storage for an output DOM for Spim detection settings.</summary>
    public class ChannelSpimDetectionSettingsMetadata : MetadataStore
    {
        private const string keyNADetection = "NADetection";

        public bool HasNADetection
        {
            // Counts as present only when a value is stored and is not NaN, so storing NaN reads
            // the same as storing nothing.
            get { return HasValue(keyNADetection) && !double.IsNaN(NADetection); }
        }

        public double NADetection
        {
            get { return GetValue(keyNADetection, double.NaN); }
            set { SetValue(keyNADetection, value); }
        }
        /// <summary>Creates a deep copy of this instance.</summary>
        /// <returns>The deep copy of this instance.</returns>
        public ChannelSpimDetectionSettingsMetadata Clone()
        {
            var clone = new ChannelSpimDetectionSettingsMetadata();
            AddClonedItems(clone);
            return clone;
        }

        /// <summary>Create an array of schema paths. The array is given as xxx.ResolveXmlSchemaPath(out path)". Returns NULL if the path is not valid. </summary>
        protected override string[] GetSchemaPath()
        {
            return new string[] { "ChannelSPIMDetectionSettings" };
        }
    }
}
