/*
 * Turns trace objects into segment objects and keeps the original traces. The job runs inside an
 * AsyncExchangeObjectsCommand: it is accepted first, then the work runs, and the command is always
 * reported finished. The outer Convert registers the original-trace feature and opens one
 * store-commands object shared by all traces. The per-trace Convert builds a 3D region mask from
 * the trace layout using the image's pixel size and splits the mask into connected components. It
 * creates one segment per component and stores the source trace id in that feature. Created ids
 * are then sent as one ADD event.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.featureprovider;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.commands.jobs
{
    public class ConvertTracesToSegmentsJob : DocumentJob
    {
        private bool m_useAnalysis;

        private long[] m_tracesToConvert;

        public long[] ModifiedIds { get; private set; }

        public long[] CreatedIds { get; private set; }

        public ConvertTracesToSegmentsJob(Document document, bool useAnalysis, long[] tracesToConvert) : base(document)
        {
            m_useAnalysis = useAnalysis;
            m_tracesToConvert = tracesToConvert;
            Name = "Converting traces";
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            // A null or empty id list finishes at once and never touches the browser or the
            // command stack.
            if (m_tracesToConvert == null || m_tracesToConvert.Length == 0)
            {
                return JobResult.OK;
            }

            AsyncExchangeObjectsCommand command = new AsyncExchangeObjectsCommand(base.Document, "Convert traces");
            command.RemoveOriginals = false;
            command.UseAnalysisStore = m_useAnalysis;
            // If the browser does not accept the exchange command, nothing is converted and the
            // finally block is never entered, so commandFinished only follows an accepted command.
            if (!Browser.ExecuteCommand(command))
            {
                return JobResult.NOT_USER_ACCEPTED;
            }
            try
            {
                Convert(monitor, out var modifiedIdList, out var createdIdList);
                ModifiedIds = modifiedIdList.ToArray();
                CreatedIds = createdIdList.ToArray();
                // The segment commands raise no events of their own, so this single ADD event is
                // the only change notice, and it is sent only when at least one segment was
                // created.
                if (CreatedIds != null && CreatedIds.Length > 0)
                {
                    base.Document.RaiseObjectChanged(new ObjectEventArgs(ObjectChangeType.ADD, CreatedIds, command.UseAnalysisStore));
                }

                // The removed-ids argument is null because RemoveOriginals is false here, so the
                // source traces stay.
                command.NotifyFinished(null, CreatedIds);
            }
            finally
            {
                // This runs even if conversion throws, so the command stack always learns that the
                // accepted command has ended.
                base.Document.getCommandStack().commandFinished(command);
            }

            return JobResult.OK;
        }

        private void Convert(IProgressMonitor monitor, out List<long> modifiedIdList, out List<long> createdIdList)
        {
            // Every new segment gets this tag as well as the tag names of its source trace.
            string[] tagsToAdd = new string[1] { KnownObjectTags.Converted };
            modifiedIdList = new List<long>();
            createdIdList = new List<long>();
            // The feature is added before any segment exists, because each created segment later
            // stores its source trace id in this feature through tracingFeatureHelper; the result
            // of execute is not checked.
            StoredFeatureDescriptor featureDescriptor = OriginalTraceFeature.CreateFeature();
            Command commandBase = new AddFeatureCommand(base.Document)
            {
                DbFeature = featureDescriptor.AsDbFeature(),
                UseAnalysisStore = m_useAnalysis
            };
            commandBase.execute();
            // One progress unit per trace, each handed to a SubProgressMonitor of weight 1.
            monitor.BeginTask("Converting traces", m_tracesToConvert.Length);
            using IObjectStoreCommands objectStoreCommands = DocumentObjectStore.GetStore(base.Document, m_useAnalysis).CreateCommands();
            StoredFeatureHelper tracingFeatureHelper = new StoredFeatureHelper(objectStoreCommands, featureDescriptor.Id);
            long[] tracesToConvert = m_tracesToConvert;
            foreach (long id in tracesToConvert)
            {
                long[] converted = Convert(objectStoreCommands, id, tagsToAdd, tracingFeatureHelper, new SubProgressMonitor(monitor, 1.0));
                // A trace that yields no segments is not listed as modified.
                if (converted.Length > 0)
                {
                    modifiedIdList.Add(id);
                    createdIdList.AddRange(converted);
                }

                // Cancellation is checked only between traces, so segments from traces that
                // already finished are kept and reported.
                if (monitor.IsCanceled)
                {
                    break;
                }
            }
        }

        private long[] Convert(IObjectStoreCommands commands, long id, string[] tagsToAdd, StoredFeatureHelper tracingFeatureHelper, SubProgressMonitor monitor)
        {
            monitor.BeginTask(2.0);
            // An id that is not a TraceObject, or that no longer resolves to an object, yields
            // nothing.
            if (!(commands.GetObject(id) is TraceObject traceObject))
            {
                monitor.Done();
                return Array.Empty<long>();
            }

            traceObject.Tags = commands.GetTags(id).ToArray();
            traceObject.Layout = commands.GetTraceLayout(id);
            // Without components there is no trace geometry to turn into a mask.
            if (traceObject.Layout?.Trace?.Components == null || traceObject.Layout.Trace.Components.Length == 0)
            {
                monitor.Done();
                return Array.Empty<long>();
            }

            monitor.Worked();

            // If no image is found for the trace's scope, the default pixel size is used, and its
            // X, Y and Z give the voxel spacing for the mask builder.
            PixelSize pixelSize = PixelSize.Default;
            var image = commands.GetImage(base.Document.ImageContainer, traceObject.ScopeID);
            if (image != null)
                pixelSize = image.PixelSize;

            TraceRegionMaskBuilder builder = new TraceRegionMaskBuilder(new double[3]
            {
                pixelSize.X,
                pixelSize.Y,
                pixelSize.Z
            });
            RegionMask3D regionMask = builder.GetRegionMask(traceObject.Layout.Trace);
            monitor.Worked(5.0);
            // Each connected piece becomes its own segment; for example, a trace whose mask falls
            // into three disjoint pieces yields three segments.
            RegionMask3D[] array = RegionMaskOperations3D.ExtractConnectedComponents(regionMask, true, monitor.Token);
            monitor.Worked(2.0);
            // Cancellation here happens before any segment is created, so nothing has to be
            // undone.
            if (monitor.IsCanceled)
            {
                return Array.Empty<long>();
            }

            SubProgressMonitor monitor2 = new SubProgressMonitor(monitor);
            monitor2.BeginTask(array.Length);
            List<long> list = new List<long>();
            RegionMask3D[] array2 = array;
            foreach (RegionMask3D regionMask3D in array2)
            {
                CreateSegmentCommand createSegmentCommand = new CreateSegmentCommand(base.Document);
                createSegmentCommand.UseAnalysisStore = m_useAnalysis;
                // Events and history are turned off for each segment; run sends one combined ADD
                // event instead.
                createSegmentCommand.RaiseEvents = false;
                createSegmentCommand.PutIntoHistory = false;
                createSegmentCommand.Color = traceObject.Color;
                // Union drops duplicates; for example, trace tags "A" and "Converted" plus the
                // added "Converted" give "A" and "Converted".
                createSegmentCommand.FilterTags = traceObject.Tags.Select((ObjectTag tag) => tag.Name).Union(tagsToAdd).ToArray();
                createSegmentCommand.Frame = traceObject.Bounds.T1;
                // Each entry of the component's RegionMasks dictionary becomes one
                // RegionMaskGeometry, built from the entry's value and key.
                createSegmentCommand.Geometries = (from entry in regionMask3D.RegionMasks
                                                   select new RegionMaskGeometry(entry.Value, entry.Key)).ToList<Geometry>();
                // All segments from the same trace get the same name: the trace name followed by "
                // converted ", with a trailing space.
                createSegmentCommand.Name = traceObject.Name + " converted ";
                createSegmentCommand.SetScope(traceObject.ScopeID);
                // A segment that cannot be created is skipped; only the ones created are returned
                // and linked back to the trace.
                if (createSegmentCommand.canExecute() && createSegmentCommand.execute())
                {
                    list.Add(createSegmentCommand.CreatedObjectId);
                    tracingFeatureHelper.SetFeatureValueInt64(0, createSegmentCommand.CreatedObjectId, id);
                }
            }

            monitor.Done();
            return list.ToArray();
        }
    }
}
