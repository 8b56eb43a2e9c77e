/*
 * Turns key/value progress reports from a Python training run into updates of a shared
 * TrainingProgress object. The base PythonJob, built from the start info, passes each reported
 * pair to SetKeyValue. This class handles the epoch, step and validation mean IoU keys and hands
 * every other key back to the base. An epoch report opens an epoch, step reports set the fraction
 * done within it, and a validation score closes it. Step and score reports are ignored while the
 * recorded epoch is not above zero.
 */
using System;

using calnera.ImageAbstraction;
using calnera.browser;
using calnera.browser.jobs;

namespace DeepLearningTrainer.data
{
    internal class PythonTrainingJob : PythonJob
    {
        public const string KEY_EPOCH = "epoch";
        public const string KEY_VAL_MEANIOU = "validation_MeanIoU";
        public const string KEY_STEP = "step";

        #region constructors

        public PythonTrainingJob(
            Document document,
            PythonStartInfo startInfo,
            TrainingProgress progress)
            : base(startInfo)
        {
            m_progress = progress;
        }

        #endregion constructors

        #region protected methods

        protected override void SetKeyValue(string key, string value)
        {
            switch (key)
            {
                case KEY_EPOCH:
                    // The first epoch report moves the state from StartTraining to Training; later
                    // reports leave the state as it is.
                    if (m_progress.TrainingState == TrainingStates.StartTraining)
                        m_progress.TrainingState = TrainingStates.Training;

                    int currentEpoch;
                    int totalEpochs;
                    if (TryParseCurrentTotal(value, out currentEpoch, out totalEpochs))
                    {
                        // Only a higher epoch number starts a new epoch, so a repeated report for
                        // the current epoch does not restart it.
                        if(currentEpoch > m_progress.Epoch)
                              m_progress.StartEpoch(currentEpoch, totalEpochs);
                    }
                    return;

                case KEY_STEP:
                    {
                        int currentStep;
                        int totalSteps;

                        if (m_progress.Epoch > 0 && TryParseCurrentTotal(value, out currentStep, out totalSteps))
                        {
                            // Example: step 30 of 120 sets Progress to 0.25. A negative step or a
                            // zero total is skipped, which also avoids dividing by zero.
                            if (currentStep >= 0 && totalSteps > 0)
                                m_progress.Progress = currentStep / (double)totalSteps;
                        }
                    }
                    return;

                case KEY_VAL_MEANIOU:
                    double iou;
                    // The score is parsed with the invariant culture, so "0.75" reads the same
                    // under any system locale. It closes the epoch currently recorded in the
                    // progress.
                    if(m_progress.Epoch > 0 && double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out iou))
                    { 
                        m_progress.EndEpoch(m_progress.Epoch, iou);
                    }
                    return;

                default:
                    base.SetKeyValue(key, value);
                    break;
            }
        }

        #endregion protected methods

        #region private fields

        private readonly TrainingProgress m_progress;

        #endregion private fields
    }
}
