using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Zenlelio.Micro.Imaging.Metadata;
using Zenlelio.Micro.SharedPatterns.Collections;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// The Dimension Track Metadata class
    /// </summary>
    public class DimensionTrackMetadata : MetadataStore
    {
        #region Fields

        /// <summary>
        /// Channel references are kept as the channel id strings, not as channel objects, so each
        /// lookup has to resolve them against a DimensionsMetadata. A reference can outlive its
        /// channel; GetChannels skips such references and CleanChannelRefs removes them.
        /// </summary>
        private StringCollection channelRefs = new StringCollection();
        /// <summary>
        /// "1" is the same default that ClearCore restores. LoadFromXmlCore overwrites it with an
        /// empty string when the Id attribute is absent.
        /// </summary>
        private string id = "1";

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the instance has channel refs.
        /// </summary>
        /// <value><c>true</c> if the instance has channel refs; otherwise, <c>false</c>.</value>
        public bool HasChannelRefs
        {
            // ClearCore always replaces the collection with a new one, so the null test only
            // matters if some other code sets the field to null.
            get { return (channelRefs != null && channelRefs.Count > 0); }
        }

        /// <summary>
        /// Gets the channel refs.
        /// </summary>
        /// <value>The channel refs.</value>
        public StringCollection ChannelRefs
        {
            // The live collection is returned and not a copy, so callers that add or remove
            // references change this track directly.
            get { return channelRefs; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates the id for index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public static string CreateIdForIndex(int index)
        {
            // The index is zero-based but the id is one-based, so index 0 gives "Track:1" and
            // index 2 gives "Track:3". The invariant culture keeps the digits the same on every
            // machine.
            return string.Format(CultureInfo.InvariantCulture, "Track:{0}", index + 1);
        }

        /// <summary>
        /// Gets the channels.
        /// </summary>
        /// <param name="dimensionsMetadata">Dimensions Metadata</param>
        /// <returns>Channels</returns>
        public Collection<DimensionChannelMetadata> GetChannels(DimensionsMetadata dimensionsMetadata)
        {
            // A new collection is always returned, never null. Every getter below can therefore
            // iterate over it without a null check, and gets an empty result when nothing
            // resolves.
            Collection<DimensionChannelMetadata> channels = new Collection<DimensionChannelMetadata>();

            // A null dimensions object, a track with no references, or dimensions with no channels
            // all give an empty list instead of an exception.
            if (HasChannelRefs && dimensionsMetadata != null && dimensionsMetadata.HasChannels)
            {
                // The order of channelRefs sets the order of the result, and every "first channel
                // that has it" getter depends on that order. A duplicate reference adds the same
                // channel twice.
                foreach (string channelRef in channelRefs)
                {
                    DimensionChannelMetadata channelMetadata = dimensionsMetadata.Channels.Find(channelRef);
                    // A reference whose channel no longer exists is skipped here, but it stays in
                    // channelRefs until CleanChannelRefs removes it.
                    if (channelMetadata != null)
                    {
                        channels.Add(channelMetadata);
                    }
                }
            }
            return channels;
        }

        /// <summary>
        /// Cleans the channel refs.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        public void CleanChannelRefs(DimensionsMetadata dimensionsMetadata)
        {
            if (HasChannelRefs)
            {
                // With no channels to match against, every reference is stale. The whole list is
                // dropped instead of being looked up one entry at a time.
                if (dimensionsMetadata == null || !dimensionsMetadata.HasChannels)
                {
                    // we don't have any channels so than we have to delete them as well
                    channelRefs.Clear();
                    return;
                }

                // remove all not existing channel references
                int count = channelRefs.Count;
                // The loop walks backwards so that RemoveAt(i) does not shift the entries that are
                // still to be checked. Going forward would skip the element that follows each
                // removed one.
                for (int i = count - 1; i >= 0; i--)
                {
                    if (dimensionsMetadata.Channels.Find(channelRefs[i]) == null)
                    {
                        // remove the reference item due to the channel doesn't exist
                        channelRefs.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the illumination wavelength peak.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns></returns>
        public string GetIlluminationWavelengthPeak(DimensionsMetadata dimensionsMetadata)
        {
            // Most getters below use the same pattern. They return the value from the first
            // channel, in reference order, that has a non-empty or non-NaN value. If no channel
            // has one, they return string.Empty or NaN.
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                double wlPeak = channel.IlluminationWavelength.SinglePeak;
                if (!double.IsNaN(wlPeak))
                {
                    // This uses ToString() without a culture, so the decimal separator follows the
                    // current culture.
                    return wlPeak.ToString();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the illumination wavelengths.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns></returns>
        public string GetIlluminationWavelength(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                string wavelengths = channel.IlluminationWavelength.ToString();
                if (!string.IsNullOrEmpty(wavelengths))
                {
                    return wavelengths;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the detection wavelength.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns></returns>
        public string GetDetectionWavelength(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                string wavelength = channel.DetectionWavelength.ToString();
                if (!string.IsNullOrEmpty(wavelength))
                {
                    return wavelength;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the reflector.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns></returns>
        public string GetReflector(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                string reflector = channel.Reflector;
                if (!string.IsNullOrEmpty(reflector))
                {
                    return reflector;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the beam splitter wavelengths out of the filter set settings.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <param name="instrumentMetadata">The instrument metadata.</param>
        /// <returns></returns>
        public string GetFilterSetBeamSplitterWavelengths(DimensionsMetadata dimensionsMetadata, InstrumentMetadata instrumentMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                string wavelengths = channel.GetFilterSetBeamSplitterWavelengths(instrumentMetadata);
                if (!string.IsNullOrEmpty(wavelengths))
                {
                    return wavelengths;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the emission wavelengths out of the filter set settings.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <param name="instrumentMetadata">The instrument metadata.</param>
        /// <returns></returns>
        public string GetFilterSetEmissionWavelengths(DimensionsMetadata dimensionsMetadata, InstrumentMetadata instrumentMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                string wavelengths = channel.GetFilterSetEmissionWavelengths(instrumentMetadata);
                if (!string.IsNullOrEmpty(wavelengths))
                {
                    return wavelengths;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the excitation wavelengths out of the filter set settings.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <param name="instrumentMetadata">The instrument metadata.</param>
        /// <returns></returns>
        public string GetFilterSetExcitationWavelengths(DimensionsMetadata dimensionsMetadata, InstrumentMetadata instrumentMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                string wavelengths = channel.GetFilterSetExcitationWavelengths(instrumentMetadata);
                if (!string.IsNullOrEmpty(wavelengths))
                {
                    return wavelengths;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the contrast method.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns></returns>
        public string GetContrastMethod(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                // A channel that reports a contrast method but holds an empty string is passed
                // over, and the loop moves on to the next channel.
                if (channel.HasContrastMethod)
                {
                    string contrastMethod = channel.ContrastMethod;
                    if (!string.IsNullOrEmpty(contrastMethod))
                    {
                        return contrastMethod;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the light source intensity.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns></returns>
        public string GetLightSourceIntensity(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                string intensity = channel.LightSourceIntensity;
                if (!string.IsNullOrEmpty(intensity))
                {
                    return intensity;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the light sources names.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <param name="instrumentMetadata">The instrument metadata.</param>
        /// <returns></returns>
        public string GetLightSourcesNames(DimensionsMetadata dimensionsMetadata, InstrumentMetadata instrumentMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                string lsNames = channel.GetLightSourcesNames(instrumentMetadata);
                if (!string.IsNullOrEmpty(lsNames))
                {
                    return lsNames;
                }
            }

            return string.Empty;
        }
        
        /// <summary>
        /// Gets the flash duration.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns></returns>
        public double GetFlashDuration(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);
            
            foreach (DimensionChannelMetadata channel in channels)
            {
                // NaN marks a missing value. The first real duration is returned, even if it is
                // zero.
                double flashDur = channel.FlashDuration;
                if (!double.IsNaN(flashDur))
                {
                    return flashDur;
                }
            }
            
            return double.NaN;
        }

        /// <summary>
        /// Gets the pinhole size string.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns></returns>
        public string GetPinholeSizeString(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                string pinholeSizeString = channel.PinholeSizeString;
                if (!string.IsNullOrEmpty(pinholeSizeString))
                {
                    return pinholeSizeString;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the pinhole size airy string.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns></returns>
        public string GetPinholeSizeAiryString(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                string pinholeAiryString = channel.PinholeSizeAiryString;
                if (!string.IsNullOrEmpty(pinholeAiryString))
                {
                    return pinholeAiryString;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the laser scan mode.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns></returns>
        public string GetLaserScanningMode(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                // The HasLaserScanInfo guard comes before any access to LaserScanInfo. Channels
                // without scan info are skipped and never treated as a failure.
                if (channel.HasLaserScanInfo)
                {
                    if (channel.LaserScanInfo.HasScanningMode)
                    {
                        // Unlike the string getters, this returns ScanningMode as soon as
                        // HasScanningMode is set, even if the value is empty.
                        return channel.LaserScanInfo.ScanningMode;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the laser zoom information.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns></returns>
        public string GetLaserZoomInfo(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                if (channel.HasLaserScanInfo)
                {
                    // A zoom on any one axis is enough for the whole zoom string to be returned.
                    if (channel.LaserScanInfo.HasZoomX || channel.LaserScanInfo.HasZoomY || channel.LaserScanInfo.HasZoomZ)
                    {
                        return channel.LaserScanInfo.GetZoomString();
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the laser sample rotation.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>the sample rotation out of the laser scan settings or <see cref="double.NaN"/> if no value exists.</returns>
        public double GetLaserSampleRotation(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                if (channel.HasLaserScanInfo)
                {
                    double sampleRotation = channel.LaserScanInfo.SampleRotation;
                    if (!double.IsNaN(sampleRotation))
                    {
                        return sampleRotation;
                    }
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// Gets the laser crop offset.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>the crop offset out of the laser scan settings.</returns>
        public double GetLaserCropOffset(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                if (channel.HasLaserScanInfo)
                {
                    double cropOffset = channel.LaserScanInfo.CropOffset;
                    if (!double.IsNaN(cropOffset))
                    {
                        return cropOffset;
                    }
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// Gets the laser pixel time.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns></returns>
        public double GetLaserPixelTime(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                if (channel.HasLaserScanInfo)
                {
                    double pixelTime = channel.LaserScanInfo.PixelTime;
                    if (!double.IsNaN(pixelTime))
                    {
                        return pixelTime;
                    }
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// Gets the laser line time.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>the line time out of the laser scan settings.</returns>
        public double GetLaserLineTime(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                if (channel.HasLaserScanInfo)
                {
                    double lineTime = channel.LaserScanInfo.LineTime;
                    if (!double.IsNaN(lineTime))
                    {
                        return lineTime;
                    }
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// Gets the laser frame time.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>the frame time out of the laser scan settings.</returns>
        public double GetLaserFrameTime(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                if (channel.HasLaserScanInfo)
                {
                    double frameTime = channel.LaserScanInfo.FrameTime;
                    if (!double.IsNaN(frameTime))
                    {
                        return frameTime;
                    }
                }
            }

            return double.NaN;
        }

        /// <summary>
        /// Gets the number of images required to compute an isim image.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>The phase count.</returns>
        public int? GetLatticeSimPhaseCount(DimensionsMetadata dimensionsMetadata)
        {
            // FirstOrDefault yields 0 when no channel has lattice SIM settings. Only the first
            // settings object is consulted, so if its PhaseCount is 0 or negative the result is
            // null even when a later channel has a positive count.
            int phaseCount = ResolveChannelLatticeSimSettingsMetadata(dimensionsMetadata)
                .Select(m => m.PhaseCount).FirstOrDefault();
            return phaseCount > 0 ? phaseCount : null;
        }

        /// <summary>
        /// Gets the track type.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>The track type.</returns>
        public string GetLatticeSimTrackType(DimensionsMetadata dimensionsMetadata)
        {
            // This is null, not string.Empty, when no channel has lattice SIM settings, unlike the
            // scan getters above.
            return ResolveChannelLatticeSimSettingsMetadata(dimensionsMetadata)
                .Select(m => m.TrackType).FirstOrDefault();
        }

        /// <summary>
        /// Gets the multi track mode.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>The multi track mode.</returns>
        public string GetLatticeSimMultiTrackMode(DimensionsMetadata dimensionsMetadata)
        {
            return ResolveChannelLatticeSimSettingsMetadata(dimensionsMetadata)
                .Select(m => m.MultiTrackMode).FirstOrDefault();
        }

        /// <summary>
        /// Gets the cycle number that each SMLM channel participant in a single SMLM image
        /// acquisition is assigned to.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>The cycle number.</returns>
        public int? GetLatticeSimSmlmCycleNumber(DimensionsMetadata dimensionsMetadata)
        {
            int latticeSmlmCycleNumber = ResolveChannelLatticeSimSettingsMetadata(dimensionsMetadata)
                .Select(m => m.CycleNumber).FirstOrDefault(-1);
            return latticeSmlmCycleNumber > 0 ? latticeSmlmCycleNumber : null;
        }

        /// <summary>
        /// Gets the number of frames to acquire that each SMLM channel participant in a single
        /// SMLM image acquisition is assigned to.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>The sequence size.</returns>
        public int? GetLatticeSimSmlmSequenceSize(DimensionsMetadata dimensionsMetadata)
        {
            int size = ResolveChannelLatticeSimSettingsMetadata(dimensionsMetadata)
                .Select(m => m.SequenceSize).FirstOrDefault();
            return size > 0 ? size : null;
        }

        /// <summary>
        /// Gets the TIRF Illumination Mode from the Lattice SIM metadata.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>The TIRF illumination mode.</returns>
        public string GetLatticeSimSmlmTirfIlluminationMode(DimensionsMetadata dimensionsMetadata)
        {
            return ResolveChannelLatticeSimSettingsMetadata(dimensionsMetadata)
                .Select(m => m.TirfIlluminationMode).FirstOrDefault();
        }

        /// <summary>
        /// Gets the TIRF illumination angle from the Lattice SIM metadata.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>The TIRF illumination angle.</returns>
        public double? GetLatticeSimSmlmTirfIlluminationAngle(DimensionsMetadata dimensionsMetadata)
        {
            double tirfIlluminationAngle = ResolveChannelLatticeSimSettingsMetadata(dimensionsMetadata)
                .Select(m => m.TirfIlluminationAngle).FirstOrDefault(double.NaN);
            return double.IsNaN(tirfIlluminationAngle) ? null : tirfIlluminationAngle;
        }

        /// <summary>
        /// Gets the first valid frame time from the Lattice SIM metadata.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>The frame time.</returns>
        public double? GetLatticeSimFrameTime(DimensionsMetadata dimensionsMetadata)
        {
            double latticeSimFrameTime = ResolveChannelLatticeSimSettingsMetadata(dimensionsMetadata)
                .Select(m => m.FrameTime).Where(s => !double.IsNaN(s)).FirstOrDefault(double.NaN);
            return double.IsNaN(latticeSimFrameTime) ? null : latticeSimFrameTime;
        }

        /// <summary>
        /// Gets the grating used for Lattice SIM.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>The grating used for Lattice SIM.</returns>
        public string GetLatticeSimGrating(DimensionsMetadata dimensionsMetadata)
        {
            return GetChannels(dimensionsMetadata)
                .Select(c => c.GetChannelLatticeSimSettingsMetadataOrNull()?.Grating)
                .FirstOrDefault();
        }

        /// <summary>
        /// Gets the conversion coefficient from photons to detection channel counts.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>The photon coefficient.</returns>
        public double? GetPhotonCoeff(DimensionsMetadata dimensionsMetadata)
        {
            return GetChannels(dimensionsMetadata)
                .Select(c => c.GetPhotonConversionSettingsOrNull()?.PhotonConversionCoeff)
                .FirstOrDefault();
        }

        /// <summary>
        /// Gets the photon offset.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>The photon offset.</returns>
        public double? GetPhotonOffset(DimensionsMetadata dimensionsMetadata)
        {
            return GetChannels(dimensionsMetadata)
                .Select(c => c.GetPhotonConversionSettingsOrNull()?.PhotonFactorOffset)
                .FirstOrDefault();
        }

        /// <summary>
        /// Gets the laser scan direction.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns></returns>
        public string GetLaserScanDirection(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                if (channel.HasLaserScanInfo)
                {
                    if (!string.IsNullOrEmpty(channel.LaserScanInfo.ScanDirection))
                    {
                        return channel.LaserScanInfo.ScanDirection;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the laser Averaging string.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>the Averaging out of the laser scan settings as string.</returns>
        public string GetLaserAveragingString(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                if (channel.HasLaserScanInfo)
                {
                    if (channel.LaserScanInfo.HasAveraging)
                    {
                        int averaging = channel.LaserScanInfo.Averaging;

                        // The current culture is used because this number is formatted for
                        // display.
                        return averaging.ToString(CultureInfo.CurrentCulture);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the laser Line Step string.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>the Line Step string out of the laser scan settings.</returns>
        public string GetLineStepString(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                if (channel.HasLaserScanInfo)
                {
                    if (channel.LaserScanInfo.HasLineStep)
                    {
                        int lineStep = channel.LaserScanInfo.LineStep;

                        return lineStep.ToString(CultureInfo.CurrentCulture);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the laser Scan Speed string.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>the Scan Speed string out of the laser scan settings.</returns>
        public string GetScanSpeedString(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                if (channel.HasLaserScanInfo)
                {
                    if (channel.LaserScanInfo.HasScanSpeed)
                    {
                        int scanSpeed = channel.LaserScanInfo.ScanSpeed;

                        return scanSpeed.ToString(CultureInfo.CurrentCulture);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the laser Averaging Method.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>the Method out of the laser scan settings averaging settings.</returns>
        public string GetAveragingMethod(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                if (channel.HasLaserScanInfo)
                {
                    // An averaging method is reported only when more than one average was taken,
                    // so a value of 1 or less gives string.Empty for that channel.
                    if (channel.LaserScanInfo.HasAveraging && channel.LaserScanInfo.HasAveragingMethod && channel.LaserScanInfo.Averaging > 1)
                    {
                        return channel.LaserScanInfo.AveragingMethod;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the laser Averaging Mode.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>the Mode out of the laser scan settings averaging settings.</returns>
        public string GetAveragingMode(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                if (channel.HasLaserScanInfo)
                {
                    // The rule matches GetAveragingMethod: the mode is only reported when
                    // Averaging is greater than 1.
                    if (channel.LaserScanInfo.HasAveraging && channel.LaserScanInfo.HasAveragingMode && channel.LaserScanInfo.Averaging > 1)
                    {
                        return channel.LaserScanInfo.AveragingMode;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the laser attenuator state.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns></returns>
        public string GetLaserAttenuatorState(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                if (channel.HasLaserScanInfo)
                {
                    if (channel.LaserScanInfo.HasLaserAttenuatorState)
                    {
                        return channel.LaserScanInfo.LaserAttenuatorState;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Determines whether [is laser blanking] [the specified dimensions metadata].
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns>
        ///   <c>true</c> if [is laser blanking] [the specified dimensions metadata]; otherwise, <c>false</c>.
        /// </returns>
        public bool GetLaserBlanking(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                if (channel.HasLaserScanInfo)
                {
                    // The first channel that has scan info decides the result, even if later
                    // channels differ.
                    return channel.LaserScanInfo.LaserBlanking;
                }
            }

            // assume we have not set the blanking
            return true;
        }

        /// <summary>
        /// Determines the laser intensity level.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <param name="information">The information.</param>
        /// <returns>the laser intensity</returns>
        public string GetLaserIntensity(DimensionsMetadata dimensionsMetadata, InformationMetadata information)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);
            foreach (DimensionChannelMetadata channel in channels)
            {
                string intensity = channel.GetLaserIntensity(information);
                if (!string.IsNullOrEmpty(intensity))
                {
                    return intensity;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the laser wavelengths with Intensity.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <param name="information">The information.</param>
        /// <param name="experimentStorage">The experiment storage.</param>
        /// <returns></returns>
        public string GetLaserWavelengthsWithIntensity(DimensionsMetadata dimensionsMetadata, InformationMetadata information, IXStorage experimentStorage)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);
            foreach (DimensionChannelMetadata channel in channels)
            {
                string intensity = channel.GetLaserWavelengthsWithIntensity(information, experimentStorage);
                if (!string.IsNullOrEmpty(intensity))
                {
                    return intensity;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the SIMGrid description.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns></returns>
        public string GetSIMGridDescription(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                if (channel.HasSIMSettings)
                {
                    string gridDescription = channel.SIMSettings.GridDescription;
                    if (!string.IsNullOrEmpty(gridDescription))
                    {
                        return gridDescription;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the name of the SIM reflector.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <returns></returns>
        public string GetSIMReflectorName(DimensionsMetadata dimensionsMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                if (channel.HasSIMSettings)
                {
                    string simReflector = channel.SIMSettings.Reflector;
                    if (!string.IsNullOrEmpty(simReflector))
                    {
                        return simReflector;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the SIM filter set beam splitter wavelengths.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <param name="instrumentMetadata">The instrument metadata.</param>
        /// <returns></returns>
        public string GetSIMFilterSetBeamSplitterWavelengths(DimensionsMetadata dimensionsMetadata, InstrumentMetadata instrumentMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                if (channel.HasSIMSettings)
                {
                    string wavelengths = channel.SIMSettings.GetFilterSetBeamSplitterWavelengths(instrumentMetadata);
                    if (!string.IsNullOrEmpty(wavelengths))
                    {
                        return wavelengths;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the SIM filter set excitation wavelengths.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <param name="instrumentMetadata">The instrument metadata.</param>
        /// <returns></returns>
        public string GetSIMFilterSetExcitationWavelengths(DimensionsMetadata dimensionsMetadata, InstrumentMetadata instrumentMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                if (channel.HasSIMSettings)
                {
                    string wavelengths = channel.SIMSettings.GetFilterSetExcitationWavelengths(instrumentMetadata);
                    if (!string.IsNullOrEmpty(wavelengths))
                    {
                        return wavelengths;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the SIM filter set emission wavelengths.
        /// </summary>
        /// <param name="dimensionsMetadata">The dimensions metadata.</param>
        /// <param name="instrumentMetadata">The instrument metadata.</param>
        /// <returns></returns>
        public string GetSIMFilterSetEmissionWavelengths(DimensionsMetadata dimensionsMetadata, InstrumentMetadata instrumentMetadata)
        {
            Collection<DimensionChannelMetadata> channels = GetChannels(dimensionsMetadata);

            foreach (DimensionChannelMetadata channel in channels)
            {
                if (channel.HasSIMSettings)
                {
                    string wavelengths = channel.SIMSettings.GetFilterSetEmissionWavelengths(instrumentMetadata);
                    if (!string.IsNullOrEmpty(wavelengths))
                    {
                        return wavelengths;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public DimensionTrackMetadata Clone()
        {
            DimensionTrackMetadata metadata = new DimensionTrackMetadata();

            // The clone is built through the virtual AddClonedItems, so the MetadataStore base
            // state is copied together with the references and the id.
            AddClonedItems(metadata);

            return metadata;
        }

        /// <summary>
        /// Assigns the Id for index.
        /// </summary>
        /// <param name="index">The index.</param>
        public void AssignIdForIndex(int index)
        {
            id = CreateIdForIndex(index);
        }

        /// <summary>
        /// Adds the cloned items.
        /// </summary>
        /// <param name="store">The store.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            DimensionTrackMetadata metadata = store as DimensionTrackMetadata;

            if (metadata != null)
            {
                foreach (string channelRef in channelRefs)
                {
                    // Strings are immutable, so copying each reference into the clone's own
                    // collection means later edits to either track do not affect the other.
                    metadata.ChannelRefs.Add(channelRef);
                }

                metadata.id = id;
            }
        }

        /// <summary>
        /// Loads the single element.
        /// </summary>
        /// <param name="st1">The st1.</param>
        /// <returns>True if loaded</returns>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            bool loaded = base.LoadSingleElement(st1);

            if (!loaded)
            {
                string tag = st1.Name;

                // Tags this class does not handle fall through and return the base result (false),
                // so the caller can deal with them.
                switch (tag)
                {
                    case "ChannelRefs":
                        {
                            foreach (IXStorage st2 in st1.GetElements("ChannelRef"))
                            {
                                // A ChannelRef without an Id attribute is still added, as an empty
                                // reference. GetChannels will not resolve it, and CleanChannelRefs
                                // removes it if Find returns null for it.
                                channelRefs.Add(st2.GetAttributeValue("Id", string.Empty));
                            }

                            return true;
                        }
                }
            }

            return loaded;
        }

        /// <summary>
        /// Loads from XML core.
        /// </summary>
        /// <param name="st">The st.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // This runs after the base load. A missing attribute leaves the id empty rather than
            // at the "1" default.
            id = st.GetAttributeValue("Id", string.Empty);
        }

        /// <summary>
        /// Saves to XML core.
        /// </summary>
        /// <param name="st">The st.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // The ChannelRefs element is opened even when there are no references, and
            // LoadSingleElement then reads it back as an empty list.
            IXStorage st1 = st.OpenElement("ChannelRefs");

            foreach (string channelRef in channelRefs)
            {
                IXStorage st2 = st1.AddElement("ChannelRef");
                st2.SetAttributeValue("Id", channelRef);
            }

            // The id is written as an attribute on the track element, where LoadFromXmlCore reads
            // it back.
            st.SetAttributeValue("Id", Id);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        protected override void ClearCore()
        {
            base.ClearCore();

            // The field gets a new collection rather than Clear(), so a collection obtained
            // earlier through ChannelRefs keeps its old entries and is no longer this track's
            // list.
            channelRefs = new StringCollection();
            id = "1"; // 1 means we don't have any valid track id at all, default works like this to save disk space
        }
        #endregion

        /// <summary>
        /// Gets the schema path.
        /// </summary>
        /// <returns></returns>
        protected override string[] GetSchemaPath()
        {
            return new[]
            {
                "DimemsionTrack"
            };
        }

        private IEnumerable<ChannelLatticeSimSettingsMetadata> ResolveChannelLatticeSimSettingsMetadata(
            DimensionsMetadata dimensionsMetadata)
        {
            // Channels without lattice SIM settings are filtered out here. The lattice getters
            // therefore read the first channel that has settings, not simply the first channel.
            return GetChannels(dimensionsMetadata).Select(c => c.GetChannelLatticeSimSettingsMetadataOrNull())
                .WhereNotNull();
        }
    }
}
