/*
 * Writes a FeatureSet into an XML element, one "feature" child per feature plus attributes for the
 * whole set, and reads it back. Numbers are written and read with the invariant culture, so the
 * decimal separator does not depend on the machine's locale. Reading clears the set first, adds
 * each valid entry through featureSet.Add, logs and skips entries whose scale cannot be parsed or
 * whose Add throws, and uses 1.0 for a missing zoom or pixel size. A missing ilastik flag or
 * channel count leaves the set's current value unchanged.
 */
using System.Xml;
using Microsoft.Extensions.Logging;
using System;
using System.Globalization;
using calnera.ImageAbstraction;
using calnera.processing.settings;
using calnera.machinelearning.core;
using calnera.analysis.classifier.classifier.serialization;
using calnera.units.text;

namespace calnera.analysis.classifier
{
    public static class VigraFeatureSetSerializer
    {
        /// <summary>
        /// These names define the stored XML format; renaming one makes existing files unreadable
        /// for that value.
        /// </summary>
        private static string FeatureElementName = "feature";
        private static string FeatureId = "id";
        private static string FeatureScale = "scale";
        private static string FeatureIs3D = "is3D";
        private static string FeatureUseIPL = "useIPL";

        private static string IsIlastikFeatureSet = "IsIlastikFeatureSet";
        private static string ChannelCount = "ChannelCount";
        private static string FeatureZoom = "FeatureZoom";
        private static string PixelSizeX = "PixelSizeX";
        private static string PixelSizeY = "PixelSizeY";
        private static string PixelSizeZ = "PixelSizeZ";

        public static void SerializeFeatureSet(FeatureSet featureSet, XmlElement element)
        {
            foreach (var feature in featureSet)
            {
                var featureElement = element.OwnerDocument.CreateElement(FeatureElementName);
                featureElement.SetAttribute(FeatureId, feature.Descriptor.Identifier);
                // OriginalScale is written, not Scale, so a scale changed after construction is
                // not saved. Convert.ToString(bool) produces "True" or "False".
                featureElement.SetAttribute(FeatureScale, Convert.ToString(feature.OriginalScale, CultureInfo.InvariantCulture));
                featureElement.SetAttribute(FeatureIs3D, Convert.ToString(feature.Is3DFeature));
                featureElement.SetAttribute(FeatureUseIPL, Convert.ToString(feature.AllowIPLCalculations));

                element.AppendChild(featureElement);
            }

            element.SetAttribute(IsIlastikFeatureSet, Convert.ToString(featureSet.IsIlastikFeatureSet, CultureInfo.InvariantCulture));
            element.SetAttribute(ChannelCount, Convert.ToString(featureSet.ChannelCount, CultureInfo.InvariantCulture));
            element.SetAttribute(FeatureZoom, Convert.ToString(featureSet.FeatureZoom, CultureInfo.InvariantCulture));
            element.SetAttribute(PixelSizeX, Convert.ToString(featureSet.OriginalPixelSizeX, CultureInfo.InvariantCulture));
            element.SetAttribute(PixelSizeY, Convert.ToString(featureSet.OriginalPixelSizeY, CultureInfo.InvariantCulture));
            element.SetAttribute(PixelSizeZ, Convert.ToString(featureSet.OriginalPixelSizeZ, CultureInfo.InvariantCulture));
        }

        public static void DeserializeFeatureSet(FeatureSet featureSet, XmlElement element)
        {
            featureSet.Clear();

            // GetElementsByTagName also finds "feature" elements nested at any depth below
            // element.
            foreach (XmlElement entry in element.GetElementsByTagName(FeatureElementName))
            {
                string id = entry.GetAttribute(FeatureId);
                string scale = entry.GetAttribute(FeatureScale);

                var is3D = false;
                var iplComputation = false;
                var is3DString = entry.GetAttribute(FeatureIs3D);
                // This compares case-sensitively with "True", so "true" in lowercase reads as
                // false. useIPL uses bool.TryParse instead, which ignores case; a missing or
                // invalid value gives false.
                if (!string.IsNullOrEmpty(is3DString) && is3DString == Convert.ToString(true))
                    is3D = true;

                if (bool.TryParse(entry.GetAttribute(FeatureUseIPL), out var useIpl) && useIpl)
                    iplComputation = true;

                // Entries without an id or scale are skipped without logging.
                if (!string.IsNullOrWhiteSpace(id) && !string.IsNullOrWhiteSpace(scale))
                {
                    try
                    {
                        // A parse or Add failure is logged, and only this entry is dropped; the
                        // loop continues.
                        double dScale = Convert.ToDouble(scale, CultureInfo.InvariantCulture);
                        featureSet.Add(id, dScale, is3D, iplComputation);
                    }
                    catch (Exception ex)
                    {
                        AnalysisCore.LoggerFactory.CreateLogger<FeatureSet>().LogError(AnalysisEventIds.OperationsClassifier_LoadFeatureSetFailed, ex, "Failed to deserialize classifier feature set entry");
                    }
                }
            }

            string featureZoomString = element.GetAttribute(FeatureZoom);
            if (!string.IsNullOrWhiteSpace(featureZoomString))
            {
                // This parse is outside any try, so a malformed zoom throws out of the method
                // after the features have already been added.
                var featureZoom = Convert.ToDouble(featureZoomString, CultureInfo.InvariantCulture);
                featureSet.FeatureZoom = featureZoom;
            }
            else
                featureSet.FeatureZoom = 1.0;

            string ilastikFeatureSetString = element.GetAttribute(IsIlastikFeatureSet);
            if (!string.IsNullOrWhiteSpace(ilastikFeatureSetString))
            {
                // Convert.ToBoolean accepts "True" or "False" in any case and throws
                // FormatException for other text.
                var ilastikFeatureSet = Convert.ToBoolean(ilastikFeatureSetString, CultureInfo.InvariantCulture);
                featureSet.IsIlastikFeatureSet = ilastikFeatureSet;
            }

            string channelCountString = element.GetAttribute(ChannelCount);
            if (!string.IsNullOrWhiteSpace(channelCountString))
            {
                var channelCount = Convert.ToInt32(channelCountString, CultureInfo.InvariantCulture);
                featureSet.ChannelCount = channelCount;
            }

            var pixelSizeXString = element.GetAttribute(PixelSizeX);
            var pixelSizeYString = element.GetAttribute(PixelSizeY);
            var pixelSizeZString = element.GetAttribute(PixelSizeZ);
            // Each axis defaults to 1.0 on its own, so a file with only PixelSizeX keeps Y and Z
            // at 1.0.
            double pixelSizeX = 1.0;
            double pixelSizeY = 1.0;
            double pixelSizeZ = 1.0;
            if (!string.IsNullOrWhiteSpace(pixelSizeXString))
            {
                pixelSizeX = Convert.ToDouble(pixelSizeXString, CultureInfo.InvariantCulture);
            }
            if (!string.IsNullOrWhiteSpace(pixelSizeYString))
            {
                pixelSizeY = Convert.ToDouble(pixelSizeYString, CultureInfo.InvariantCulture);
            }
            if (!string.IsNullOrWhiteSpace(pixelSizeZString))
            {
                pixelSizeZ = Convert.ToDouble(pixelSizeZString, CultureInfo.InvariantCulture);
            }
            featureSet.SetOriginalPixelSize(pixelSizeX, pixelSizeY, pixelSizeZ);

        }
    }

}
