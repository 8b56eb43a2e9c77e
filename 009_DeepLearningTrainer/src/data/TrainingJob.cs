/*
 * Runs a deep-learning training in three stages and reports the outcome. A sampling job first
 * writes training images and labels into a new document, a Python job then trains on them, and a
 * conversion job exports an ONNX model when training produced a checkpoint but no ONNX path. One
 * TrainingProgress instance is shared: the sampling monitor's handler writes to it and the Python
 * training job receives it, so observers of property changes see both stages. Output paths,
 * version and IoU are stored only on the success path, and the log entry records the final state
 * however run returns.
 */
using AITrainings;
using calnera.analysis.utils;
using calnera.browser;
using calnera.browser.jobs;
using static calnera.Browser;
using calnera.ImageAbstraction;
using DeepLearningTrainer.statistics;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Vision.Wpf.Controls;

namespace DeepLearningTrainer.data
{
    /// <summary>
    /// Class for running the training in a job (and thus asynchronously).
    /// </summary>
    class TrainingJob : DocumentJob
    {
        /// <summary>
        /// The list of training errors that occured at training.
        /// </summary>
        readonly List<string> m_errors = new();

        /// <summary>
        /// The list of training warnings that occured at training.
        /// </summary>
        readonly List<string> m_warnings = new();

        /// <summary>
        /// The training settings.
        /// </summary>
        readonly TrainingSettings m_settings;

        /// <summary>
        /// Handed to the log entry, and its TotalEpochs is filled in when the training job is
        /// built.
        /// </summary>
        private readonly TrainingSummaryData m_trainingSummaryData;

        /// <summary>
        /// The path to the onnx file.
        /// </summary>
        string/*?*/ m_onnx;

        /// <summary>
        /// The path to the checkpoint file.
        /// </summary>
        string/*?*/ m_checkpoint;

        /// <summary>
        /// The version string.
        /// </summary>
        string/*?*/ m_version;

        /// <summary>
        /// The IoU of the best checkpoint.
        /// </summary>
        float m_checkpointIoU;

        /// <summary>
        /// Kept after running because CreateTrainingJob reads the training document and image sets
        /// it produced.
        /// </summary>
        SamplingJob m_samplingJob;
        /// <summary>
        /// Read after running for its Result, Errors and the output paths in Variables.
        /// </summary>
        PythonJob m_coreTrainingJob;
        /// <summary>
        /// Only created when core training returns a checkpoint and version but no valid ONNX path.
        /// </summary>
        PythonJob m_conversionJob;

        /// <summary>
        /// Shared with the Python training job; the best mean IoU recorded here becomes
        /// CreatedCheckpointIoU.
        /// </summary>
        readonly TrainingProgress m_progress = new();

        /// <summary>
        /// Creates a new <see cref="TrainingJob"/> instance.
        /// </summary>
        /// <param name="settings">Settings for the training.</param>
        public TrainingJob( TrainingSettings settings, TrainingSummaryData trainingSummaryData) : base(settings.Document)
        {
            m_settings = settings;
            m_trainingSummaryData = trainingSummaryData;
        }

        /// <summary>
        /// Gets a list of errors that occurred at training.
        /// </summary>
        public IList<string> Errors => m_errors;

        /// <summary>
        /// Gets a list of warnings that occurred at training.
        /// </summary>
        public IList<string> Warnings => m_warnings;

        /// <summary>
        /// Gets the path to the ONNX file.
        /// </summary>
        public string/*?*/ OnnxModel
        {
            get => m_onnx;
            private set => m_onnx = value;
        }

        /// <summary>
        /// Gets the path to the checkpoint file.
        /// </summary>
        public string/*?*/ CreatedCheckpoint => m_checkpoint;

        /// <summary>
        /// Gets the version.
        /// </summary>
        public string/*?*/ Version => m_version;

        /// <summary>
        /// Gets the IoU of the best checkpoint.
        /// </summary>
        public float CreatedCheckpointIoU => m_checkpointIoU;

        public TrainingProgress Progress => m_progress;

