using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>Saves information about a channels light path, containing references to instrument objects.</summary>
    public class ChannelLightPathMetadata : MetadataStore
    {
        /// <summary>Creates a deep copy of this instance.</summary>
        /// <returns>The deep copy of this instance.</returns>
        public ChannelLightPathMetadata Clone()
        {
            // The clone holds only the keyed values, because this class keeps no extra fields.
            var clone = new ChannelLightPathMetadata();
            AddClonedItems(clone);
            return clone;
        }

        /// <summary>Create an array of schema paths. The array is given as xxx.ResolveXmlSchemaPath(out path)". Returns NULL if the path is not valid. </summary>
        protected override string[] GetSchemaPath()
        {
            return new string[] { "ChannelLightPath" };
        }
    }
}
