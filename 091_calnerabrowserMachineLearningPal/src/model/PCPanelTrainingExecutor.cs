/*
 * Runs classifier training for the controller by installing Train as its ExecuteTraining delegate.
 * Train works on the UI thread and checks that training is needed and that every class has
 * objects. ExecuteTraining then checks channels and fills the automatic feature set, and
 * ScheduleJob cancels competing jobs before handing a train or auto-train job to the job manager.
 * OnTrainingFishined finally passes the classifier, or null, to the caller's callback and records
 * any warning or error in the view model's LastError. Preview runs also place a progress figure on
 * the viewer's preview layer.
 */
using calnera.analysis.classifier;
using calnera.browser.drawing;
using calnera.browser.jobs;
using calnera.browser.MachineLearningPalette.model.preview;
using calnera.objectstore.features;
using System.Linq;
using System.Windows.Forms;


namespace calnera.browser.MachineLearningPalette.model
{
    internal class PCPanelTrainingExecutor
    {
        PCPanelController controller;
        PreviewProgressFigure progressFigure;

        /// <summary>
        /// Takes the preview's progress figure once; from then on, the controller's ExecuteTraining
        /// runs Train with the given callback, flags and preview switch.
        /// </summary>
        public PCPanelTrainingExecutor(PCPanelController pcPanelController)
        {
            controller = pcPanelController;
            progressFigure = controller.Preview.ProgressFigure;
            controller.ExecuteTraining = (action, flags, preview) => Train(action, flags, preview);
        }

