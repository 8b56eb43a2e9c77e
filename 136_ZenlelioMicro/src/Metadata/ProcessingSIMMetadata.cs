using System.Windows;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Defines the values of the Additional Adjustments for the acquisition of SIM (Structured Illumination Microscopy) images.
    /// </summary>
    public class ProcessingSIMMetadata : MetadataStore
    {
        /// <summary>
        /// The grating period <see cref="GratingPeriod">property</see> default value: indicating no measured value.
        /// </summary>
        private const double DefaultGratingPeriod = double.NaN;

        /// <summary>
        /// The AUROX mean value <see cref="AuroxMeanValue">property</see> default value: indicating no measured value.
        /// </summary>
        private const double DefaultAuroxMeanValue = double.NaN;

        /// <summary>
        /// The AUROX center pixel <see cref="AuroxCenterValue">property</see> default value: indicating no measured value.
        /// </summary>
        private const int DefaultAuroxCenterValue = -1;

        /// <summary>
        /// The processing mode <see cref="ProcessingMode">property</see> default value
        /// </summary>
        private const ApoTomeCameraMode DefaultProcessingMode = ApoTomeCameraMode.None;

        /// <summary>
        /// The XML schema path of this store.
        /// </summary>
        private static string[] schemaPath = new string[] { "SIMProcessing" };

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
        /// Returns the measured grating period for this image.
        /// </summary>
        public double GratingPeriod
        {
            get
            {
                // A missing element reads as NaN, so NaN means "not measured" for both reading and
                // writing.
                return GetValue("GratingPeriod", DefaultGratingPeriod);
            }

            set
            {
                // NaN removes the element instead of storing it, which keeps HasGratingPeriod
                // false for unmeasured values.
                if (double.IsNaN(value))
                {
                    Storage.RemoveElement("GratingPeriod");
                    return;
                }

                SetValue("GratingPeriod", value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has an AUROX mean value.
        /// </summary>
        public bool HasAuroxMeanValue
        {
            get
            {
                return Storage.HasElement("AuroxMeanValue");
            }
        }

        /// <summary>
        /// Returns the measured mean value of the AUROX image if available, otherwise <c>null</c>.
        /// </summary>
        public double? AuroxMeanValue
        {
            get
            {
                // The presence check comes first because the stored default is never returned; an
                // absent element yields null, not NaN.
                if (!HasAuroxMeanValue)
                {
                    return null;
                }

                return GetValue("AuroxMeanValue", DefaultAuroxMeanValue);
            }

            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("AuroxMeanValue");
                    return;
                }

                SetValue("AuroxMeanValue", value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a center value of the AUROX original image.
        /// </summary>
        public bool HasAuroxCenterValue
        {
            get
            {
                return Storage.HasElement("AuroxCenterValue");
            }
        }

        /// <summary>
        /// Returns the measured center pixel of the original AUROX image if available, otherwise <c>null</c>.
        /// </summary>
        public int? AuroxCenterValue
        {
            get
            {
                if (!HasAuroxCenterValue)
                {
                    return null;
                }

                // The -1 default is only reached if the element exists but cannot be read as an
                // integer.
                return GetValue("AuroxCenterValue", DefaultAuroxCenterValue);
            }

            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("AuroxCenterValue");
                    return;
                }
                
                SetValue("AuroxCenterValue", value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has the AUROX cut rectangle parameter.
        /// </summary>
        public bool HasAuroxCutRectangle
        {
            get
            {
                // All four elements must exist; a partly written rectangle reads as Empty.
                return Storage.HasElement("AuroxCutX") &&
                    Storage.HasElement("AuroxCutY") &&
                    Storage.HasElement("AuroxCutWidth") &&
                    Storage.HasElement("AuroxCutHeight");
            }
        }

        /// <summary>
        /// Returns the measured cut rectangle of the AUROX image used for the 
        /// calculation of the <see cref="AuroxMeanValue">mean AUROX values</see> if available, otherwise <c>Empty</c>.
        /// </summary>
        /// <remarks>
        /// Pixel wise coordinates.
        /// </remarks>
        public Int32Rect AuroxCutRectangle
        {
            get
            {
                if (HasAuroxCutRectangle)
                {
                    // Coordinates are read only after the presence check, so the zero defaults
                    // apply just to unreadable values.
                    return new Int32Rect(
                        GetValue("AuroxCutX", 0),
                        GetValue("AuroxCutY", 0),
                        GetValue("AuroxCutWidth", 0),
                        GetValue("AuroxCutHeight", 0));
                }

                return Int32Rect.Empty;
            }

            set
            {
                // Assigning Int32Rect.Empty still writes four elements, so HasAuroxCutRectangle
                // becomes true after that assignment.
                SetValue("AuroxCutX", value.X);
                SetValue("AuroxCutY", value.Y);
                SetValue("AuroxCutWidth", value.Width);
                SetValue("AuroxCutHeight", value.Height);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a SIM processing mode.
        /// </summary>
        public bool HasProcessingMode
        {
            get
            {
                return Storage.HasElement("ProcessingMode");
            }
        }

        /// <summary>
        /// The processing mode within this mode 
        /// </summary>
        public ApoTomeCameraMode? ProcessingMode
        {
            get
            {
                if (!HasProcessingMode)
                {
                    return null;
                }

                // The stored value is converted back to the enum; None is used only when
                // conversion fails.
                return Storage.GetConvertedElementValue("ProcessingMode", DefaultProcessingMode);
            }

            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("ProcessingMode");
                    return;
                }

                SetValue("ProcessingMode", value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a maximum Disparity value.
        /// </summary>
        public bool HasMaximumDisparity
        {
            get
            {
                return Storage.HasElement("MaximumDisparity");
            }
        }

        /// <summary>
        /// Returns the measured  Maximum Disparityfor this image.
        /// </summary>
        public double? MaximumDisparity
        {
            get
            {
                if (!HasMaximumDisparity)
                {
                    return null;
                }

                // Null means the element is absent; NaN is returned only for an element that is
                // present but unreadable.
                return GetValue("MaximumDisparity", double.NaN);
            }

            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("MaximumDisparity");
                    return;
                }

                SetValue("MaximumDisparity", value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a maximum channel Disparity value.
        /// </summary>
        public bool HasChannelMaximumDisparity
        {
            get
            {
                return Storage.HasElement("ChannelMaximumDisparity");
            }
        }

        /// <summary>
        /// Returns the measured maximum Disparityfor this image.
        /// </summary>
        public double? ChannelMaximumDisparity
        {
            get
            {
                if (!HasChannelMaximumDisparity)
                {
                    return null;
                }

                return GetValue("ChannelMaximumDisparity", double.NaN);
            }

            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("ChannelMaximumDisparity");
                    return;
                }

                SetValue("ChannelMaximumDisparity", value);
            }
        }

        /// <summary>
        /// True only while a RegistrationQuality element exists; assigning null removes it.
        /// </summary>
        public bool HasRegistrationQuality
        {
            get
            {
                return Storage.HasElement("RegistrationQuality");
            }
        }

        /// <summary>
        /// Null when absent; assigning null deletes the element rather than storing an empty value.
        /// </summary>
        public double? RegistrationQuality
        {
            get
            {
                if (!HasRegistrationQuality)
                {
                    return null;
                }

                return GetValue("RegistrationQuality", double.NaN);
            }

            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("RegistrationQuality");
                    return;
                }

                SetValue("RegistrationQuality", value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a channel registration quality value.
        /// </summary>
        public bool HasChannelRegistrationQuality
        {
            get
            {
                return Storage.HasElement("ChannelRegistrationQuality");
            }
        }

        /// <summary>
        /// Returns the measured registration quality for this image.
        /// </summary>
        public double? ChannelRegistrationQuality
        {
            get
            {
                if (!HasChannelRegistrationQuality)
                {
                    return null;
                }

                return GetValue("ChannelRegistrationQuality", double.NaN);
            }

            set
            {
                if (!value.HasValue)
                {
                    Storage.RemoveElement("ChannelRegistrationQuality");
                    return;
                }

                SetValue("ChannelRegistrationQuality", value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a calibration bounds value
        /// </summary>
        public bool HasCalibrationBounds
        {
            get
            {
                return Storage.HasElement("CalibrationBounds");
            }
        }

        /// <summary>
        /// Returns the calibration bounds value  or null if not available.
        /// </summary>
        public SubsetBounds CalibrationBounds
        {
            get
            {
                // Returns null rather than an empty object when no element exists, so callers must
                // check for null.
                return HasCalibrationBounds ? GetObject<SubsetBounds>("CalibrationBounds") : null;
            }
            set
            {
                if (value == null)
                {
                    Storage.RemoveElement("CalibrationBounds");
                    return;
                }

                SaveObject("CalibrationBounds", value);
            }
        }

        /// <summary>
        /// Initializes metadata from acquisition data
        /// </summary>
        /// <param name="imageDocument">The image document from which to read the data.</param>
        public void InitializeFromAcquisitionData(ImageDocument imageDocument)
        {
            var accessor = new SIMAcquisitionMetadataAccessor(imageDocument.Metadata);

            // Only a value present in the acquisition metadata is copied; an existing processing
            // value is otherwise left unchanged.
            if (accessor.HasGratingPeriod)
            {
                // Note: We have no implicit information based on instrument mode or anything similar...
                this.GratingPeriod = accessor.GratingPeriod;
            }
        }

        /// <summary>
        /// Creates an explicit copy of this store and returns it.
        /// </summary>
        /// <returns>The explicit copy.</returns>
        public new ProcessingSIMMetadata Clone()
        {
            ProcessingSIMMetadata clone = new ProcessingSIMMetadata();
            // AddClonedItems copies the stored items, so the clone does not share Storage with
            // this store.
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
            // The element contents are merged into the target storage after the base save has
            // written its part.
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
