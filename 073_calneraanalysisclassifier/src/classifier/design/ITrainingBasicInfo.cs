using calnera.machinelearning.core;
using System.Collections.Generic;

namespace calnera.analysis.classifier.classifier.design
{
    /// <summary>
    /// IsDeprecatedVigraTraining is init-only, so it is fixed when the record is created. Every
    /// other member stays settable, including MetadataId, which must keep matching its database
    /// row.
    /// </summary>
    public interface ITrainingBasicInfo
    {
        /// <summary>
        /// COrresponds with the row id of the entry in database! use for easy updates
        /// </summary>
        long MetadataId { set; get; }

        /// <summary>
        /// A "global" unique name
        /// </summary>
        string TrainingName {set;get;}

        /// <summary>
        /// Is a training result that is already created
        /// </summary>
        bool IsTrained { set; get; }

        /// <summary>
        /// No serialized model is associated
        /// </summary>
        bool Dirty { set; get; }

        /// <summary>
        /// (Unserialized) List of classes
        /// </summary>
        List<IObjectClass> ClassList { set; get; }

        /// <summary>
        /// (Unserialized) feature set name
        /// </summary>
        string FeatureSetName { set; get; }

        /// <summary>
        /// Marks a training as incompatible: configurations using it need to be retrained
        /// </summary>
        bool IsDeprecatedVigraTraining { init; get; }
    }
}
