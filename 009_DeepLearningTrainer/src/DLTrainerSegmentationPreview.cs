/*
 * Runs segmentation preview jobs on the part of the image visible in a viewer and draws the
 * resulting objects, colored per class, through a preview adapter. SetStackViewModel binds a
 * viewer and creates the adapter, and UpdatePreview then either starts a job through Run or clears
 * everything, depending on the preview toggle. Run cancels the whole preview job family before it
 * schedules a new SegmentationJob. m_previewJob marks the one job whose progress and completion
 * are acted on, so results from cancelled or superseded jobs are dropped. Finished results are
 * kept in m_previewResult, so class filtering and style changes can be reapplied without
 * recomputing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using calnera;
using calnera.analysis.preview;
using static calnera.Browser;
using calnera.browser;
using calnera.browser.jobs;
using calnera.browser.preview;
using calnera.ImageAbstraction;
using calnera.objectstore.styles;
using DeepLearningTrainer.Resources;
using DeepLearningTrainer.data;
using Vision.Wpf.Controls;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Log4NetCompatibility = Microsoft.Extensions.Logging.Log4NetCompatibility;

using Color = System.Windows.Media.Color;

namespace DeepLearningTrainer
{
    /// <summary>
    /// Preview of training results (to visualize quality).
    /// </summary>
    internal class DLTrainerSegmentationPreview : IDisposable, IJobProgressProvider
    {
        /// <summary>
        /// Supplies the trainer view model, document, job family and ONNX model; only UpdatePreview
        /// checks it for null.
        /// </summary>
        private DLController m_controller;
        /// <summary>
        /// Viewer whose visible area, plane, time point and scope define the preview input; while
        /// it is null no preview settings can be built.
        /// </summary>
        private StackViewModel m_stackViewModel;
        /// <summary>
        /// The single output layer requested from the job; its Name is also the key used to pick
        /// the result objects when the job finishes.
        /// </summary>
        private PreviewLayerDescription[] m_previewLayers;

        // used to store preview data
        private List<calnera.objectstore.StorageObject> m_previewResult;

        // jobs
        private SegmentationJob m_previewJob;
        /// <summary>
        /// Draws into the viewer's preview layer; it is recreated for each stack view model and is
        /// null when none is bound, hence the null-conditional calls.
        /// </summary>
        private IPreviewAdapter m_previewAdapter;

        /// ---------------------------------------------------------------------------

        internal DLTrainerSegmentationPreview(DLController controller)
        {
            // controller
            m_controller = controller;

            // predefine layer output
            m_previewLayers = new[]
            {
                new PreviewLayerDescription
                {
                    Id = "Result",
                    Name = "Result",
                    Type = PreviewLayerType.Segments
                }
            };

            // register once (first show) for global progress reporting for Preview Job(s)
            JobManager.registerFamilyProgressProvider(this, m_controller.DLTrainerPreviewJobFamily);
        }

        /// ---------------------------------------------------------------------------
        #region IJobProgressProvider Implementation

        public void BeginProgress(JobProgressMonitor jobProgressMonitor)
        {
            // Attach to progress property change event:
            jobProgressMonitor.ProgressChanged += PreviewJob_ProgressChanged;
        }

        public void EndProgress(JobProgressMonitor jobProgressMonitor)
        {
            // Detach from progress property change event:
            jobProgressMonitor.ProgressChanged -= PreviewJob_ProgressChanged;
        }

        #endregion
        /// ---------------------------------------------------------------------------
        #region IDisposable Implementation

        public void Dispose()
        {
            // cancel all preview jobs
            JobManager.cancelFamily(m_controller.DLTrainerPreviewJobFamily);

            // Pairs with the registration in the constructor so the job manager stops reporting
            // this family's progress to a disposed object.
            JobManager.unregisterFamilyProgressProvider(this, m_controller.DLTrainerPreviewJobFamily);

            if (m_previewAdapter != null)
            {
                // Removes the preview content from the viewer before the adapter reference is
                // dropped.
                m_previewAdapter.EndEdit();
                m_previewAdapter = null;
            }

            m_previewJob = null;
        }
        #endregion
        /// ---------------------------------------------------------------------------
        #region Preview

        internal void SetStackViewModel(StackViewModel stackViewModel)
        {
            // Cancels jobs and removes content that belong to the previous viewer, so they do not
            // carry over to the new one.
            ClearPreview();
            m_stackViewModel = stackViewModel;

            if (m_stackViewModel == null)
            {
                m_previewAdapter = null;
                return;
            }

            ViewerContext context = m_stackViewModel.ViewModelEventHandler as ViewerContext;
            // The adapter targets the Preview layer of this viewer's context, and the result is
            // recomputed at once for the new view if preview is on.
            m_previewAdapter = PreviewAdapterFactory.CreatePreviewAdapter(context, ViewerLayer.Preview, null);

            UpdatePreview();
        }

        internal void ClearPreview()
        {
            // cancel all preview jobs
            JobManager.cancelFamily(m_controller.DLTrainerPreviewJobFamily);
            m_previewJob = null;

            // make notification disappear, remove all content from viewer
            m_previewAdapter?.HideNotifications();
            m_previewAdapter?.EndEdit();

            m_previewResult = null;
        }

        internal void UpdatePreviewStyles()
        {
            m_previewAdapter?.UpdateStyles(GetPreviewStyles());
        }

        internal void UpdatePreviewResultVisibility()
        {
            // Nothing is drawn until a job has delivered a result.
            if (m_previewResult != null)
            {
                // remove all temporary objects from viewer
                m_previewAdapter?.ClearTemporaryObjects();

                // A null name means no single class is selected, and all result objects are shown.
                string selectedClassName = m_controller.TrainerViewModel.Preview.SelectedPreviewClass.Class?.Name;

                IEnumerable<calnera.objectstore.StorageObject> objects;
                if (selectedClassName != null)
                {
                    // Keeps only objects with a tag whose name equals the selected class; with
                    // classes Background and Class 1 and Class 1 selected, Background objects are
                    // hidden.
                    objects = m_previewResult.Where(obj => obj.Tags.Any(tag => tag.Name == selectedClassName));
                }
                else
                {
                    objects = m_previewResult;
                }

                // Draws the filtered objects with the current per-class styles, after the
                // temporary objects from the last call were cleared above.
                m_previewAdapter?.BeginEdit(objects, GetPreviewStyles());
            }
        }

        internal void UpdatePreview()
        {
            // Returns without doing anything while the controller, its view model or its document
            // is missing.
            if (m_controller == null || m_controller.TrainerViewModel == null || m_controller.Document == null)
                return;

            if (m_controller.TrainerViewModel.Preview.IsPreviewOn)
            {
                Run();
            }
            else
            {
                ClearPreview();
            }
        }

        #endregion
        /// ---------------------------------------------------------------------------
        #region Implementation

        private void Run()
        {
            var validationMessages = new List<ValidationMessage>();

            // Cancelling the whole family stops every preview still running. Clearing m_previewJob
            // makes late progress and finish events from those jobs be ignored.
            JobManager.cancelFamily(m_controller.DLTrainerPreviewJobFamily);
            m_previewJob = null;

            // make notification disappear, remove all content from viewer
            m_previewAdapter?.HideNotifications();
            m_previewAdapter?.EndEdit();

            m_previewResult = null;

            // create custom job settings: preview area!
            SegmentationPreviewSettings customSettings = CreateSegmentationPreviewSettings();
            // Settings are null only when no stack view model is bound; this error replaces the
            // run errors shown to the user.
            if (customSettings == null)
            {
                validationMessages.Add(ValidationMessage.Error("Preview failed", $"Could not calculate preview!"));
                m_controller.TrainerViewModel.Validation.RunErrors = validationMessages.ToArray();
                return;
            }

            // start preview job using custom settings and own executor
            var job = new SegmentationJob(customSettings, m_controller.DLTrainerPreviewJobFamily);
            try
            {
                job.JobFinished += PreviewJob_JobFinished;
                JobManager.schedule(job);
                // Assigned only after scheduling succeeds, so a failed schedule leaves no current
                // job.
                m_previewJob = job;
            }
            catch (Exception e)
            {
                // The user sees a short message; the full exception goes to the log.
                validationMessages.Add(ValidationMessage.Error("Preview failed", $"Check the DLTrainer error log for more info."));
                ILogger Logger = Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(DLController));
                Log4NetCompatibility.Error(Logger, $"Error executing step: {Environment.NewLine}{e}");
            }
            finally
            {
                // Also runs on success, so an empty array clears earlier run errors.
                m_controller.TrainerViewModel.Validation.RunErrors = validationMessages.ToArray();
            }
        }

        /// <summary>
        /// A sender percentage of 0 is shown as the preparation phase, and any higher value as
        /// calculation progress.
        /// </summary>
        private void PreviewJob_ProgressChanged(IProgressMonitor sender, ProgressChangedEventArgs e)
        {
            // synchronize event
            BrowserUI.RunAsync(() =>
            {
                // ignore events arriving after the job has finished
                if (m_previewJob == null)
                    return;

                // inform user via popup message in viewer
                if (sender.Percentage > 0)
                {
                    m_previewAdapter?.ShowProgressNotification("Calculating preview...", sender.Percentage);
                }
                else
                {
                    m_previewAdapter?.ShowTextNotification("Preparing preview...");
                }
            });
        }

        SegmentationPreviewSettings CreateSegmentationPreviewSettings()
        {
            if (m_stackViewModel == null)
                return null;

            StackViewModel stackViewModel = m_stackViewModel;
            ViewerContext context = m_stackViewModel.ViewModelEventHandler as ViewerContext;

            var imageset = stackViewModel.getScope();
            // The viewer's full on-screen rectangle, from 0,0 to its width and height, is mapped
            // into data coordinates so the job segments only what is currently visible.
            Rectangle vExtent = context.getViewerBounds();
            Rectangle dataLocation =
                stackViewModel.TransformViewerRectangle(new System.Drawing.Rectangle(0, 0, vExtent.Width, vExtent.Height)).Bounds;

            // Plane and tick are narrowed to int. Channel ids and class infos are copied into new
            // arrays at call time, so later edits need a new run.
            return new SegmentationPreviewSettings
            {
                Document = m_controller.Document,
                SourceImageset = imageset,
                Plane = (int)stackViewModel.getPlane(),
                Timepoint = (int)stackViewModel.getTick(),
                Channels = m_controller.TrainerViewModel.SelectedChannels.Select(ch => ch.Id).ToArray(),
                PreviewLayers = m_previewLayers,
                ViewerDataLocation = dataLocation,
                Classes = m_controller.TrainerViewModel.Classes.Select(clz => new PreviewClassInfo(clz.Name, clz.Color)).ToArray(),
                OnnxModel = m_controller.TrainerViewModel.OnnxModel
            };
        }

        private void PreviewJob_JobFinished(Job job)
        {
            // synchronize event
            BrowserUI.RunUI(() =>
            {
                // Only segmentation jobs carry preview results; other job types are ignored.
                if (!(job is SegmentationJob segmentationJob))
                    return;

                // Unsubscribed for every finished segmentation job, stale ones included, so no
                // handler stays attached to a finished job.
                segmentationJob.JobFinished -= PreviewJob_JobFinished;

                // catch finished previous job
                if (segmentationJob == m_previewJob)
                {
                    // remove preview notification
                    m_previewAdapter?.HideNotifications();
                    // Reset before the outcome is checked, so a failed or cancelled current job
                    // leaves the viewer without a result.
                    m_previewResult = null;
                    m_previewJob = null;

                    // check if preview job was successful
                    if (job.State == JobState.Completed && job.Result == JobResult.Success)
                    {
                        var feedbackMessages = new List<FeedbackMessage>();

                        // remove feedback messages
                        m_previewAdapter?.HideMessages();

                        // TryGetValue writes straight into m_previewResult; if the Result layer is
                        // missing it stays null and nothing is drawn.
                        if (segmentationJob.PreviewResult.LayerObjects.TryGetValue(m_previewLayers[0].Name, out m_previewResult))
                        {
                            // update preview result
                            UpdatePreviewResultVisibility();
                        }

                        // show feedback messages
                        foreach (var error in segmentationJob.Errors)
                        {
                            // Errors are added before warnings, so they come first in the message
                            // list.
                            feedbackMessages.Add(new FeedbackMessage { Type = FeedbackMessageType.Error, Text = error });
                        }

                        foreach (var warning in segmentationJob.Warnings)
                        {
                            feedbackMessages.Add(new FeedbackMessage { Type = FeedbackMessageType.Warning, Text = warning });
                        }

                        m_previewAdapter?.ShowMessages(feedbackMessages.ToArray());
                    }
                }
            });
        }

        private IEngineRule[] GetPreviewStyles()
        {
            var rules = new List<IEngineRule>();

            foreach (TrainerClassViewModel item in m_controller.TrainerViewModel.Classes)
            {
                var previewStyle = new ObjectStyle();
                // Converts the WPF class color to a packed ARGB int; for example A=255, R=0,
                // G=128, B=255 becomes 0xFF0080FF.
                previewStyle.Color = new StyleColor(System.Drawing.Color
                        .FromArgb(item.Color.A, item.Color.R, item.Color.G, item.Color.B)
                        .ToArgb()
                );
                // Every class uses the same preview opacity setting.
                previewStyle.Opacity2D = m_controller.TrainerViewModel.Preview.PreviewOpacity;

                // One rule per class, keyed by the class name that UpdatePreviewResultVisibility
                // also uses for filtering.
                rules.Add(new PreviewEngineRule(previewStyle, item.Name));
            }
            return rules.ToArray();
        }

        #endregion
    }
}
