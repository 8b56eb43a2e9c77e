using System.Windows;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Defines the values of the Additional Adjustments for the acquisition of SIM (Structured Illumination Microscopy) images.
    /// </summary>
    public class ProcessingSimSrMetadata : MetadataStore
    {
        /// <summary>
        /// The XML schema path of this store.
        /// </summary>
        private static string[] schemaPath = new string[] { "SimSrProcessing" };

        /// <summary>
        /// Returns if a <see cref="IlluminationWavelength">illumination wavelength</see> value is available for this image.
        /// </summary>
        public bool HasIlluminationWavelength
        {
            get
            {
                // An element holding NaN counts as unavailable, because the setter stores NaN
                // rather than removing the element.
                return HasValue("IlluminationWavelength") && !double.IsNaN(IlluminationWavelength);
            }
        }

        /// <summary>
        /// Returns the illumination wavelength for this image.
        /// </summary>
        public double IlluminationWavelength
        {
            get
            {
                return GetValue("IlluminationWavelength", double.NaN);
            }

            set
            {
                // NaN is written as a value, not removed; HasIlluminationWavelength then reports
                // false while the element remains.
                SetValue("IlluminationWavelength", value);
            }
        }

        /// <summary>
        /// Returns if a <see cref="GratingPeriod">grating period</see> value is available for this image.
        /// </summary>
        public bool HasGratingPeriod
        {
            get
            {
                // Both presence and a non-NaN value are required, matching the other Has
                // properties in this store.
                return HasValue("GratingPeriod") && !double.IsNaN(GratingPeriod);
            }
        }

        /// <summary>
        /// Returns the measured grating period for this image.
        /// </summary>
        public double GratingPeriod
        {
            get
            {
                return GetValue("GratingPeriod", double.NaN);
            }

            set
            {
                // Storing NaN leaves the element in place but makes HasGratingPeriod false.
                SetValue("GratingPeriod", value);
            }
        }

        /// <summary>
        /// Returns if a <see cref="PhysicalGratingPeriod">physical grating period</see> value is available for this image.
        /// </summary>
        public bool HasPhysicalGratingPeriod
        {
            get
            {
                return HasValue("PhysicalGratingPeriod") && !double.IsNaN(PhysicalGratingPeriod);
            }
        }

        /// <summary>
        /// Returns the measured physical grating period for this image.
        /// </summary>
        public double PhysicalGratingPeriod
        {
            get
            {
                return GetValue("PhysicalGratingPeriod", double.NaN);
            }

            set
            {
                SetValue("PhysicalGratingPeriod", value);
            }
        }

        /// <summary>
        /// Returns if a <see cref="DiffractionEfficiency1">diffraction efficiency 1</see> value is available for this image.
        /// </summary>
        public bool HasDiffractionEfficiency1
        {
            get
            {
                // The same presence-plus-non-NaN rule applies to each of the three diffraction
                // efficiencies.
                return HasValue("DiffractionEfficiency1") && !double.IsNaN(DiffractionEfficiency1);
            }
        }

        /// <summary>
        /// Returns the calibrated diffraction efficiency 1 for this image.
        /// </summary>
        public double DiffractionEfficiency1
        {
            get
            {
                return GetValue("DiffractionEfficiency1", double.NaN);
            }

            set
            {
                SetValue("DiffractionEfficiency1", value);
            }
        }

        /// <summary>
        /// Returns if a <see cref="DiffractionEfficiency2">diffraction efficiency 2</see> value is available for this image.
        /// </summary>
        public bool HasDiffractionEfficiency2
        {
            get
            {
                return HasValue("DiffractionEfficiency2") && !double.IsNaN(DiffractionEfficiency2);
            }
        }

        /// <summary>
        /// Returns the calibrated diffraction efficiency 2 for this image.
        /// </summary>
        public double DiffractionEfficiency2
        {
            get
            {
                return GetValue("DiffractionEfficiency2", double.NaN);
            }

            set
            {
                SetValue("DiffractionEfficiency2", value);
            }
        }

        /// <summary>
        /// Returns if a <see cref="DiffractionEfficiency3">diffraction efficiency 3</see> value is available for this image.
        /// </summary>
        public bool HasDiffractionEfficiency3
        {
            get
            {
                return HasValue("DiffractionEfficiency3") && !double.IsNaN(DiffractionEfficiency3);
            }
        }

        /// <summary>
        /// Returns the calibrated diffraction efficiency 3 for this image.
        /// </summary>
        public double DiffractionEfficiency3
        {
            get
            {
                return GetValue("DiffractionEfficiency3", double.NaN);
            }

            set
            {
                SetValue("DiffractionEfficiency3", value);
            }
        }

        /// <summary>
        /// Creates an explicit copy of this store and returns it.
        /// </summary>
        /// <returns>The explicit copy.</returns>
        public new ProcessingSimSrMetadata Clone()
        {
            ProcessingSimSrMetadata clone = new ProcessingSimSrMetadata();
            AddClonedItems(clone);
            return clone;
        }

        /// <summary>
        /// Saves the content of this metadata store to the XML storage it belongs to.
        /// </summary>
        /// <param name="st">The XML storage to save the content of this store to.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // Same order as the other stores: base content first, then this store's elements
            // merged in.
            st.MergeXmlContent(Storage);
        }

        /// <summary>
        /// Returns the XML schema path of this store.
        /// </summary>
        /// <returns>The XML schema path of this store.</returns>
        protected override string[] GetSchemaPath()
        {
            return schemaPath;
        }
    }
}
