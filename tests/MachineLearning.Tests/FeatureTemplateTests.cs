using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using calnera.analysis.classifier;
using calnera.browser.MachineLearningPalette.viewmodels;
using Xunit;

namespace MachineLearning.Tests
{
    /// <summary>
    /// The machine-learning palette's built-in feature templates (091 FeatureSetHelper over 073's
    /// feature registry): each template names its features by the group of one feature.
    /// </summary>
    public class FeatureTemplateTests
    {
        // The palette keeps its template helper internal: reached by name in its assembly.
        private static List<FeatureTemplate> BuiltInTemplates() =>
            ((IEnumerable<FeatureTemplate>)typeof(FeatureTemplate).Assembly
                .GetType("calnera.browser.MachineLearningPalette.model.FeatureSetHelper", true)
                .GetMethod("GetBuiltInFeatureTemplates", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Invoke(null, null)).ToList();

        [Fact]
        public void AutomaticTemplateHoldsFourFeaturesAtSevenScales()
        {
            List<FeatureTemplate> templates = BuiltInTemplates();
            Assert.Equal(new[] { "Automatic", "EM_Robust", "Fast", "EM_Fine" }, templates.Take(4).Select(t => t.ID));

            FeatureSet automatic = templates[0].FeatureSet;
            Assert.Equal(28, automatic.Count);
            Assert.Equal(new[]
            {
                "calnera.analysis.classifier.GaussianSmoothing", "calnera.analysis.classifier.HessianOfGaussianEigenvalues",
                "calnera.analysis.classifier.GaussianGradientMagnitude", "calnera.analysis.classifier.DifferenceOfGaussians",
            }, automatic.Select(f => f.Descriptor.Identifier).Distinct());
            Assert.Equal(new[] { 0.3, 0.7, 1.0, 1.6, 3.5, 5.0, 10.0 }, automatic.Where(f => f.Descriptor.Identifier.EndsWith("DifferenceOfGaussians")).Select(f => f.Scale));
            // The Hessian eigenvalues give two samples a pixel in 2D, the others one.
            Assert.Equal(7 * 5, automatic.SampleCount);

            // The fast template keeps only smoothing and gradient magnitude, without the finest scale.
            Assert.Equal(12, templates[2].FeatureSet.Count);
            Assert.DoesNotContain(templates[2].FeatureSet, f => f.Scale == 0.3 || f.Descriptor.Identifier.EndsWith("Eigenvalues"));
            Assert.NotEqual(templates[0], templates[2]);
        }
    }
}
