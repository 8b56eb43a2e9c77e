using System;

using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>Represents storage for metadata for a channel detector.</summary>
    public class ChannelDetectorSettingsMetadata : MetadataStore
    {
        private const string XmlNodeNameProcessing = "Processing";
        private const string XmlNodeNamePhotonConversion = "PhotonConversionFactorSettings";

        private const string keyBinningString = "Binning";
        private const string keyBias = "Bias";
        private const string keyGain = "Gain";
        private const string keyDigitalGain = "DigitalGain";
        private const string keyDetectorMode = "DetectorMode";
        private const string keyOffset = "Offset";
        private const string keyEMGain = "EMGain";
        private const string keyHasFocusRoi = "HasFocusRoi";
        private const string keyVoltage = "Voltage";
        private const string keyPhotonConversionFactor = "PhotonConversionFactor";
        private const string keyReadOutRate = "ReadOutRate";
        private const string keyPixelMaximum = "PixelMaximum";
        private const string keyCameraProcessingMode = "CameraProcessingMode";
        private const string keyPixelAccuracy = "PixelAccuracy";
        private const string keyPixelScaleFactor = "PixelScaleFactor";
        private const string keyIsHdrEnabled = "IsHdrEnabled";

        /// <summary>Reference to instrument detector (optional)</summary>
        private ObjectReference detectorRef;
        private ProcessingProcessingOperationMetaDataCollection processingOperations;
        private PhotonConversionFactorMetadata photonConversionFactorSettings;

        /// <summary>Reference to instrument detector (optional)</summary>
        public ObjectReference DetectorRef
        {
            get
            {
                // The getter creates an empty reference on first read, so DetectorRef itself is
                // never null. Use HasDetectorRef to test for a real link, because a created
                // reference with no Id does not count.
                if (detectorRef == null)
                    detectorRef = new ObjectReference();

                return detectorRef;
            }

            set { detectorRef = value; }
        }

        public ProcessingProcessingOperationMetaDataCollection ProcessingOperations
        {
            get
            {
                if (processingOperations == null)
                    processingOperations = new ProcessingProcessingOperationMetaDataCollection();

                return processingOperations;
            }

            set { processingOperations = value; }
        }

        /// <summary>Returns true if this instance has detector ref.</summary>
        public bool HasDetectorRef
        {
            // Reads the field, not the property, so the check never creates a reference itself. A
            // reference with a null or empty Id counts as no reference.
            get { return detectorRef != null && !String.IsNullOrEmpty(detectorRef.Id); }
        }

        /// <summary>ExperimentGetDetectorBinning2 Format is a string -StrVal or "NmM" -> Description strings or N x M (type)" </summary>
        public string BinningString
        {
            get { return GetValue(keyBinningString, string.Empty); }
            set { SetValue(keyBinningString, value); }
        }

        /// <summary>Bias value of Camera"</summary>
        public int Bias
        {
            get { return GetValue(keyBias, 0); }
            set { SetValue(keyBias, value); }
        }

        /// <summary>Gain value of detector.  Can NaN/0 if not supported by camera.</summary>
        public double Gain
        {
            // NaN is the fallback when no gain is stored. Test with double.IsNaN, because NaN
            // never compares equal to anything, itself included.
            get { return GetValue(keyGain, double.NaN); }
            set { SetValue(keyGain, value); }
        }

        /// <summary>Digital Gain value of Camera.   Can NaN/0 if not supported by camera.</summary>
        public double DigitalGain
        {
            get { return GetValue(keyDigitalGain, double.NaN); }
            set { SetValue(keyDigitalGain, value); }
        }

        /// <summary>Determines whether DetectorMode property is valid.</summary>
        /// <returns>True if DetectorMode is valid, false otherwise.</returns>
        public bool HasDetectorMode
        {
            get { return HasValue(keyDetectorMode); }
        }

        /// <summary>The currently used DetectorMode -HW Accumulation mode of TriScan, GaFa is DetectorMode = "Integral"</summary>
        public string DetectorMode
        {
            // "Invalid" is only the fallback for a missing entry. HasDetectorMode tells a stored
            // value apart from none.
            get { return GetValue(keyDetectorMode, "Invalid"); }
            set { SetValue(keyDetectorMode, value); }
        }

        /// <summary>Channel offset (mainly for GaFAs)</summary>
        public double Offset
        {
            get { return GetValue(keyOffset, double.NaN); }
            set { SetValue(keyOffset, value); }
        }

        /// <summary>Get/set EM gain.  Sets value to NaN if not supported by camera.</summary>
        public double EMGain
        {
            get { return GetValue(keyEMGain, double.NaN); }
            set { SetValue(keyEMGain, value); }
        }

        /// <summary>Get/set if focus roi is present.  Default to true.</summary>
        public bool HasFocusRoi
        {
            // Unlike the other flags this one falls back to true, so a missing entry reads as a
            // focus ROI being present.
            get { return GetValue(keyHasFocusRoi, true); }
            set { SetValue(keyHasFocusRoi, value); }
        }

        /// <summary>Get/set const PhotoMultiplier/OptoMultiplier voltage for this channel. </summary>
        /// <value>The voltage.</value>
        public double Voltage
        {
            get { return GetValue(keyVoltage, double.NaN); }
            set { SetValue(keyVoltage, value); }
        }

        /// <summary>Get/set conversion factor for photon calculation for this channel when the camera is used in a non EMCCD mode but in photon mode. </summary>
        /// <value>The photon conversion factor.</value>
        public double PhotonConversionFactor
        {
            get { return GetValue(keyPhotonConversionFactor, double.NaN); }
            set { SetValue(keyPhotonConversionFactor, value); }
        }

        /// <summary>Get/set the ReadOutRate for this camera instance</summary>
        public double ReadOutRate
        {
            get { return GetValue(keyReadOutRate, double.NaN); }
            set { SetValue(keyReadOutRate, value); }
        }

        /// <summary>Get/set the maximum value for a pixel for this detector instance</summary>
        public double PixelMaximum
        {
            get { return GetValue(keyPixelMaximum, double.NaN); }
            set { SetValue(keyPixelMaximum, value); }
        }

        /// <summary>Determines whether CameraProcessingMode property is valid.</summary>
        /// <returns>True if CameraProcessingMode is valid, false otherwise.</returns>
        public bool HasCameraProcessingMode
        {
            get { return HasValue(keyCameraProcessingMode); }
        }

        /// <summary> The camera processing mode. Data came from ProcessingMode, ZenBlue 1.1 TriScan.    </summary>
        public string CameraProcessingMode
        {
            // "None" is only the fallback. Use HasCameraProcessingMode to tell whether a mode was
            // stored at all.
            get { return GetValue(keyCameraProcessingMode, "None"); }
            set { SetValue(keyCameraProcessingMode, value); }
        }

        /// <summary>
        /// Allows detection of whether pixelAccuracy is present.
        /// </summary>
        public bool HasPixelAccuracy
        {
            get { return HasValue(keyPixelAccuracy); }
        }

        /// <summary> Pixel accuracy - number in bit .  Data came from PixelAccuracy, requested as sdouble, ZenBlue 1.1 TriScan.    </summary>
        public double PixelAccuracy
        {
            // 0 is both the fallback and a possible stored value. HasPixelAccuracy separates a
            // stored 0 from no value.
            get { return GetValue(keyPixelAccuracy, 0d); }
            set { SetValue(keyPixelAccuracy, value); }
        }

        /// <summary>
        /// Allows detection of whether pixelScaleFactor is present.
        /// </summary>
        public bool HasPixelScaleFactor
        {
            get { return HasValue(keyPixelScaleFactor); }
        }

        /// <summary>Gets the conversion factor to adjust pixel values.</summary>
        public double PixelScaleFactor
        {
            // As with PixelAccuracy, only HasPixelScaleFactor tells a stored 0 from a missing
            // factor.
            get { return GetValue(keyPixelScaleFactor, 0d); }
            set { SetValue(keyPixelScaleFactor, value); }
        }

        /// <summary> Indicates if HDR is being used. </summary>
        public bool IsHdrEnabled
        {
            get { return GetValue(keyIsHdrEnabled, false); }
            set { SetValue(keyIsHdrEnabled, value); }
        }

        public PhotonConversionFactorMetadata PhotonConversionSettings
        {
            // Reading this property creates the settings object. After that
            // HasPhotonConversionFactorSettings is true, so the node gets saved even if it stays
            // empty. Check HasPhotonConversionFactorSettings first when only reading.
            get { return photonConversionFactorSettings ??= new(); }
            set { photonConversionFactorSettings = value; }
        }

        /// <summary>
        /// Determines whether the settings contain photon conversion factor settings.
        /// </summary>
        /// <returns>True if this instance has photon conversion factor settings, false otherwise.</returns>
        public bool HasPhotonConversionFactorSettings
        {
            // Tests the field so that the check itself does not trigger the lazy creation.
            get { return photonConversionFactorSettings is not null; }
        }

        /// <summary>Gets the referenced detector (if available).</summary>
        /// <param name="instrumentMetadata">the instrument meta data. </param>
        /// <returns>The corresponding instrument detector, NULL if no instrument defined or referenced detector not available. </returns>
        public InstrumentDetectorMetadata GetDetector(InstrumentMetadata instrumentMetadata)
        {
            // Returns null when there is no usable reference, no instrument, or an instrument
            // without detectors. Find is only reached when all three checks pass.
            if (HasDetectorRef && instrumentMetadata != null && instrumentMetadata.HasDetectors)
                return instrumentMetadata.Detectors.Find(detectorRef.Id);

            return null;
        }

        /// <summary>Creates a deep copy of this instance.</summary>
        /// <returns>The deep copy of this instance.</returns>
        public ChannelDetectorSettingsMetadata Clone()
        {
            var clone = new ChannelDetectorSettingsMetadata();
            AddClonedItems(clone);
            return clone;
        }

        /// <summary>Adds cloned items into the specified cloned store.</summary>
        /// <remarks>This method overrides its base implementation in order to clone the detector reference.</remarks>
        /// <param name="store">The cloned store.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            // The base copies the keyed values. The reference, processing operations and photon
            // settings live in fields outside those values, so they are copied separately below.
            base.AddClonedItems(store);

            if (store is ChannelDetectorSettingsMetadata clonedDetTypeMetadata)
            {
                // add detector ref if there is any
                if (detectorRef is not null)
                {
                    // The clone gets its own copy of the reference rather than this instance's
                    // object.
                    clonedDetTypeMetadata.detectorRef = detectorRef.Clone();
                }

                if (processingOperations is not null)
                {
                    clonedDetTypeMetadata.processingOperations = (ProcessingProcessingOperationMetaDataCollection)processingOperations.Clone();
                }

                if (photonConversionFactorSettings is not null)
                {
                    clonedDetTypeMetadata.photonConversionFactorSettings = photonConversionFactorSettings.Clone();
                }
            }
        }

        /// <summary>Loads the single element.</summary>
        /// <param name="st1">The store.</param>
        /// <returns>TRUE if the element is known, FALSE otherwise.</returns>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            // Elements the base recognises are handled there first. Only the rest reach the
            // switch.
            if (base.LoadSingleElement(st1))
                return true;
            switch (st1.Name)
            {
                // reference to instrument detector (which holds the detector config [pmt, cam, ...] and contains
                // the actual detector configuration.
                case "Detector":
                    // Going through the property creates the target object when needed before data
                    // is loaded into it.
                    st1.LoadElementData(DetectorRef);
                    break;

                case XmlNodeNameProcessing:
                    st1.LoadElementData(ProcessingOperations);
                    break;
                    
                case XmlNodeNamePhotonConversion:
                    st1.LoadElementData(PhotonConversionSettings);
                    break;

                default:
                    // Returning false tells the caller that this element was not recognised here.
                    return false;
            }

            return true;
        }

        /// <summary>Saves the element to the specified store.</summary>
        /// <param name="st">The store.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            st.SaveElementDataOrRemoveElement("Detector", detectorRef);
            st.SaveElementDataOrRemoveElement(XmlNodeNameProcessing, processingOperations);
            // Passes the presence flag so the node is written only when photon settings exist.
            st.SaveElementDataOrRemoveElement(XmlNodeNamePhotonConversion, photonConversionFactorSettings, HasPhotonConversionFactorSettings);
        }

        /// <summary>Create an array of schema paths. The array is given as xxx.ResolveXmlSchemaPath(out path)". Returns NULL if the path is not valid. </summary>
        protected override string[] GetSchemaPath()
        {
            return new string[] { "ChannelDetectorSettings" };
        }
    }
}