        /// <summary>
        /// The progress figure is shown and added to the preview layer only for preview runs, and
        /// removed for full runs, before any check that may end the method early.
        /// </summary>
        private void ExecuteTraining(System.Action<calnera.analysis.classifier.classifier.model.MLOnnxInMemoryClassifier> trainingFinished, JobSchedulingFlags flags, bool previewTraining)
        {
            progressFigure.ShowProgress = previewTraining;
            progressFigure.Visible = previewTraining;

            LayeredPane layeredPane = BrowserUI.ViewerManager.getLayeredPane(controller.ViewerContext);
            if (layeredPane != null)
            {
                Layer previewLayer = layeredPane.getPreviewLayer();
                if (previewTraining)
                {
                    previewLayer.add(progressFigure);
                }
                else
                {

                    previewLayer.remove(progressFigure);
                }
            }

            // With no channel selected, a message box is shown and the callback is never called.
            if (controller.ViewModel.SelectedChannels.Count() == 0) {
                System.Windows.Forms.MessageBox.Show(Resources.ResourceStrings.ImageML_MessageBox_NotEnoughChannel_Text, Resources.ResourceStrings.ImageML_MessageBox_NotEnoughChannel_Caption, MessageBoxButtons.OK);
                return;
            }

            // For the template with ID Automatic, its feature set is replaced by that of the
            // built-in Automatic template and the auto-train job is used. Any other template goes
            // to a normal training job.
            if (controller.GetOrSetValidFeatureTemplateSelection().ID == "Automatic")
            {
                controller.GetOrSetValidFeatureTemplateSelection().FeatureSet.Clear();
                foreach (ClassifierFeature f in FeatureSetHelper.GetBuiltInFeatureTemplates().Where(t => t.ID == "Automatic").FirstOrDefault().FeatureSet)
                {
                    controller.GetOrSetValidFeatureTemplateSelection().FeatureSet.Add(f);
                }
                // Schedule auto training
                StartTrainingWithAutoFeatures(trainingFinished, flags, previewTraining);
                return;
            }
            try
            {
                // Schedule training
                StartTraining(trainingFinished, flags, previewTraining);
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        private void StartTrainingWithAutoFeatures(System.Action<calnera.analysis.classifier.classifier.model.MLOnnxInMemoryClassifier> trainingFinished, JobSchedulingFlags flags, bool previewTraining)
        {
            AutoTrainClassifierJob autoClassifierJob = TrainJobFactory.CreateAutoTrainJob(controller);
            ScheduleJob(autoClassifierJob, trainingFinished, flags, previewTraining);

        }

        private void StartTraining(System.Action<calnera.analysis.classifier.classifier.model.MLOnnxInMemoryClassifier> trainingFinished, JobSchedulingFlags flags, bool previewTraining)
        {
            TrainClassifierJob trainClassifierJob = TrainJobFactory.CreateTrainJob(controller);
            ScheduleJob(trainClassifierJob, trainingFinished, flags, previewTraining);
        }

        /// <summary>
        /// Preview jobs get the preview sub-family, so they can be cancelled apart from full
        /// training.
        /// </summary>
        private void ScheduleJob(AbstractTrainClassiferJob job, System.Action<calnera.analysis.classifier.classifier.model.MLOnnxInMemoryClassifier> trainingFinished, JobSchedulingFlags flags, bool previewTraining)
        {
            job.Family = controller.PCPanelTrainJobFamily;
            if (previewTraining)
            {
                job.SubFamily = controller.PCPanelPreviewJobFamily;
            }
            else
            {
                job.SubFamily = null;
            }

            // For asynchronous runs, the finish handler is attached before scheduling, so it is in
            // place by the time the job can finish. Synchronous runs are handled after schedule
            // returns instead, so the result is processed once either way.
            if ((flags & JobSchedulingFlags.RunSynchronously) != JobSchedulingFlags.RunSynchronously)
            {
                job.JobFinished += (c) =>
                {
                    OnTrainingFishined(job, trainingFinished);
                };
            }

            // Cancelling before scheduling clears older jobs without touching the new one. A
            // preview cancels only the preview family, while a full run cancels by the training
            // family, which preview jobs also carry.
            if (previewTraining)
            {
                Browser.JobManager.cancelFamily(controller.PCPanelPreviewJobFamily);
            }
            else
            {
                Browser.JobManager.cancelFamily(controller.PCPanelTrainJobFamily);
            }
            Browser.JobManager.schedule(job, flags);
            // Bit test on the flag: with RunSynchronously, the result is processed right after
            // schedule returns.
            if ((flags & JobSchedulingFlags.RunSynchronously) == JobSchedulingFlags.RunSynchronously)
            {
                OnTrainingFishined(job, trainingFinished);
            }
        }

        /// <summary>
        /// Returns without calling the callback if the controller or its view model is gone.
        /// Otherwise, on the UI thread, the callback receives the job's classifier only on success
        /// and null for any other result, before LastError is updated.
        /// </summary>
        private void OnTrainingFishined(AbstractTrainClassiferJob job, System.Action<calnera.analysis.classifier.classifier.model.MLOnnxInMemoryClassifier> trainingFinished)
        {
            if (controller == null || controller.ViewModel == null)
            {
                return;
            }

            BrowserUI.RunUI(() =>
            {
                trainingFinished(job.Result == JobResult.Succeeded ? job.Classifier : null);
                if (job.Result == JobResult.Succeeded)
                {
                    // Success clears the last error only when the classifier came back trained; a
                    // non-empty status warning then becomes a warning entry.
                    if (job.Classifier != null && job.Classifier.IsTrained)
                    {
                        controller.ClearLastError();
                        if (job.StatusWarning != "")
                        {
                            controller.ViewModel.LastError = ModelTrainingResultError.SimpleWarning(job.StatusWarning);
                        }
                    }
                }
                else if (job.Result == JobResult.Failed || job.Result == JobResult.None)
                {
                    // A TrainingMessageBoxException becomes a complex error shown in a message
                    // box; any other known problem sets a simple error with its message.
                    if (job.KnownProblem != null)
                    {
                        if (job.KnownProblem is TrainingMessageBoxException knownProblem)
                        {
                            controller.ViewModel.LastError = ModelTrainingResultError.ComplexError(job.KnownProblem.Message, knownProblem.ErrorMessageLong);
                            MessageBox.Show(controller.ViewModel.LastError.ErrorMessageLong, "Could not complete training", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                        else
                        {
                            controller.ViewModel.LastError = ModelTrainingResultError.SimpleError(job.KnownProblem.Message);
                        }
                    }
                    else
                    {
                        // A discarded job with no result sets no error and leaves LastError
                        // unchanged; other failures without a known problem get the generic
                        // message.
                        if (!((job.Result == JobResult.None) && (job.State == JobState.Discarded)))
                        {
                            controller.ViewModel.LastError = ModelTrainingResultError.SimpleError("Training failed.");
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Does nothing unless the classifier is missing or untrained, or the view model is dirty;
        /// in that case executeAfterFinish is not called.
        /// </summary>
        private void Train(System.Action<calnera.analysis.classifier.classifier.model.MLOnnxInMemoryClassifier> executeAfterFinish, JobSchedulingFlags flags, bool previewTraining)
        {
            BrowserUI.RunUI(() =>
            {
                if (controller?.ViewModel == null)
                {
                    return;
                }
                if (controller.ViewModel?.Classifier == null || !controller.ViewModel.Classifier.IsTrained || controller.ViewModel.IsDirty)
                {
                    // Check if all configurations are valid.
                    bool checkAllClasses = controller.CheckTrainingPossible(out System.Collections.Generic.List<int> emptyClasses);
                    calnera.analysis.classifier.MLPixelTrainerConfig config = controller.CreateConfiguration();
                    // In emptyClasses, a zero marks a class without objects, and the loop below
                    // reads config.Classifier.Classes at the same positions; any zero blocks
                    // training and only a message is shown.
                    if (!checkAllClasses)
                    {
                        // FindIndex returns the position of the first class with zero samples.
                        int emptyIndex = emptyClasses.FindIndex(value => value == 0);
                        string emptyClassString = config.Classifier.Classes[emptyIndex].Name;
                        // Collects every further zero entry into a comma list. For example, values
                        // [4, 0, 2, 0] for classes A to D give emptyIndex 1 and "B, D".
                        for (int i = emptyIndex + 1; i < emptyClasses.Count; i++)
                        {
                            if (emptyClasses[i] == 0)
                            {
                                emptyClassString += ", " + config.Classifier.Classes[i].Name;
                            }
                        }
                        // The singular text is picked when emptyClasses holds one entry, and the
                        // plural text otherwise.
                        if (emptyClasses.Count == 1)
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format(Resources.ResourceStrings.ImageML_MessageBox_NoObjectsForClass_Text, emptyClassString), Resources.ResourceStrings.ImageML_MessageBox_NoObjectsForClass_Caption);
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format(Resources.ResourceStrings.ImageML_MessageBox_NoObjectsForClasses_Text, emptyClassString), Resources.ResourceStrings.ImageML_MessageBox_NoObjectsForClass_Caption);
                        }
                    }
                    else
                    {
                        // Wraps the callback so that a null executeAfterFinish is tolerated.
                        ExecuteTraining((calnera.analysis.classifier.classifier.model.MLOnnxInMemoryClassifier classifier) =>
                        {
                            executeAfterFinish?.Invoke(classifier);
                        }, flags, previewTraining);
                    }
                }
            });
        }
    }
}
