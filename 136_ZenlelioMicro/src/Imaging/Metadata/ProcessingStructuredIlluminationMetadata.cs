/*
 * Holds structured illumination processing settings: a collection of per-channel settings plus
 * optional store-level rotations and phases. Rotations and phases live in the base store, and
 * their setters also write the matching dimension count. The phase grid is stored as a string that
 * PhasesConverter converts in both directions. Saving records the channel count next to the
 * channel data, and cloning builds a fresh instance in CloneCore and copies channels, rotations
 * and phases in AddClonedItems.
 */
using System.Linq;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.SharedPatterns.Collections;

namespace Zenlelio.Micro.Imaging.Metadata
{
    
    public class ProcessingStructuredIlluminationMetadata : Zenlelio.Micro.Metadata.MetadataStore
    {
        /// <summary>
        /// Has a public setter, so clones replace the collection outright, while loading fills
        /// whichever collection is current.
        /// </summary>
        public ProcessingStructuredIlluminationChannelMetadataCollection Channels { get; set; } = new ProcessingStructuredIlluminationChannelMetadataCollection();

        public bool HasChannels => Channels.Count > 0;

        /// <summary>
        /// Checked directly on the underlying storage element rather than through a stored value.
        /// </summary>
        public bool HasRotations => base.Storage.HasElement("Rotations");

        public bool HasPhases => base.Storage.HasElement("Phases");

        public double? Rotations
        {
            // Null when no Rotations element exists; otherwise the stored value, with 0.0 as the
            // read fallback.
            get => HasRotations ? GetValue("Rotations", 0.0) : null;
            set
            {
                // A null assignment is ignored, so this setter cannot remove a rotation value; a
                // real value also sets DimensionR to 1.
                if (value.HasValue)
                {
                    this.SetValue("DimensionR", 1);
                    this.SetValue("Rotations", value);
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.MaybeNull]
        public double[][] Phases
        {
            // Phases are stored as one string, which the converter turns back into a jagged array
            // of rows.
            get => HasPhases ? PhasesConverter.ConvertPhasesStringToDoubleArray(GetValue("Phases", string.Empty)) : null;
            set
            {
                if (value != null)
                {
                    // DimensionH is the number of rows, so a grid of 3 rows by 5 phases writes
                    // DimensionH = 3.
                    this.SetValue("DimensionH", value.Length);
                    this.SetValue("Phases", PhasesConverter.ConvertPhasesArrayToString(value));
                }
            }
        }

        /// <summary>
        /// Builds the concrete type and lets AddClonedItems copy base items, channels, rotations
        /// and phases.
        /// </summary>
        public override Zenlelio.Micro.Metadata.MetadataStore CloneCore()
        {
            ProcessingStructuredIlluminationMetadata clonedStore = new ProcessingStructuredIlluminationMetadata();
            AddClonedItems(clonedStore);
            return clonedStore;
        }

        public bool GetHasPhases()
        {
            // True if phases exist at store level or on any single channel.
            return HasPhases || Channels.Any(c => c.HasPhases);
        }

        public double[][] GetFirstPhases()
        {
            // Store-level phases win; otherwise the first channel's phases are used, and First
            // throws InvalidOperationException when there are no channels.
            return HasPhases ? Phases : Channels.First().Phases;
        }

        protected override void SaveToXmlCore(Zenlelio.Micro.IXStorage st)
        {
            base.SaveToXmlCore(st);
            if (!Channels.IsNullOrEmpty())
            {
                // DimensionC is written only together with the channel data and equals the channel
                // count, so 2 channels give DimensionC = 2.
                st.SetElementValue("DimensionC", Channels.Count);
                st.SaveElementData("Channels", Channels);
            }
        }

        protected override bool LoadSingleElement(Zenlelio.Micro.IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }
            bool result = true;
            string name = st1.Name;
            if (name == "Channels")
            {
                st1.LoadElementData(Channels);
            }
            else
            {
                result = false;
            }
            return result;
        }

        protected override void AddClonedItems(Zenlelio.Micro.Metadata.MetadataStore store)
        {
            base.AddClonedItems(store);
            if (store is ProcessingStructuredIlluminationMetadata processingMetadata)
            {
                // Channels are deep-copied first; rotations and phases go through the setters,
                // which also write the dimension entries and skip null values.
                processingMetadata.Channels = Channels.Clone();
                processingMetadata.Rotations = this.Rotations;
                processingMetadata.Phases = this.Phases;
            }
        }
    }
}
