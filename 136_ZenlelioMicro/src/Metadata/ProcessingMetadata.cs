/*
 * Aggregates ten processing sections, each a separate metadata store kept in its own field and
 * created on the first read of its property. Loading routes child elements by name into those
 * properties. Saving writes every section field under its element name, and a section that was
 * never created is passed as null. Cloning copies each existing section through its own Clone. The
 * Has properties test only the fields, so they report which sections were created, assigned,
 * loaded or cloned, not whether those sections hold any data.
 */
using Zenlelio.Micro.Imaging.Metadata;

namespace Zenlelio.Micro.Metadata
{
    public class ProcessingMetadata : MetadataStore
    {
        /// <summary>
        /// All section fields start null and stay null until they are read through their property,
        /// assigned, loaded or cloned. The Has properties and SaveToXmlCore read the fields
        /// directly.
        /// </summary>
        private ProcessingPSFMetadata psf;

        private ProcessingSIMMetadata sim;

        private ProcessingDFTMetadata dft;

        private ProcessingMVMMetadata mvm;

        private ProcessingLsmMetadata lsm;

        private ProcessingStructuredIlluminationMetadata structuredIllumination;

        private ProcessingDynamicsProfilerMetadata dynamicsProfilerMetadata;

        private Lightfield4dProcessingMetadata lightfield4dMetadata;

        private AiryscanJointDeconvolutionProcessingMetadata airyscanJointDeconvolutionProcessingMetadata;

        private LsmDcvProcessingMetadata lsmDcvProcessingMetadata;

        /// <summary>
        /// Reading never returns null, but the public setter accepts null. That makes HasPSF false
        /// and passes null for PSF on the next save, until the getter creates a new one.
        /// </summary>
        public ProcessingPSFMetadata PSF
        {
            get
            {
                if (psf == null)
                {
                    psf = new ProcessingPSFMetadata();
                }
                return psf;
            }
            set
            {
                psf = value;
            }
        }

        public ProcessingSIMMetadata SIM
        {
            get
            {
                if (sim == null)
                {
                    sim = new ProcessingSIMMetadata();
                }
                return sim;
            }
            set
            {
                sim = value;
            }
        }

        /// <summary>
        /// DFT and the sections before it have public setters, so a caller can swap in another
        /// instance, which is then saved and cloned in place of the old one.
        /// </summary>
        public ProcessingDFTMetadata DFT
        {
            get
            {
                if (dft == null)
                {
                    dft = new ProcessingDFTMetadata();
                }
                return dft;
            }
            set
            {
                dft = value;
            }
        }

        public ProcessingMVMMetadata MVM
        {
            get
            {
                if (mvm == null)
                {
                    mvm = new ProcessingMVMMetadata();
                }
                return mvm;
            }
            set
            {
                mvm = value;
            }
        }

        public ProcessingStructuredIlluminationMetadata StructuredIllumination
        {
            get
            {
                if (structuredIllumination == null)
                {
                    structuredIllumination = new ProcessingStructuredIlluminationMetadata();
                }
                return structuredIllumination;
            }
            set
            {
                structuredIllumination = value;
            }
        }

        /// <summary>
        /// Lsm and the sections after it can only be replaced from inside the class, so outside
        /// code can fill these sections but never reset them.
        /// </summary>
        public ProcessingLsmMetadata Lsm
        {
            get
            {
                return lsm ?? (lsm = new ProcessingLsmMetadata());
            }
            private set
            {
                lsm = value;
            }
        }

        public ProcessingDynamicsProfilerMetadata DynamicsProfilerMetadata
        {
            get
            {
                return dynamicsProfilerMetadata ?? (dynamicsProfilerMetadata = new ProcessingDynamicsProfilerMetadata());
            }
            private set
            {
                dynamicsProfilerMetadata = value;
            }
        }

        public Lightfield4dProcessingMetadata Lightfield4dMetadata
        {
            get
            {
                return lightfield4dMetadata ?? (lightfield4dMetadata = new Lightfield4dProcessingMetadata());
            }
            private set
            {
                lightfield4dMetadata = value;
            }
        }

        /// <summary>
        /// Checks the field, not the property, so asking never creates the section.
        /// </summary>
        public bool HasLightfield4dMetadata => this.lightfield4dMetadata != null;

        public AiryscanJointDeconvolutionProcessingMetadata AiryscanJointDeconvolutionMetadata
        {
            get
            {
                return airyscanJointDeconvolutionProcessingMetadata ?? (airyscanJointDeconvolutionProcessingMetadata = new AiryscanJointDeconvolutionProcessingMetadata());
            }
            private set
            {
                airyscanJointDeconvolutionProcessingMetadata = value;
            }
        }

        public bool HasAiryscanJointDeconvolutionMetadata => this.airyscanJointDeconvolutionProcessingMetadata != null;

        public LsmDcvProcessingMetadata LsmDcvProcessingMetadata
        {
            get
            {
                return lsmDcvProcessingMetadata ?? (lsmDcvProcessingMetadata = new LsmDcvProcessingMetadata());
            }
            private set
            {
                lsmDcvProcessingMetadata = value;
            }
        }
        public bool HasLsmDcvProcessingMetadata => this.lsmDcvProcessingMetadata != null;

        public bool HasPSF => psf != null;

        public bool HasSIM => sim != null;

        public bool HasDFT => dft != null;

        public bool HasMVM => mvm != null;

        public bool HasStructuredIllumination => structuredIllumination != null;

