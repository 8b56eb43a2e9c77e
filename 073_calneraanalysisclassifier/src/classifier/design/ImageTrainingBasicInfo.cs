/*
 * Two property bags implement ITrainingBasicInfo and describe a stored training. Both hold the
 * name, metadata id, trained and dirty flags, class list and feature set name. The image variant
 * adds feature set id, zoom, scale range, 3D use, Ilastik origin and pixel size. Neither type
 * holds any logic.
 */
using calnera.machinelearning.core;
using System.Collections.Generic;

namespace calnera.analysis.classifier.classifier.design
{
    public class ImageTrainingBasicInfo : ITrainingBasicInfo
    {
        // IMLImageConfig
        public long MetadataId { get; set; }
        public string TrainingName { get; set; }
        public bool IsTrained { get; set; } = false;
        public bool Dirty { get; set; }
        public List<IObjectClass> ClassList { get; set; } = new List<IObjectClass>();
        public string FeatureSetName { get; set; }
        /// <summary>
        /// Init-only, so whether a training is the deprecated kind can be set only while the object
        /// is created.
        /// </summary>
        public bool IsDeprecatedVigraTraining { get; init; } = false;
        public string FeatureSetId { get; set; }
        public double FeatureZoom { get; set; }
        // IMLImageSpecificConfig
        public bool Use3DFeatures { get; set; } = false;
        public double FeatureMaxScale { get; set; }
        public double FeatureMinScale { get; set; }
        public bool IsIlastik { get; init; }
        /// <summary>
        /// Defaults to a unit pixel size in x, y and z order, with a new array for each instance.
        /// </summary>
        public double[] PixelSize { get; set; } = [1.0, 1.0, 1.0];
    }

    public class ObjectTrainingBasicInfo : ITrainingBasicInfo
    {
        // IMLConfiguration
        public long MetadataId { get; set; }
        public string TrainingName { get; set; }
        public bool IsTrained { get; set; } = false;
        public bool Dirty { get; set; }
        public List<IObjectClass> ClassList { get; set; } = new List<IObjectClass>();

        public string FeatureSetName { get; set; }
        public bool IsDeprecatedVigraTraining { get; init; } = false;
    }
}
