/*
 * Internal helpers that read SEM and Shuttle and Find appliance data from an image document's
 * metadata and turn it into display values. GetSEMData and GetShuttleAndFindData look up an
 * appliance by a fixed key and return its payload or null. The other methods turn that null into
 * an empty string. ResolveSEMId handles two composite ids on their own, and maps any other id to a
 * path inside the SEM data. For a set of measured parameters, it re-renders "number unit" text
 * from the invariant culture into the current culture.
 */
using System;
using System.Globalization;
using System.Linq;

using Zenlelio.Micro.Imaging.Metadata.ShuttleAndFind;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Imaging.Data {
  internal static class ImageMetadataAccessorShuttleAndFind
  {
        internal static string GetMicroscope(ImageAccessor imageAccessor)
        {
            if (imageAccessor != null) {
                InstrumentMicroscopeMetadata mdMicro = MetadataUtility.GetMicroscope(imageAccessor.Metadata.Information);
                if (mdMicro is not null)
                {
                    // Display name precedence is the name, then the manufacturer model, then the
                    // system string when both are empty.
                    string result = !string.IsNullOrEmpty(mdMicro.Name) ? mdMicro.Name : mdMicro.Manufacturer.Model;

                    if (string.IsNullOrEmpty(result))
                        return mdMicro.System;

                    return result;
                }

                // Without microscope metadata, the SEM system name is used. The container is cast
                // with as, so a container that is not an ImageDocument gives null, and GetSEMData
                // then returns null.
                AppliancesSEMMetadata semData = ImageMetadataAccessorShuttleAndFind.GetSEMData(imageAccessor.Container as ImageDocument);
                
                if (semData is not null && semData.HasParameters && semData.Parameters.HasSystem)
                    return semData.Parameters.System.Name;
            }
            return string.Empty;
        }

        internal static string GetShuttleAndFindCalibrationHolder(ImageDocument document)
        {
            var data = GetShuttleAndFindData(document);
            if (data is not null && data.HasCalibration && data.Calibration.HasHolder)
            {
                return data.Calibration.Holder;
            }
            return string.Empty;
        }
        internal static string GetShuttleAndFindCalibrationMarker(int index, ImageDocument document)
        {
            var data = GetShuttleAndFindData(document);
            if (data is not null && data.HasCalibration && data.Calibration.HasMarkers)
            {
                var markers = data.Calibration.Markers;
                // An index at or beyond the marker count gives an empty string.
                if (index < markers.Count)
                {
                    return markers[index].ToString();
                }
            }
            return String.Empty;
        }
        internal static string GetShuttleAndFindCalibrationMarkers(ImageDocument document)
        {
            var data = GetShuttleAndFindData(document);
            if (data is not null && data.HasCalibration && data.Calibration.HasMarkers)
            {
                return data.Calibration.Markers.ToString();
            }
            return string.Empty;
        }

        internal static object ResolveSEMId(string id, ImageDocument image) {
            // These two ids combine or choose between several SEM fields, so they bypass the
            // generic path lookup.
            switch (id) {
                case "SEM.Parameters.NoiseReduction":
                return ImageMetadataAccessorShuttleAndFind.GetSEMNoiseReductionInfo(image);
                case "SEM.Parameters.ApertureSize":
                return ImageMetadataAccessorShuttleAndFind.GetSEMApertureSize(image);
            }

            AppliancesSEMMetadata semData = ImageMetadataAccessorShuttleAndFind.GetSEMData(image);
            if (semData is not null) {
                string longPath = Zenlelio.Micro.Data.ImageMetadataAccessor.GetPathFromId(id);
                // The path from GetPathFromId is expected to begin with "SEM/". Only that prefix's
                // length is removed and the text is not checked, leaving a path relative to the
                // SEM data object.
                string path = longPath.Substring("SEM/".Length);

                object data = Zenlelio.Micro.Data.ImageMetadataAccessor.GetDataRecursively(semData, path);

                switch (id) {
                    case "SEM.Parameters.Magnification":
                    case "SEM.Parameters.StageRotation":
                    case "SEM.Parameters.AcceleratingVoltage":
                    case "SEM.Parameters.Contrast":
                    case "SEM.Parameters.Brightness":
                    case "SEM.Parameters.ScanRotation":
                    case "SEM.Parameters.ProbeCurrent":
                    case "SEM.Parameters.ElectronDose":
                    case "SEM.Parameters.DwellTime":
                    case "SEM.Parameters.StageTilt":
                    case "SEM.Parameters.StageMPosition":
                    case "SEM.Parameters.StageZPosition":
                    case "SEM.Parameters.ChamberPressure":
                        // A value such as "12.5 kV" splits into "12.5" and "kV". The number is
                        // parsed with the invariant culture and re-rendered in the current one, so
                        // under a German culture it becomes "12,5 kV". Text without exactly one
                        // space, or with an unparseable number, falls through and the raw object
                        // is returned.
                        string[] splittedString = data.ToString().Split(' ');
                        if (splittedString.Length == 2) {
                            string first = splittedString.First();
                            string unit = splittedString.Last();
                            // NumberStyles.Any also accepts thousands separators, exponents and
                            // currency symbols in the numeric part.
                            if (double.TryParse(first, NumberStyles.Any, CultureInfo.InvariantCulture, out double valueToFormat)) {
                                return string.Format(CultureInfo.CurrentCulture, "{0} {1}", valueToFormat, unit);
                            }
                        }
                        break;
                    default:
                        break;
                }
                return data;
            }
            return string.Empty;
        }

        private static object GetSEMApertureSize(ImageDocument document) {
            var semData = GetSEMData(document);
            if (semData is not null) {
                // The parameter's own aperture size is preferred. The system's aperture selection
                // is the fallback, and an empty string is returned when both are empty.
                string appertSizeValue = semData.Parameters.ApertureSize;
                if (!string.IsNullOrEmpty(appertSizeValue)) {
                    return appertSizeValue;
                }

                if (semData.Parameters.HasSystem) {
                    appertSizeValue = semData.Parameters.System.ApertureSelection;
                    if (!string.IsNullOrEmpty(appertSizeValue)) {
                        return appertSizeValue;
                    }
                }
            }
            return string.Empty;
        }

        private static AppliancesSEMMetadata GetSEMData(ImageDocument document) {
            if (document is null) {
                return null;
            }
            // A missing appliance, or one without SEM data, gives null, and callers treat that as
            // "no SEM information".
            var appliance = document.Metadata.Appliances.Find("SEM:1");
            if (appliance is not null && appliance.HasData && appliance.Data.HasSEMData) {
                return appliance.Data.SEMData;
            }

            return null;
        }

        private static object GetSEMNoiseReductionInfo(ImageDocument document) {
            AppliancesSEMMetadata semData = GetSEMData(document);
            if (semData is not null) {
                string noiseReductionMode = semData.Parameters.NoiseReductionMode;
                string noiseReductionValue = semData.Parameters.NoiseReduction;
                // Both parts must be present. For example, mode "Average" and value "8" give
                // "Average = 8", and if either is missing the result is an empty string.
                if (!string.IsNullOrEmpty(noiseReductionMode) && !string.IsNullOrEmpty(noiseReductionValue)) {
                    return string.Format("{0} = {1}", noiseReductionMode, noiseReductionValue);
                }
            }
            return string.Empty;

        }
        private static AppliancesShuttleAndFindMetadata GetShuttleAndFindData(ImageDocument document) {
            if (document is null) {
                return null;
            }
            // Same lookup pattern as GetSEMData, but with the Shuttle and Find appliance key and
            // payload.
            var appliance = document.Metadata.Appliances.Find("ShuttleAndFind:1");
            if (appliance is not null && appliance.HasData && appliance.Data.HasShuttleAndFindData) {
                return appliance.Data.ShuttleAndFindData;
            }

            return null;
        }
    }
  }
