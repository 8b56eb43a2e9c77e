/*
 * Exposes the PSF-relevant optical parameters of one channel by reading and writing straight
 * through to a wrapped DimensionChannelMetadata, with NaN standing for a missing number. The Has
 * properties do nothing more than test the matching value for NaN. The AllowBestGuess methods
 * build on one another: the fluorescence guess feeds the Illumination mode and the detection
 * wavelength, and the instrument guess decides whether the laser-scanning fallbacks are tried. The
 * excitation guess taken from the light sources then anchors the laser-scanning detection guess.
 * When a whole chain of sources is empty, the method returns NaN or null.
 */
#pragma warning disable 1591
using System;
using System.Linq;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Gives access to PSF Acquisition specific channel parameters.
    /// </summary>
    public class PSFAcquisitionMetadataChannelAccessor
    {
        /// <summary>
        /// Every setter writes into this wrapped channel; the accessor keeps no values of its own.
        /// </summary>
        private DimensionChannelMetadata channelMetadata;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PSFAcquisitionMetadataChannelAccessor(DimensionChannelMetadata channelMetadata)
        {
            this.channelMetadata = channelMetadata;
        }

        /// <summary>
        /// Attached DimensionChannel
        /// </summary>
        public DimensionChannelMetadata DimensionChannel
        {
            get { return channelMetadata; }
        }

        public bool HasNACondenser
        {
            get { return !double.IsNaN(channelMetadata.NACondenser); }
        }

        public double NACondenser
        {
            get { return channelMetadata.NACondenser; }
            set { channelMetadata.NACondenser = value; }
        }

        public bool HasIlluminationWavelength
        {
            // Illumination and detection wavelengths are read and written through
            // SinglePeakOrMeanRangeValue of the wavelength object, not through a plain double on
            // the channel.
            get { return !double.IsNaN(channelMetadata.IlluminationWavelength.SinglePeakOrMeanRangeValue); }
        }

        public double IlluminationWavelength
        {
            get { return channelMetadata.IlluminationWavelength.SinglePeakOrMeanRangeValue; }
            set { channelMetadata.IlluminationWavelength.SinglePeakOrMeanRangeValue = value; }
        }

        public bool HasDetectionWavelength
        {
            get { return !double.IsNaN(channelMetadata.DetectionWavelength.SinglePeakOrMeanRangeValue); }
        }

        public double DetectionWavelength
        {
            get { return channelMetadata.DetectionWavelength.SinglePeakOrMeanRangeValue; }
            set { channelMetadata.DetectionWavelength.SinglePeakOrMeanRangeValue = value; }
        }

        public double ExcitationWavelength
        {
            get { return channelMetadata.ExcitationWavelength; }
            set { channelMetadata.ExcitationWavelength = value; }
        }

        public bool HasExcitationWavelength
        {
            get { return !double.IsNaN(channelMetadata.ExcitationWavelength); }
        }

        public double EmissionWavelength
        {
            get { return channelMetadata.EmissionWavelength; }
            set { channelMetadata.EmissionWavelength = value; }
        }

        public bool HasEmissionWavelength
        {
            get { return !double.IsNaN(channelMetadata.EmissionWavelength); }
        }

        public bool HasPinholeSize
        {
            get { return !double.IsNaN(channelMetadata.PinholeSize); }
        }

        public double PinholeSize
        {
            get { return channelMetadata.PinholeSize; }
            set { channelMetadata.PinholeSize = value; }
        }

        public bool HasPinholeSizeAiry
        {
            get { return !double.IsNaN(channelMetadata.PinholeSizeAiry); }
        }

        public double PinholeSizeAiry
        {
            get { return channelMetadata.PinholeSizeAiry; }
            set { channelMetadata.PinholeSizeAiry = value; }
        }

        /// <summary>
        /// True if the class can return a value based on the current contents.
        /// </summary>
        public bool HasIllumination
        {
            // Runs the full Illumination decision, so this is true exactly when that property
            // finds a mode.
            get { return Illumination != null; }
        }

        /// <summary>
        /// True if a valid LightSheet NA is available.
        /// </summary>
        public bool HasEffectiveLightsheetNA
        {
            get { return !double.IsNaN(GetEffectiveLightsheetNA()); }
        }

        /// <summary>
        /// Returns the Illumination mode.
        /// </summary>
        public Illumination? Illumination
        {
            get
            {
                // The fluorescence guess is computed once and reused by every branch; true, false
                // and null (unknown) lead to different modes.
                var allowBestGuess = GetIsFluorescenceImageAllowBestGuess();
                if (channelMetadata.HasIlluminationType)
                {
                    // Example: IlluminationType Transmitted with ContrastMethod Fluorescence makes
                    // the guess true, so the channel is reported as EpiFluorescent, or MultiPhoton
                    // in multiphoton mode; Transmitted without a fluorescence contrast method
                    // makes the guess false and gives Transmitted.
                    switch (channelMetadata.IlluminationType)
                    {
                        case "Transmitted":
                            if (allowBestGuess.HasValue && allowBestGuess.Value)
                            {
                                if (channelMetadata.HasAcquisitionMode && channelMetadata.AcquisitionMode == DimensionChannelMetadata.AcquisitionModes.MultiPhotonMicroscopy)
                                {
                                    return Processing.Illumination.MultiPhoton;
                                }
                                else
                                {
                                    return Processing.Illumination.EpiFluorescent;
                                }
                            }
                            else
                            {
                                return Processing.Illumination.Transmitted;
                            }

                        case "Epifluorescence":
                            // For Epifluorescence, a false guess and an unknown guess both give
                            // Reflected; only a guess of true yields EpiFluorescent or
                            // MultiPhoton.
                            if (allowBestGuess.HasValue)
                            {
                                if (allowBestGuess.Value)
                                {
                                    if (channelMetadata.HasContrastMethod && (channelMetadata.ContrastMethod == "MultiPhotonFluorescence"))
                                    {
                                        return Processing.Illumination.MultiPhoton;
                                    }
                                    else
                                    {
                                        return Processing.Illumination.EpiFluorescent;
                                    }
                                }
                                else
                                {
                                    return Processing.Illumination.Reflected;
                                }
                            }
                            else
                            {
                                return Processing.Illumination.Reflected;
                            }

                        case "Oblique":
                        case "NonLinear":
                        case "Other":
                            return Processing.Illumination.Other;

                        // An unrecognised type string returns null at once and does not reach the
                        // guess-based fallback below.
                        default:
                            return null;
                    }
                }

                // Without any illumination type, the mode depends only on the guess: true gives
                // EpiFluorescent or MultiPhoton, and false or unknown gives null.
                if (allowBestGuess.HasValue && allowBestGuess.Value)
                {
                    if (channelMetadata.HasAcquisitionMode && channelMetadata.AcquisitionMode == DimensionChannelMetadata.AcquisitionModes.MultiPhotonMicroscopy)
                    {
                        return Processing.Illumination.MultiPhoton;
                    }
                    else
                    {
                        return Processing.Illumination.EpiFluorescent;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the SPIM Detection NA of a valid SPIM acquisition; <see cref="double.NaN"/> otherwise.
        /// </summary>
        public double GetSpimNaDetection()
        {
            // Uses the strict SPIM mode check rather than IsSPIMAcquisitionAllowBestGuess, so a
            // channel without an acquisition mode gets NaN here.
            if (IsSPIMAcquisition() && channelMetadata.HasSpimDetectionSettings && channelMetadata.SpimDetectionSettings.HasNADetection)
            {
                return channelMetadata.SpimDetectionSettings.NADetection;
            }
            return double.NaN;
        }

        /// <summary>
        /// Returns the Illumination Wavelength or: Excitation Wavelength or: LSM Excitation Wavelength.
        /// Never returns <see langword="null"/>.
        /// </summary>
        public double GetIlluminationWavelengthAllowBestGuess()
        {
            // first: use native Illudination Wavelength
            var illuminationWavelength = IlluminationWavelength;

            // Sources are tried in this order: illumination wavelength, excitation wavelength,
            // then the light-source guess for confocal instruments; NaN when all three are absent.
            if (!double.IsNaN(illuminationWavelength))
            {
                return illuminationWavelength;
            }

            // second: Excitation Wavelength
            illuminationWavelength = ExcitationWavelength;
            if (!double.IsNaN(illuminationWavelength))
            {
                return illuminationWavelength;
            }

            // third: Backup for LSM
            var instrument = GetInstrumentAllowBestGuess();
            // Confocal here also covers multiphoton mode and channels guessed from an Airy pinhole
            // size.
            if (instrument != null && instrument == Instrument.ConfocalMicroscope)
            {
                return GetLSMExcitationWavelengthAllowBestGuess();
            }

            return double.NaN;
        }

        /// <summary>
        /// Returns the Detection Wavelength or or: LSM Detection Wavelength.
        /// Never returns <see langword="null"/>.
        /// </summary>
        public double GetDetectionWavelengthAllowBestGuess()
        {
            double detectionWavelength;

            // SPIM channels prefer their emission wavelength and then their detection wavelength
            // before any fluorescence or instrument guess.
            if (IsSPIMAcquisition())
            {
                if (HasEmissionWavelength)
                {
                    return EmissionWavelength;
                }

                detectionWavelength = DetectionWavelength;
                if (!double.IsNaN(detectionWavelength))
                {
                    return detectionWavelength;
                }
            }

            // first of all: check valid emission wavelength - if the image is a flourescence image use this one.
            var isFluorescence = GetIsFluorescenceImageAllowBestGuess();
            // An unknown (null) guess counts as not fluorescence here, so the emission wavelength
            // is skipped until the last step.
            if (isFluorescence != null && isFluorescence.Value && HasEmissionWavelength)
            {
                return EmissionWavelength;
            }

            // second: Backup for LSM
            var instrument = GetInstrumentAllowBestGuess();
            if (instrument != null)
            {
                if (instrument == Instrument.ConfocalMicroscope)
                {
                    // The laser-scanning guess is tried before the plain detection wavelength, so
                    // for confocal channels a detection range centre takes precedence over the
                    // stored detection value.
                    detectionWavelength = GetLSMDetectionWavelengthAllowBestGuess();
                    if (!double.IsNaN(detectionWavelength))
                    {
                        return detectionWavelength;
                    }
                }
            }

            // third: Detection Wavelength
            detectionWavelength = DetectionWavelength;
            if (!double.IsNaN(detectionWavelength))
            {
                return detectionWavelength;
            }

            // Final fallback, which is NaN when no emission wavelength is set either.
            return EmissionWavelength;
        }

        /// <summary>
        /// Determines whether the acquisition mode indicates a SPIM acquisition or not.
        /// </summary>
        /// <returns>True in case of a properly defined SPIM acquisition.</returns>
        public bool IsSPIMAcquisition()
        {
            if (channelMetadata.HasAcquisitionMode && channelMetadata.AcquisitionMode == DimensionChannelMetadata.AcquisitionModes.SPIM)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether the acquisition mode indicates a SPIM acquisition or not. For older or badly overwritten files, in the case of the AcquisitionMode not being set correctly, made some additional, best guess checks
        /// </summary>
        /// <returns>True in case of a properly defined SPIM acquisition.</returns>
        public bool IsSPIMAcquisitionAllowBestGuess()
        {
            if (IsSPIMAcquisition())
            {
                return true;
            }

            // SPIM illumination settings count only when no acquisition mode is set; a channel
            // with any other mode is not treated as SPIM here, whatever settings it has.
            if (!channelMetadata.HasAcquisitionMode && channelMetadata.HasSpimIlluminationSettings)
            {
                return true; // best guess check to account for older files, that have SPIM data in the metadata, but the acquisition mode faulty
            }

            return false;
        }

        public Instrument? GetInstrumentAllowBestGuess()
        {
            // When the acquisition mode is one of the listed modes, it decides directly; any other
            // mode falls through to the heuristics below, just as a missing mode does.
            if (channelMetadata.HasAcquisitionMode)
            {
                switch (channelMetadata.AcquisitionMode)
                {
                    case DimensionChannelMetadata.AcquisitionModes.WideField:
                        return Instrument.ConventionalMicroscope;
                    case DimensionChannelMetadata.AcquisitionModes.LaserScanningConfocalMicroscopy:
                    case DimensionChannelMetadata.AcquisitionModes.MultiPhotonMicroscopy:
                        return Instrument.ConfocalMicroscope;
                    case DimensionChannelMetadata.AcquisitionModes.StructuredIllumination:
                        return Instrument.SIMMicroscope;
                    case DimensionChannelMetadata.AcquisitionModes.SPIM:
                        return Instrument.SPIMMicroscope;
                    case DimensionChannelMetadata.AcquisitionModes.LightField:
                        return Instrument.LightFieldMicroscope;
                    case DimensionChannelMetadata.AcquisitionModes.SingleMoleculeImaging:
                    case DimensionChannelMetadata.AcquisitionModes.SingleMoleculeLocalisation:
                        return Instrument.LocalizationMicroscope;
                }
            }

            // Any SPIM illumination or detection settings mark a SPIM instrument, and this is
            // checked before the pinhole, so a SPIM channel with a pinhole value still reports
            // SPIM.
            if (IsSPIMAcquisition()
                || DimensionChannel.HasSpimIlluminationSettings
                || DimensionChannel.HasSpimDetectionSettings
               )
            {
                return Instrument.SPIMMicroscope;
            }

            // A valid Airy pinhole size is the last clue and implies a confocal instrument.
            if (HasPinholeSizeAiry)
            {
                return Instrument.ConfocalMicroscope;
            }

            return null;
        }

        public bool? GetIsFluorescenceImageAllowBestGuess()
        {
            // The contrast method is checked first; values other than the three listed fall
            // through to the checks below.
            if (channelMetadata.HasContrastMethod)
            {
                switch (channelMetadata.ContrastMethod)
                {
                    case "Fluorescence":
                    case "MultiPhotonFluorescence":
                        return true;

                    case "Brightfield":
                        return false;
                }
            }

            // Transmitted illumination without a fluorescence contrast method means not
            // fluorescence.
            if (channelMetadata.HasIlluminationType)
            {
                switch (channelMetadata.IlluminationType)
                {
                    case "Transmitted":
                        return false;
                }
            }

            // Any excitation or emission wavelength, dye id or fluor name marks the image as
            // fluorescence; with none of them the answer stays unknown (null).
            if (!(
                double.IsNaN(channelMetadata.ExcitationWavelength)
                && double.IsNaN(channelMetadata.EmissionWavelength)
                && string.IsNullOrEmpty(channelMetadata.DyeId)
                && string.IsNullOrEmpty(channelMetadata.Fluor)))
            {
                return true;
            }

            return null;
        }

        public double GetEffectiveLightsheetNA()
        {
            if (channelMetadata.HasSpimIlluminationSettings)
            {
                var illuminationMetadata = channelMetadata.SpimIlluminationSettings;
                // The result can still be NaN when the light-sheet NA itself is unset, in which
                // case HasEffectiveLightsheetNA reports false.
                return illuminationMetadata.NALightSheet;
            }

            return double.NaN;
        }

        private double GetLSMExcitationWavelengthAllowBestGuess()
        {
            // Needs at least one light source and at least one detection range, because the choice
            // below compares the two.
            if (!channelMetadata.HasLightSourcesSettings
                || channelMetadata.LightSourcesSettings.Count == 0
                || !channelMetadata.DetectionWavelength.HasRanges
                || channelMetadata.DetectionWavelength.Ranges.Count == 0
               )
            {
                return double.NaN;
            }

            // Light sources are split at the longest detection range end: the longest wavelength
            // below it wins, and the longest at or above it is used only when none lies below.
            // Example: sources 488, 561 and 1040 with ranges 500 to 550 and 570 to 620 give an end
            // of 620 and pick 561; with only 1040 available, 1040 is returned.
            var maxDetectionWavelength = channelMetadata.DetectionWavelength.Ranges.Select(r => r.End).Max();
            var illuminationWavelengths = channelMetadata.LightSourcesSettings.Select(l => l.Wavelength).Where(w => w < maxDetectionWavelength);

            // prefer ELights, LChelle and LasIR (i.e. anything below detection)
            var illuminationWavelength = illuminationWavelengths.Any()
                ? illuminationWavelengths.Max()
                : double.NaN;

            // fallback to CW-SLR
            if (double.IsNaN(illuminationWavelength))
            {
                illuminationWavelengths = channelMetadata.LightSourcesSettings.Select(l => l.Wavelength).Where(w => w >= maxDetectionWavelength);

                illuminationWavelength = illuminationWavelengths.Any()
                    ? illuminationWavelengths.Max()
                    : double.NaN;
            }

            return illuminationWavelength;
        }

        private double GetLSMDetectionWavelengthAllowBestGuess()
        {
            // The detection guess is anchored on the excitation guess; NaN there means NaN here,
            // and a non-NaN result also guarantees at least one detection range for the loop
            // below.
            var illuminationWavelength = GetLSMExcitationWavelengthAllowBestGuess();
            if (double.IsNaN(illuminationWavelength))
            {
                return double.NaN;
            }

            var minValue = double.MaxValue;
            var wavelength = illuminationWavelength;

            foreach (var detectionRange in channelMetadata.DetectionWavelength.Ranges)
            {
                // start and end clip the range to its part above the illumination wavelength, and
                // startDistance and endDistance clip it to its part below; a range lying wholly on
                // one side keeps its own bounds either way.
                var start = Math.Max(detectionRange.Start, illuminationWavelength);
                var end = Math.Max(detectionRange.End, illuminationWavelength);

                var startDistance = Math.Min(detectionRange.Start, illuminationWavelength);
                var endDistance = Math.Min(detectionRange.End, illuminationWavelength);
                // This comparison is the same as asking whether the range start lies farther from
                // the illumination wavelength than its end; for a range that straddles the
                // wavelength, the longer side is kept. Example: wavelength 561 and range 500 to
                // 650 keep 561 to 650.
                if ((start + endDistance) > (startDistance + end))
                {
                    start = startDistance;
                    end = endDistance;
                }

                // The centre of the kept part becomes the candidate; in the example above it is
                // 605.5, which is 44.5 from 561.
                var midValue = (start + end) * 0.5;

                var value = Math.Abs(midValue - illuminationWavelength);
                // The smallest distance wins, and >= lets a later range win a tie. Example: with
                // 561 and ranges 570 to 620 and 490 to 550, the centres 595 and 520 lie 34 and 41
                // away, so 595 is returned.
                if (minValue >= value)
                {
                    minValue = value;
                    wavelength = midValue;
                }
            }

            return wavelength;
        }
    }
}
#pragma warning restore 1591
