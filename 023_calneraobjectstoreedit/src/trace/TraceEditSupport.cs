/*
 * Edits one trace object, a graph of typed components holding nodes and edges plus connections
 * between components, by turning each user operation into undoable actions that the owning edit
 * session executes. Initialize loads the stored layout, or starts an empty trace for id 0, and
 * registers every node, edge and connection with the session's location provider. The static
 * helpers take TracePointReference values, meaning a node or an index into an edge's supporting
 * points, and hand the work to that reference's own edit support. Because parts get split, joined
 * or replaced, the helpers return refreshed references through ref parameters, and multi-step
 * edits are grouped in compound actions. GetStoreCommands turns the edited graph back into store
 * commands: the first connected component updates the loaded object, and each further component
 * becomes a new object named "<base> Part <n>".
 */
using calnera.browser.commands;
using calnera.browser.image;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.commands.utils;
using calnera.objectstore.featureprovider;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.objectstore.trace;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.edit.trace
{
    /// <summary>
    /// Holds the edit state of one trace object within an ObjectEditSession. Instance members use
    /// this object's own Trace and Session. The static members work out the owning instance from
    /// the EditSupport of the references they receive, so a single call can span several trace
    /// objects.
    /// </summary>
    public class TraceEditSupport : ObjectEditSupport
    {
        /// <summary>
        /// Time point given to every new part object that GetStoreCommands creates. It starts as
        /// the loaded object's Bounds.T1, or 0 for a new trace.
        /// </summary>
        public int Timepoint { get; set; }
        /// <summary>
        /// Augmented wrapper around the trace graph. Every graph query in this class goes through
        /// it, for example HasEdges, GetIncoming and GetComponentType.
        /// </summary>
        public AugmentedTrace Trace { get; private set; }
        /// <summary>
        /// Shared provider taken from the TraceEditSession. Initialize adds each node, edge and
        /// component connection of this trace to it.
        /// </summary>
        public TraceLocationProvider LocationProvider { get; private set; }
        public TraceReferenceGeometryBuffer ReferenceBuffer { get; private set; }

        /// <summary>
        /// Type of the empty Trace built when Initialize gets object id 0. Loaded traces keep the
        /// type stored in their layout.
        /// </summary>
        protected virtual TraceType TraceType => TraceType.Generic;

        /// <summary>
        /// An objectId of 0 starts a new, empty trace named "Trace". Any other id loads both the
        /// stored object and its trace layout, and throws if either one is missing. The base
        /// initialization runs first, before any of that.
        /// </summary>
        public override void Initialize(ObjectEditSession session, long objectId)
        {
            base.Initialize(session, objectId);

            if (objectId == 0)
            {
                // The new trace begins with no components. That is why, unless something is added,
                // GetStoreCommands later finds no connected components for it.
                var newTrace = new Trace(TraceType, 0);
                Trace = AugmentedTrace.AugmentTrace(newTrace);
                ObjectName = "Trace";
                Timepoint = 0;
            }
            else
            {
                // The store commands object is disposed right after the object, layout and name
                // have been read.
                using (var commands = session.CreateObjectStoreCommands())
                {
                    // The "as" cast yields null for an object that is not a TraceObject, so such
                    // an id ends in the same exception as a missing one.
                    var obj = commands.GetObject(objectId) as TraceObject;
                    if (obj == null)
                    {
                        throw new Exception("unable to load trace object");
                    }

                    var layout = commands.GetTraceLayout(objectId);
                    if (layout == null || layout.Trace == null)
                    {
                        throw new Exception("unable to load trace layout");
                    }

                    // The stored object's id is recorded on the loaded trace before it is wrapped,
                    // so the augmented trace carries the id of the object it came from.
                    layout.Trace.ReferenceObjectId = objectId;
                    Trace = AugmentedTrace.AugmentTrace(layout.Trace);
                    ObjectName = obj.Name;
                    // The loaded object's T1 bound becomes the time point used for any parts split
                    // off when storing.
                    Timepoint = obj.Bounds.T1;
                }
            }

            // The session has to be a TraceEditSession. With any other session type the "as" cast
            // gives null, and the loops below cannot register parts.
            LocationProvider = (session as TraceEditSession).LocationProvider;
            ReferenceBuffer = new TraceReferenceGeometryBuffer(session);

            // Nodes and edges live inside components, so they are flattened across all components.
            // Component connections are stored on the trace itself and are added separately in the
            // third loop.
            foreach (var node in Trace.Trace.Components.SelectMany(comp => comp.Nodes))
            {
                LocationProvider.Add(this, node);
            }

            foreach (var edge in Trace.Trace.Components.SelectMany(comp => comp.Edges))
            {
                LocationProvider.Add(this, edge);
            }

            foreach (var edge in Trace.Trace.ComponentConnections)
            {
                LocationProvider.Add(this, edge);
            }
        }

        /// <summary>
        /// This is an iterator, so no command is built and usedNames is not touched until the
        /// caller enumerates the result. Names are reserved in usedNames as enumeration goes on,
        /// which keeps every name unique across parts and across other edit supports that share the
        /// set.
        /// </summary>
        public override IEnumerable<UndoableCommand> GetStoreCommands(ISet<string> usedNames)
        {
            // Each connected component becomes one stored object. The first one keeps the loaded
            // object's id, and the rest are created as new objects.
            var connectedComponents = TraceConnectedComponentExtractor.GetConnectedComponents(Trace);
            // If the edit removed every node, an existing object is deleted. A new trace with no
            // nodes yields no commands at all.
            if (!connectedComponents.Any())
            {
                // degenerate case: no nodes in the trace
                if (ObjectId != 0)
                {
                    var deleteCommand = new DeleteObjectsCommand(Session.Document);
                    deleteCommand.SetObjectId(ObjectId);
                    // Every command targets the analysis store exactly when the session's storage
                    // type is Analysis. The same rule is repeated for each command below.
                    deleteCommand.UseAnalysisStore = Session.StorageType == DocumentStorageType.Analysis;
                    yield return deleteCommand;
                }
            }
            else
            {
                // objectName can change if a rename is needed, and the part names are derived from
                // its final value. skip counts the components already written into the loaded
                // object.
                var objectName = ObjectName;
                var skip = 0;
                string[] tags;

                if (ObjectId != 0)
                {
                    // The first connected component overwrites the layout of the loaded object,
                    // keeping the original trace type.
                    yield return new EditTraceCommand(Session.Document, ObjectId, connectedComponents.First().ToLayout(Trace.Trace.Type))
                    {
                        UseAnalysisStore = Session.StorageType == DocumentStorageType.Analysis
                    };
                    using (var commands = Session.CreateObjectStoreCommands())
                    {
                        // The existing tags are read so that the Edited tag is added only once,
                        // and so that new parts can be given the same tags.
                        tags = commands.GetTags(ObjectId).Select(tag => tag.Name).ToArray();
                    }
                    
                    // rename the original object if its name is already in use
                    if (usedNames.Contains(objectName))
                    {
                        // Splits the name into a base and a number. The loop then builds "<base>
                        // <number>" and increments the number until it finds a name that is not in
                        // usedNames. The first name tried uses the number that was extracted.
                        StorageObjectNameSuffix.ExtractBaseName(objectName, out var baseName, out var nameNumber);
                        do
                        {
                            objectName = $"{baseName} {nameNumber++}";
                        }
                        while (usedNames.Contains(objectName));

                        var renameCommand = new RenameObjectsCommand(Session.Document)
                        {
                            UseAnalysisStore = Session.StorageType == DocumentStorageType.Analysis
                        };
                        renameCommand.SetObjectId(ObjectId);
                        renameCommand.ObjectName = objectName;
                        yield return renameCommand;
                    }
                    // The final name is reserved even when no rename happened. Without this, a
                    // later part or another object could be given the same name.
                    usedNames.Add(objectName);
                    
                    if (!tags.Contains(KnownObjectTags.Edited))
                    {
                        var tagCommand = new AddObjectTagCommand(Session.Document)
                        {
                            UseAnalysisStore = Session.StorageType == DocumentStorageType.Analysis
                        };
                        tagCommand.SetObjectId(ObjectId);
                        tagCommand.SetTag(KnownObjectTags.Edited);
                        yield return tagCommand;

                        // The local tag list also gains Edited, so the part objects created below
                        // carry it as well as the loaded object.
                        tags = tags.Union(new[] { KnownObjectTags.Edited }).ToArray();
                    }

                    // Component 0 has been stored into the existing object, so only the remaining
                    // components become new objects.
                    skip = 1;
                }
                else
                {
                    // A brand-new trace has no stored tags, so its objects get the session's tags
                    // plus the Manual tag.
                    tags = Session.Tags.Union(new[] { KnownObjectTags.Manual }).ToArray();
                }

                // For a new trace skip is 0, so every component is created. For a loaded trace,
                // creation only happens when the edit split it into two or more components.
                if (connectedComponents.Length > skip)
                {
                    var useAnalysis = Session.StorageType == DocumentStorageType.Analysis;
                    var scope = Session.Document.GetObjectStoreFactory(useAnalysis).GetScopeID(Session.Scope);
                    // This overload splits off a "Part" suffix, so names keep counting from an
                    // existing part number instead of nesting " Part " twice.
                    StorageObjectNameSuffix.ExtractBaseName(objectName, "Part", out var baseName, out var partNumber);
                    foreach (var component in connectedComponents.Skip(skip))
                    {
                        string partName;
                        do
                        {
                            // Builds candidate names such as "Trace Part 1", then "Trace Part 2",
                            // and so on, skipping any that are used. partNumber is kept across
                            // components, so consecutive parts keep counting upward.
                            partName = $"{baseName} Part {partNumber++}";
                        }
                        while (usedNames.Contains(partName));
                        usedNames.Add(partName);

                        var createCommand = new CreateTraceCommand(Session.Document, component.ToLayout(Trace.Trace.Type), Timepoint)
                        {
                            UseAnalysisStore = useAnalysis
                        };
                        createCommand.SetScope(scope);
                        createCommand.Name = partName;
                        // The name is already unique against usedNames, so the create command is
                        // told not to append its own suffix.
                        createCommand.AddSuffix = false;
                        // The parts get the loaded object's tags (including Edited) or, for a new
                        // trace, the session tags plus Manual.
                        createCommand.FilterTags = tags;
                        yield return createCommand;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the add action through the session so that it can be undone. It returns a reference
        /// to the component the action created.
        /// </summary>
        public TraceComponentReference AddComponent(SemanticType type = SemanticType.Dendrite, int color = 0, StorageObject geometry = null)
        {
            var command = new AddTraceComponentAction(this, type, color, geometry);
            Session.Execute(command);
            return new TraceComponentReference(this, command.Component);
        }

        /// <summary>
        /// Static so that it acts on whichever trace object owns the component. The component's own
        /// edit support and session run the removal.
        /// </summary>
        public static void RemoveComponent(TraceComponentReference component)
        {
            var command = new RemoveTraceComponentAction(component.EditSupport, component.Component);
            component.EditSupport.Session.Execute(command);
        }

        public TraceComponentReference GetComponent(TraceNode node)
        {
            return new TraceComponentReference(this, Trace.GetComponent(node));
        }

        /// <summary>
        /// The node is added to the referenced component through that component's edit support. The
        /// returned reference points at the node created by the action.
        /// </summary>
        public static TracePointReference AddNode(TraceComponentReference component, TracePoint position, NodeType type = NodeType.Unknown, int color = 0, StorageObject geometry = null)
        {
            var command = new AddTraceNodeAction(component.EditSupport, component.Component, position, type, color, geometry);
            component.EditSupport.Session.Execute(command);
            return new TracePointReference(component.EditSupport, command.Node);
        }

        protected void RemoveNode(TraceNode node)
        {
            var command = new RemoveTraceNodeAction(this, node);
            Session.Execute(command);
        }

        /// <summary>
        /// Cleans up a node after one of its links was removed, following the chosen cleanup mode.
        /// It returns true when the node no longer exists as a node, either because it was removed
        /// or because it was collapsed into an edge. Callers rely on that to drop their reference.
        /// Modes not handled here leave the node alone and return false.
        /// </summary>
        protected bool RemoveDanglingNode(TraceNode node, bool checkOnlyForDanglingComponent, RemovalCleanupMode removalCleanup)
        {
            switch (removalCleanup)
            {
                case RemovalCleanupMode.DanglingNodes:
                    // In this mode a node is removed only when it has no edges and no connections
                    // left.
                    if (!Trace.HasEdgesOrConnections(node))
                    {
                        // this node is dangling
                        RemoveNode(node);
                        return true;
                    }
                    break;

                case RemovalCleanupMode.CollapseBranch:
                    if (!Trace.HasEdgesOrConnections(node))
                    {
                        RemoveNode(node);
                        return true;
                    }
                    // A node left with exactly one incoming and one outgoing edge and no
                    // connections is joined into a single edge, so it does not remain as an extra
                    // branch node.
                    if (CanCollapseNode(node))
                    {
                        // the node is no longer a branch point: it becomes a supporting point of
                        // the joined edge, so as a node it is gone
                        CollapseNode(node);
                        return true;
                    }
                    break;

                case RemovalCleanupMode.DanglingComponents:
                    // checkOnlyForDanglingComponent is true when the removed link was a component
                    // connection. Then, as in the DanglingNodes mode, only a fully isolated node
                    // is removed.
                    if (checkOnlyForDanglingComponent)
                    {
                        if (!Trace.HasEdgesOrConnections(node))
                        {
                            // this node is dangling
                            RemoveNode(node);
                            return true;
                        }
                    }
                    else if(!Trace.HasEdges(node))
                    {
                        // remove other nodes if they are dangling
                        var others = Trace.GetConnections(node).Select(conn => conn.StartNode == node ? conn.EndNode : conn.StartNode).ToArray();

                        // this node is dangling
                        RemoveNode(node);
                        foreach (var other in others)
                        {
                            if (!Trace.HasEdgesOrConnections(other))
                            {
                                RemoveNode(other);
                            }
                        }
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Checks if a connection can be added between the two points. This checks for the simple cases when it is possible or when it would
        /// form a circle.
        /// If it's not possible due to different types of components, then either the connection needs to be set directed
        /// or IncompatibleType is returned. In the latter case the user should be informed about it.
        /// </summary>
        public static ConnectionPossibility CanConnect(TracePointReference start, TracePointReference end)
        {
            // A missing endpoint is reported as IncompatibleType, the answer that is not Possible
            // and is not a circle.
            if (start == null || end == null) return ConnectionPossibility.IncompatibleType;

            return start.EditSupport.CanConnectCore(start, end);
        }

        /// <summary>
        /// Checks if a connection can be added between the two points. This checks for the simple cases when it is possible or when it would
        /// form a circle.
        /// If it's not possible due to different types of components, then either the connection needs to be set directed
        /// or IncompatibleType is returned. In the latter case the user should be informed about it.
        /// </summary>
        protected virtual ConnectionPossibility CanConnectCore(TracePointReference start, TracePointReference end)
        {
            // Points in different trace objects are always reported as connectable.
            // AddConnectionCore merges the two objects when the connection is made.
            if (start.EditSupport != end.EditSupport) return ConnectionPossibility.Possible;
            if (start == end) return ConnectionPossibility.Circle;

            // Reports Circle when the two points are already directly linked. That covers a node
            // with an outgoing edge to the other node, a node and index 0 of its own outgoing
            // edge, the last supporting point of an edge and that edge's end node, or neighbouring
            // indices i and i+1 on one edge. In the node-to-node case only edges leaving start are
            // checked.
            if (start.IsNode)
            {
                if (end.IsNode)
                {
                    var endNode = end.Node;
                    if (Trace.GetOutgoing(start.Node).Any(edge => edge.EndNode == endNode)) return ConnectionPossibility.Circle;
                }
                else if (start.Node == end.Edge.StartNode && end.Index == 0)
                {
                    return ConnectionPossibility.Circle;
                }
            }
            else if (end.IsNode)
            {
                if (end.Node == start.Edge.EndNode && start.Index == start.Edge.SupportingPoints.Length - 1) return ConnectionPossibility.Circle;
            }
            else if (start.Edge == end.Edge && start.Index + 1 == end.Index) return ConnectionPossibility.Circle;

            return ConnectionPossibility.Possible;
        }

        /// <summary>
        /// Adds a connection between the two points, splitting the connected edges if necessary (start
        /// and end need to be points of the same trace object).
        /// </summary>
        public static TraceEdgeReference AddConnection(TracePointReference start, TracePointReference end, bool directed = false, TracePoint[] points = null, int color = 0, StorageObject geometry = null)
        {
            // Dispatches to the start point's edit support, which is then the object that receives
            // the new edge.
            return start.EditSupport.AddConnectionCore(start, end, directed, points, color, geometry);
        }

        /// <summary>
        /// Adds a connection between the two points, splitting the connected edges if necessary. This implements the core action.
        /// Note that start and end are allowed to reference different trace objects at this point. They are not allowed
        /// to be of the same object.
        /// </summary>
        protected virtual TraceEdgeReference AddConnectionCore(TracePointReference start, TracePointReference end, bool directed = false, TracePoint[] points = null, int color = 0, StorageObject geometry = null)
        {
            // Every split, move and add below is one compound action, so a single undo reverts the
            // whole connection.
            Session.BeginCompoundAction();
            try
            {
                // first ensure that both end points are nodes
                TraceNode startNode;
                if (start.IsNode) startNode = start.Node;
                else
                {
                    // An endpoint lying on a supporting point is first turned into a node by
                    // splitting the edge at that index. The true flag passes putInStartComponent
                    // to the split action.
                    var splitAction = new SplitTraceEdgeAction(start.EditSupport, start.Edge, start.Index, true);
                    Session.Execute(splitAction);
                    startNode = splitAction.Node;
                }
                TraceNode endNode;
                if (end.IsNode) endNode = end.Node;
                else
                {
                    var splitAction = new SplitTraceEdgeAction(end.EditSupport, end.Edge, end.Index, true);
                    Session.Execute(splitAction);
                    endNode = splitAction.Node;
                }

                // move the connected component of the end node if required (end and start work on different support classes)
                if (start.EditSupport != end.EditSupport)
                {
                    // When the endpoints belong to different trace objects, the whole connected
                    // component around the end node (edges and connections) is moved into the
                    // start's object. endNode is then swapped for its copy through PartMapping,
                    // because the old node object no longer belongs to the start's trace.
                    var cc = TraceConnectedComponentExtractor.GetConnectedComponent(end.EditSupport.Trace, endNode, ExtractionConnectionType.All);
                    var moveCommand = new MoveTraceConnectedComponentAction(end.EditSupport, start.EditSupport, cc);
                    Session.Execute(moveCommand);
                    endNode = moveCommand.PartMapping[endNode] as TraceNode;
                }

                // if the end node lies in a different component of the same type, move its nodes into the start component
                var componentStart = start.EditSupport.Trace.GetComponent(startNode);
                var componentEnd = start.EditSupport.Trace.GetComponent(endNode);
                // If the two nodes sit in different components of the same semantic type, the end
                // node's edge-connected part is moved into the start's component first. When the
                // types differ, the components are left as they are.
                if (componentStart != componentEnd && componentStart.Type == componentEnd.Type)
                {
                    var cc = TraceConnectedComponentExtractor.GetConnectedComponent(start.EditSupport.Trace, endNode, ExtractionConnectionType.Edges);
                    var moveCommand = new MoveConnectedComponentAction(start.EditSupport, cc, componentStart, false); 
                    Session.Execute(moveCommand);
                    endNode = moveCommand.PartMapping[endNode] as TraceNode;
                }

                // finally create the connection
                var addCommand = new AddTraceEdgeAction(start.EditSupport, startNode, endNode, directed, points, color, geometry);
                Session.Execute(addCommand);
                var edge = addCommand.Edge;
                // Without any collapsing, the returned reference spans the new edge from its start
                // node (index -1) to its end, with length equal to its supporting point count.
                var index = -1;
                var length = edge.SupportingPoints.Length;

                // the added edge could be in between two already existing edges, in which case we can join these for easier processing
                if (CanCollapseNode(startNode))
                {
                    // note that we make it look as if the edge has never been split, which is important for
                    // the user experience
                    var edgeAndIndex = CollapseNode(startNode);
                    edge = edgeAndIndex.Edge;
                    index = edgeAndIndex.Index;
                    length = edgeAndIndex.Edge.SupportingPoints.Length;
                }
                if (CanCollapseNode(endNode))
                {
                    var edgeAndIndex = CollapseNode(endNode);
                    edge = edgeAndIndex.Edge;
                    // Joining at the end node makes the former end node's supporting point index
                    // the end of the returned span. The start index set above is kept.
                    length = edgeAndIndex.Index;
                }
                return new TraceEdgeReference(start.EditSupport, edge, index, length);
            }
            finally
            {
                Session.EndCompoundAction();
            }
        }

        /// <summary>
        /// True when the two points are directly linked and lie in the same trace object. That
        /// means two nodes joined by an edge in either direction, a node and any point of an edge
        /// that starts or ends at it, or two different indices on the same edge.
        /// </summary>
        public static bool CanDisconnect(TracePointReference start, TracePointReference end)
        {
            if(start.EditSupport != end.EditSupport) return false;

            if (start.IsNode)
            {
                if(end.IsNode)
                {
                    foreach (var edge in start.EditSupport.Trace.GetIncoming(start.Node))
                    {
                        if (edge.StartNode == end.Node) return true;
                    }
                    foreach (var edge in start.EditSupport.Trace.GetOutgoing(start.Node))
                    {
                        if (edge.EndNode == end.Node) return true;
                    }
                }
                else
                {
                    return end.Edge.StartNode == start.Node || end.Edge.EndNode == start.Node;
                }
            }
            else
            {
                if (end.IsNode)
                {
                    return start.Edge.StartNode == end.Node || start.Edge.EndNode == end.Node;
                }
                else
                {
                    return start.Edge == end.Edge && start.Index != end.Index;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes the link between two points and updates both references to the nodes that are
        /// left after splitting. A reference is set to null when its node is cleaned up. Pairs that
        /// CanDisconnect would reject change nothing apart from the cleanup of nodes already
        /// referenced.
        /// </summary>
        public static void RemoveConnection(ref TracePointReference start, ref TracePointReference end, RemovalCleanupMode removalCleanup)
        {
            var editSupport = start.EditSupport;
            var checkOnlyForDanglingComponent = false;
            editSupport.Session.BeginCompoundAction();
            try
            {
                if (start.IsNode)
                {
                    if (end.IsNode)
                    {
                        // Every edge between the two nodes is removed, in both directions. The
                        // dangling-component flag ends up reflecting the last edge that was
                        // removed.
                        foreach (var edge in editSupport.Trace.GetIncoming(start.Node))
                        {
                            if (edge.StartNode == end.Node)
                            {
                                editSupport.RemoveConnections(edge);
                                checkOnlyForDanglingComponent = edge is TraceComponentConnection;
                            }
                        }
                        foreach (var edge in editSupport.Trace.GetOutgoing(start.Node))
                        {
                            if (edge.EndNode == end.Node)
                            {
                                editSupport.RemoveConnections(edge);
                                checkOnlyForDanglingComponent = edge is TraceComponentConnection;
                            }
                        }
                    }
                    else
                    {
                        if (end.Edge.StartNode == start.Node)
                        {
                            // The supporting point lies on an edge leaving the start node.
                            // Splitting at end.Index puts a new node there, and the first piece
                            // (start node up to that node) is removed. The end reference becomes
                            // the new node.
                            var splitRes = editSupport.SplitEdge(end.Edge, end.Index);
                            editSupport.RemoveConnections(splitRes.Edge1);
                            checkOnlyForDanglingComponent = splitRes.Edge1 is TraceComponentConnection;
                            end = new TracePointReference(editSupport, splitRes.Node);
                        }
                        else if (end.Edge.EndNode == start.Node)
                        {
                            // The edge ends at the start node, so the second piece after the
                            // split, from the new node to the start node, is the one removed.
                            var splitRes = editSupport.SplitEdge(end.Edge, end.Index);
                            editSupport.RemoveConnections(splitRes.Edge2);
                            checkOnlyForDanglingComponent = splitRes.Edge2 is TraceComponentConnection;
                            end = new TracePointReference(editSupport, splitRes.Node);
                        }
                    }
                }
                else
                {
                    if (end.IsNode)
                    {
                        if (start.Edge.StartNode == end.Node)
                        {
                            var splitRes = editSupport.SplitEdge(start.Edge, start.Index);
                            editSupport.RemoveConnections(splitRes.Edge1);
                            checkOnlyForDanglingComponent = splitRes.Edge1 is TraceComponentConnection;
                            start = new TracePointReference(editSupport, splitRes.Node);
                        }
                        else if (start.Edge.EndNode == end.Node)
                        {
                            var splitRes = editSupport.SplitEdge(start.Edge, start.Index);
                            editSupport.RemoveConnections(splitRes.Edge2);
                            checkOnlyForDanglingComponent = splitRes.Edge2 is TraceComponentConnection;
                            start = new TracePointReference(editSupport, splitRes.Node);
                        }
                    }
                    else
                    {
                        if (start.Edge == end.Edge)
                        {
                            // The two indices are ordered so the two splits happen from back to
                            // front.
                            var startRef = start.Index < end.Index ? start : end;
                            var endRef = start.Index < end.Index ? end : start;
                            // split the edge twice and remove the edge in the middle
                            var splitRes = editSupport.SplitEdge(endRef.Edge, endRef.Index);
                            var splitRes2 = editSupport.SplitEdge(splitRes.Edge1, startRef.Index);
                            editSupport.RemoveConnections(splitRes2.Edge2);
                            checkOnlyForDanglingComponent = splitRes2.Edge2 is TraceComponentConnection;
                            start = new TracePointReference(editSupport, splitRes2.Node);
                            end = new TracePointReference(editSupport, splitRes.Node);
                        }
                    }
                }

                // Both ends may now be left without links. Cleanup follows removalCleanup, and a
                // reference whose node was removed or collapsed is set to null.
                if (start.IsNode && editSupport.RemoveDanglingNode(start.Node, checkOnlyForDanglingComponent, removalCleanup)) start = null;
                if (end.IsNode && editSupport.RemoveDanglingNode(end.Node, checkOnlyForDanglingComponent, removalCleanup)) end = null;
            }
            finally
            {
                editSupport.Session.EndCompoundAction();
            }
        }

        protected void RemoveConnections(params TraceEdge[] edges)
        {
            var command = new RemoveTraceEdgeAction(this, edges);
            Session.Execute(command);
        }

        protected void AddSupportingPoints(TraceEdge edge, int index, params TracePoint[] points)
        {
            var command = new AddTraceSupportingPointsAction(this, edge, index, points);
            Session.Execute(command);
        }

        /// <summary>
        /// The index range is inclusive, so passing (i, i) removes exactly one supporting point.
        /// RemovePoint also passes -1 or the point count, which address the start and end node
        /// positions.
        /// </summary>
        protected void RemoveSupportingPoints(TraceEdge edge, int startIndex, int endIndex)
        {
            var command = new RemoveTraceSupportingPointsAction(this, edge, startIndex, endIndex);
            Session.Execute(command);
        }

        /// <summary>
        /// Removes the supporting points between the two TracePointReference objects, where start and end must be
        /// forwared on the same edge (else this call is ignored) and updates the start and end parameters
        /// to point to the TracePointReference objects that can be used afterwards.
        /// </summary>
        public static void RemoveSupportingPointsBetween(ref TracePointReference start, ref TracePointReference end)
        {
            // get all necessary information about the reference
            var reference = TraceEdgeReference.FromPoints(start, end);
            if (reference != null)
            {
                // ensure that there's something to delete
                if (reference.StartIndex + 2 <= reference.EndIndex)
                {
                    reference.EditSupport.RemoveSupportingPoints(reference.Edge, reference.StartIndex + 1, reference.EndIndex - 1);

                    // update references
                    if (reference.StartIndex < 0)
                    {
                        // start was a node
                        start = new TracePointReference(start.EditSupport, reference.Edge.StartNode);
                    }
                    else
                    {
                        start = new TracePointReference(start.EditSupport, reference.Edge, reference.StartIndex);
                    }

                    // After the removal the end point sits at StartIndex + 1. Once that index
                    // reaches the point count, the end is the edge's end node. For example,
                    // removing every point between start node -1 and the end node leaves 0 >= 0.
                    if (reference.StartIndex + 1 >= reference.Edge.SupportingPoints.Length)
                    {
                        // end is a node
                        end = new TracePointReference(end.EditSupport, reference.Edge.EndNode);
                    }
                    else
                    {
                        end = new TracePointReference(end.EditSupport, reference.Edge, reference.StartIndex + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the supporting points strictly between start and end with the given points, as
        /// one compound action, and moves both references to the ends of the new run.
        /// </summary>
        public static void RefineSupportingPoints(ref TracePointReference start, ref TracePointReference end, params TracePoint[] points)
        {
            var reference = TraceEdgeReference.FromPoints(start, end);
            if (reference != null)
            {
                reference.EditSupport.Session.BeginCompoundAction();
                try
                {
                    // The edge reference may have swapped the requested order to run along the
                    // edge's direction. The points are reversed to match, so they are inserted
                    // from the edge start onward.
                    if (reference.SwappedRequestedOrder) points = points.Reverse().ToArray();

                    // first remove the old points
                    if (reference.StartIndex + 2 <= reference.EndIndex)
                    {
                        reference.EditSupport.RemoveSupportingPoints(reference.Edge, reference.StartIndex + 1, reference.EndIndex - 1);
                    }

                    // then add the new points
                    reference.EditSupport.AddSupportingPoints(reference.Edge, reference.StartIndex + 1, points);

                    // update references
                    if (reference.StartIndex < 0)
                    {
                        // start was a node
                        start = new TracePointReference(start.EditSupport, reference.Edge.StartNode);
                    }
                    else
                    {
                        start = new TracePointReference(start.EditSupport, reference.Edge, reference.StartIndex);
                    }

                    // The new points take indices StartIndex+1 to StartIndex+points.Length. For
                    // example, StartIndex 1 with 3 points puts them at 2..4, so the end is index
                    // 5, or the end node if the edge has only 5 points.
                    if (reference.StartIndex + points.Length + 1 >= reference.Edge.SupportingPoints.Length)
                    {
                        // end is a node
                        end = new TracePointReference(end.EditSupport, reference.Edge.EndNode);
                    }
                    else
                    {
                        end = new TracePointReference(end.EditSupport, reference.Edge, reference.StartIndex + points.Length + 1);
                    }
                }
                finally
                {
                    reference.EditSupport.Session.EndCompoundAction();
                }
            }
        }

        /// <summary>
        /// Runs the split through the session and returns its result: the node created at the index
        /// and the two edge pieces on either side.
        /// </summary>
        protected SplitResult SplitEdge(TraceEdge edge, int index, bool putInStartComponent = false)
        {
            var command = new SplitTraceEdgeAction(this, edge, index, putInStartComponent);
            Session.Execute(command);
            return command.Result;
        }

        /// <summary>
        /// A node can be collapsed only when it is a plain pass-through: no component connections,
        /// exactly one incoming edge and exactly one outgoing edge.
        /// </summary>
        protected bool CanCollapseNode(TraceNode node)
        {
            // first check for conditions that make the node not collapsable
            if (Trace.HasConnections(node)) return false;
            if (Trace.GetIncomingCount(node) != 1) return false;
            if (Trace.GetOutgoingCount(node) != 1) return false;
            return true;
        }

        /// <summary>
        /// Joins the node's incoming and outgoing edges into one edge. The result references the
        /// joined edge at the supporting point index where the node was.
        /// </summary>
        protected TracePointReference CollapseNode(TraceNode node)
        {
            var command = new JoinTraceEdgeAction(this, node);
            Session.Execute(command);
            return new TracePointReference(this, command.Edge, command.NodeIndex);
        }

        /// <summary>
        /// A supporting point can always be removed. A node can be removed when it has at most one
        /// edge or connection, or when it can be collapsed. RemovePoint itself leaves nodes with
        /// three or more links untouched.
        /// </summary>
        public static bool CanRemovePoint(TracePointReference point)
        {
            if (point.IsEdge) return true;
            return point.EditSupport.Trace.GetEdgesAndConnectionsCount(point.Node) <= 1 || point.EditSupport.CanCollapseNode(point.Node);
        }

        public static bool CanRemovePoints(IEnumerable<TracePointReference> points)
        {
            return points.All(CanRemovePoint);
        }

        /// <summary>
        /// Removes one point and moves the reference to the point that should be selected next.
        /// That is the previous point, the node left behind, or null when nothing is left.
        /// </summary>
        public static void RemovePoint(ref TracePointReference point, RemovalCleanupMode removalCleanup)
        {
            if(point.IsEdge)
            {
                // simply remove any supporting points in between the start and end of the edge
                point.EditSupport.RemoveSupportingPoints(point.Edge, point.Index, point.Index);
                // After one supporting point is removed, the point before it is selected, or the
                // edge's start node when index 0 was removed.
                if (point.Index > 0) point = new TracePointReference(point.EditSupport, point.Edge, point.Index - 1);
                else point = new TracePointReference(point.EditSupport, point.Edge.StartNode);
                return;
            }

            var editSupport = point.EditSupport;
            var edgeConnectionCount = editSupport.Trace.GetEdgesAndConnectionsCount(point.Node);
            // The action depends on how many edges and connections meet at the node.
            switch (edgeConnectionCount)
            {
                    case 0:
                        // we can just remove this node
                        editSupport.RemoveNode(point.Node);
                        point = null;
                        return;

                    case 1:
                        // With exactly one link, the node has a single edge or connection to or
                        // from it.
                        var edge = editSupport.Trace.GetEdgesAndConnections(point.Node).First();
                        // there are supporting points, simply remove them and adjust the node
                        if(edge.SupportingPoints.Length > 0)
                        {
                            if (edge.StartNode == point.Node)
                            {
                                // remove to the node index on 0 (since 0 is the node itself)
                                editSupport.RemoveSupportingPoints(edge, -1, -1);
                                point = new TracePointReference(editSupport, edge.StartNode);
                            }
                            else
                            {
                                // remove from the node on, which is supporting point index + 1, since 0 is the node itself
                                editSupport.RemoveSupportingPoints(edge, edge.SupportingPoints.Length, edge.SupportingPoints.Length);
                                point = new TracePointReference(editSupport, edge.EndNode);
                            }
                        }
                        else
                        {
                            // The compound action groups removing this node and cleaning up the
                            // other end. The other end is selected only if it survived the
                            // cleanup, otherwise the reference becomes null.
                            var removeStart = false;
                            var removeEnd = false;
                            editSupport.Session.BeginCompoundAction();
                            // there are no supporting points, we remove the other node as well
                            editSupport.RemoveNode(point.Node);

                            if (edge.StartNode == point.Node)
                            {
                                // if this was removed, try to select the other node at the new position
                                if (!editSupport.RemoveDanglingNode(edge.EndNode, edge is TraceComponentConnection, removalCleanup)) removeEnd = true;
                            }
                            else
                            {
                                if (!editSupport.RemoveDanglingNode(edge.StartNode, edge is TraceComponentConnection, removalCleanup)) removeStart = true;
                            }
                            editSupport.Session.EndCompoundAction();
                            if (removeStart) point = new TracePointReference(editSupport, edge.StartNode);
                            else if (removeEnd) point = new TracePointReference(editSupport, edge.EndNode);
                            else point = null;
                        }
                        return;

                case 2:
                    // the point will change its type from node to edge, so we first need to transform thiss
                    editSupport.Session.BeginCompoundAction();
                    point = editSupport.CollapseNode(point.Node);

                    // now we only need to remove the supporting points
                    editSupport.RemoveSupportingPoints(point.Edge, point.Index, point.Index);
                    editSupport.Session.EndCompoundAction();

                    // the select the node before
                    if (point.Index > 0) point = new TracePointReference(point.EditSupport, point.Edge, point.Index - 1);
                    else point = new TracePointReference(point.EditSupport, point.Edge.StartNode);
                    return;

                // Nodes with three or more links are branch points and are left unchanged.
                default:
                    return;
            }
        }

        /// <summary>
        /// Removes each point in order inside one compound action, and then keeps only the
        /// references that are still valid. Removing a later point can invalidate a reference
        /// produced for an earlier one. The array must not be empty, because First() throws on an
        /// empty sequence.
        /// </summary>
        public static void RemovePoints(ref TracePointReference[] points, RemovalCleanupMode removalCleanup)
        {
            var list = new List<TracePointReference>();
            var editSupport = points.First().EditSupport;
            editSupport.Session.BeginCompoundAction();
            foreach (var point in points)
            {
                var current = point;
                RemovePoint(ref current, removalCleanup);
                if (current != null) list.Add(current);
            }
            editSupport.Session.EndCompoundAction();

            points = list.Where(point => point.IsValid).ToArray();
        }

        /// <summary>
        /// Cuts the trace apart at the point instead of bridging the gap. For a node, it and its
        /// immediate short segments are removed. For a supporting point, the stretch from its
        /// previous point to its next point is removed. The reference then moves to a surviving
        /// neighbour or becomes null.
        /// </summary>
        public static void RemovePointAndSplit(ref TracePointReference point, RemovalCleanupMode removalCleanup)
        {
            var editSupport = point.EditSupport;
            editSupport.Session.BeginCompoundAction();
            try
            {
                if(point.IsEdge)
                {
                    var edge = point.Edge;
                    // Trace for point index i on an edge with L supporting points. If i < L-1,
                    // splitting at i+1 keeps the piece before a new node at p(i+1). If i > 0,
                    // splitting that piece at i-1 isolates the edge from p(i-1) through p(i) to
                    // p(i+1), and that edge is removed.
                    if(point.Index < point.Edge.SupportingPoints.Length - 1)
                    {
                        var result = editSupport.SplitEdge(edge, point.Index + 1);
                        edge = result.Edge1;
                    }
                    if (point.Index > 0)
                    {
                        var result = editSupport.SplitEdge(edge, point.Index - 1);
                        edge = result.Edge2;
                    }
                    var removeStart = true;
                    var removeEnd = true;
                    editSupport.RemoveConnections(edge);
                    // Each end of the removed piece is cleaned up. The start node stays selected
                    // if it survives, otherwise the end node does, otherwise the reference is
                    // null.
                    if (editSupport.RemoveDanglingNode(edge.StartNode, edge is TraceComponentConnection, removalCleanup)) removeStart = false;
                    if (editSupport.RemoveDanglingNode(edge.EndNode, edge is TraceComponentConnection, removalCleanup)) removeEnd = false;
                    if (removeStart) point = new TracePointReference(editSupport, edge.StartNode);
                    else if (removeEnd) point = new TracePointReference(editSupport, edge.EndNode);
                    else point = null;
                }
                else
                {
                    List<TraceEdge> incoming = new List<TraceEdge>();
                    List<TraceEdge> outgoing = new List<TraceEdge>();
                    foreach (var edge in editSupport.Trace.GetIncoming(point.Node))
                    {
                        if (edge.SupportingPoints.Length == 0)
                        {
                            incoming.Add(edge);
                        }
                        else
                        {
                            // Each adjacent edge is split at the supporting point closest to the
                            // node, so only the short segment touching the node disappears with it
                            // and the rest of the edge survives.
                            var splitRes = editSupport.SplitEdge(edge, edge.SupportingPoints.Length - 1);
                            incoming.Add(splitRes.Edge2);
                        }
                    }
                    foreach (var edge in editSupport.Trace.GetOutgoing(point.Node))
                    {
                        if (edge.SupportingPoints.Length == 0)
                        {
                            outgoing.Add(edge);
                        }
                        else
                        {
                            var splitRes = editSupport.SplitEdge(edge, 0);
                            outgoing.Add(splitRes.Edge1);
                        }
                    }
                    // The node is removed after the splits. Then the far end of each short segment
                    // is checked, because it may now be dangling.
                    editSupport.RemoveNode(point.Node);
                    foreach (var edge in incoming)
                    {
                        editSupport.RemoveDanglingNode(edge.StartNode, edge is TraceComponentConnection, removalCleanup);
                    }
                    foreach (var edge in outgoing)
                    {
                        editSupport.RemoveDanglingNode(edge.EndNode, edge is TraceComponentConnection, removalCleanup);
                    }
                    // Selects the surviving neighbour closest to the removed node, preferring
                    // incoming neighbours over outgoing ones. The removed node's position is still
                    // read from the node object.
                    var selectedNode = GetClosestPoint(editSupport, point.Node, incoming.Select(edge => edge.StartNode).Where(editSupport.Trace.Contains)) ??
                                       GetClosestPoint(editSupport, point.Node, outgoing.Select(edge => edge.EndNode).Where(editSupport.Trace.Contains));
                    if(selectedNode == null) point = null;
                    else point = new TracePointReference(editSupport, selectedNode);
                }
            }
            finally
            {
                editSupport.Session.EndCompoundAction();
            }
        }

        /// <summary>
        /// Returns the candidate with the smallest squared distance in physical units, or null for
        /// no candidates. Ties keep the first candidate. Coordinates are scaled by the session's
        /// pixel size, so with a pixel size of (1, 1, 3) a step of one in z counts as 3 and one in
        /// x counts as 1.
        /// </summary>
        private static TraceNode GetClosestPoint(TraceEditSupport trace, TraceNode node, IEnumerable<TraceNode> candidates)
        {
            if (!candidates.Any()) return null;
            var pixelSize = trace.Session.PixelSize;
            var connectedPoint = new Vector3((float)(node.Position.X * pixelSize.X), (float)(node.Position.Y * pixelSize.Y), (float)(node.Position.Z * pixelSize.Z));
            TraceNode result = null;
            double currentDist = double.PositiveInfinity;
            foreach (var candidate in candidates)
            {
                var candidatePoint = new Vector3((float)(candidate.Position.X * pixelSize.X), (float)(candidate.Position.Y * pixelSize.Y), (float)(candidate.Position.Z * pixelSize.Z));
                double dist = Vector3.DistanceSquared(connectedPoint, candidatePoint);
                if (dist < currentDist)
                {
                    result = candidate;
                    currentDist = dist;
                }
            }
            return result;
        }

        /// <summary>
        /// Like RemovePointAndSplit, but nothing is split. A supporting point removes its whole
        /// edge, and a node removes every edge attached to it, supporting points included.
        /// </summary>
        public static void RemovePointAndDisconnect(ref TracePointReference point, RemovalCleanupMode removalCleanup)
        {
            var editSupport = point.EditSupport;
            editSupport.Session.BeginCompoundAction();
            try
            {
                if (point.IsEdge)
                {
                    var removeStart = true;
                    var removeEnd = true;
                    editSupport.RemoveConnections(point.Edge);
                    if (editSupport.RemoveDanglingNode(point.Edge.StartNode, point.Edge is TraceComponentConnection, removalCleanup)) removeStart = false;
                    if (editSupport.RemoveDanglingNode(point.Edge.EndNode, point.Edge is TraceComponentConnection, removalCleanup)) removeEnd = false;
                    // The edge's start node is selected if it survived cleanup, otherwise its end
                    // node, otherwise the reference is null.
                    if (removeStart) point = new TracePointReference(editSupport, point.Edge.StartNode);
                    else if (removeEnd) point = new TracePointReference(editSupport, point.Edge.EndNode);
                    else point = null;
                }
                else
                {
                    List<TraceEdge> incoming = new List<TraceEdge>();
                    List<TraceEdge> outgoing = new List<TraceEdge>();
                    foreach (var edge in editSupport.Trace.GetIncoming(point.Node))
                    {
                        incoming.Add(edge);
                    }
                    foreach (var edge in editSupport.Trace.GetOutgoing(point.Node))
                    {
                        outgoing.Add(edge);
                    }
                    editSupport.RemoveNode(point.Node);
                    foreach (var edge in incoming)
                    {
                        editSupport.RemoveDanglingNode(edge.StartNode, edge is TraceComponentConnection, removalCleanup);
                    }
                    foreach (var edge in outgoing)
                    {
                        editSupport.RemoveDanglingNode(edge.EndNode, edge is TraceComponentConnection, removalCleanup);
                    }
                    // As in RemovePointAndSplit, the selection is the closest surviving neighbour,
                    // with incoming neighbours checked first.
                    var selectedNode = GetClosestPoint(editSupport, point.Node, incoming.Select(edge => edge.StartNode).Where(editSupport.Trace.Contains)) ??
                                       GetClosestPoint(editSupport, point.Node, outgoing.Select(edge => edge.EndNode).Where(editSupport.Trace.Contains));
                    if (selectedNode == null) point = null;
                    else point = new TracePointReference(editSupport, selectedNode);
                }
            }
            finally
            {
                editSupport.Session.EndCompoundAction();
            }
        }

        /// <summary>
        /// Flipping replaces the edges. The result lists the new edges followed by the new
        /// connections that the action created.
        /// </summary>
        protected IEnumerable<TraceEdge> FlipEdges(params TraceEdge[] edges)
        {
            var action = new FlipTraceEdgesAction(this, edges);
            Session.Execute(action);
            return action.NewEdges.Concat(action.NewConnections);
        }

        /// <summary>
        /// An empty node set gives MissingInput, and a set whose nodes all already have the type
        /// gives AlreadyHaveType. Subclasses can add further rules.
        /// </summary>
        protected virtual AssignPossibility CanAssignSemanticType(SemanticType type, ISet<TraceNode> nodes)
        {
            if (!nodes.Any()) return AssignPossibility.MissingInput;

            // if all of the nodes already have the desired component type
            if (nodes.All(node => Trace.GetComponentType(node) == type)) return AssignPossibility.AlreadyHaveType;

            return AssignPossibility.Possible;
        }

        /// <summary>
        /// Checks if a list of TracePointReferences to type nodes can be assigned to a component type.
        /// </summary>
        public static AssignPossibility CanAssignSemanticType(SemanticType type, params TracePointReference[] points)
        {
            foreach (var group in points.GroupBy(point => point.EditSupport))
            {
                var set = new HashSet<TraceNode>();
                foreach (var point in group)
                {
                    if (point.IsNode) set.Add(point.Node);
                    else
                    {
                        set.Add(point.Edge.StartNode);
                        set.Add(point.Edge.EndNode);
                    }
                }
                var res = group.Key.CanAssignSemanticType(type, set);
                if (res != AssignPossibility.Possible) return res;
            }
            return AssignPossibility.Possible;
        }

        /// <summary>
        /// Assigns the given type to the list of TracePointReferences. Note that this can change the component nodes belong to.
        /// Also, the list is updated in place, since for nodes a new TracePointReference will be created as necessary.
        /// </summary>
        public static void AssignSemanticType(ref TracePointReference[] points, SemanticType type)
        {
            var list = new List<TracePointReference>();
            var session = points.First().EditSupport.Session;
            session.BeginCompoundAction();
            try
            {
                foreach (var group in points.GroupBy(point => point.EditSupport))
                {
                    var trace = group.Key;
                    var set = new HashSet<TraceNode>();
                    foreach (var point in group)
                    {
                        if(point.IsNode)
                        {
                            if (trace.Trace.GetComponentType(point.Node) != type) set.Add(point.Node);
                        }
                        else
                        {
                            if (trace.Trace.GetComponentType(point.Edge.StartNode) != type) set.Add(point.Edge.StartNode);
                            if (trace.Trace.GetComponentType(point.Edge.EndNode) != type) set.Add(point.Edge.EndNode);
                        }
                    }
                    // The mapping goes from old parts to the parts that replaced them after
                    // moving, which is why references are rebuilt from mapping values and not from
                    // the old nodes.
                    var mapping = trace.AssignSemanticType(set, type, true);
                    list.AddRange(set.Where(mapping.ContainsKey).Select(node => new TracePointReference(trace, mapping[node] as TraceNode)));
                }
                points = list.ToArray();
            }
            finally
            {
                session.EndCompoundAction();
            }
        }

        protected virtual Dictionary<TraceBase, TraceBase> AssignSemanticType(ISet<TraceNode> nodes, SemanticType type, bool splitConnections)
        {
            return AssignSemanticTypeCore(nodes, type, splitConnections);
        }

        /// <summary>
        /// Assign a single component type to a set of nodes that need not be connected to each other.
        /// It is possible that some of those nodes are part of the same trace component before, in which
        /// case the component needs to be split first.
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="type"></param>
        /// <param name="splitConnections">if true, connections leading to a component with an equal component type are split (only applicable if type is not generic or null)</param>
        protected Dictionary<TraceBase, TraceBase> AssignSemanticTypeCore(ISet<TraceNode> nodes, SemanticType type, bool splitConnections)
        {
            // Nodes that already have the type are dropped, so the loop and the returned mapping
            // only deal with nodes that really change.
            nodes = new HashSet<TraceNode>(nodes.Where(node => Trace.GetComponentType(node) != type));
            var fullMapping = new Dictionary<TraceBase, TraceBase>();
            foreach (var node in nodes)
            {
                // A node already in the mapping was moved as part of an earlier node's connected
                // group and is skipped. This way each group is moved only once.
                if (!fullMapping.ContainsKey(node))
                {
                    // A component of the target type reached through one of the node's connections
                    // is reused, so reassigning a node to the neighbouring component's type joins
                    // it to that component instead of creating a new one.
                    var component = Trace.GetConnections(node).Select(conn => conn.StartNode == node ? conn.EndComponent : conn.StartComponent).FirstOrDefault(comp => comp.Type == type);
                    if (component == null)
                    {
                        var addAction = new AddTraceComponentAction(this, type);
                        Session.Execute(addAction);
                        component = addAction.Component;
                    }
                    // The group is limited to the selected nodes, so a component that is only
                    // partly selected is split, and only the selected part moves.
                    var cc = TraceConnectedComponentExtractor.GetConnectedComponent(Trace, node, ExtractionConnectionType.None, nodes);
                    var moveAction = new MoveConnectedComponentAction(this, cc, component, splitConnections);
                    Session.Execute(moveAction);
                    foreach (var kv in moveAction.PartMapping)
                    {
                        fullMapping[kv.Key] = kv.Value;
                    }
                }
            }
            return fullMapping;
        }

        /// <summary>
        /// Extracts a single trace point after a manual segmentation.
        /// The location of the point will correspond to the centroid and r will be estimated from the distance
        /// to the sample points that are not contained in the z-projection of the segment.
        /// </summary>
        public static TracePoint ExtractTracePoint(RegionMask3D regionMask)
        {
            // first compute the centroid
            var centroid = Centroid.GetCentroid(regionMask);

            // then compute the r -- the 'maximum' distance from the centroid
            var zProj = RegionMaskOperations3D.ZProjection(regionMask);
            var r = EstimateRadius((int)Math.Round(centroid.X), (int)Math.Round(centroid.Y), zProj);

            // finally create the point
            return new TracePoint(centroid.X, centroid.Y, centroid.Z, r);
        }

        /// <summary>
        /// Estiamtes the 'radius' of the given RegionMask segment, by searching for the next point that is not included in the mask.
        /// This method will consider a threshold -- if a less that 0.1% of the sample points at a given distance are not populated,
        /// it will ignore this and continue looking further afield. It will stop at either the desired threshold or when it has reached the mask boundary.
        /// </summary>
        protected static double EstimateRadius(int x, int y, RegionMask mask)
        {
            var threshold = 0.001;
            // Largest distance from (x, y) to any of the four edges of the mask bounds, which is
            // the limit for the search.
            var maxRadius = Math.Max(Math.Max(Math.Max(mask.Bounds.X2 - x, x - mask.Bounds.X1), mask.Bounds.Y2 - y), y - mask.Bounds.Y1);
            for (int radius = 1; radius < maxRadius; radius++)
            {
                var numSamples = 0.0;
                var numSelected = 0.0;
                var sqrDist = radius * radius;
                for (int dx = -radius; dx <= radius; dx++)
                {
                    for (int dy = -radius; dy <= radius; dy++)
                    {
                        // Only offsets inside the circle count. For radius 1 those are the centre
                        // and its four direct neighbours, 5 samples in all.
                        if (dx * dx + dy * dy > sqrDist) continue;

                        numSamples++;
                        if (!mask.Contains(x + dx, y + dy))
                        {
                            numSelected++;
                            // The ratio is checked as soon as a sample misses, using the samples
                            // counted so far. A miss is tolerated only when more than 1000 samples
                            // have already been counted, so at small radii the first missing pixel
                            // ends the search. The whole disc is scanned again for each radius.
                            if (numSelected / numSamples >= threshold) return radius;
                        }
                    }
                }
            }
            return maxRadius;
        }

        /// <summary>
        /// Makes the given set of points primary (i.e. the node they are leading to becomes a branch node)
        /// </summary>
        public static void MakePrimary(ref TracePointReference[] points)
        {
            var list = new List<TracePointReference>();
            var session = points.First().EditSupport.Session;
            session.BeginCompoundAction();
            try
            {
                foreach (var group in points.GroupBy(point => point.EditSupport))
                {
                    var trace = group.Key;
                    var set = new HashSet<TraceNode>();
                    foreach (var point in group)
                    {
                        if (point.IsNode)
                        {
                            set.Add(point.Node);
                        }
                        else
                        {
                            set.Add(point.Edge.EndNode);
                        }
                    }
                    var command = new SetBranchLevelAction(trace, set.ToArray());
                    session.Execute(command);
                    list.AddRange(set.Select(node => new TracePointReference(trace, node)));
                }
                points = list.ToArray();
            }
            finally
            {
                session.EndCompoundAction();
            }
        }

        /// <summary>
        /// Updates a single point to the given position.
        /// </summary>
        public static void UpdatePoint(ref TracePointReference point, TracePoint position)
        {
            if (point.IsNode)
            {
                var command = new MoveTraceNodePointAction(point.EditSupport, point.Node, position);
                point.EditSupport.Session.Execute(command);
                point = new TracePointReference(point.EditSupport, point.Node);
            }
            else
            {
                var command = new MoveTraceSupportingPointAction(point.EditSupport, point.Edge, point.Index, position);
                point.EditSupport.Session.Execute(command);
                point = new TracePointReference(point.EditSupport, point.Edge, point.Index);
            }
        }

        /// <summary>
        /// Moves every referenced point by (dx, dy, dz) and multiplies its radius by radiusScaling,
        /// in one compound action. Grouping by part means a node listed more than once is moved
        /// only once.
        /// </summary>
        public static void UpdatePoints(ref TracePointReference[] points, double dx, double dy, double dz, double radiusScaling)
        {
            var session = points.First().EditSupport.Session;
            session.BeginCompoundAction();
            try
            {
                foreach (var group in points.GroupBy(point => point.EditSupport))
                {
                    var trace = group.Key;
                    // we cluster them by part, so that we can easily determine whether the modification will remove some of the points
                    foreach (var partPoints in group.GroupBy(point => point.Part))
                    {
                        if(partPoints.Key is TraceNode node)
                        {
                            // create the new point accordingly
                            var command = new MoveTraceNodePointAction(trace, node, new TracePoint(node.Position.X + dx, node.Position.Y + dy, node.Position.Z + dz, node.Position.Radius * radiusScaling));
                            session.Execute(command);
                        }
                        else if(partPoints.Key is TraceEdge edge)
                        {
                            // select indices
                            var indices = partPoints.Select(p => p.Index).ToArray();

                            // notice that there must be at least one index
                            if (indices.Length == 1)
                            {
                                var index = indices[0];
                                var oldPos = edge.SupportingPoints[index];
                                var command = new MoveTraceSupportingPointAction(trace, edge, index, new TracePoint(oldPos.X + dx, oldPos.Y + dy, oldPos.Z + dz, oldPos.Radius * radiusScaling));
                                session.Execute(command);
                            }
                            else
                            {
                                // create a full list of new points for the edge
                                var newPoints = (TracePoint[])edge.SupportingPoints.Clone();
                                for (int i = 0; i < newPoints.Length; i++)
                                {
                                    // Membership is tested by index, so an index listed twice is
                                    // shifted only once.
                                    if (indices.Contains(i))
                                    {
                                        newPoints[i].X += dx;
                                        newPoints[i].Y += dy;
                                        newPoints[i].Z += dz;
                                        newPoints[i].Radius *= radiusScaling;
                                    }
                                }

                                // remove all old points, then add the new ones
                                trace.RemoveSupportingPoints(edge, 0, newPoints.Length - 1);
                                trace.AddSupportingPoints(edge, 0, newPoints);
                            }
                        }
                    }
                }
                // update the points
                points = points.Select(point => point.IsEdge ? new TracePointReference(point.EditSupport, point.Edge, point.Index) : new TracePointReference(point.EditSupport, point.Node)).ToArray();
            }
            finally
            {
                session.EndCompoundAction();
            }
        }

        /// <summary>
        /// Moving is UpdatePoints with a radius factor of 1. Scaling is UpdatePoints with a zero
        /// offset.
        /// </summary>
        public static void MovePoints(ref TracePointReference[] points, double dx, double dy, double dz)
        {
            UpdatePoints(ref points, dx, dy, dz, 1);
        }

        public static void ScalePoints(ref TracePointReference[] points, double radiusScaling)
        {
            UpdatePoints(ref points, 0, 0, 0, radiusScaling);
        }

        /// <summary>
        /// Determines if the given geometry is compatible with the given trace part, which is the case when the
        /// geometry contains at least one of the points in the trace part and if the geometry type is compatible with
        /// the definition of a structure type.
        /// </summary>
        public static bool CanAssignGeometry(TraceBase part, StorageObject geometry)
        {
            if (geometry == null) return true;
            if (!ObjectTypes.AllSegmentLikeObjects.Contains((int)geometry.NumericTypeId)) return false;

            var regionMask = geometry.GetRegionMask();
            if (regionMask.IsEmpty) return false;

            // we need to check the trace part to determine if it contains any of that point
            Func<TraceNode, bool> baseTest = node => regionMask.Contains(new Point3D((int)node.Position.X, (int)node.Position.Y, (int)node.Position.Z));
            if(part is Trace trace)
            {
                return trace.Components.SelectMany(comp => comp.Nodes).Any(baseTest);
            }
            else if(part is TraceComponent component)
            {
                return component.Nodes.Any(baseTest);
            }
            else if(part is TraceEdge edge)
            {
                // An edge counts only through its two end nodes. Its supporting points are not
                // tested.
                return baseTest(edge.StartNode) || baseTest(edge.EndNode);
            }
            else if(part is TraceNode node)
            {
                return baseTest(node);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Runs the assignment as an undoable action. CanAssignGeometry can be called first to
        /// check whether the geometry fits the part.
        /// </summary>
        public void AssignGeometry(TraceBase part, StorageObject geometry)
        {
            var command = new SetTraceGeometryAction(this, part, geometry);
            Session.Execute(command);
        }

    }
}
