/*
 * Provides two menu actions. DebugSamplingAction collects every image of the current viewer's
 * document and cancels any running sampling jobs. It then schedules a sampling job with fixed
 * settings and, if the job succeeds, turns each sampled region into a region object in the
 * document's object store within one object-update bracket. The temporary document handed to the
 * job is released whatever the job's result. OpenInstanceTrainerAction opens the trainer view
 * panel and asks it to check the instance training option.
 */
using calnera;
using calnera.browser;
// using calnera.browser.drawableLayout;
using calnera.browser.image;
using calnera.browser.jobs;
using static calnera.BrowserUI;
// using calnera.Kernel;
using calnera.objectstore.commands;
using System.Linq;


namespace DeepLearningTrainer.actions;

internal class DebugSamplingAction : UIContributionInfo
{
    public DebugSamplingAction() : base()
    {
        id = "DeepLearningTrainer.SamplingAction";
        label = "Sample DL training data-set";
        menubarPath = "Analysis/MachineLearning";
    }

    public override void Run(ViewerContext viewerContext, object userData)
    {
        StackViewModel svm = viewerContext?.getStackViewModel();
        if (svm == null) { return; }
        var document = svm.getDocument();

        // The array keeps the container's order, so slot i holds image i; an empty container gives
        // an empty array.
        var images = new calnera.ImageAbstraction.IImage5D[document.ImageContainer.ImageCount];
        for (int i = 0; i < images.Length; i++) { images[i] = document.ImageContainer.GetImageAt(i); }

        if (svm != null)
        {
            // Earlier sampling jobs of the same family are cancelled first, so repeated clicks
            // don't leave several sampling runs scheduled side by side.
            Browser.JobManager.cancelFamily(data.SamplingJob.Family);

            // Visible channels are cast to int indices. The temporary document created here goes
            // to the job and is released in Job_JobFinished.
            var samplingJob = new data.SamplingJob(
                document, 
                images,
                data.TrainingSettings.ComputeAveragePixelSize(images),
                svm.getVisibleChannels().Select(x => (int)x).ToArray(),
                true, 
                new string[] {"background", "foreground"},
                new System.Drawing.Size(512, 512), 
                1, 
                Browser.DocumentHandler.createTemporaryDocument(new calnera.ImageAbstraction.StackDescription()),
                0.0,
                false);

            // The handler is attached before scheduling, so it is in place however soon the job
            // finishes.
            samplingJob.JobFinished += Job_JobFinished;
            Browser.JobManager.schedule(samplingJob, JobSchedulingFlags.LimitResourceUsage);
        }
    }

    private void Job_JobFinished(Job job)
    {
        var samplingJob = job as data.SamplingJob;
        if (samplingJob.Result == JobResult.SUCCEEDED)
        {
            // All region creations fall between BeginObjectUpdate and EndObjectUpdate, so they are
            // reported as one batch of object updates.
            samplingJob.Document.BeginObjectUpdate(false);

            var factory = calnera.objectstore.commands.DocumentObjectStore.GetStore(samplingJob.Document, DocumentStorageType.Objects);

            foreach (data.SamplingRegion r in samplingJob.Regions)
            { 
                CreateRegionCommand createRegion = new CreateRegionCommand(samplingJob.Document, r.Bounds, r.Plane, r.TimePoint);
                createRegion.SetScope(r.ScopeID);
                createRegion.SetFactory(factory);
                createRegion.Name = $"Region (Converage: {r.Coverage}";
                Browser.ExecuteCommand(createRegion);    
            }

            samplingJob.Document.EndObjectUpdate(false);
        }

        // This runs for every job result, including failure or cancellation, so the temporary
        // document is released in each case.
        Browser.DocumentHandler.releaseTemporaryDocument(samplingJob.TrainingDocument);
    }
}


internal class OpenInstanceTrainerAction : UIContributionInfo
{
    public OpenInstanceTrainerAction() : base()
    {
        id = "deeplearning.actions.OpenInstanceTrainerPanel";
        label = "DL Image Segmentation Trainer (Instance)";
    }

    public override void Run(ViewerContext viewerContext, object userData)
    {
        // If the panel shown is not a FormsViewPanel, the cast yields null and the training option
        // is not set.
        var viewPanel = calnera.BrowserUI.ViewerManager.ShowViewPanel(viewerContext, "dl.trainer.viewpanel") as FormsViewPanel;
        viewPanel?.CheckDefaultTraining(AITrainings.DLTrainingOption.Instance);
    }
}
