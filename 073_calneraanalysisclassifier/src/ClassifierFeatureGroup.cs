using System;

namespace calnera.analysis.classifier
{
    /// <summary>
    /// LR only: Enum for categorization of all features
    /// </summary>
    public enum ClassifierFeatureGroup
    {
        Color,
        Edge,
        Texture,
        Orientation,
        /// <summary>
        /// Catch-all group for features outside the four named groups.
        /// </summary>
        Others,
        /// <summary>
        /// The names the machine-learning palette (091) gives the same groups: its feature grid
        /// lists Intensity beside Edge, Texture and Orientation, and the raw single-pixel values
        /// fall in the remaining group.
        /// </summary>
        Intensity = Color,
        RAWDATA = Others,
        SinglePixel = Others,
        /// <summary>
        /// Groups that name one feature each, as the machine-learning palette (091) builds its
        /// feature templates: adding such a group adds just the feature of that name.
        /// </summary>
        GaussianSmoothing,
        HessianOfGaussianEigenvalues,
        GaussianGradientMagnitude,
        DifferenceOfGaussian,
        /// <summary>
        /// The names 091 gives the same four groups for a new training's custom set: seven scales
        /// each, in the order of its "Automatic" template (smoothed intensity, Hessian eigenvalues,
        /// gradient magnitude, difference of Gaussians).
        /// </summary>
        GaussBlurIntensity = GaussianSmoothing, GaussBlurStructure = HessianOfGaussianEigenvalues, GaussBlurGradient = GaussianGradientMagnitude, GaussBlurGrayScale = DifferenceOfGaussian
    }
}
