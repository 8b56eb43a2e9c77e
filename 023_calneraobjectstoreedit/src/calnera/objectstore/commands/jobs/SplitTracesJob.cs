/*
 * Splits multi-component traces into one new trace per non-group component, optionally groups the
 * results per trace, and optionally removes the originals. run wraps the work in an
 * AsyncExchangeObjectsCommand, which must be accepted first and is always reported finished. The
 * outer Split registers the original-trace feature and loops over the ids with one shared
 * store-commands object. The per-trace Split rebuilds each component as its own Trace: connections
 * into other real components become plain edges, and connections into group components are kept.
 * It normalizes and creates each new trace, then records the source id on every new object.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore.commands;
using calnera.objectstore.commands.trace;
using calnera.objectstore.featureprovider;
using calnera.objectstore.features;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.commands.jobs
{
    public class SplitTracesJob : DocumentJob
    {
        private bool m_useAnalysis;

        private long[] m_tracesToSplit;

        private bool m_removeOriginals;

        private bool m_groupByTrace;

        public long[] ModifiedIds { get; private set; }

        public long[] CreatedIds { get; private set; }

        public SplitTracesJob(Document document, bool useAnalysis, long[] tracesToSplit, bool removeOriginals, bool groupByTrace)
            : base(document)
        {
            m_useAnalysis = useAnalysis;
            m_tracesToSplit = tracesToSplit;
            m_removeOriginals = removeOriginals;
            m_groupByTrace = groupByTrace;
            Name = "Splitting traces";
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            // A null or empty list finishes at once without touching the command stack.
            if (m_tracesToSplit == null || m_tracesToSplit.Length == 0)
            {
                return JobResult.OK;
            }

            AsyncExchangeObjectsCommand command = new AsyncExchangeObjectsCommand(Document, "Split traces");
            command.RemoveOriginals = m_removeOriginals;
            command.UseAnalysisStore = m_useAnalysis;
            // If the command is not accepted, nothing is split and the finally block is not
            // entered.
            if (!Browser.ExecuteCommand(command))
            {
                return JobResult.NOT_USER_ACCEPTED;
            }

            try
            {
                Split(monitor, out var modifiedIds, out var createdIds);
                ModifiedIds = modifiedIds.ToArray();
                CreatedIds = createdIds.ToArray();
                if (CreatedIds != null && CreatedIds.Length > 0)
                {
                    // The created traces and groups raise no events themselves, so this single ADD
                    // event reports them all.
                    Document.RaiseObjectChanged(new ObjectEventArgs(ObjectChangeType.ADD, CreatedIds, command.UseAnalysisStore));
                }

                // Only traces that produced at least one new object are in ModifiedIds, so a trace
                // whose splits all failed is not removed even when removal was asked for.
                if (m_removeOriginals)
                {
                    command.NotifyFinished(ModifiedIds, CreatedIds);
                }
                else
                    command.NotifyFinished(null, CreatedIds);
            }
            finally
            {
                Document.getCommandStack().commandFinished(command);
            }
            return JobResult.OK;
        }

        private void Split(IProgressMonitor monitor, out List<long> modifiedIdList, out List<long> createdIdList)
        {
            // Every new trace and group gets this tag in addition to the source trace's tag names.
            string[] tagsToAdd = new string[1] { KnownObjectTags.Split };
            modifiedIdList = new List<long>();
            createdIdList = new List<long>();
            // The feature must exist before new objects store their source trace id in it.
            StoredFeatureDescriptor featureDescriptor = OriginalTraceFeature.CreateFeature();
            Command commandBase = new AddFeatureCommand(base.Document)
            {
                DbFeature = featureDescriptor.AsDbFeature(),
                UseAnalysisStore = m_useAnalysis
            };
            commandBase.execute();
            monitor.BeginTask("Splitting traces", m_tracesToSplit.Length);
            using IObjectStoreCommands objectStoreCommands = DocumentObjectStore.GetStore(Document, m_useAnalysis).CreateCommands();
            StoredFeatureHelper tracingFeatureHelper = new StoredFeatureHelper(objectStoreCommands, featureDescriptor.Id);
            long[] tracesToSplit = m_tracesToSplit;
            foreach (long id in tracesToSplit)
            {
                long[] splits = Split(objectStoreCommands, id, tagsToAdd, tracingFeatureHelper, new SubProgressMonitor(monitor, 1.0));
                if (splits.Length > 0)
                {
                    modifiedIdList.Add(id);
                    createdIdList.AddRange(splits);
                }

                // Cancellation is checked between traces, so results from traces that already
                // finished are kept.
                if (monitor.IsCanceled)
                {
                    break;
                }
            }
        }

        private long[] Split(IObjectStoreCommands commands, long id, string[] tagsToAdd, StoredFeatureHelper tracingFeatureHelper, SubProgressMonitor monitor)
        {
            monitor.BeginTask(2.0);
            if (!(commands.GetObject(id) is TraceObject traceObject))
            {
                monitor.Done();
                return Array.Empty<long>();
            }

            traceObject.Tags = commands.GetTags(id).ToArray();
            traceObject.Layout = commands.GetTraceLayout(id);
            // The child ids are read before the component check and are passed to UpdateReferences
            // further down.
            HashSet<long> hashSet = new HashSet<long>(commands.GetChildrenIds(id));
            if (monitor.IsCanceled)
            {
                return Array.Empty<long>();
            }

            // Fewer than two components leaves nothing to split. The count includes GROUP
            // components, so one real component plus one group still passes.
            if (traceObject.Layout?.Trace?.Components == null || traceObject.Layout.Trace.Components.Length < 2)
            {
                monitor.Done();
                return Array.Empty<long>();
            }

            monitor.Worked();
            traceObject.Layout.Trace.UpdateReferences(hashSet);
            SubProgressMonitor subProgressMonitor = new SubProgressMonitor(monitor);
            // The range counts all components, but it only advances for non-group ones.
            subProgressMonitor.BeginTask(traceObject.Layout.Trace.Components.Length);
            List<long> list = new List<long>();
            // This holds the next number to use for each component type, so names are numbered per
            // type. For example, the first NEURITE finds no entry, uses 1 and stores 2; the second
            // uses 2 and stores 3.
            Dictionary<SemanticType, int> dictionary = new Dictionary<SemanticType, int>();
            foreach (TraceComponent item in traceObject.Layout.Trace.Components.Where((TraceComponent c) => c.Type != SemanticType.GROUP))
            {
                if (!dictionary.TryGetValue(item.Type, out var value))
                {
                    value = 1;
                }

                dictionary[item.Type] = value + 1;
                // A set is used so that an end node reached by several connections is added only
                // once.
                HashSet<TraceNode> hashSet2 = new HashSet<TraceNode>(item.Nodes);
                List<TraceEdge> list2 = new List<TraceEdge>(item.Edges);
                List<TraceComponent> list3 = new List<TraceComponent>();
                List<TraceComponentConnection> list4 = new List<TraceComponentConnection>();
                // Only connections that start at this component are looked at. A link to another
                // real component becomes a plain edge with the same id, nodes, direction, points,
                // color and reference. A link to a group keeps the group component and the
                // connection itself.
                foreach (TraceComponentConnection item2 in traceObject.Layout.Trace.ComponentConnections.Where((TraceComponentConnection conn) => conn.StartComponent == item))
                {
                    if (item2.EndComponent.Type != SemanticType.GROUP)
                    {
                        hashSet2.Add(item2.EndNode);
                        list2.Add(new TraceEdge(item2.Id, item2.StartNode, item2.EndNode, item2.Directed, item2.SupportingPoints, item2.Color, item2.ReferenceObjectId));
                    }
                    else
                    {
                        list3.Add(item2.EndComponent);
                        list4.Add(item2);
                    }
                }

                // The rebuilt component keeps the original id, type, color and reference, but now
                // holds the extra nodes and edges.
                TraceComponent traceComponent = new TraceComponent(item.Id, hashSet2.ToArray(), list2.ToArray(), item.Type, item.Color, item.ReferenceObjectId);
                list3.Add(traceComponent);
                // The kept group connections are pointed at the rebuilt component. These
                // connection objects are also the ones held by the in-memory source layout.
                foreach (TraceComponentConnection item3 in list4)
                {
                    item3.StartComponent = traceComponent;
                }

                // The new trace holds the kept group components and the rebuilt component,
                // together with the kept connections, and reuses the source trace type.
                TraceLayout traceLayout = new TraceLayout
                {
                    Trace = new Trace(list3.ToArray(), list4.ToArray(), traceObject.Layout.Trace.Type)
                };
                TraceStructureNormalizer.Normalize(traceLayout);
                CreateTraceCommand createTraceCommand = new CreateTraceCommand(base.Document, traceLayout, traceObject.Bounds.T1);
                createTraceCommand.UseAnalysisStore = m_useAnalysis;
                createTraceCommand.SetScope(traceObject.ScopeID);
                createTraceCommand.FilterTags = traceObject.Tags.Select((ObjectTag tag) => tag.Name).Union(tagsToAdd).ToArray();
                // For example, a trace named "Trace A" whose second neurite is split off gets the
                // name "Trace A Neurite 2".
                createTraceCommand.Name = string.Format("{0} {1} {2}", traceObject.Name, GetTypeName(item.Type), value);
                createTraceCommand.Color = traceObject.Color;
                createTraceCommand.RaiseEvents = false;
                createTraceCommand.PutIntoHistory = false;
                // A trace that cannot be created is skipped; the counter has already advanced, so
                // its number is not reused.
                if (createTraceCommand.canExecute() && createTraceCommand.execute())
                {
                    list.Add(createTraceCommand.CreatedObjectId);
                    tracingFeatureHelper.SetFeatureValueInt64(0, createTraceCommand.CreatedObjectId, id);
                }

                subProgressMonitor.Worked();
            }

            if (m_groupByTrace)
            {
                // The group holds only the traces created above; its own id is then added to the
                // returned list, so it counts as created and is linked to the source trace.
                CreateGroupCommand createGroupCommand = new CreateGroupCommand(base.Document, traceObject.ScopeID, list.ToArray());
                createGroupCommand.UseAnalysisStore = m_useAnalysis;
                createGroupCommand.FilterTags = traceObject.Tags.Select((ObjectTag tag) => tag.Name).Union(tagsToAdd).ToArray();
                // Only {0} is used, so string.Format ignores the count argument and the name is,
                // for example, "Trace A Splits".
                createGroupCommand.GroupName = string.Format("{0} Splits", traceObject.Name, list.Count + 1);
                createGroupCommand.Color = traceObject.Color;
                createGroupCommand.RaiseEvents = false;
                createGroupCommand.PutIntoHistory = false;
                if (createGroupCommand.canExecute() && createGroupCommand.execute())
                {
                    list.Add(createGroupCommand.CreatedObjectId);
                    tracingFeatureHelper.SetFeatureValueInt64(0, createGroupCommand.CreatedObjectId, id);
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Three types get display names; any other type falls back to its enum member name.
        /// </summary>
        private string GetTypeName(SemanticType type)
        {
            return type switch
            {
                SemanticType.NEURITE => "Neurite",
                SemanticType.MAIN_NEURITE => "Cell Body",
                SemanticType.APICAL_DENDRITE => "Apical Dendrite",
                _ => Enum.GetName(typeof(SemanticType), type),
            };
        }
    }
}
