#pragma warning disable 1591
using System.Collections.Generic;


namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Gives access to SIM Acquisition specific parameters via the Property names from the XML file.
    /// </summary>
    public class SIMAcquisitionMetadataAccessor
    {
        private ImageMetadataStore metadata;
        /// <summary>
        /// Filled on first read of PhaseAngles and never refreshed afterwards. Later changes to the
        /// H dimension are not seen.
        /// </summary>
        private List<double> phaseAngles;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SIMAcquisitionMetadataAccessor(ImageMetadataStore metadata)
        {
            this.metadata = metadata;
        }

        /// <summary>
        /// True if the store has any of the known SIM metadata.
        /// </summary>
        public bool HasSIMData
        {
            // Every Has* call below rebuilds its accessor or searches the appliances again, so
            // this property does that up to nine times.
            get { return HasGratingPeriod || HasPhaseAngles || HasCameraMode || HasSABCEpsilon || HasSABCDecay || HasNormalizeMode || HasFilterName || HasFilterHarmonics || HasFilterSize; }
        }

        /// <summary>
        /// True if the values contain information about GratingPeriod.
        /// </summary>
        public bool HasGratingPeriod
        {
            get { return !double.IsNaN(GratingPeriod); }
        }

        /// <summary>
        /// Returns the GratingPeriod from the channel's settings.
        /// </summary>
        public double GratingPeriod
        {
            get
            {
                // Only the first channel is consulted for the SIM grating period.
                var firstChannel = GetChannelMetadataOfFirstChannel();
                if (firstChannel != null && firstChannel.HasSIMSettings)
                {
                    var simDataChannelAccessor = new SIMAcquisitionMetadataChannelAccessor(firstChannel);
                    return simDataChannelAccessor.GratingPeriod;
                }
                return double.NaN;
            }
        }

        /// <summary>
        /// True if the values contain information about Direction and PhaseAngles.
        /// </summary>
        public bool HasPhaseAngles
        {
            // Reading this fills the phase-angle cache.
            get { return PhaseAngles.Count > 0; }
        }

        /// <summary>
        /// The PhaseAngles of the acquisition.
        /// </summary>
        public List<double> PhaseAngles
        {
            get
            {
                if (null == phaseAngles)
                {
                    phaseAngles = GetPhaseAngles();
                }
                return phaseAngles;
            }
        }

        /// <summary>
        /// The string representation of PhaseAngles.
        /// </summary>
        public string PhaseAnglesString
        {
            get { return DoubleListToString(PhaseAngles); }
        }

        /// <summary>
        /// True if the values contain information about CameraMode.
        /// </summary>
        public bool HasCameraMode
        {
            get { return !string.IsNullOrEmpty(CameraMode); }
        }

        /// <summary>
        /// The Camera mode of the SIM acquisition.
        /// </summary>
        public string CameraMode
        {
            get
            {
                var firstChannel = GetChannelMetadataOfFirstChannel();
                // Empty means either no SIM settings on the first channel or a channel that is not
                // a SIM acquisition.
                if (firstChannel != null && firstChannel.HasSIMSettings)
                {
                    var simDataChannelAccessor = new SIMAcquisitionMetadataChannelAccessor(firstChannel);
                    return simDataChannelAccessor.CameraMode;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// True if the values contain information about SABCEpsilon.
        /// </summary>
        public bool HasSABCEpsilon
        {
            get { return !double.IsNaN(SABCEpsilon); }
        }

        /// <summary>
        /// Returns the SABCEpsilon from the appliance's settings.
        /// </summary>
        public double SABCEpsilon
        {
            get
            {
                var simProcessingSettings = GetAppliancesSIMParameters();
                // A missing appliance gives NaN, the same as an unset value.
                return simProcessingSettings?.SABCEpsilon ?? double.NaN;
            }
        }

        /// <summary>
        /// True if the values contain information about SABCDecay.
        /// </summary>
        public bool HasSABCDecay
        {
            get { return !double.IsNaN(SABCDecay); }
        }

        /// <summary>
        /// Returns the SABCDecay from the appliance's settings.
        /// </summary>
        public double SABCDecay
        {
            get
            {
                var simProcessingSettings = GetAppliancesSIMParameters();
                return simProcessingSettings?.SABCDecay ?? double.NaN;
            }
        }

        /// <summary>
        /// True if the values contain information about NormalizeMode.
        /// </summary>
        public bool HasNormalizeMode
        {
            get { return !string.IsNullOrEmpty(NormalizeMode); }
        }

        /// <summary>
        /// Returns the NormalizeMode from the appliance's settings.
        /// </summary>
        public string NormalizeMode
        {
            get
            {
                var simProcessingSettings = GetAppliancesSIMParameters();
                return simProcessingSettings != null ? simProcessingSettings.NormalizeMode : string.Empty;
            }
        }

        /// <summary>
        /// True if the values contain information about FilterName.
        /// </summary>
        public bool HasFilterName
        {
            get { return !string.IsNullOrEmpty(FilterName); }
        }

        /// <summary>
        /// Returns the FilterName from the appliance's settings.
        /// </summary>
        public string FilterName
        {
            get
            {
                var simProcessingSettings = GetAppliancesSIMParameters();
                return simProcessingSettings != null ? simProcessingSettings.FilterName : string.Empty;
            }
        }

        /// <summary>
        /// True if the values contain information about FilterHarmonics.
        /// </summary>
        public bool HasFilterHarmonics
        {
            get { return !string.IsNullOrEmpty(FilterHarmonics); }
        }

        /// <summary>
        /// Returns the FilterHarmonics from the appliance's settings.
        /// </summary>
        public string FilterHarmonics
        {
            get
            {
                var simProcessingSettings = GetAppliancesSIMParameters();
                return simProcessingSettings != null ? simProcessingSettings.FilterHarmonics : string.Empty;
            }
        }

        /// <summary>
        /// True if the values contain information about FilterSize.
        /// </summary>
        public bool HasFilterSize
        {
            get { return !double.IsNaN(FilterSize); }
        }

        /// <summary>
        /// Returns the FilterSize from the appliance's settings.
        /// </summary>
        public double FilterSize
        {
            get
            {
                var simProcessingSettings = GetAppliancesSIMParameters();
                return simProcessingSettings?.FilterSize ?? double.NaN;
            }
        }

        private static string DoubleListToString(List<double> dblList)
        {
            var resStr = string.Empty;

            for (var i = 0; i < dblList.Count; i++)
            {
                if (i > 0)
                {
                    resStr += " ";
                }
                // double.ToString uses the current culture, so the decimal separator depends on
                // the machine.
                resStr += dblList[i].ToString();
            }

            return resStr;
        }

        private List<double> GetPhaseAngles()
        {
            var dblList = new List<double>();

            if (metadata.Information.HasImage && metadata.Information.Image.HasDimensions && metadata.Information.Image.Dimensions.HasH)
            {
                var PhaseDir = metadata.Information.Image.Dimensions.H;

                if (PhaseDir.HasValidData)
                {
                    // SizeH gives the count unless the H positions carry an explicit list, whose
                    // length then wins.
                    var numbItems = metadata.Information.Image.SizeH;
                    if (PhaseDir.Positions.HasList)
                    {
                        numbItems = PhaseDir.Positions.List.NumberOfValues;
                    }

                    for (int i = 0; i < numbItems; i++)
                    {
                        dblList.Add(PhaseDir.GetPhase(i));
                    }
                }
            }

            return dblList;
        }

        private DimensionChannelMetadata GetChannelMetadataOfFirstChannel()
        {
            if (metadata.Information.HasImage && metadata.Information.Image.HasDimensions && metadata.Information.Image.Dimensions.HasChannels)
            {
                // Only index 0 is used. The other channels are ignored.
                return metadata.Information.Image.Dimensions.Channels[0];
            }

            return null;
        }

        /// <summary>
        /// Returns the SIM parameters from the appliances.
        /// </summary>
        /// <returns>SIM parameters</returns>
        private SIMProcessingSettingsMetadata GetAppliancesSIMParameters()
        {
            // see if SIM data are hidden in an appliance...
            if (metadata.HasAppliances)
            {
                // Same id as Appliance.SIMId. Find compares ids exactly, so "SIM:2" and other
                // instances are not consulted.
                var simAppliance = metadata.Appliances.Find("SIM:1");
                if (simAppliance?.HasData == true && simAppliance.Data.HasSIMData && simAppliance.Data.SIMData.HasProcessingSettings)
                {
                    return simAppliance.Data.SIMData.ProcessingSettings;
                }
            }

            return null;
        }
    }
}
#pragma warning restore 1591
