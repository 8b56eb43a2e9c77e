/*
 * Holds per-channel iterative deconvolution settings under the AiryscanJointDeconvolution schema
 * element. Each channel is its own metadata store with an Id attribute and three nullable values.
 * The processing store writes its Channels element only when at least one channel is complete. It
 * reads that element back through the LoadSingleElement hook once the base class declines it, and
 * AddClonedItems deep-copies the channels. Channel values live in the base store under their
 * property names, while the Id is kept in a field and round-trips as an XML attribute.
 */
using System.Linq;

namespace Zenlelio.Micro.Imaging.Metadata
{
    
    public class AiryscanJointDeconvolutionProcessingMetadata : Zenlelio.Micro.Metadata.MetadataStore
    {
        private const string AiryscanJointDeconvolutionProcessingSchemaName = "AiryscanJointDeconvolution";
        private const string ChannelsIdentifier = "Channels";

        public AiryscanJointDeconvolutionProcessingMetadata() : base()
        {
        }

        /// <summary>
        /// Get-only and created once per instance, so loading fills this same collection and
        /// cloning appends to the target's own collection rather than replacing it.
        /// </summary>
        public IterativeDeconvolutionChannelMetadataCollection Channels { get; } = new IterativeDeconvolutionChannelMetadataCollection();

        /// <summary>
        /// True when any single channel has iterations, threshold, upsampling and a non-empty Id;
        /// an empty collection gives false.
        /// </summary>
        public bool HasAiryscanJointDeconvolutionProcessingMetadata()
        {
            return Channels.Any(c => c.HasIterativeDeconvolutionChannelMetadata());
        }

        /// <summary>
        /// Hides the base Clone only to return the concrete type; the cast requires the base to
        /// produce an instance of this class, and AddClonedItems below copies the channels.
        /// </summary>
        public new AiryscanJointDeconvolutionProcessingMetadata Clone()
        {
            return (AiryscanJointDeconvolutionProcessingMetadata)base.Clone();
        }

        protected override void SaveToXmlCore(Zenlelio.Micro.IXStorage storage)
        {
            base.SaveToXmlCore(storage);

            // If every channel is incomplete the Channels element is not written, so such settings
            // load back as an empty collection.
            if (this.HasAiryscanJointDeconvolutionProcessingMetadata())
            {
                storage.SaveElementData(ChannelsIdentifier, this.Channels);
            }
        }
        protected override bool LoadSingleElement(Zenlelio.Micro.IXStorage storage)
        {
            // Base elements take precedence; only names the base does not handle reach the
            // Channels check, and returning false reports the element as unhandled.
            if (base.LoadSingleElement(storage))
            {
                return true;
            }
            bool flag = true;
            string name = storage.Name;
            if (name == ChannelsIdentifier)
            {
                storage.LoadElementData(this.Channels);
            }
            else
            {
                flag = false;
            }
            return flag;
        }

        protected override void AddClonedItems(Zenlelio.Micro.Metadata.MetadataStore store)
        {
            base.AddClonedItems(store);
            // Only a target of this type receives channels; each is cloned, so edits to the copy
            // do not reach this store's channels.
            AiryscanJointDeconvolutionProcessingMetadata? lsmDcvProcessingMetadataStore = store as AiryscanJointDeconvolutionProcessingMetadata;
            if (lsmDcvProcessingMetadataStore != null)
            {
                foreach (var item in Channels)
                {
                    lsmDcvProcessingMetadataStore.Channels.Add((IterativeDeconvolutionChannelMetadata)item.Clone());
                }
            }
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { AiryscanJointDeconvolutionProcessingSchemaName };
        }
    }

    public class IterativeDeconvolutionChannelMetadata : Zenlelio.Micro.Metadata.MetadataStore
    {
        private const string AttributeName = "Id";
        /// <summary>
        /// Default Id for newly constructed channels; loading replaces it with the stored
        /// attribute, or an empty string when the attribute is missing.
        /// </summary>
        private string id = "1";

        public IterativeDeconvolutionChannelMetadata() : base()
        {
            NumberOfIterations = default(int?);
            QualityThreshold = default(double?);
            PixelUpsampling = default(bool?);
        }
        /// <summary>
        /// Sets every value, so a channel built here passes
        /// HasIterativeDeconvolutionChannelMetadata as long as id is non-empty.
        /// </summary>
        public IterativeDeconvolutionChannelMetadata(string id, int numberOfIterations, double qualityThreshold, bool pixelUpsampling)
        {
            Id = id;
            NumberOfIterations = numberOfIterations;
            QualityThreshold = qualityThreshold;
            PixelUpsampling = pixelUpsampling;
        }

        public string Id
        {
            get
            {
                return id;
            }
            private set
            {
                this.id = value;
            }
        }

        public int? NumberOfIterations
        {
            get
            {
                return GetNullableIntValue("NumberOfIterations");
            }
            set
            {
                base.SetValue("NumberOfIterations", value);
            }
        }

        public double? QualityThreshold
        {
            get
            {
                return GetNullableDoubleValue("QualityThreshold");
            }
            set
            {
                base.SetValue("QualityThreshold", value);
            }
        }

        public bool? PixelUpsampling
        {
            get
            {
                return GetNullableBoolValue("PixelUpsampling");
            }
            set
            {
                base.SetValue("PixelUpsampling", value);
            }
        }

        public bool HasIterativeDeconvolutionChannelMetadata()
        {
            // An Id loaded as empty from a missing attribute makes the channel incomplete even
            // with all three values present.
            return NumberOfIterations.HasValue && QualityThreshold.HasValue && PixelUpsampling.HasValue && !string.IsNullOrEmpty(Id);
        }

        protected override void LoadFromXmlCore(Zenlelio.Micro.IXStorage st)
        {
            base.LoadFromXmlCore(st);
            this.id = st.GetAttributeValue(AttributeName, string.Empty);
        }

        protected override void SaveToXmlCore(Zenlelio.Micro.IXStorage st)
        {
            base.SaveToXmlCore(st);
            st.SetAttributeValue(AttributeName, this.Id);
        }

        protected override void AddClonedItems(Zenlelio.Micro.Metadata.MetadataStore store)
        {
            base.AddClonedItems(store);
            IterativeDeconvolutionChannelMetadata? deconvolutionChannelMetadataStore = store as IterativeDeconvolutionChannelMetadata;
            if (deconvolutionChannelMetadataStore != null)
            {
                // Id is a field outside the base store, so it has to be copied here for clones to
                // keep it.
                deconvolutionChannelMetadataStore.id = this.id;
            }
        }

        private int? GetNullableIntValue(string name)
        {
            // Null is returned only when HasValue reports no entry under the name; otherwise the
            // typed GetValue result is returned, with 0 as its fallback.
            return HasValue(name) ? GetValue(name, 0) : default(int?);
        }

        private double? GetNullableDoubleValue(string name)
        {
            return HasValue(name) ? GetValue(name, double.NaN) : default(double?);
        }

        private bool? GetNullableBoolValue(string name)
        {
            return HasValue(name) ? GetValue(name, false) : default(bool?);
        }
    }
}
