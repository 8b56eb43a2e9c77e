using System;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Imaging.View;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Provides utility methods for calculating and retrieving the depth of focus for imaging documents, channels, and metadata.
    /// </summary>
    /// <remarks>The DepthOfFocusUtility class includes static methods to determine the depth of focus based on
    /// imaging document properties, channel settings, and metadata. These methods are useful for scenarios such as image
    /// analysis, quality assessment, and instrument calibration in microscopy or imaging applications.</remarks>
    public class DepthOfFocusUtility
    {
        /// <summary>
        /// Returns the depth of focus value for the currently selected channel in the specified image document.
        /// </summary>
        /// <param name="document">The image document for which to retrieve the depth of focus value. The document must contain channel metadata
        /// with a selected channel.</param>
        /// <returns>A double representing the depth of focus in micrometers for the selected channel, or NaN if no channel is
        /// selected or the value is unavailable.</returns>
        public static double GetValue(ImageDocument document)
        {
            // A null document yields NaN, as does a document with no selected channel; only the
            // first selected channel counts.
            if (document != null)
            {
                // The channel index is taken from the display settings, and the overload it goes
                // to uses that index back in the same collection to look up the channel id.
                ChannelSettingCollection channelCollection = document.Metadata.DisplaySetting.Channels;
                for (int index = 0; index < channelCollection.Count; index++)
                {
                    ChannelSetting setting = channelCollection[index];
                    if (setting.IsSelected)
                    {
                        return GetValue(index, document);
                    }
                }
            }
            return double.NaN;
        }

        /// <summary>
        /// Returns the depth of focus value for the specified channel index within the given image document.
        /// </summary>
        /// <param name="channelIndex">The zero-based index of the channel for which to retrieve the depth of focus value. If it is outside
        /// the bounds of the document's display settings, the value is estimated from the objective alone.</param>
        /// <param name="document">The image document containing metadata and information about the channels. If null, NaN is returned.</param>
        /// <returns>A double representing the depth of focus value for the specified channel, or NaN if the value is not
        /// available.</returns>
        public static double GetValue(int channelIndex, ImageDocument document)
        {
            if (document == null)
            {
                return double.NaN;
            }
            // Both stay null unless the metadata holds information, so the three-argument overload
            // falls back or returns NaN.
            InformationMetadata informationMetadata = null;
            DimensionChannelMetadata dimensionChannel = null;
            if (document.Metadata.HasInformation)
            {
                informationMetadata = document.Metadata.Information;
                // An index out of range leaves dimensionChannel null, so the value comes from the
                // objective alone rather than from a channel.
                if (informationMetadata.HasImage &&
                    informationMetadata.Image.HasDimensions &&
                    informationMetadata.Image.Dimensions.HasChannels &&
                    channelIndex >= 0 &&
                    channelIndex < document.Metadata.DisplaySetting.Channels.Count)
                {
                    // Display channels and dimension channels are matched by id, not by position,
                    // because the two lists need not share an order.
                    string id = document.Metadata.DisplaySetting.Channels[channelIndex].Id;
                    dimensionChannel = informationMetadata.Image.Dimensions.Channels.Find(id);
                }
            }
            return GetValue(dimensionChannel, informationMetadata);
        }

        /// <summary>
        /// Retrieves the depth of focus value for the specified dimension channel, using information metadata if
        /// necessary.
        /// </summary>
        /// <param name="dimensionChannel">The dimension channel metadata containing the depth of focus value. Can be null if the value should be
        /// calculated using information metadata.</param>
        /// <param name="informationMetadata">The information metadata used to calculate the depth of focus if the dimension channel does not specify a
        /// value. Can be null if the depth of focus is provided in the dimension channel.</param>
        /// <returns>A double representing the depth of focus in micrometers. Returns NaN if the value cannot be determined from
        /// either input.</returns>
        public static double GetValue(DimensionChannelMetadata dimensionChannel, InformationMetadata informationMetadata)
        {
            if (dimensionChannel == null)
            {
                if (informationMetadata == null)
                {
                    return double.NaN;
                }
                return CalculateFallbackIfNoChannelInformationIsAvailable(informationMetadata);
            }
            // A stored depth of focus takes priority; it is computed only when the stored value is
            // NaN.
            double result = dimensionChannel.DepthOfFocus;
            if (double.IsNaN(result))
            {
                return CalculateValue(dimensionChannel, informationMetadata);
            }
            return result;
        }

        internal static double CalculateValue(DimensionChannelMetadata dimensionChannel, InformationMetadata informationMetadata)
        {
            if (dimensionChannel == null || informationMetadata == null)
            {
                return double.NaN;
            }

            // When either pinhole value is present the channel is treated as confocal, and this
            // wide-field formula is not applied.
            if (dimensionChannel.HasValue("PinholeSize") || dimensionChannel.HasValue("PinholeSizeAiry"))
            {
                return double.NaN;
            }

            InstrumentObjectiveMetadata objective = null;
            if (informationMetadata.HasImage &&
                informationMetadata.Image.HasObjectiveSettings &&
                informationMetadata.HasInstrument)
            {
                objective = informationMetadata.Image.ObjectiveSettings.GetObjective(informationMetadata.Instrument);
            }

            if (objective != null)
            {
                double na = objective.LensNA;
                // A NaN or non-positive aperture would give NaN, infinity or a negative value in
                // the division below, so it is rejected.
                if (!double.IsNaN(na) && na > 0.0)
                {
                    // The immersion index from the objective settings wins; the objective's design
                    // index is used only when that one is NaN.
                    double nf = informationMetadata.Image.ObjectiveSettings.GetImmersionRefractiveIndexAllowBestGuess();
                    if (double.IsNaN(nf))
                    {
                        nf = objective.GetDesignImmersionRefractiveIndexAllowBestGuess();
                    }

                    double wavelength = dimensionChannel.EmissionWavelength;
                    // The emission wavelength is tried first, then the detection band's single
                    // peak or range mean, then 550 nm; infinity is handled the same way as NaN.
                    if (double.IsInfinity(wavelength) || double.IsNaN(wavelength))
                    {
                        wavelength = dimensionChannel.DetectionWavelength.SinglePeakOrMeanRangeValue;
                    }
                    if (double.IsInfinity(wavelength) || double.IsNaN(wavelength))
                    {
                        wavelength = 550.0;
                    }

                    // Only nf can still be NaN here, since the wavelength always ends finite.
                    if (!double.IsNaN(nf) && !double.IsNaN(wavelength))
                    {
                        // Equation(1):   wavelength = 550nm.
                        // Equation(2):   DOF = 2 nf λ / (NA)2 / 1000.0.
                        return 2 * nf * wavelength * 0.001 / (na * na);
                    }
                }
            }
            return double.NaN;
        }

        internal static double CalculateFallbackIfNoChannelInformationIsAvailable(InformationMetadata informationMetadata)
        {
            if (informationMetadata?.HasImage == true &&
                informationMetadata.Image.HasObjectiveSettings &&
                informationMetadata.HasInstrument)
            {
                var objective = informationMetadata.Image.ObjectiveSettings.GetObjective(informationMetadata.Instrument);
                if (objective != null)
                {
                    double na = objective.LensNA;
                    if (!double.IsNaN(na) && na > 0.0)
                    {
                        // Without channel data this is λ/NA² with λ fixed at 0.55 µm and no
                        // immersion index or factor 2; NA 1.4 gives 0.55/1.96 ≈ 0.28 µm.
                        return 0.55 / (na * na);
                    }
                }
            }
            return double.NaN;
        }
    }
}
