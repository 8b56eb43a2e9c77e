/*
 * Checks dynamic colouring options once and keeps what feature-value colouring needs: the feature
 * descriptor, a gradient, the value range and a feature context for the document. Create never
 * returns null. When any check fails it returns an instance with Invalid set and the later
 * properties unset, and GetFeatureColor tests Invalid before using anything else. Dispose releases
 * the feature context and drops the descriptors.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using System;
using System.Linq;

namespace calnera.objectstore.styles.intern {
    class FeatureColorData : IDisposable {
        public bool Invalid { get; private set; }
        public double FeatureRange { get; private set; }
        public IFeatureDescriptor<IFeature> FeatureDescriptor { get; private set; }
        public IGradientDescriptor GradientDescriptor { get; private set; }
        public IFeatureContext FeatureContext { get; private set; }

        private FeatureColorData() {
        }

        public static FeatureColorData Create(RuleContext ruleContext, DynamicColoringOptions coloringOptions) {
            var result = new FeatureColorData();

            // The options are rejected when the feature id is empty, the value index is negative,
            // either bound is NaN or infinite, or MaxValue is not above MinValue.
            if (string.IsNullOrEmpty(coloringOptions.FeatureId) || coloringOptions.ValueIndex < 0
                || Double.IsNaN(coloringOptions.MinValue) || Double.IsInfinity(coloringOptions.MinValue)
                || Double.IsNaN(coloringOptions.MaxValue) || Double.IsInfinity(coloringOptions.MaxValue)
                || coloringOptions.MaxValue <= coloringOptions.MinValue) {
                result.Invalid = true;
                return result;
            }

            result.FeatureDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor(coloringOptions.FeatureId);
            // ValueIndex must address one of the descriptor's values, so it is valid only below
            // ValueCount.
            if (result.FeatureDescriptor == null || coloringOptions.ValueIndex >= result.FeatureDescriptor.ValueCount) {
                result.Invalid = true;
                return result;
            }

            // special process for style feature
            if (result.FeatureDescriptor.Id == "calnera.analysis.features.objectestyle") {
                result.Invalid = true;
                return result;
            }
            // A feature is also rejected when the style feature appears anywhere among its
            // resolved dependencies.
            if (FeatureRegistry.Instance.ResolveDependencies(result.FeatureDescriptor).Any(x => x.Id == "calnera.analysis.features.objectestyle")) {
                result.Invalid = true;
                return result;
            }

            // An empty gradient id skips the lookup. An empty or unknown id falls back to the
            // provider's default gradient, and only when that is missing too are the options
            // invalid.
            if (!Guid.Empty.Equals(coloringOptions.Gradient)) {
                result.GradientDescriptor = FeatureRegistry.Instance.GradientProvider.GetGradientDescriptor(coloringOptions.Gradient);
            }
            if (result.GradientDescriptor == null) {
                result.GradientDescriptor = FeatureRegistry.Instance.GradientProvider.GetDefaultGradient();
            }
            if (result.GradientDescriptor == null) {
                result.Invalid = true;
                return result;
            }

            // For MinValue 10 and MaxValue 50 the range is 40, the divisor that GetFeatureColor
            // uses to place values on the gradient.
            result.FeatureRange = coloringOptions.MaxValue - coloringOptions.MinValue;
            if (result.FeatureRange <= 0) result.FeatureRange = 1.0;

            // The feature context is created last, so an invalid instance never holds one.
            result.FeatureContext = FeatureContextFactory.ForDocument(ruleContext.Document, ruleContext.UseAnalysis, result.FeatureDescriptor);
            return result;
        }

        public void Dispose() {
            FeatureDescriptor = null;
            GradientDescriptor = null;
            if (FeatureContext != null) {
                FeatureContext.Dispose();
                FeatureContext = null;
            }
        }
    }
}
