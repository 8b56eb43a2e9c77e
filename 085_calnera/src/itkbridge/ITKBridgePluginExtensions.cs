using System.Collections.Generic;
using calnera.browser.filter;
using calnera.itkbridge.descriptors;

namespace calnera.itkbridge
{
    /// <summary>
    /// The filter descriptors of the plug-in, contributed to the filter extension point as one
    /// collection.
    /// </summary>
    public class ITKBridgePluginExtensions : List<IFilterDescriptor>
    {
        public static readonly ITKBridgePluginExtensions Instance = new ITKBridgePluginExtensions();

        private ITKBridgePluginExtensions()
        {
            Add(new MedianFilterDescriptor());
            Add(new MeanFilterDescriptor());
            Add(new DiscreteGaussianFilterDescriptor());
            Add(new MultiplyFilterDescriptor());
            Add(new BilateralFilterDescriptor());
            Add(new CurvatureFlowFilterDescriptor());
            Add(new GradientAnisotropicDiffusionFilterDescriptor());
            Add(new CurvatureAnisotropicDiffusionFilterDescriptor());
            Add(new InvertFilterDescriptor());
            Add(new SigmoidFilterDescriptor());
            Add(new ThresholdFilterDescriptor());
            Add(new AutomaticThresholdFilterDescriptor());
            Add(new LocalThresholdFilterDescriptor());
            Add(new NormalizeFilterDescriptor());
            Add(new SobelFilterDescriptor());
            Add(new GradientMagnitudeRecursiveGaussianFilterDescriptor());
            Add(new CannyFilterDescriptor());
            Add(new MorphologyFilterDescriptor());
            Add(new WhiteTopHatTransformFilterDescriptor());
            Add(new BlackTopHatTransformFilterDescriptor());
            Add(new SelfComplementaryTopHatTransformFilterDescriptor());
            Add(new BeucherGradientFilterDescriptor());
            Add(new AdaptiveBackgroundSubtractFilterDescriptor());
            Add(new AdaptiveHistogramEqualizationFilterDescriptor());
            Add(new UnsharpMaskingFilterDescriptor());
            Add(new AutomaticCannyFilterDescriptor());
            Add(new BackgroundSubtractFilterDescriptor());
            Add(new ThresholdBackgroundSubtractFilterDescriptor());
            Add(new ConvolutionFilterDescriptor());
            Add(new GrayscaleFillHoleFilterDescriptor());
            Add(new ImageEnhancementFilterDescriptor());
            Add(new SharpeningFilterDescriptor());
            Add(new RichardsonLucyFilterDescriptor());
            Add(new InverseDeconvolutionFilterDescriptor());
            Add(new RestorationFilterDescriptor());
        }
    }
}
