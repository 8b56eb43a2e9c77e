/*
 * Reduces the image's pixel size and the classifier feature set's pixel size to one smallest value
 * each. MachineLearningSerializer then turns the pair into the two texts returned to the caller.
 */
using calnera.analysis.core;
using System;

namespace calnera.analysis.classifier.operation
{
    internal class PixelSizeValidation
    {
        internal static void ValidatePixelSize(IMLPixelConfig configuration, Extent extent, out String currentPixelSizeText, out String originalPixelSizeText)
        {
            // With no configuration or no classifier, both texts are empty.
            if (configuration?.Classifier == null)
            {
                currentPixelSizeText = string.Empty;
                originalPixelSizeText = string.Empty;
                return;
            }

            var minCurrentPixelSize = Math.Min(extent.PixelSize.X, extent.PixelSize.Y);

            // Z counts only when the classifier uses 3D features: X 0.2, Y 0.3 and Z 0.1 give 0.2
            // in 2D and 0.1 in 3D.
            if (configuration.Classifier.Uses3DFeatures)
            {
                // there should be significant image information to the z direction
                // --> it is worth to check z-dir pixelsize
                minCurrentPixelSize = Math.Min(minCurrentPixelSize, extent.PixelSize.Z);
            }

            // refer to undelaying feature size
            var featureResolutionSizes = new double[]
            {
                configuration.Classifier.FeatureSet.PixelSizeX,
                configuration.Classifier.FeatureSet.PixelSizeY,
                configuration.Classifier.FeatureSet.PixelSizeZ
            };

            // The feature set's sizes follow the same rule, with Z considered only for 3D
            // features.
            var minFeaturePixelSize = featureResolutionSizes[0];
            if (minFeaturePixelSize > featureResolutionSizes[1])
            {
                minFeaturePixelSize = featureResolutionSizes[1];
            }
            if (minFeaturePixelSize > featureResolutionSizes[2] && configuration.Classifier.Uses3DFeatures)
            {
                minFeaturePixelSize = featureResolutionSizes[2];
            }

            // The feature size is multiplied by the reciprocal of FeatureZoom before both values
            // are converted to text.
            MachineLearningSerializer.GetPixelSizesAsText(out currentPixelSizeText,
                out originalPixelSizeText,
                minCurrentPixelSize,
                minFeaturePixelSize * (1 / configuration.Classifier.FeatureSet.FeatureZoom));
        }
    }
}
