/*
 * Runs isosurface extraction from a menu command. ExtractIsosurfaceAction wraps the context's
 * EveViewerModel in an IsosurfaceExtractor. RunExtraction shows a dialog, stores its meshing
 * choices in MeshingPreferences and passes on channel, threshold and color; RunExtractionHeadless
 * takes those values as arguments instead. Both paths reach RunSurfaceExtractionCore, which
 * validates the volume and schedules a MeshExtractionJob for the model's current tick. When the
 * job finishes, the handler saves a successful surface as a named object or, on failure, offers a
 * retry that reopens the dialog.
 */
using calnera.browser;
using calnera.eveviewer;
using calnera.eveviewer.geometry;
using calnera.eveviewer.geometry.objects;
using System;
using System.Windows.Forms;
using Browser = calnera.Browser;
using calnera.eveviewer.palettes;
using calnera.browser.export;
using calnera.videoexport;
using calnera.objectstore.meshing;
using calnera.objectstore.meshing.preferences;

namespace calnera.eveviewer.actions
{
    #region ExtractIsosurface Action

    internal class ExtractIsosurfaceAction : UIContributionInfo
    {
        public ExtractIsosurfaceAction()
        {
            id = "eveviewer.extractsurface";
            label = "Extract Isosurface...";
            sortLabel = "10";

            menubarPath = calnera.browser.menus.MenuEntryIds.Combine("Objects", "Surfaces");
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            var viewModel = viewerContext.getViewModel() as EveViewerModel;
            if (viewModel == null)
                return;

            IsosurfaceExtractor extractor = new IsosurfaceExtractor(viewModel);
            extractor.RunExtraction();
        }
    }

    /// <summary>
    /// Each instance serves one extraction request. The JobFinished subscription holds a reference
    /// to it until the job completes, and m_tag is passed along to the saved surface object.
    /// </summary>
    internal class IsosurfaceExtractor
    {
        private EveViewerModel m_viewerModel;
        /// <summary>
        /// Stays null when the single-argument constructor is used.
        /// </summary>
        private string m_tag;

        public IsosurfaceExtractor(EveViewerModel viewModel, string tag):this(viewModel)
        {
            m_tag = tag;
        }

        public IsosurfaceExtractor(EveViewerModel viewModel)
        {
            m_viewerModel = viewModel;
        }

        /// <summary>
        /// Skips the dialog and leaves MeshingPreferences unchanged. surfaceQuality and
        /// errorTolerance go straight to the core for this run only. The color comes from
        /// Utilities.GetBrightestColor applied to the channel's ITF with 0.75.
        /// </summary>
        public void RunExtractionHeadless(int channel, float threshold, System.Drawing.Color color, SurfaceQuality surfaceQuality, int errorTolerance)
        {
            color = Utilities.GetBrightestColor(m_viewerModel.InternalModel.RenderSettings.GetChannels()[channel].ITF, 0.75f);
            RunSurfaceExtractionCore((int)m_viewerModel.getTick(), channel, threshold, color, surfaceQuality, errorTolerance);
        }

        public void RunExtraction()
        {
            ExtractIsosurfaceDialog dialog = new ExtractIsosurfaceDialog(m_viewerModel);
            dialog.StartPosition = FormStartPosition.CenterParent;
            // Any result other than OK, including closing the dialog, returns before any
            // preference is written.
            if (BrowserUI.WindowManager.showDialog(dialog) != DialogResult.OK)
                return;

            MeshingPreferences.IsoSurfaceSmoothing = dialog.Smoothing;
            // The dialog reports precision, but the preference stores error as its complement out
            // of 100. For example, a precision of 80 stores an error of 20.
            MeshingPreferences.IsoSurfaceError = 100 - dialog.SurfacePrecision;
            MeshingPreferences.IsoSurfaceQuality = dialog.SurfaceQuality;
            // No quality or tolerance arguments are passed, so the core reads the values just
            // written to MeshingPreferences.
            RunSurfaceExtractionCore((int)m_viewerModel.getTick(), dialog.SelectedChannel, (float)dialog.SelectedThreshold, dialog.SelectedColor);

        }

