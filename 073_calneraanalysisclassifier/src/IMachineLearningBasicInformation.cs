/*
 * Declares the FeatureMode enum, with TWOD, THREED and FALLBACK values, and the ITrainingBasicInfo
 * contract for a training's metadata id, name, trained and dirty flags, class list and feature set
 * name.
 */
using calnera.analysis.classifier.model;
using calnera.machinelearning.core;
using System.Collections.Generic;

namespace calnera.analysis.classifier
{
    public enum FeatureMode
    {
        TWOD,
        THREED,
        FALLBACK
    }
}

namespace calnera.analysis.classifier.classifier.design
{
    public interface ITrainingBasicInfo
    {
        long MetadataId { get; set; }
        string TrainingName { get; set; }
        bool IsTrained { get; set; }
        bool Dirty { get; set; }
        List<IObjectClass> ClassList { get; set; }
        string FeatureSetName { get; set; }
        /// <summary>
        /// Init-only, so this flag can be set only while the object is being initialized.
        /// </summary>
        bool IsDeprecatedVigraTraining { get; init; }
    }
}
