/*
 * Keeps iterative deconvolution settings for each channel under the LsmDcvProcessing schema
 * element, reusing the channel type and collection of the Airyscan joint deconvolution store.
 * Saving writes the Channels element only if some channel is complete. Loading routes a Channels
 * element into the existing collection after the base class declines it, and cloning appends a
 * clone of every channel to the target.
 */
using System.Linq;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Imaging.Metadata
{
    
    public class LsmDcvProcessingMetadata : Zenlelio.Micro.Metadata.MetadataStore
    {
        private const string LsmDcvProcessingSchemaName = "LsmDcvProcessing";
        private const string ChannelsIdentifier = "Channels";

        public LsmDcvProcessingMetadata() : base()
        {
        }

        /// <summary>
        /// One collection per instance; LoadElementData fills it in place, so it needs no setter.
        /// </summary>
        public IterativeDeconvolutionChannelMetadataCollection Channels { get; } = new IterativeDeconvolutionChannelMetadataCollection();

        public bool HasLsmDcvProcessingMetadata()
        {
            // False for an empty collection; a single complete channel is enough for true, even if
            // others are partial.
            return Channels.Any(c => c.HasIterativeDeconvolutionChannelMetadata());
        }

        public new LsmDcvProcessingMetadata Clone()
        {
            return (LsmDcvProcessingMetadata)base.Clone();
        }

        protected override void SaveToXmlCore(Zenlelio.Micro.IXStorage storage)
        {
            base.SaveToXmlCore(storage);

            if (this.HasLsmDcvProcessingMetadata())
            {
                // Once at least one channel is complete, all channels are written, incomplete ones
                // included.
                storage.SaveElementData(ChannelsIdentifier, this.Channels);
            }
        }
        protected override bool LoadSingleElement(Zenlelio.Micro.IXStorage storage)
        {
            if (base.LoadSingleElement(storage))
            {
                return true;
            }
            // Returning true marks the element as consumed; any other unknown name returns false
            // for the caller to handle.
            string name = storage.Name;
            if (name == ChannelsIdentifier)
            {
                storage.LoadElementData(this.Channels);
                return true;
            }
            return false;
        }

        protected override void AddClonedItems(Zenlelio.Micro.Metadata.MetadataStore store)
        {
            base.AddClonedItems(store);
            LsmDcvProcessingMetadata? lsmDcvProcessingMetadataStore = store as LsmDcvProcessingMetadata;
            if (lsmDcvProcessingMetadataStore != null)
            {
                // Channels are cloned one by one, so later changes to either store stay separate.
                foreach (var item in Channels)
                {
                    lsmDcvProcessingMetadataStore.Channels.Add((IterativeDeconvolutionChannelMetadata)item.Clone());
                }
            }
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { LsmDcvProcessingSchemaName };
        }
    }
}