        public bool HasLsm => lsm != null;

        public bool HasDynamicsProfiler => dynamicsProfilerMetadata != null;

        public ProcessingMetadata Clone()
        {
            ProcessingMetadata processingMetadata = new ProcessingMetadata();
            AddClonedItems(processingMetadata);
            return processingMetadata;
        }

        /// <summary>
        /// The null test comes first and uses the field, so a channel lookup never creates an empty
        /// section. A match depends only on FindById over the existing channel list.
        /// </summary>
        public bool HasAiryscanJointDeconvolutionMetadataForGivenChannel(string id)
        {
            return this.airyscanJointDeconvolutionProcessingMetadata != null &&
                   this.airyscanJointDeconvolutionProcessingMetadata.Channels.FindById(id) != null;
        }
        
        public bool HasLsmDcvProcessingMetadataForGivenChannel(string id)
        {
            // When the section was never created, the null-conditional chain yields null and the
            // method returns false without creating the section.
            return this.lsmDcvProcessingMetadata?.Channels.FindById(id) != null;
        }

        /// <summary>
        /// Copies the base items first, then gives the target a clone of each section that exists
        /// here. Sections that were never created stay null in the copy, so its Has flags match the
        /// source.
        /// </summary>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            ProcessingMetadata processingMetadata = store as ProcessingMetadata;
            // A target of another store type receives only the base items.
            if (processingMetadata == null)
            {
                return;
            }
            if (psf != null)
            {
                processingMetadata.psf = psf.Clone();
            }
            if (sim != null)
            {
                processingMetadata.sim = sim.Clone();
            }
            if (dft != null)
            {
                processingMetadata.dft = dft.Clone();
            }
            if (mvm != null)
            {
                processingMetadata.mvm = mvm.Clone();
            }
            if (structuredIllumination != null)
            {
                processingMetadata.structuredIllumination = (ProcessingStructuredIlluminationMetadata)structuredIllumination.Clone();
            }
            if (lsm != null)
            {
                processingMetadata.lsm = lsm.Clone();
            }
            if (dynamicsProfilerMetadata != null)
            {
                processingMetadata.dynamicsProfilerMetadata = dynamicsProfilerMetadata.Clone();
            }
            if (lightfield4dMetadata != null)
            {
                processingMetadata.lightfield4dMetadata = lightfield4dMetadata.Clone();
            }
            if (airyscanJointDeconvolutionProcessingMetadata != null)
            {
                processingMetadata.airyscanJointDeconvolutionProcessingMetadata = airyscanJointDeconvolutionProcessingMetadata.Clone();
            }
            if (lsmDcvProcessingMetadata != null)
            {
                processingMetadata.lsmDcvProcessingMetadata = lsmDcvProcessingMetadata.Clone();
            }
        }

        protected override bool LoadSingleElement(IXStorage st1)
        {
            // Elements the base class handles are consumed before any section name is tried.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }
            bool flag = true;
            switch (st1.Name)
            {
                case "PSF":
                    st1.LoadElementData(PSF);
                    break;
                case "SIM":
                    st1.LoadElementData(SIM);
                    break;
                case "DFT":
                    st1.LoadElementData(DFT);
                    break;
                case "MVM":
                    st1.LoadElementData(MVM);
                    break;
                case "StructuredIllumination":
                    st1.LoadElementData(StructuredIllumination);
                    break;
                // This element name is upper-case LSM, unlike the property Lsm. SaveToXmlCore
                // writes the same name, so load and save stay paired.
                case "LSM":
                    // Each case goes through the property, which creates the section if needed, so
                    // any loaded section ends with its Has flag true.
                    st1.LoadElementData(Lsm);
                    break;
                case "DynamicsProfiler":
                    st1.LoadElementData(DynamicsProfilerMetadata);
                    break;
                case "Lightfield4d":
                    st1.LoadElementData(Lightfield4dMetadata);
                    break;
                case "AiryscanJointDeconvolution":
                    st1.LoadElementData(AiryscanJointDeconvolutionMetadata);
                    break;
                case "LsmDcvProcessing":
                    st1.LoadElementData(LsmDcvProcessingMetadata);
                    break;
                default:
                    // Unknown names return false, so the caller can treat the element as
                    // unhandled.
                    flag = false;
                    break;
            }
            return flag;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            // Each section is passed as its field, so saving never creates a section. These
            // element names must match the cases in LoadSingleElement, or a saved section would
            // not load back.
            st.SaveElementDataOrRemoveElement("PSF", psf);
            st.SaveElementDataOrRemoveElement("SIM", sim);
            st.SaveElementDataOrRemoveElement("DFT", dft);
            st.SaveElementDataOrRemoveElement("MVM", mvm);
            st.SaveElementDataOrRemoveElement("StructuredIllumination", structuredIllumination);
            st.SaveElementDataOrRemoveElement("LSM", lsm);
            st.SaveElementDataOrRemoveElement("DynamicsProfiler", dynamicsProfilerMetadata);
            st.SaveElementDataOrRemoveElement("Lightfield4d", lightfield4dMetadata);
            st.SaveElementDataOrRemoveElement("AiryscanJointDeconvolution", airyscanJointDeconvolutionProcessingMetadata);
            st.SaveElementDataOrRemoveElement("LsmDcvProcessing", lsmDcvProcessingMetadata);
        }

        protected override string[] GetSchemaPath()
        {
            // A new one-element array naming Processing is built on every call.
            return new[] { "Processing" };
        }
    }
}