        private void RunSurfaceExtractionCore(int frame, int channel, float threshold, System.Drawing.Color color, SurfaceQuality? cSurfaceQuality = null, int? cErrorTolerance = null)
        {
            // Each axis needs at least two samples. An empty source list, or a first volume source
            // only one voxel thick in X, Y or Z, is rejected before any job is created.
            if (m_viewerModel.InternalModel.VolumeSources.Count == 0 ||
                m_viewerModel.InternalModel.VolumeSources[0].VolumeProperties.SizeX < 2 ||
                m_viewerModel.InternalModel.VolumeSources[0].VolumeProperties.SizeY < 2 ||
                m_viewerModel.InternalModel.VolumeSources[0].VolumeProperties.SizeZ < 2)
            {
                MessageBox.Show("Image data is invalid or too small.", Browser.Product.GetApplicationName(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                Microsoft.Extensions.Logging.Log4NetCompatibility.Error(Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(MeshExtractor)),"Data Size is invalid.");
                return;
            }
            // Explicit arguments from the headless path take priority; otherwise the preference
            // values apply. Smoothing always comes from preferences, and SourceDataResolution is
            // fixed at 1024.
            var surfaceQuality = cSurfaceQuality ?? MeshingPreferences.IsoSurfaceQuality;
            var errorTolerance = cErrorTolerance ?? MeshingPreferences.IsoSurfaceError;
            MeshQuality quality = new MeshQuality() { ErrorTolerance = errorTolerance, SourceDataResolution=1024, QualityLevel = surfaceQuality, SmoothingIterations = MeshingPreferences.IsoSurfaceSmoothing };
           MeshExtractionJob extractionJob = new MeshExtractionJob(m_viewerModel.getDocument());
            extractionJob.setExtractionProperties(m_viewerModel.DataReader, m_viewerModel.InternalModel, channel, threshold, color, quality, frame);
            // The handler is attached before scheduling, so an immediately scheduled job cannot
            // finish before anyone is listening.
            extractionJob.JobFinished += extractionJob_JobFinished;
            Browser.JobManager.schedule(extractionJob, calnera.browser.jobs.JobSchedulingFlags.Immediately);
        }

        private void extractionJob_JobFinished(calnera.browser.jobs.Job job)
        {
            MeshExtractionJob meshJob = (MeshExtractionJob)job;

            // A canceled job produces neither a saved surface nor a retry prompt.
            if (meshJob.Result == calnera.browser.jobs.JobResult.Canceled)
                return;

            Surface lastExtractedSurface = meshJob.ExtractedSurface;
            if (meshJob.Result == calnera.browser.jobs.JobResult.Succeeded && lastExtractedSurface != null)
            {
                // With channel 1 and threshold 50, the saved object is named "Isosurface (Ch: 1,
                // Thr. 50)". A successful job with no surface saves nothing and shows nothing.
                var name = String.Format("Isosurface (Ch: {0}, Thr. {1})", lastExtractedSurface.Channel, lastExtractedSurface.Threshold);
                ObjectProvider.SaveAsSurfaceObject(m_viewerModel, name, lastExtractedSurface.GeometricRepresentation, lastExtractedSurface.Color, m_tag);
            }

            // Only a failed job prompts the user. empty is true when no surface came back, and it
            // selects the threshold hint in RescheduleExtraction.
            if (meshJob.Result == calnera.browser.jobs.JobResult.Failed)
                BrowserUI.RunAsync<string, bool>(RescheduleExtraction, meshJob.Exception?.Message, lastExtractedSurface == null);
        }

        private void RescheduleExtraction(string exceptionMessage, bool empty)
        {
            string message = "Could not create isosurface:\n";
            // No surface gives the threshold hint. Otherwise, a non-empty exception message is
            // shown followed by the quality hint. If neither applies, only the header line
            // appears.
            if (empty)
            {
                message += "Try again with a different threshold value.";
            }
            else if (!string.IsNullOrEmpty(exceptionMessage))
            {
                message += exceptionMessage;
                message += "\nTry again with lower values for 'Surface quality' or 'Surface precision'.";
            }
            if (MessageBox.Show(message, Browser.Product.GetApplicationName(), MessageBoxButtons.RetryCancel, MessageBoxIcon.Error) != DialogResult.Retry)
                return;

            // Retry always takes the dialog path, even after a headless run, so the user can
            // change settings before the next job.
            RunExtraction();
            
        }
    }
    #endregion
}