        /// <inheritdoc/>
        public override JobResult run(IProgressMonitor monitor)
        {
            // Set when cancellation arrives during core training, so any checkpoint already
            // written can still be kept instead of discarding the run.
            bool stoppedEarly = false;
            // Two units of work, one for sampling and one for core training.
            monitor.BeginTask(2);
            var subMonitor1 = new SubProgressMonitor(monitor, 1);
            var subMonitor2 = new SubProgressMonitor(monitor, 1, SubProgressMonitorStyles.None);

            // The using block disposes the log entry on every return path, including early errors
            // and cancellation.
            using (TrainingLogEntry logEntry = new( m_settings.TrainingGuid.ToString(), m_trainingSummaryData, DLTrainingOption.CoreTraining.ToString(), m_settings.GPUIndex))
            {
                m_progress.TrainingState = TrainingStates.Sampling;

                subMonitor1.BeginTask("Prepare training data", 1);

                // Failures here are logged and marked on the log entry, but nothing is added to
                // Errors.
                if (string.IsNullOrEmpty(m_settings.TrainingDocumentPath))
                {
                    logEntry.SetTrainingState( TrainingResultState.Failed);
                    Logger.LogError("Training failed: training document path is not valid.");
                    return JobResult.ERROR;
                }

                var trainingDoc = DocumentHandler.createDocument(m_settings.TrainingDocumentPath, new StackDescription());
                if (trainingDoc == null)
                {
                    logEntry.SetTrainingState(TrainingResultState.Failed);
                    Logger.LogError("Training failed: couldn't create valid training document.");
                    return JobResult.ERROR;
                }

                // The training document's database and images are deleted once it is closed.
                DocumentHandler.SetAutoDeleteAfterClose(trainingDoc, DeleteDocumentMode.DeleteDatabaseAndImages);
                trainingDoc.Save(null);
                // Saved before locking so the document exists on disk when the sampling and Python
                // jobs use it.
                AcquireDocumentLock(trainingDoc);

                // Turns each class name into the tag name used for this training, so sampling
                // picks up only this training's class objects.
                string[] classTags = m_settings.ClassNames.Select(dlClass => ObjectsHelper.GetClassTagName(m_settings.TrainingName, dlClass)).ToArray();

                // Mirrors sampling progress into m_progress; the finally block detaches the
                // handler whatever the outcome.
                subMonitor1.ProgressChanged += Monitor_UpdateSamplingProgress;
                try
                {
                    m_samplingJob = new SamplingJob(m_settings.Document, m_settings.SourceImagesets, m_settings.GetPixelSize(), m_settings.Channels, m_settings.UseAllPlanesWithObject,
                        classTags, m_settings.RegionSize, m_settings.BatchSize, trainingDoc, m_settings.CoverageThreshold, m_settings.UseSimpleSampling);

                    JobRunner.RunJob(m_samplingJob, subMonitor1);
                }
                catch (Exception e)
                {
                    m_errors.Add(e.Message);
                    logEntry.SetTrainingState( TrainingResultState.Failed);
                    Logger.LogError(e, "Training failed in sampling step.");
                    return JobResult.ERROR;
                }
                finally
                {
                    subMonitor1.ProgressChanged -= Monitor_UpdateSamplingProgress;
                }
                // Cancellation is checked before the sampling result, so a canceled run reports
                // CANCELED rather than ERROR.
                if (monitor.IsCanceled)
                {
                    logEntry.SetTrainingState(TrainingResultState.Canceled);
                    return JobResult.CANCELED;
                }
                else if (m_samplingJob.Result == JobResult.ERROR || m_samplingJob.Errors.Count > 0)
                {
                    logEntry.SetTrainingState( TrainingResultState.Failed);
                    if (m_samplingJob.Errors.Count > 0) m_errors.AddRange(m_samplingJob.Errors);
                    Logger.LogError("Training failed in sampling step: couldn't prepare data for training.");
                    return JobResult.ERROR;
                }

                m_progress.TrainingState = TrainingStates.StartTraining;
                // Resets the value left over from sampling so training progress starts at zero.
                m_progress.Progress = 0;
                m_coreTrainingJob = CreateTrainingJob();
                // required for cancellation when deleting a running training while Python is still in sampling step
                subMonitor2.BeginTask("Run training", 1);
                JobRunner.RunJob(m_coreTrainingJob, subMonitor2);

                // Checked before cancellation: a failed training is an error even if the user also
                // canceled.
                if (m_coreTrainingJob.Result == JobResult.ERROR || m_coreTrainingJob.Errors.Count > 0)
                {
                    if (m_coreTrainingJob.Errors.Count > 0) m_errors.AddRange(m_coreTrainingJob.Errors);

                    logEntry.SetTrainingState( TrainingResultState.Failed);
                    Logger.LogError("Training failed in core training step: couldn't train a valid model.");
                    return JobResult.ERROR;
                }
                // Cancellation does not abort here; the run falls through so an existing
                // checkpoint and version can still be stored.
                if (monitor.IsCanceled)
                {
                    m_progress.TrainingState = TrainingStates.Stopping;
                    stoppedEarly = true;
                }
                // Overwrites the Stopping state at once, so observers may only see it briefly.
                m_progress.TrainingState = TrainingStates.CreateOnnx;

                m_coreTrainingJob.Variables.TryGetValue("onnx_path", out var onnx);
                m_coreTrainingJob.Variables.TryGetValue("checkpoint_path", out var checkpoint);
                m_coreTrainingJob.Variables.TryGetValue("version_path", out var version);

                // A usable result needs both a checkpoint and a version; the ONNX path is optional
                // because it can be produced by conversion.
                if (checkpoint.IsValid() && version.IsValid())
                {
                    if (!onnx.IsValid())
                    {
                        var convModelSettings = new ExportModelSettings
                        {
                            TrainingBaseFolder = m_settings.TrainingBaseFolder,
                            TrainingGuid = m_settings.TrainingGuid,
                            CheckpointFile = checkpoint,
                            ClassNames = m_settings.ClassNames,
                            ClassColors = m_settings.ClassColors,
                            PixelSize = m_settings.GetPixelSize(),
                            TargetFile = null,
                            ModelFormat = ModelFormats.ONNX,
                        };

                        // Runs synchronously without a progress monitor, so this step cannot be
                        // canceled through the job's monitor.
                        m_conversionJob = ExportModelJob.CreateExportModelPythonJob(convModelSettings);
                        JobRunner.RunJob(m_conversionJob);
                        m_conversionJob.Variables.TryGetValue("onnx_path", out onnx);
                        // The ONNX path is read again from the conversion job, and its absence
                        // alone counts as failure.
                        if (m_conversionJob.Result == JobResult.ERROR || m_conversionJob.Errors.Count > 0 || !onnx.IsValid())
                        {
                            if (m_conversionJob.Errors.Count > 0) m_errors.AddRange(m_conversionJob.Errors);
                            logEntry.SetTrainingState(TrainingResultState.Failed);
                            Logger.LogError("Training failed in conversion to ONNX step: couldn't create a valid ONNX model.");
                            return JobResult.ERROR;
                        }
                    }

                    // Taken from the mean IoU values gathered during training in the shared
                    // progress object.
                    m_checkpointIoU = (float)m_progress.MeanIoU.BestMeanIoU;
                    m_checkpoint = checkpoint;
                    m_onnx = onnx;
                    m_version = version;
                }
                else if (stoppedEarly && string.IsNullOrEmpty(checkpoint))
                {
                    logEntry.SetTrainingState(TrainingResultState.Canceled);
                    return JobResult.CANCELED;
                }
                else
                {
                    Logger.LogError("Training failed in core training step: couldn't create a valid checkpoint.");
                    logEntry.SetTrainingState( TrainingResultState.Failed);
                    return JobResult.ERROR;
                }
                // An early stop with a saved checkpoint still returns COMPLETE, but is logged as
                // StoppedEarly and never reaches the Finished state.
                if (stoppedEarly)
                    logEntry.SetTrainingState( TrainingResultState.StoppedEarly);
                else
                {
                    m_progress.TrainingState = TrainingStates.Finished;
                    logEntry.SetTrainingState( TrainingResultState.Succeeded);
                }
                
                return JobResult.COMPLETE;
            }
        }

