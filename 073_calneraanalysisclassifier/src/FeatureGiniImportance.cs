/*
 * Aggregates per-feature Gini importance values into one record per scale and feature group,
 * keeping the largest value seen and how many features contributed. AddFeatureImportanceToList
 * finds or creates the record in a caller-owned list and updates it, and CompareTo orders records
 * by the raw maximum.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.analysis.classifier
{
    public class FeatureGiniImportance : IComparable<FeatureGiniImportance>
    {
        public FeatureGiniImportance(double scale, ClassifierFeatureGroup group, bool is3DFeature)
        {
            this.Scale = scale;
            this.FeatureGroup = group;
            this.MaxGiniImportance = 0;

            this.FeaturesContributing = 0;
            this.Is3DFeature = is3DFeature;
        }

        public double Scale { get; }

        public bool Is3DFeature { get; }

        public ClassifierFeatureGroup FeatureGroup { get; }

        public int CompareTo(FeatureGiniImportance other)
        {
            return this.MaxGiniImportance.CompareTo(other.MaxGiniImportance);
        }
        public double MaxGiniImportance { get; set; }

        /// <summary>
        /// Divides by Scale: a maximum of 0.6 at scale 2 gives 0.3, and a scale of 0 yields
        /// infinity or NaN.
        /// </summary>
        public double ScaledMaxGiniImportance { get { return this.MaxGiniImportance / Scale; } }

        public int FeaturesContributing { get; set; }


        public static void AddFeatureImportanceToList(List<FeatureGiniImportance> featureImportances, double importanceValue, ClassifierFeature feature)
        {
            // Scale is matched by exact double equality and the 3D flag is not part of the key, so
            // 2D and 3D features of one scale and group share a record that keeps the first flag.
            FeatureGiniImportance featImportance = featureImportances.FirstOrDefault(featImportance => (featImportance.Scale == feature.Scale && featImportance.FeatureGroup == feature.Descriptor.Group));
            if(featImportance == null)
            {
                featImportance = new FeatureGiniImportance(feature.Scale, feature.Descriptor.Group, feature.Is3DFeature);
                featureImportances.Add(featImportance);
            }
            featImportance.FeaturesContributing++;
            featImportance.MaxGiniImportance = Math.Max(importanceValue, featImportance.MaxGiniImportance);
        }
    }
}
