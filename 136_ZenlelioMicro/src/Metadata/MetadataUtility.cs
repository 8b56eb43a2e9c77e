using System.Globalization;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Looks up the instrument parts an image or a channel refers to, and the acquisition time
    /// given as separate date and time texts.
    /// </summary>
    public static class MetadataUtility
    {
        /// <summary>The track that lists the channel by its id; null when no track does.</summary>
        public static DimensionTrackMetadata GetContainerTrack(DimensionsMetadata dimensions, DimensionChannelMetadata channel)
        {
            if (dimensions == null || channel == null || !dimensions.HasTracks)
            {
                return null;
            }

            foreach (DimensionTrackMetadata track in dimensions.Tracks)
            {
                if (track.HasChannelRefs && track.ChannelRefs.Contains(channel.Id))
                {
                    return track;
                }
            }

            return null;
        }

        /// <summary>The detector the channel's detector settings refer to; null when there is none.</summary>
        public static InstrumentDetectorMetadata GetDetector(DimensionChannelMetadata channel, InformationMetadata information)
        {
            if (channel == null || information == null || !information.HasInstrument || !channel.HasDetectorSettings || !channel.DetectorSettings.HasDetectorRef)
            {
                return null;
            }

            var instrument = information.Instrument;
            return instrument.HasDetectors ? instrument.Detectors.Find(channel.DetectorSettings.DetectorRef.Id) : null;
        }

        /// <summary>The name of the channel's detector; empty when there is none.</summary>
        public static string GetDetectorName(DimensionChannelMetadata channel, InformationMetadata information)
        {
            return GetDetector(channel, information)?.Name ?? string.Empty;
        }

        /// <summary>
        /// The objective the image's objective settings refer to, else the only objective of the
        /// instrument; null otherwise.
        /// </summary>
        public static InstrumentObjectiveMetadata GetObjective(InformationMetadata information)
        {
            if (information == null || !information.HasInstrument || !information.Instrument.HasObjectives)
            {
                return null;
            }

            var objectives = information.Instrument.Objectives;
            if (information.HasImage && information.Image.HasObjectiveSettings && information.Image.ObjectiveSettings.HasObjectiveRef)
            {
                var objective = objectives.Find(information.Image.ObjectiveSettings.ObjectiveRef.Id);
                if (objective != null)
                {
                    return objective;
                }
            }

            return objectives.Count == 1 ? objectives[0] : null;
        }

        /// <summary>The first tube lens (optovar) the image refers to that the instrument holds; null otherwise.</summary>
        public static InstrumentTubeLensMetadata GetOptovar(InformationMetadata information)
        {
            if (information == null || !information.HasInstrument || !information.HasImage || !information.Image.HasTubeLensReferences)
            {
                return null;
            }

            foreach (InformationImageTubeLensMetadata reference in information.Image.TubeLensReferences)
            {
                var tubeLens = reference.GetTubeLens(information.Instrument);
                if (tubeLens != null)
                {
                    return tubeLens;
                }
            }

            return null;
        }

        /// <summary>
        /// The microscope the image refers to, else the only microscope of the instrument; null
        /// otherwise.
        /// </summary>
        public static InstrumentMicroscopeMetadata GetMicroscope(InformationMetadata information)
        {
            if (information == null || !information.HasInstrument || !information.Instrument.HasMicroscopes)
            {
                return null;
            }

            var microscopes = information.Instrument.Microscopes;
            if (information.HasImage && information.Image.HasMicroscopeRef)
            {
                var microscope = microscopes.Find(information.Image.MicroscopeRef.Id);
                if (microscope != null)
                {
                    return microscope;
                }
            }

            return microscopes.Count == 1 ? microscopes[0] : null;
        }

        /// <summary>
        /// The date and time of a date text and a time text (invariant, then current culture);
        /// DateTime.MinValue when they do not parse.
        /// </summary>
        public static DateTime GetDateTimeByParsingStrings(string date, string time)
        {
            if (string.IsNullOrWhiteSpace(date))
            {
                return DateTime.MinValue;
            }

            var text = string.IsNullOrWhiteSpace(time) ? date.Trim() : date.Trim() + " " + time.Trim();
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var result)
                || DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out result))
            {
                return result;
            }

            return DateTime.MinValue;
        }

        /// <summary>Sets the acquisition time of the image from a date text and a time text; texts that do not parse leave it.</summary>
        public static void SetImageAcquisitionDateAndTime(ImageMetadataStore metadata, string date, string time)
        {
            var dateTime = GetDateTimeByParsingStrings(date, time);
            if (metadata != null && dateTime != DateTime.MinValue)
            {
                metadata.Information.Image.AcquisitionDateAndTime = dateTime;
            }
        }
    }
}