        private void Monitor_UpdateSamplingProgress(IProgressMonitor sender, ProgressChangedEventArgs e)
        {
            // Copies the sub monitor's progress into the shared progress so observers see sampling
            // advance.
            m_progress.Progress = sender.Progress;
        }

        private PythonJob CreateTrainingJob()
        {
            var pixelSize = m_settings.GetPixelSize();
            // Epochs are derived from steps, batch size and the number of sampled planes, clamped
            // to at least 1 and at most MaxNumOfEpochs. Example: 1000 steps times batch 8 over 400
            // planes gives 20, so with a maximum of 50 the result is 20; with 10000 planes the
            // integer division gives 0, raised to 1.
            int epochs = Math.Min(m_settings.MaxNumOfEpochs, Math.Max(1, m_settings.NumberOfSteps * m_settings.BatchSize / m_samplingJob.TrainingImages.Bounds.SizeZ));
            int numClasses = m_settings.ClassNames.Length;

            // Written back so the log entry's summary holds the epoch count actually used.
            m_trainingSummaryData.TotalEpochs = epochs;

            // Arguments passed to the Python operation; the image set names refer to what the
            // sampling job wrote into the training document.
            var args = new JObject
            {
                ["document"] = m_samplingJob.TrainingDocument.getFilePath(),
                ["imageset_input"] = m_samplingJob.TrainingImages.Name,
                ["imageset_ground_truth"] = m_samplingJob.TrainingLabels.Name,
                ["input_size"] = m_settings.TileSize,
                ["batch_size"] = m_settings.BatchSize,
                ["number_of_classes"] = m_settings.ClassNames.Length,
                ["class_names"] = JArray.FromObject(m_settings.ClassNames),
                ["class_colors"] = JArray.FromObject(m_settings.ClassColors),
                ["ignore_label"] = numClasses,
                ["pixel_size"] = JArray.FromObject(new double[] { pixelSize.X, pixelSize.Y }),
                ["training_name"] = m_settings.TrainingGuid,
                ["base_folder"] = m_settings.TrainingBaseFolder,
                ["early_stopping"] = m_settings.TrainingEarlyStopping,
                ["number_of_epochs"] = epochs,
                ["gpu_index"] = m_settings.GPUIndex,
                ["starting_checkpoint"] = m_settings.CheckpointPath,
                ["learning_rate"] = m_settings.LearningRate
            };

            var pythonInfo = new PythonStartInfo
            {
                Operation = m_settings.TrainingOperation,
                Args = args
            };

            // Passing m_progress lets the Python job report epochs and IoU into the same object
            // this class exposes as Progress.
            return new PythonTrainingJob(Document, pythonInfo, m_progress);
        }

