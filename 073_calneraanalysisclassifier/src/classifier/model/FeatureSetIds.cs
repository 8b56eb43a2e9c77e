/*
 * Maps between fixed feature-set identifier strings, legacy English display names and localized
 * labels from the resource strings. IdFromName_Deprecated turns an old display name into an id,
 * and NameFromId turns an id into the label shown to the user. Both fall back to the custom set
 * for any input they do not recognise, so an unknown value does not fail; it becomes Custom.
 */
using calnera.analysis.classifier.resources;

namespace calnera.analysis.classifier.classifier.model
{
    public static class FeatureSetIds
    {
        public const string IdCustomFeatureSet = "Custom";
        public const string IdAutoFeatureSet = "Automatic";
        public const string IdEMRobustFeatureSet = "EM_Robust";
        public const string IdFluorescenceFastFeatureSet = "Fast";
        public const string IdEMFineFeatureSet = "EM_Fine";
        public const string IdEMLargeFeatureSet = "EM_Large";
        public const string IdEMAllFeatureSet = "EM_All";

        public static string IdFromName_Deprecated(string name)
        {
            // Matching ignores case because the name is lowercased first, so "Fluorescence Fast"
            // gives "Fast". A null name throws here before any matching.
            var result = name.ToLower() switch
            {
                "custom" => IdCustomFeatureSet,
                "automatic feature selection" => IdAutoFeatureSet,
                // MLPixelTrainer12 feature sets
                "fluorescence and em robust" => IdEMRobustFeatureSet,
                "fluorescence fast" => IdFluorescenceFastFeatureSet,
                "electron microscopy fine structures" => IdEMFineFeatureSet,
                "electron microscopy large structures" => IdEMLargeFeatureSet,
                "electron microscopy all structures" => IdEMAllFeatureSet,
                _ => IdCustomFeatureSet
            };
            return result;
        }

        public static string NameFromId(string id)
        {
            // The id must match exactly, including case, so "fast" does not match "Fast" and gets
            // the Custom label.
            var result = id switch
            {
                IdCustomFeatureSet => ResourceStrings.ImageML_FeatureSet_Custom,
                IdAutoFeatureSet => ResourceStrings.ImageML_FeatureSet_Automatic,
                IdEMRobustFeatureSet => ResourceStrings.ImageML_FeatureSet_EmRobust,
                IdFluorescenceFastFeatureSet => ResourceStrings.ImageML_FeatureSet_FluorFast,
                IdEMFineFeatureSet => ResourceStrings.ImageML_FeatureSet_EmFine,
                IdEMLargeFeatureSet => ResourceStrings.ImageML_FeatureSet_EmLarge,
                IdEMAllFeatureSet => ResourceStrings.ImageML_FeatureSet_EmAll,
                _ => ResourceStrings.ImageML_FeatureSet_Custom,
            };
            return result;
        }
    }
}
