using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Defines the values of the Additional Adjustments for the acquisition of SIM (Structured Illumination Microscopy) images.
    /// </summary>
    public class ProcessingStructuredIlluminationChannelMetadata : MetadataStore
    {

        /// <summary>
        /// The id is kept outside Storage and saved as an XML attribute, so it needs its own copy
        /// and load handling.
        /// </summary>
        private string id;

        /// <summary>
        /// Get or sets the id of the IlluminationChannel
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Returns if a <see cref="GratingPeriod">grating period</see> value is available for this image.
        /// </summary>
        public bool HasGratingPeriod
        {
            get
            {
                return Storage.HasElement("GratingPeriod");
            }
        }

        /// <summary>
        /// Returns if a <see cref="ExcitationWavelength">excitation wavelength</see> value is available for this image.
        /// </summary>
        public bool HasExcitationWavelength
        {
            get
            {
                return Storage.HasElement("ExcitationWavelength");
            }
        }

        /// <summary>
        /// Returns if a <see cref="GratingPixels">grating pixels</see> value is available for this image.
        /// </summary>
        public bool HasGratingPixels
        {
            get
            {
                return Storage.HasElement("GratingPixels");
            }
        }

        /// <summary>
        /// Returns if a <see cref="DiffractionEfficiency1">diffraction efficiency 1</see> value is available for this image.
        /// </summary>
        public bool HasDiffractionEfficiency1
        {
            get
            {
                return Storage.HasElement("DiffractionEfficiency1");
            }
        }

        /// <summary>
        /// Returns if a <see cref="DiffractionEfficiency2">diffraction efficiency 2</see> value is available for this image.
        /// </summary>
        public bool HasDiffractionEfficiency2
        {
            get
            {
                return Storage.HasElement("DiffractionEfficiency2");
            }
        }

        /// <summary>
        /// Returns if a <see cref="DiffractionEfficiency3">diffraction efficiency 3</see> value is available for this image.
        /// </summary>
        public bool HasDiffractionEfficiency3
        {
            get
            {
                return Storage.HasElement("DiffractionEfficiency3");
            }
        }

        /// <summary>
        /// Returns the measured grating period for this image.
        /// </summary>
        public double? GratingPeriod
        {
            get
            {
                if (!HasGratingPeriod)
                {
                    return null;
                }
            
                // The 0.0 default is only reached for an element that is present but unreadable;
                // absence returns null.
                return GetValue("GratingPeriod", 0.0);
            }

            set
            {
                // The null branch of this setter is not handled here, unlike the SIM store, which
                // removes the element on null.
                SetValue("GratingPeriod", value);
            }
        }
        
        /// <summary>
        /// Returns the excitation wavelength
        /// </summary>
        public double? ExcitationWavelength
        {
            get
            {
                if (!HasExcitationWavelength)
                {
                    return null;
                }
            
                return GetValue("ExcitationWavelength", 0.0);
            }

            set
            {
                SetValue("ExcitationWavelength", value);
            }
        }

        /// <summary>
        /// Returns the number of grating pixels
        /// </summary>
        public double? GratingPixels
        {
            get
            {
                if (!HasGratingPixels)
                {
                    return null;
                }
            
                return GetValue("GratingPixels", 0.0);
            }

            set
            {
                SetValue("GratingPixels", value);
            }
        }

        /// <summary>
        /// Returns the efficiency of the first diffraction order
        /// </summary>
        public double? DiffractionEfficiency1
        {
            get
            {
                if (!HasDiffractionEfficiency1)
                {
                    return null;
                }
            
                return GetValue("DiffractionEfficiency1", 0.0);
            }
            
            set
            {
                SetValue("DiffractionEfficiency1", value);
            }
        }

        /// <summary>
        /// Returns the efficiency of the second diffraction order
        /// </summary>
        public double? DiffractionEfficiency2
        {
            get
            {
                if (!HasDiffractionEfficiency2)
                {
                    return null;
                }
            
                return GetValue("DiffractionEfficiency2", 0.0);
            }
            
            set
            {
                SetValue("DiffractionEfficiency2", value);
            }
        }

        /// <summary>
        /// Returns the efficiency of the third diffraction order
        /// </summary>
        public double? DiffractionEfficiency3
        {
            get
            {
                if (!HasDiffractionEfficiency3)
                {
                    return null;
                }
            
                return GetValue("DiffractionEfficiency3", 0.0);
            }

            set
            {
                SetValue("DiffractionEfficiency3", value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has phases.
        /// </summary>
        /// <value><c>true</c> if this instance has phases; otherwise, <c>false</c>.</value>
        public bool HasPhases
        {
            get { return Storage.HasElement("Phases"); }
        }

        /// <summary>
        /// Returns the phases for this channel
        /// </summary>
        /// <value>
        /// The phases.
        /// </value>
        [System.Diagnostics.CodeAnalysis.MaybeNull]
        public double[][] Phases
        {
            get
            {
                if (!HasPhases)
                {
                    return null;
                }

                // The stored string is parsed on every read, so each call returns a new array.
                return PhasesConverter.ConvertPhasesStringToDoubleArray(GetValue("Phases", string.Empty));
            }

            set
            {
                // Assigning null leaves any existing Phases element in place instead of removing
                // it.
                if (value != null)
                {
                    // Only two-element pairs survive the conversion; other inner arrays are
                    // dropped from the stored string.
                    SetValue("Phases", PhasesConverter.ConvertPhasesArrayToString(value));
                }
            }
        }

        /// <summary>
        /// Creates a copy of this object.
        /// </summary>
        public override MetadataStore CloneCore()
        {
            ProcessingStructuredIlluminationChannelMetadata clone = new ProcessingStructuredIlluminationChannelMetadata();
            this.AddClonedItems(clone);
            return clone;
        }

        /// <summary>
        /// Adds the cloned items from this store to the specified new store.
        /// </summary>
        /// <param name="store">The new store.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            // Base items are copied first; the typed properties below are then written over them
            // onto the clone.
            base.AddClonedItems(store);
            ProcessingStructuredIlluminationChannelMetadata pim = store as ProcessingStructuredIlluminationChannelMetadata;
            if (pim != null)
            {
                // Id is not held in Storage, so it has to be copied explicitly or the clone would
                // have no id.
                pim.Id = this.Id;
                pim.ExcitationWavelength = this.ExcitationWavelength;
                pim.GratingPeriod = this.GratingPeriod;
                pim.GratingPixels = this.GratingPixels;
                pim.DiffractionEfficiency1 = this.DiffractionEfficiency1;
                pim.DiffractionEfficiency2 = this.DiffractionEfficiency2;
                pim.DiffractionEfficiency3 = this.DiffractionEfficiency3;
                // Phases round-trip through the string form, so the clone receives freshly parsed
                // arrays.
                pim.Phases = this.Phases;
            }
        }

        /// <summary>
        /// Will load the values of this object from the specified xml storage.
        /// </summary>
        /// <param name="st">The parent xml storage element.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // A missing Id attribute loads as an empty string rather than null.
            this.id = st.GetAttributeValue("Id", string.Empty);
        }

        /// <summary>
        /// Will save the values of this object to the specified xml storage.
        /// </summary>
        /// <param name="st">The parent xml storage element.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // The id is written as an attribute after the base save, beside the stored elements.
            st.SetAttributeValue("Id", this.Id);
        }
    }
}
