// using calnera.classifierCS; // older core namespaces: nothing of them is used
// using calnera.commandPipeCS;
using calnera.objectstore;
// using calnera.remoting;
// using calnera.toolsets.machineLearning;
using calnera.units;
// using calnera.ImageCore;
using Microsoft.Extensions.Logging;
// using static calnera.classifierCS.LocalFeatureGroup;
// using static calnera.classifierCS.Training;
// using static calnera.processing.classifierpipe.ClassifierPipeCS.IpsClassifierPipeline;
// using static calnera.toolsets.machineLearning.MachineLearningToolset;
// using static calnera.toolsets.machineLearning.MachineLearningToolset.ClsTraining;
// using static calnera.toolsets.machineLearning.MachineLearningToolset2;

namespace calnera.browser.MachineLearningPalette.model
{
    /// <summary>
    /// Kinds of outcome a classifier training run can report to the panel.
    /// </summary>
    public enum ClassifierTrainingErrorType
    {
        NoError,
        UnspecifiedError,
        SimpleError,
        /// <summary>
        /// Distinguished from SimpleError by needing a message box.
        /// </summary>
        ErrorWithMessageBox,
        Warning
    }
}
