/*
 * Loads object styles in the background and applies them to stored representations batch by batch.
 * ScheduleStyleJobForIds wraps the id batches in an UpdateObjectStylesJob and subscribes to its
 * events. Each finished batch arrives on a separate task and is written into objectStorage through
 * UpdateAll, with separate handling for objects, traces and tracks; ObjectStylesApplied is raised
 * afterwards. ObjectStyleUpdateCompleted is raised only when a whole job ends as Completed.
 * Dispose stops further batches from being applied and cancels the style jobs.
 */
using calnera.eveviewer.geometry.Objects.Storage;
using calnera.objectstore.globalParameters;
using calnera.objectstore.styles;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.visionui;
using System;
using System.Collections.Generic;
using calnera.eveviewer.geometry.Objects.Jobs;
using calnera.browser.jobs;

namespace calnera.eveviewer.geometry.Objects.Styling;

internal class ObjectStyleHandler
{
    private readonly EveViewerModel viewerModel;
    private readonly IImage5dProvider image5DProvider;
    private readonly objects.ObjectProvider objectProvider;
    private readonly IObjectStorage objectStorage;
    private readonly IJobManager jobManager;

    /// <summary>
    /// Set by Dispose. The batch handler checks it because batch events run on their own tasks and
    /// can arrive after disposal.
    /// </summary>
    private bool isDisposed;

    public ObjectStyleHandler(EveViewerModel viewerModel, IImage5dProvider image5dProvider, objects.ObjectProvider objectProvider, IObjectStorage objectStorage, IJobManager jobManager)
    {
        this.viewerModel = viewerModel;
        this.image5DProvider = image5dProvider;
        this.objectProvider = objectProvider;
        this.objectStorage = objectStorage;
        this.jobManager = jobManager;
    }

    public event EventHandler ObjectStyleUpdateCompleted;
    public event EventHandler ObjectStylesApplied;

    internal void Dispose()
    {
        isDisposed = true;
        CancelJobs();
    }

    /// <summary>
    /// Each inner set is one batch, and the job fetches and reports the batches in list order. A
    /// null or empty list schedules nothing.
    /// </summary>
    internal void ScheduleStyleJobForIds(List<HashSet<long>> ids)
    {
        if (ids == null || ids.Count == 0)
            return;

        var styleJob = new UpdateObjectStylesJob(image5DProvider.getDocument(), image5DProvider.getScope(), objectProvider, ids);
        styleJob.BatchCompleted += StyleJob_BatchCompleted;
        styleJob.JobFinished += StyleJob_JobFinished;

        jobManager.schedule(styleJob);
    }

    internal void CancelJobs()
    {
        // Family is static, so this cancels every UpdateObjectStylesJob, including jobs that other
        // handler instances scheduled.
        jobManager.cancelFamily(UpdateObjectStylesJob.Family);
    }

    private void StyleJob_BatchCompleted(object? sender, ObjectStyleBatchCompletedEventArgs e)
    {
        if (isDisposed)
            return;

        // Each callback gets the batch's requested ids as well as its styles. This lets requested
        // ids that have no style entry be reset to a default style.
        objectStorage.UpdateAll(
            obj => UpdateObjectStyle(e.CompletedIds, e.Styles, obj),   // Handle ObjectRepresentation
            meas => UpdateObjectStyle(e.CompletedIds, e.Styles, meas), // Handle MeasurementRepresentation
            track => UpdateTrackStyle(e.CompletedIds, e.Styles, track), // Handle TrackRepresentation
            e.CompletedIds
        );

        // This is checked again because Dispose may run while UpdateAll is applying styles.
        if (isDisposed)
            return;

        ObjectStylesApplied?.Invoke(this, EventArgs.Empty);
    }

    private void StyleJob_JobFinished(Job job)
    {
        // Canceled jobs, failed jobs and jobs that end in any other state raise nothing.
        if (job.State != JobState.Completed)
            return;
        ObjectStyleUpdateCompleted?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A found style is applied, and traces need their layout first. A requested id with no style
    /// gets the default. Any other representation is left unchanged, so objects outside the batch
    /// keep their current style.
    /// </summary>
    private void UpdateObjectStyle(HashSet<long> requestedIds, IObjectStyleMap styles, ObjectRepresentation objectRep)
    {
        if (styles.TryGetValue(objectRep.ObjectId, out var style))
        {
            if (objectRep is TraceRepresentation)
                UpdateTraceStyle(objectRep, style);
            else
                objectRep.Style = style;
        }
        else if (requestedIds.Contains(objectRep.ObjectId))
        {
            // Object exists within document and was requested for load but no record for it exists within global parameter table
            // It's considered unstyled and gets default style assigned
            objectRep.Style = new ObjectStyle();
        }
    }

    private void UpdateTraceStyle(ObjectRepresentation objectRep, ObjectStyle style)
    {
        // Opens commands on the document's object store, using the analysis setting, for each
        // trace. They are disposed when the method returns.
        using var objectStoreCommands = image5DProvider.getDocument().GetObjectStoreFactory(viewerModel.ObjectSettings.UseAnalysis).CreateCommands();

        var traceLayout = objectStoreCommands.GetTraceLayout(objectRep.ObjectId);
        ((TraceRepresentation)objectRep).SetStyle(style, traceLayout.Trace);
    }

    private static void UpdateTrackStyle(HashSet<long> requestedIds, IObjectStyleMap styles, TrackRepresentation track)
    {
        if (styles.TryGetValue(track.ObjectId, out var style))
        {
            track.Style = style;
            // The color mode is derived from the style's color, and that decides whether the
            // segment colouring below runs.
            track.ColorMode = ObjectColorSettings.GetTrackColorMode(style.Color);
        }
        else if (requestedIds.Contains(track.ObjectId))
        {
            // Object exists within document and was requested for load but no record for it exists within global parameter table
            // It's considered unstyled and gets default style assigned
            track.Style = new ObjectStyle();
            // Unstyled tracks use track-based colour, so they return before the segment loop.
            track.ColorMode = TrackColor.TrackBased;
        }
        else
            return;

        // Only segment-based tracks need a colour on each endpoint of each section.
        if (track.ColorMode != TrackColor.SegmentBased)
            return;

        foreach (var trackSection in track.TrackGeometry.TrackSections)
        {
            // The try sits inside the loop, so a failing section is skipped and the rest still get
            // coloured.
            try
            {
                // Segment styles are looked up only in this batch's map. A segment that is not in
                // the map falls back to the default style colour.
                if (!styles.TryGetValue(trackSection.StartPoint.SegmentId, out var objectStyle1))
                    objectStyle1 = new ObjectStyle();
                if (!styles.TryGetValue(trackSection.EndPoint.SegmentId, out var objectStyle2))
                    objectStyle2 = new ObjectStyle();
                var color1 = System.Drawing.Color.FromArgb(objectStyle1.Color.ARGB);
                var color2 = System.Drawing.Color.FromArgb(objectStyle2.Color.ARGB);
                // Scales the 0–255 channels to 0–1 floats and drops alpha. For example, R=255
                // becomes 1.0 and G=128 becomes about 0.502.
                trackSection.StartPoint.Color = new(color1.R / 255.0f, color1.G / 255.0f, color1.B / 255.0f);
                trackSection.EndPoint.Color = new(color2.R / 255.0f, color2.G / 255.0f, color2.B / 255.0f);
            }
            catch
            {
                // If anything goes wrong creating the style information ignore it and move on.
            }
        }
    }
}
