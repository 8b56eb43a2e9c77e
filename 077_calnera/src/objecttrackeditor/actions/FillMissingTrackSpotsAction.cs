/*
 * Creates single-point marker spots for positions that a track's layout lists but that are not
 * among the track's children, then points the layout at the new spots. The menu action takes the
 * current selection and hands it to a job, together with the viewer's document, image scope and
 * analysis flag, and schedules the job in interactive mode. The job walks the selected ids and
 * skips anything that is not a track. For each missing spot it runs a creation command, rewrites
 * the layout and extends the track's spot list. Every addition is recorded so that the whole batch
 * is submitted as one document command at the end.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objecttrackeditor.commands;
using ObjectInfo = calnera.objecttrackeditor.commands.ObjectInfo;
// using calnera.objecttrackeditor.Properties; (not in this code base; nothing of it is used here)
using calnera.objectstore;
using calnera.objectstore.geometry;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Collections.Generic;

namespace calnera.objecttrackeditor.actions {
    /// <summary>
    /// Fill missing spots in tracks.
    /// </summary>
    internal class FillMissingTrackSpotsAction : UIContributionInfo {
        public FillMissingTrackSpotsAction() {
            id = "objecttrackeditor.actions.FillMissingTrackSpots";
            label = "Fill missing spots in tracks";
        }

        /// <summary>
        /// Returns without doing anything when there is no view model. Otherwise it resolves the
        /// selection from userData, and the job's outcome is ignored here.
        /// </summary>
        public override void Run(ViewerContext viewerContext, object userData) {
            if (viewerContext?.getViewModel() == null)
                return;

            var objectIds = viewerContext.GetSelection(userData);

            FillMissingTrackSpotsAction.InternalRun(viewerContext, objectIds);
        }

        private static bool InternalRun(ViewerContext viewerContext, long[] objectIds) {
            if (viewerContext == null) return false;

            var document = viewerContext.getDocument();
            if (document == null) return false;

            var vm = viewerContext.getStackViewModel();
            if (vm == null) return false;

            // An empty or null selection counts as success, and no job is scheduled.
            if (objectIds == null || objectIds.Length == 0) return true;

            var job = new FillMissingTrackSpotsJob(document, vm.getScope(), vm.ObjectSettings.UseAnalysis, objectIds);
            Browser.JobManager.schedule(job, JobSchedulingFlags.InteractiveMode);
            return job.Result == JobResult.Succeeded;
        }
    }
    internal class FillMissingTrackSpotsJob : DocumentJob {
        //Parameters
        private IImage5D m_image;
        private bool m_useAnalysis;
        /// <summary>
        /// The ids may be of any object type; only those the store reports as tracks are processed.
        /// </summary>
        private long[] m_objectIds;

        public FillMissingTrackSpotsJob(Document document, IImage5D image, bool useAnalysis, long[] objectIds)
            : base(document) {
            m_image = image;
            m_useAnalysis = useAnalysis;
            m_objectIds = objectIds;
        }

        /// <summary>
        /// Returns Failed when there is no command factory, when a spot creation command fails, or
        /// when any exception is thrown. On a failed creation the loop stops at once, and the
        /// changes gathered so far are never submitted.
        /// </summary>
        public override JobResult run(IProgressMonitor monitor) {
            var ctx = new ObjectStoreCommandContext(Document, m_image, m_useAnalysis);
            var changes = new TrackEditChanges(ctx);
            try {
                var factory = ctx.GetFactory();
                if (factory == null)
                    return JobResult.Failed;
                using (IObjectStoreCommands commands = factory.CreateCommands()) {
                    // The returned types line up with m_objectIds by index, so objectTypes[i] is
                    // the type of m_objectIds[i].
                    var objectTypes = commands.GetObjectTypes(m_objectIds);
                    // There is one work unit per id, and skipped ids report theirs too, so
                    // progress reaches the total on success.
                    monitor.BeginTask(m_objectIds.Length);
                    for (var i = 0; i < m_objectIds.Length; i++) {
                        if (objectTypes[i] != (int)ObjectType.Track) {
                            monitor.Worked();
                            continue;
                        }
                        var trackId = m_objectIds[i];
                        // A layout spot whose id is not in this set of current children is treated
                        // as missing.
                        var hashset = new HashSet<long>(commands.GetChildrenIds(trackId));
                        var trackLayout = commands.GetTrackLayout(trackId);
                        // New spots carry the track's tag names.
                        string[] tags = commands.GetTags(trackId).Select(tag => tag.Name).ToArray();
                        var oldNewIdsMap = new Dictionary<long, long>();
                        foreach (var section in trackLayout.Sections) {
                            for (var j = 0; j < section.Spots.Length; j++) {
                                var trackSpot = section.Spots[j];
                                if (!hashset.Contains(trackSpot.Id)) {
                                    // For example, a missing layout spot at T = 5 becomes a spot
                                    // named "Spot at Frame 5", placed at that layout entry's X, Y
                                    // and Z.
                                    var objInfo = new ObjectInfo() { Name = string.Format("Spot at Frame {0}", trackSpot.T), Tags = tags };
                                    var command = new CreateSubPixelMarkerSpotCommand(ctx, objInfo, new Point3DD(trackSpot.X, trackSpot.Y, trackSpot.Z), trackSpot.T);
                                    if (!command.Execute())
                                        return JobResult.Failed;
                                    var spot = command.CreatedSpot;
                                    changes.SpotAdded(spot.Id);
                                    // Maps each old layout id to its new spot id; the values are
                                    // the ids later inserted into the track.
                                    oldNewIdsMap[trackSpot.Id] = spot.Id;
                                    //Update TrackLayout:
                                    section.Spots[j].Id = spot.Id;
                                }
                            }
                        }
                        // A track with no missing spots is left untouched, and no modify record is
                        // opened for it.
                        if (oldNewIdsMap.Any()) {
                            changes.BeginModifyTrack(trackId);

                            // The layout's spot ids have just been rewritten in place; it is
                            // invalidated before it is written back through the commands.
                            trackLayout.Invalidate();

                            CommandHelper.UpdateTrackLayout(commands, trackLayout);
                            commands.InsertTrackSpots(trackId, oldNewIdsMap.Values.ToArray());
                        }

                        monitor.Worked();
                    }
                }
                // Nothing is submitted when no spot was added.
                if (changes.HasChanges)
                    Browser.ExecuteCommand(new DocumentCommand(changes, "Fill missing spots."));
            }
            catch (Exception exc) {
                // Any exception is logged and turned into Failed, so it does not escape the job.
                CommandHelper.Logger.Error("command failed.", exc);
                return JobResult.Failed;
            }

            return JobResult.Succeeded;
        }
    }
}
