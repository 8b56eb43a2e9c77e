/*
 * Colors each object by the class that a trained classifier predicts for it. Apply computes one
 * double per feature for the object, classifies that sample and writes the matching class color
 * into the object's style. RefreshFlags uses the same feature list to tell the preview engine
 * which data changes call for a re-run. Classes, Features and Classifier are public fields that
 * must be set before Apply runs; with Features null the rule changes nothing and returns false.
 */
using calnera.browser.objectclassification.model;
using calnera.browser.objectclassification.ui;
using calnera.machinelearning.core.oc;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.styles;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;

namespace calnera.browser.objectclassification
{
    class PreviewColorStyleRule : IPreviewEngineRule
    {
        public ClassItemModel[] Classes;
        public List<Feature> Features;
        public IObjectClassification Classifier;

        static Image PreviewIcon = Properties.Resources.preview;

        public string Name => "Preview from " + calnera.browser.objectclassification.Resources.ResourceStrings.ObjectClassificationTrainer_Title;

        public string ActionId { get; set; }

        public Image Icon
        {
            get { return PreviewIcon; }
        }

        public bool Apply(RuleContext context, StorageObject obj, ObjectStyle style, CancellationToken token)
        {
            // The fields are read once into locals, so reassigning them during a call does not mix
            // old and new values within that call.
            var classes = Classes;
            var features = Features;
            var classifier = Classifier;
            bool changed = false;

            var sample = GetSampleValues(obj.Id, context.Document, features);
            if (sample != null)
            {
                var clsIndex = Classify(sample, classifier);
                var cls = classes[clsIndex];
                var col = cls.Color;
                // The class color is packed into one ARGB integer; for example A=255, R=255, G=0,
                // B=0 gives 0xFFFF0000.
                var newStyle = new ObjectStyle() { Color = new StyleColor(Color.FromArgb(col.A, col.R, col.G, col.B).ToArgb()) };
                changed = context.UpdateStyle(style, newStyle);
            }

            return changed;
        }

        private List<double> GetSampleValues(long id, calnera.ImageAbstraction.IDocument doc, List<Feature> features)
        {
            if (features == null)
            {
                return null;
            }
            List<double> values = new List<double>();
            using (var factory = FeatureContextFactory.ForDocument(doc, false, features.Select(f => f.FeatureDescriptor)))
            {
                foreach (var feature in features)
                {
                    var f = feature.FeatureDescriptor.CreateInstance(factory, id, CancellationToken.None);
                    // If any feature cannot be computed, the loop stops early and the count check
                    // below returns null, so the object keeps its style.
                    if (f == null)
                        break;
                    values.Add(f.GetDoubleValue(feature.ValueIndex));
                }
                if (values.Count == features.Count)
                {
                    return values;
                }
            }
            return null;
        }

        int Classify(List<double> sample, IObjectClassification classifier)
        {
            // Takes the class index from the first tuple that GetLabels returns.
            return classifier.GetLabels(sample)[0].Item1;
        }

        public RuleRefreshFlags RefreshFlags
        {
            get
            {
                if (Features == null) return RuleRefreshFlags.FlagsNone;
                var flags = RuleRefreshFlags.FlagsNone;
                foreach (var feature in Features)
                {
                    // Any intensity-based feature adds ChannelValueData, and any feature that
                    // needs the WorldChain part adds WorldChain; the flags from all features are
                    // OR-ed together.
                    if (feature.FeatureDescriptor.IntensityBased)
                    {
                        flags |= RuleRefreshFlags.ChannelValueData; //this is a bit of a hack => actually the description on that flag is not very precise
                    }
                    if (feature.FeatureDescriptor.GetRequiredParts().HasPart(calnera.objectstore.ObjectParts.WorldChain))
                    {
                        flags |= RuleRefreshFlags.WorldChain;
                    }
                }
                return flags;
            }
        }
    }
}
