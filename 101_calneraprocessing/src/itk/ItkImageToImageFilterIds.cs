/*
 * Integer identifiers for single-input image-to-image filters, grouped by code: enhancement,
 * distance, morphology and thresholding from 1, smoothing from 100, edge filters from 200,
 * arithmetic from 401 and normalization from 600.
 */
using calnera.ImageAbstraction;
using calnera.processing.data;


namespace calnera.processing.itk
{
    internal enum ItkImageToImageFilterIds : int
    {
        MembraneEnhancementFilter=1,
        ObjectnessMeasureFilter=2,
        RestrictedDistanceFilter=3,
        Morphology=4,
        ThresholdFilter=5,
        MeanVarianceLocalThresholdFilter=6,
        Texture2DFilter=7,
        Bilateral=100,
        CurvatureAnisotropicDiffusion=101,
        CurvatureFlow=102,
        DiscreteGaussian=103,
        GradientAnisotropic=104,
        Mean=105,
        Median=106,
        ParticleEnhancement=107,
        Canny=200,
        GradientMagnitude=201,
        Sobel=202,
        /// <summary>
        /// Because the values are explicit, 402, 407 and 408 stay unassigned without shifting the
        /// later codes.
        /// </summary>
        AddScalar=401,
        ClampFilter=403,
        DivideScalar=404,
        Invert=405,
        MultiplyScalar=406,
        Sigmoid=409,
        SubtractScalar=410,
        AdaptiveHistogramNormalization=600,
        AdvancedNormalization=601,
        Normalization=602,
        SimpleNormalization=603
    }
}