        /// <summary>
        /// Fetched again on each access, under the DLController type.
        /// </summary>
        private ILogger Logger => LogManager.GetLogger(typeof(DLController));
    }

    /// <summary>
    /// Training state and progress that the UI can bind to; each setter raises PropertyChanged only
    /// when the value actually changes.
    /// </summary>
    class TrainingProgress : PropertyChangedModel
    {
        private readonly EpochMeanIoUList m_meanIoU;

        private TrainingStates m_trainingState;
        private double m_progress;
        private int m_epoch;
        private int m_totalEpochs;
        private double m_totalProgress;

        public TrainingProgress()
        {
            m_meanIoU = new();
        }

        public TrainingStates TrainingState
        {
            get { return m_trainingState; }
            set
            {
                if (m_trainingState != value)
                {
                    m_trainingState = value;
                    OnPropertyChanged(nameof(TrainingState));
                }
            }
        }

        public double Progress
        {
            get { return m_progress; }
            set
            {
                if (m_progress != value)
                {
                    m_progress = value;
                    OnPropertyChanged(nameof(Progress));
                }
            }
        }

        public double TotalProgress
        {
            get { return m_totalProgress; }
            // Only changed by EndEpoch, as the share of completed epochs.
            private set
            {
                if (m_totalProgress != value)
                {
                    m_totalProgress = value;
                    OnPropertyChanged(nameof(TotalProgress));
                }
            }
        }

        public int Epoch
        {
            get { return m_epoch; }
            private set
            {
                if (m_epoch != value)
                {
                    m_epoch = value;
                    OnPropertyChanged(nameof(Epoch));
                }
            }
        }

        public int TotalEpochs
        {
            get { return m_totalEpochs; }
            private set
            {
                if (m_totalEpochs != value)
                {
                    m_totalEpochs = value;
                    OnPropertyChanged(nameof(TotalEpochs));
                }
            }
        }

        /// <summary>
        /// The list object itself never changes, so EndEpoch raises the change notification by hand
        /// after adding to it.
        /// </summary>
        public EpochMeanIoUList MeanIoU => m_meanIoU;

        public void StartEpoch(int currentEpoch, int totalEpochs)
        {
            // Only reacts to a new epoch number; repeated calls for the same epoch leave
            // TotalEpochs and Progress untouched.
            if (m_epoch != currentEpoch)
            {
                Epoch = currentEpoch;
                TotalEpochs = totalEpochs;
                // Per-epoch progress restarts at zero for each new epoch.
                Progress = 0;
            }
        }

        public void EndEpoch(int epoch, double meanIoU)
        {
            m_meanIoU.Add(epoch, meanIoU);
            OnPropertyChanged(nameof(MeanIoU));
            // Guarded so no division happens before StartEpoch has set a total. Example: ending
            // epoch 5 of 20 gives TotalProgress 0.25.
            if (m_totalEpochs > 0)
                TotalProgress = (double)epoch / (double)m_totalEpochs;
        }
    }
}
