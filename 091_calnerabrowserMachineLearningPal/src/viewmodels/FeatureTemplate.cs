/*
 * Pairs a FeatureSet with its id, and the display name comes from the id through
 * FeatureSetIds.NameFromId. Two templates are equal only when their IDs match and
 * FeatureSetHelper.CheckFeatureSetEquality accepts both sets. The == operator settles null cases
 * first and then defers to Equals.
 */
using System;
using calnera.analysis.classifier;
using calnera.analysis.classifier.classifier.model;
using calnera.browser.MachineLearningPalette.model;

namespace calnera.browser.MachineLearningPalette.viewmodels
{
    public class FeatureTemplate
    {
        public FeatureTemplate(FeatureSet features, string id)
        {
            Name = FeatureSetIds.NameFromId(id);
            FeatureSet = features;
            ID = id;
        }

        public string Name { get; }
        public string ID { get; }
        public FeatureSet FeatureSet { get; }

        public override bool Equals(object obj)
        {
            // Using as makes any non-FeatureTemplate argument, and null, compare unequal.
            FeatureTemplate other = obj as FeatureTemplate;

            if (other != null && 
                this.ID == other.ID &&
                FeatureSetHelper.CheckFeatureSetEquality(this.FeatureSet, other.FeatureSet))
                return true;

            return false;
        }

        public override int GetHashCode()
        {
            // Name depends only on ID, so templates with the same ID get the same Name part of the
            // hash.
            return this.Name.GetHashCode() + this.FeatureSet.GetHashCode();
        }

        public static bool operator ==(FeatureTemplate me, FeatureTemplate other)
        {
            if (me is null && other is null)
                return true;
            if (me is null || other is null)
                return false;
            // A different ID returns early and skips the feature-set comparison inside Equals.
            if (me.ID != other.ID)
                return false;

            return me.Equals(other);
        }

        public static bool operator !=(FeatureTemplate me, FeatureTemplate other)
        {
            // Defined through ==, so the null handling is identical.
            return !(me == other);
        }
    }
}
