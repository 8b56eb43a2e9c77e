/*
 * builds neuron-specific trace editing on top of TraceEditSupport: a node's ancestors are found by
 * walking incoming edges backwards, a node may have only one chain of parents, and component types
 * (soma, neurite, axon, dendrite, apical dendrite, neurite extension) may only meet in allowed
 * start-to-end pairs. Connecting first checks both directions with CanConnectInNeuron and picks
 * the one needing fewer upstream nodes flipped. AddConnectionInNeuron then flips the end's former
 * ancestors below it and cuts away the part of a connection lying inside the start component's
 * reference geometry. Static helpers reroot a tree, attach a trace to a soma geometry by cutting
 * the subtree at the soma border, trim freshly traced point lists where they run along existing
 * trace, and remove branches. Edits touching several trace objects run between
 * Session.BeginCompoundAction and EndCompoundAction so they form one compound action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.objectstore.commands.trace;
using calnera.objectstore.commands.utils;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.edit.trace
{
    /// <summary>
    /// all instance state (Trace, Session, ReferenceBuffer, LocationProvider) comes from
    /// TraceEditSupport; most static entry points look up the NeuronEditSupport behind a
    /// TracePointReference and do nothing, return null or return UnsupportedTraceType when the
    /// reference belongs to another kind of edit support.
    /// </summary>
    public class NeuronEditSupport : TraceEditSupport
    {
        #region TraceEditSupport

        protected override TraceType TraceType
        {
            get { return TraceType.Neuron; }
        }

        /// <summary>
        /// checks start-to-end first and returns that result directly when it lies at or below
        /// DoubleChilds in ConnectionPossibility's order. Otherwise the reverse direction is tried
        /// and its result wins, except that DoubleParents is reported instead of IncompatibleType
        /// in the other direction, and instead of OutOfMemory when the forward direction gave
        /// DoubleParents. Example: forward DoubleParents with reverse IncompatibleType gives
        /// DoubleParents, while forward IncompatibleType with reverse Circle gives Circle.
        /// </summary>
        protected override ConnectionPossibility CanConnectCore(TracePointReference start, TracePointReference end)
        {
            ConnectionPossibility startPossibility = CanConnectInNeuron(start, end).Possibility;
            if (startPossibility <= ConnectionPossibility.DoubleChilds)
            {
                return startPossibility;
            }
            ConnectionPossibility endPossibility = CanConnectInNeuron(end, start).Possibility;

            if (startPossibility == ConnectionPossibility.IncompatibleType
                && endPossibility == ConnectionPossibility.DoubleParents)
            {
                return ConnectionPossibility.DoubleParents;
            }
            if (startPossibility == ConnectionPossibility.DoubleParents
                && (endPossibility == ConnectionPossibility.IncompatibleType || endPossibility == ConnectionPossibility.OutOfMemory))
            {
                return ConnectionPossibility.DoubleParents;
            }
            return endPossibility;
        }

        /// <summary>
        /// decides whether start may become the parent of end, and how many nodes would have to be
        /// flipped for that. The checks run in order: end on a connection, the base checks, the
        /// semantic types, then two breadth-first walks up incoming edges. The first walk collects
        /// end's ancestors; the second follows start's ancestors and reports Circle if it reaches
        /// any of them. If any collected node already has an incoming connection, end would get a
        /// second parent, so DoubleParents comes back; otherwise the count of collected nodes is
        /// the amount AddConnectionCore compares.
        /// </summary>
        private ConnectionPossibilityAndAmount CanConnectInNeuron(TracePointReference start, TracePointReference end)
        {
            // an end lying on a component connection is rejected as DoubleParents before any other
            // check runs.
            if (end.IsConnection)
            {
                return new ConnectionPossibilityAndAmount(ConnectionPossibility.DoubleParents);
            }

            ConnectionPossibility possibility = base.CanConnectCore(start, end);
            if (possibility != ConnectionPossibility.Possible)
            {
                return new ConnectionPossibilityAndAmount(possibility);
            }

            // for a point inside an edge, the component type is read from that edge's EndNode, on
            // both sides.
            SemanticType startType = start.EditSupport.Trace.GetComponentType(start.IsNode ? start.Node : start.Edge.EndNode);
            SemanticType endType = end.EditSupport.Trace.GetComponentType(end.IsNode ? end.Node : end.Edge.EndNode);
            if (!IsSemanticTypeCompatible(startType, endType))
            {
                return new ConnectionPossibilityAndAmount(ConnectionPossibility.IncompatibleType);
            }

            bool hasAnotherParent = false;
            ISet<TraceNode> visitedNodes = new HashSet<TraceNode>();

            Queue<TraceNode> nodes = new Queue<TraceNode>();
            // for an end inside an edge, the walk starts at the edge's StartNode, the nearest node
            // upstream of that point.
            nodes.Enqueue(end.IsNode ? end.Node : end.Edge.StartNode);
            while (nodes.Count > 0)
            {
                TraceNode current = nodes.Dequeue();
                // reaching a node a second time, whether around a loop or through two incoming
                // edges, is reported as Circle.
                if (visitedNodes.Contains(current))
                {
                    return new ConnectionPossibilityAndAmount(ConnectionPossibility.Circle);
                }
                visitedNodes.Add(current);
                // an incoming connection anywhere on the chain means end's tree already hangs
                // below another component.
                if (end.EditSupport.Trace.HasIncomingConnections(current))
                {
                    hasAnotherParent = true;
                }
                foreach (TraceEdge incoming in end.EditSupport.Trace.GetIncoming(current))
                {
                    nodes.Enqueue(incoming.StartNode);
                }
            }
            // only within one edit support can start's ancestors coincide with end's. This walk
            // adds nothing to visitedNodes, so the amount stays the size of end's chain, and any
            // start ancestor already on end's chain yields Circle.
            if (start.EditSupport == end.EditSupport)
            {
                nodes.Enqueue(start.IsNode ? start.Node : start.Edge.EndNode);
                while (nodes.Count > 0)
                {
                    TraceNode current = nodes.Dequeue();
                    if (visitedNodes.Contains(current))
                    {
                        return new ConnectionPossibilityAndAmount(ConnectionPossibility.Circle);
                    }
                    foreach (TraceEdge incoming in start.EditSupport.Trace.GetIncoming(current))
                    {
                        nodes.Enqueue(incoming.StartNode);
                    }
                }
            }

            if (hasAnotherParent)
            {
                return new ConnectionPossibilityAndAmount(ConnectionPossibility.DoubleParents);
            }
            // example: end is a leaf whose chain is leaf, b, root, and none has an incoming
            // connection; visitedNodes holds 3 nodes, so 3 is returned as the amount.
            return new ConnectionPossibilityAndAmount(visitedNodes.Count);
        }

        /// <summary>
        /// evaluates both directions and returns null when neither is connectable. The reverse is
        /// taken when only it is connectable, or when both are and forward needs more flips; the
        /// condition reads !a || (b &amp;&amp; c). Example: forward amount 5 and reverse amount 2
        /// builds end-to-start. The supporting points are then passed as a reversed copy so they
        /// still run from the new start to the new end, and true marks the result as swapped.
        /// </summary>
        protected override TraceEdgeReference AddConnectionCore(TracePointReference start, TracePointReference end, bool directed = false, TracePoint[] points = null, int color = 0, StorageObject geometry = null)
        {
            ConnectionPossibilityAndAmount startPossibility = CanConnectInNeuron(start, end);
            ConnectionPossibilityAndAmount endPossibility = CanConnectInNeuron(end, start);

            if (!startPossibility.Connectable && !endPossibility.Connectable)
            {
                return null;
            }

            if (!startPossibility.Connectable || endPossibility.Connectable && startPossibility.FlippingAmount > endPossibility.FlippingAmount)
            {
                // the reverse call goes through end's edit support; if that is not a
                // NeuronEditSupport, the null-conditional makes the result null.
                return (end.EditSupport as NeuronEditSupport)?.AddConnectionInNeuron(end, start, directed, points?.Reverse().ToArray(), color, geometry, true);
            }
            else
            {
                return AddConnectionInNeuron(start, end, directed, points, color, geometry, false);
            }
        }

        /// <summary>
        /// adds the edge through the base implementation, then repairs orientation and geometry
        /// inside one compound action. Before that, a connection whose end type may hang below a
        /// soma is redirected: if its supporting points enter the soma geometry, the edge starts at
        /// a soma node and keeps only the points after the last one inside. The returned reference
        /// may describe a different edge than the one first added, because collapsing and splitting
        /// replace it.
        /// </summary>
        private TraceEdgeReference AddConnectionInNeuron(
            TracePointReference start, 
            TracePointReference end, 
            bool directed, 
            TracePoint[] points, 
            int color, 
            StorageObject geometry,
            bool swapped)
        {
            // IsSemanticTypeCompatible(Soma, x) is true when x is Soma, Neurite, Axon, Dendrite or
            // ApicalDendrite.
            if (IsSemanticTypeCompatible(SemanticType.Soma, end.ComponentType))
            {
                TraceComponent somaComponent = start.EditSupport.Trace.Trace.Components
                    .FirstOrDefault(comp => comp.Type == SemanticType.Soma);
                RegionMask3D somaGeometry = ReferenceBuffer.GetReferenceGeometry(somaComponent);
                if (!somaGeometry.IsEmpty && somaComponent.Nodes.Length > 0)
                {
                    Func<TracePoint, bool> isContainedInGeometry = (TracePoint point) => somaGeometry.Contains(new Point3D((int)point.X, (int)point.Y, (int)point.Z));
                    // an end inside the soma geometry is refused with null before anything is
                    // added.
                    if (isContainedInGeometry(end.PositionInStackSpace))
                    {
                        return null;
                    }
                    if (points != null && points.Length > 0)
                    {
                        // scanning from the last point backwards finds the last point inside the
                        // soma. Example: with points 0 to 5 where 4 is the last one inside, the
                        // connection starts at the soma node and keeps only point 5.
                        for (int i = points.Length - 1; i >= 0; i--)
                        {
                            if (isContainedInGeometry(points[i]))
                            {
                                // a node of type RootNodeWithConnectionToSomaObject is preferred;
                                // otherwise the soma component's first node is used, which exists
                                // because Nodes.Length > 0 was checked.
                                TraceNode somaNode = 
                                    somaComponent.Nodes.FirstOrDefault(node => node.Type == NodeType.RootNodeWithConnectionToSomaObject) 
                                    ?? somaComponent.Nodes.First();
                                start = new TracePointReference(start.EditSupport, somaNode);
                                points = points.Skip(i + 1).ToArray();
                                break;
                            }
                        }
                    }
                }
            }

            Session.BeginCompoundAction();
            try
            {
                // the finally block ends the compound action even when a later step throws.
                TraceEdgeReference result = base.AddConnectionCore(start, end, directed, points, color, geometry);
                result.SwappedRequestedOrder = swapped;

                //this node potentially lost incoming edges/connections
                TraceNode toCollapse = result.Edge.EndNode;
                // gathers breadth-first every edge upstream of the new edge's end node, apart from
                // the new edge itself; the walk keeps no visited set, so it assumes these
                // ancestors form no cycle.
                Queue<TraceNode> nodes = new Queue<TraceNode>();
                List<TraceEdge> incomingEdges = new List<TraceEdge>();
                foreach (TraceEdge incoming in start.EditSupport.Trace.GetIncomingEdges(toCollapse))
                {
                    if (incoming != result.Edge)
                    {
                        nodes.Enqueue(incoming.StartNode);
                        incomingEdges.Add(incoming);
                    }
                }
                while (nodes.Count > 0)
                {
                    TraceNode current = nodes.Dequeue();
                    foreach (TraceEdge incoming in start.EditSupport.Trace.GetIncomingEdges(current))
                    {
                        nodes.Enqueue(incoming.StartNode);
                        incomingEdges.Add(incoming);
                    }
                }

                //connected edges coming from the new component have to be flipped back to be fine
                if (incomingEdges.Any())
                {
                    // flipping them together puts the end node's former ancestors below it,
                    // leaving the new edge as the way in from above.
                    FlipEdges(incomingEdges.ToArray());
                }

                // when CanCollapseNode allows it, the end node is collapsed and the result is
                // rebuilt on the edge and index CollapseNode returns, keeping StartIndex and the
                // swapped flag.
                if (CanCollapseNode(toCollapse))
                {
                    TracePointReference newEnd = CollapseNode(toCollapse);
                    result = new TraceEdgeReference(this, newEnd.Edge, result.StartIndex, newEnd.Index, result.SwappedRequestedOrder);
                }

                // for a connection with supporting points, the part lying inside the start
                // component's reference geometry is cut away so the connection starts at the
                // geometry border. Three cases follow, chosen by where the first supporting point
                // outside the geometry lies and whether the end node is inside.
                if (result.IsConnection && result.Edge.SupportingPoints.Length > 0)
                {
                    TraceComponent startComponent = Trace.GetComponent(result.Edge.StartNode);
                    RegionMask3D startComponentGeometry = ReferenceBuffer.GetReferenceGeometry(startComponent);
                    if (!startComponentGeometry.IsEmpty)
                    {
                        // outsideIndex becomes the index of the first supporting point outside the
                        // geometry, or stays -1 when all of them are inside.
                        int outsideIndex = -1;
                        Func<TracePoint, bool> isContainedInGeometry = (TracePoint point) => startComponentGeometry.Contains(new Point3D((int)point.X, (int)point.Y, (int)point.Z));
                        for (int i = 0; i < result.Edge.SupportingPoints.Length; i++)
                        {
                            if (!isContainedInGeometry(result.Edge.SupportingPoints[i]))
                            {
                                outsideIndex = i;
                                break;
                            }
                        }
                        if (outsideIndex >= 0)
                        {
                            // the border lies between the last inside point, or the start node
                            // when index 0 is already outside, and the first outside point.
                            TracePoint firstPoint = outsideIndex == 0 ? result.Edge.StartNode.Position : result.Edge.SupportingPoints[outsideIndex - 1];
                            TracePoint secondPoint = result.Edge.SupportingPoints[outsideIndex];
                            TracePoint? intersection = IntersectionWithBorder(isContainedInGeometry, firstPoint, secondPoint);
                            // after the split, the first part's supporting points all lie inside
                            // and are removed; the second part receives the border point and
                            // becomes the result.
                            SplitResult spltr = SplitEdge(result.Edge, outsideIndex, false);
                            if (spltr.Edge1.SupportingPoints.Length > 0)
                            {
                                RemoveSupportingPoints(spltr.Edge1, 0, spltr.Edge1.SupportingPoints.Length - 1);
                            }
                            if (intersection != null)
                            {
                                AddSupportingPoints(spltr.Edge2, -1, new[] { intersection.Value });
                            }
                            result = new TraceEdgeReference(this, spltr.Edge2, result.SwappedRequestedOrder);
                        }
                        else if (isContainedInGeometry(result.Edge.EndNode.Position))
                        {
                            // all supporting points and the end node are inside the geometry, so
                            // the range 0 to Length - 1 drops every supporting point.
                            RemoveSupportingPoints(result.Edge, 0, result.Edge.SupportingPoints.Length - 1);
                        }
                        else
                        {
                            // all supporting points are inside but the end node is outside: the
                            // points are replaced by the single border point, and splitting there
                            // makes the piece from the border to the end node the result. Without
                            // a border point the edge keeps no supporting points and is not split.
                            TracePoint firstPoint = result.Edge.SupportingPoints.Length > 0 ? result.Edge.SupportingPoints.Last() : result.Edge.StartNode.Position;
                            TracePoint secondPoint = result.Edge.EndNode.Position;
                            TracePoint? intersection = IntersectionWithBorder(isContainedInGeometry, firstPoint, secondPoint);
                            RemoveSupportingPoints(result.Edge, 0, result.Edge.SupportingPoints.Length - 1);
                            if (intersection != null)
                            {
                                AddSupportingPoints(result.Edge, 0, new[] { intersection.Value });
                                SplitResult spltr = SplitEdge(result.Edge, 0, false);
                                result = new TraceEdgeReference(this, spltr.Edge2, result.SwappedRequestedOrder);
                            }
                        }
                    }
                    else if (start.ComponentType == SemanticType.Soma)
                    {
                        // with no stored geometry but a soma start, the edge is split at its first
                        // supporting point and the second part is used.
                        SplitResult spltr = SplitEdge(result.Edge, 0, false);
                        result = new TraceEdgeReference(this, spltr.Edge2, result.SwappedRequestedOrder);
                    }
                }

                return result;
            }
            finally
            {
                Session.EndCompoundAction();
            }
        }

        /// <summary>
        /// walks the points TraceRegionMaskBuilder.GetPoints yields from p2 towards p1 and returns
        /// the last one seen before the first point inside the geometry, which is the outside point
        /// next to the border. Callers pass an inside p1 and an outside p2. Returns null when no
        /// yielded point is inside, or when the very first yielded point already is.
        /// </summary>
        protected static TracePoint? IntersectionWithBorder(Func<TracePoint, bool> isContainedInGeometry, TracePoint p1, TracePoint p2)
        {
            TracePoint? lastPointOutside = null;
            foreach (TracePoint point in TraceRegionMaskBuilder.GetPoints(p2, p1, false, false))
            {
                if (isContainedInGeometry(point))
                {
                    return lastPointOutside;
                }
                lastPointOutside = point;
            }
            return null;
        }

        /// <summary>
        /// after the base checks, a Soma assignment must be able to become the root from the set's
        /// first node, with every set member counted as Soma. Other types test each edge and
        /// connection touching the set, reading set members as the new type and all other nodes as
        /// their current component type; the first incompatible pair returns IncompatibleType.
        /// </summary>
        protected override AssignPossibility CanAssignSemanticType(SemanticType type, ISet<TraceNode> nodes)
        {
            AssignPossibility originalResult = base.CanAssignSemanticType(type, nodes);
            if (originalResult != AssignPossibility.Possible)
            {
                return originalResult;
            }

            if (type == SemanticType.Soma)
            {
                // CanMakeRoot also reports Circle when its upstream walk from that node meets a
                // node twice.
                return CanMakeRoot(nodes.First(), nodes, SemanticType.Soma);
            }

            foreach (TraceNode node in nodes)
            {
                foreach (TraceEdge edge in Trace.GetEdgesAndConnections(node))
                {
                    SemanticType startType = nodes.Contains(edge.StartNode) ? type : Trace.GetComponentType(edge.StartNode);
                    SemanticType endType = nodes.Contains(edge.EndNode) ? type : Trace.GetComponentType(edge.EndNode);
                    if (!IsSemanticTypeCompatible(startType, endType))
                    {
                        return AssignPossibility.IncompatibleType;
                    }
                }
            }
            return AssignPossibility.Possible;
        }

        /// <summary>
        /// a soma assignment also reroots the tree at the set's first node. AssignSemanticTypeCore
        /// returns a map of replaced trace objects; if that node was replaced, its replacement is
        /// the one made root, and the returned map holds only that single pair. Other types return
        /// AssignSemanticTypeCore's map as it is.
        /// </summary>
        protected override Dictionary<TraceBase, TraceBase> AssignSemanticType(ISet<TraceNode> nodes, SemanticType type, bool splitConnections)
        {
            if (type == SemanticType.Soma)
            {
                TraceNode root = nodes.First();
                TraceNode oldRoot = root;
                Session.BeginCompoundAction();
                if (AssignSemanticTypeCore(nodes, SemanticType.Soma, splitConnections).TryGetValue(oldRoot, out TraceBase connectedAt))
                {
                    oldRoot = connectedAt as TraceNode;
                }
                MakeRoot(oldRoot);
                Session.EndCompoundAction();
                return new Dictionary<TraceBase, TraceBase>() { { root, oldRoot } };
            }
            return AssignSemanticTypeCore(nodes, type, splitConnections);
        }

        /// <summary>
        /// directional rule for the start-side type and the end-side type: equal types always
        /// match, Soma may lead to Neurite, Axon, Dendrite and ApicalDendrite, and those four may
        /// lead to NeuriteExtension. Examples: (Soma, Axon) is true but (Axon, Soma) is false;
        /// (Soma, NeuriteExtension) is false because Soma's list does not include NeuriteExtension.
        /// </summary>
        private bool IsSemanticTypeCompatible(SemanticType startType, SemanticType endType)
        {
            if (startType == endType)
            {
                return true;
            }
            switch(startType)
            {
                case SemanticType.Soma:
                    return endType == SemanticType.Neurite
                        || endType == SemanticType.Axon
                        || endType == SemanticType.Dendrite
                        || endType == SemanticType.ApicalDendrite;
                case SemanticType.Neurite:
                case SemanticType.Axon:
                case SemanticType.Dendrite:
                case SemanticType.ApicalDendrite:
                    if(endType == SemanticType.NeuriteExtension)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        #endregion

        #region INeuronEditSupport

        /// <summary>
        /// expands each point into its whole path up to the root, grouped by edit support, and
        /// hands the result to MakePrimary through the same ref array. From each point's node the
        /// first incoming edge is followed repeatedly; the walk stops at the root or at a node
        /// already collected, whose ancestors are then already in the set. Example: points on two
        /// leaves of one branch add their shared ancestors once. The new array holds node
        /// references only, in the set's enumeration order.
        /// </summary>
        public static void MakePrimaryFromRoot(ref TracePointReference[] points)
        {
            List<TracePointReference> result = new List<TracePointReference>();
            foreach (var grp in points.GroupBy(point => point.EditSupport))
            {
                TraceEditSupport editSupport = grp.Key;
                HashSet<TraceNode> makePrimary = new HashSet<TraceNode>();
                foreach (TracePointReference point in grp)
                {
                    TraceNode current = point.IsNode ? point.Node : point.Edge.EndNode;
                    do
                    {
                        if (makePrimary.Contains(current))
                        {
                            break;
                        }
                        makePrimary.Add(current);
                        current = editSupport.Trace.GetIncoming(current).FirstOrDefault()?.StartNode;
                    }
                    while (current != null);
                }
                result.AddRange(makePrimary.Select(node => new TracePointReference(editSupport, node)));
            }
            points = result.ToArray();
            MakePrimary(ref points);
        }

        /// <summary>
        /// public check for rerooting at a node. Edge points and non-neuron supports are rejected;
        /// because the override set is empty, the Neurite argument is never read, so only the
        /// existing component types are checked.
        /// </summary>
        public static AssignPossibility CanMakeRoot(TracePointReference point)
        {
            if (!point.IsNode)
            {
                return AssignPossibility.EdgeUnsupported;
            }

            NeuronEditSupport editSupport = point.EditSupport as NeuronEditSupport;
            if (editSupport == null)
            {
                return AssignPossibility.UnsupportedTraceType;
            }

            return editSupport.CanMakeRoot(point.Node, new HashSet<TraceNode>(), SemanticType.Neurite);
        }

        /// <summary>
        /// same guards as CanMakeRoot but returns silently; it does not call CanMakeRoot itself.
        /// </summary>
        public static void MakeRoot(TracePointReference point)
        {
            if (!point.IsNode)
            {
                return;
            }

            NeuronEditSupport editSupport = point.EditSupport as NeuronEditSupport;
            if (editSupport == null)
            {
                return;
            }

            editSupport.MakeRoot(point.Node);
        }

        /// <summary>
        /// collects every edge upstream of node breadth-first and flips them in one FlipEdges call,
        /// so node becomes the start of its former upstream path. Example: chain root→a→node
        /// collects a→node and root→a, and after flipping reads node→a→root. The walk keeps no
        /// visited set, so it relies on the upstream edges forming no cycle.
        /// </summary>
        private void MakeRoot(TraceNode node)
        {
            Queue<TraceNode> nodes = new Queue<TraceNode>();
            List<TraceEdge> edges = new List<TraceEdge>();
            nodes.Enqueue(node);
            while (nodes.Count > 0)
            {
                TraceNode current = nodes.Dequeue();
                foreach (TraceEdge incoming in Trace.GetIncoming(current))
                {
                    nodes.Enqueue(incoming.StartNode);
                    edges.Add(incoming);
                }
            }
            if (edges.Any())
            {
                FlipEdges(edges.ToArray());
            }
        }

        /// <summary>
        /// checks that flipping every edge upstream of node would leave all types valid. After a
        /// flip an edge's old end is its new start, so IsSemanticTypeCompatible gets the end type
        /// first. Nodes in connectedNodes count as type instead of their current component type.
        /// Reaching a node twice gives Circle; the first incompatible edge gives IncompatibleType.
        /// </summary>
        private AssignPossibility CanMakeRoot(TraceNode node, ISet<TraceNode> connectedNodes, SemanticType type)
        {
            ISet<TraceNode> visitedNodes = new HashSet<TraceNode>();
            Queue<TraceNode> nodes = new Queue<TraceNode>();
            nodes.Enqueue(node);
            while (nodes.Count > 0)
            {
                TraceNode current = nodes.Dequeue();
                if (visitedNodes.Contains(current))
                {
                    return AssignPossibility.Circle;
                }
                visitedNodes.Add(current);
                foreach (TraceEdge incoming in Trace.GetIncoming(current))
                {
                    SemanticType startType = connectedNodes.Contains(incoming.StartNode) ? type : Trace.GetComponentType(incoming.StartNode);
                    SemanticType endType = connectedNodes.Contains(incoming.EndNode) ? type : Trace.GetComponentType(incoming.EndNode);
                    if (IsSemanticTypeCompatible(endType, startType))
                    {
                        nodes.Enqueue(incoming.StartNode);
                    }
                    else
                    {
                        return AssignPossibility.IncompatibleType;
                    }
                }
            }
            return AssignPossibility.Possible;
        }

        /// <summary>
        /// the geometry must be a segment-like object type with a non-empty region mask. A node
        /// must be able to become root; a point inside an edge must allow rooting at both of its
        /// nodes, start node first. Each node is passed with its own component type, so only Circle
        /// and the types already in the tree decide the result.
        /// </summary>
        public static AssignPossibility CanConnectToSoma(TracePointReference point, StorageObject somaGeometry)
        {
            if (!ObjectTypes.AllSegmentLikeObjects.Contains(somaGeometry.NumericTypeId))
            {
                return AssignPossibility.IncompatibleGeometry;
            }
            if (somaGeometry.GetRegionMask().IsEmpty)
            {
                return AssignPossibility.IncompatibleGeometry;
            }
            NeuronEditSupport editSupport = point.EditSupport as NeuronEditSupport;
            if (editSupport == null)
            {
                return AssignPossibility.UnsupportedTraceType;
            }
            if (point.IsNode)
            {
                return editSupport.CanMakeRoot(point.Node, new HashSet<TraceNode>() { point.Node }, editSupport.Trace.GetComponentType(point.Node));
            }
            else if (point.IsConnection)
            {
                return AssignPossibility.ConnectionUnsupported;
            }
            else
            {
                AssignPossibility possibility = editSupport.CanMakeRoot(point.Edge.StartNode, new HashSet<TraceNode>() { point.Edge.StartNode }, editSupport.Trace.GetComponentType(point.Edge.StartNode));
                if (possibility != AssignPossibility.Possible)
                {
                    return possibility;
                }
                return editSupport.CanMakeRoot(point.Edge.EndNode, new HashSet<TraceNode>() { point.Edge.EndNode }, editSupport.Trace.GetComponentType(point.Edge.EndNode));
            }
        }

        /// <summary>
        /// creates a soma component for the geometry, with one node at a point inside the mask and
        /// the mask buffered as its reference geometry, and attaches the point's tree to it; on
        /// return point refers to the new soma node. A point outside the mask is simply connected
        /// to the soma node. A point inside becomes the root of its tree, and the part of the tree
        /// inside the mask is replaced by edges from the soma node to where branches leave the
        /// mask.
        /// </summary>
        public static void ConnectToSoma(ref TracePointReference point, StorageObject somaGeometry, TracePoint[] supportingPoints = null)
        {
            NeuronEditSupport editSupport = point.EditSupport as NeuronEditSupport;
            if (editSupport == null)
            {
                return;
            }
            // an empty mask returns before any compound action begins, so none is left open.
            RegionMask3D regionMask = somaGeometry.GetRegionMask();
            if (regionMask.IsEmpty)
            {
                return;
            }

            editSupport.Session.BeginCompoundAction();

            //add a new soma component and node
            TracePoint someInside = ExtractTracePoint(regionMask);
            TraceComponentReference somaComponent = editSupport.AddComponent(SemanticType.Soma, 0, somaGeometry);
            TracePointReference somaNode = AddNode(somaComponent, someInside);
            editSupport.ReferenceBuffer.BufferReferenceGeometry(somaComponent.Component, regionMask);

            // coordinates are truncated to integers before the mask lookup.
            Func<TracePoint, bool> isContainedInGeometry = (TracePoint c) => regionMask.Contains(new Point3D((int)c.X, (int)c.Y, (int)c.Z));

            //if the point lies outside the soma geometry, just connect it, else split the subtree at the point
            if (!isContainedInGeometry(point.PositionInStackSpace))
            {
                AddConnection(point, somaNode, false, supportingPoints);
            }
            else
            {
                List<TraceNode> oldNodes = new List<TraceNode>();
                List<TraceNode> newNodes = new List<TraceNode>();
                Queue<TraceEdge> outgoings = new Queue<TraceEdge>();

                TraceNode newRoot = null;
                // a point inside an edge is turned into a node by a split action, and that node
                // becomes the new root.
                if (point.IsEdge)
                {
                    var splitAction = new SplitTraceEdgeAction(editSupport, point.Edge, point.Index, true);
                    editSupport.Session.Execute(splitAction);
                    newRoot = splitAction.Node;
                }
                else
                {
                    newRoot = point.Node;
                }

                // rerooting first makes every other branch point away from newRoot, so following
                // outgoing edges reaches the whole tree.
                MakeRoot(new TracePointReference(editSupport, newRoot));

                oldNodes.Add(newRoot);
                // breadth-first over outgoing edges: nodes inside the mask go to oldNodes and
                // their edges are followed further, while for each edge leaving the mask the node
                // at the border goes to newNodes.
                foreach (TraceEdge outgoing in editSupport.Trace.GetOutgoing(newRoot))
                {
                    outgoings.Enqueue(outgoing);
                }
                while (outgoings.Count > 0)
                {
                    TraceEdge currentEdge = outgoings.Dequeue();
                    // containedIndex holds the index of the first supporting point outside the
                    // mask, or -1 when all of them are inside.
                    int containedIndex = -1;
                    for (int i = 0; i < currentEdge.SupportingPoints.Length; i++)
                    {
                        if (!isContainedInGeometry(currentEdge.SupportingPoints[i]))
                        {
                            containedIndex = i;
                            break;
                        }
                    }
                    if(containedIndex >= 0)
                    {
                        // the edge is split at the first outside point; the border point is added
                        // to the second part, whose StartNode becomes a child of the soma.
                        TracePoint firstPoint = containedIndex == 0 ? currentEdge.StartNode.Position : currentEdge.SupportingPoints[containedIndex - 1];
                        TracePoint secondPoint = currentEdge.SupportingPoints[containedIndex];
                        TracePoint? intersection = IntersectionWithBorder(isContainedInGeometry, firstPoint, secondPoint);
                        SplitResult tempSplitResult = editSupport.SplitEdge(currentEdge, containedIndex, false);
                        if(intersection != null)
                        {
                            editSupport.AddSupportingPoints(tempSplitResult.Edge2, -1, new[] { intersection.Value });
                        }
                        newNodes.Add(tempSplitResult.Edge2.StartNode);
                    }
                    else if (isContainedInGeometry(currentEdge.EndNode.Position))
                    {
                        // the whole edge lies inside, so its end node is queued for removal and
                        // its outgoing edges are examined next.
                        oldNodes.Add(currentEdge.EndNode);
                        foreach (TraceEdge outgoing in editSupport.Trace.GetOutgoing(currentEdge.EndNode))
                        {
                            outgoings.Enqueue(outgoing);
                        }
                    }
                    else
                    {
                        // only the end node is outside: the border point is appended, the edge is
                        // split at that last index and the split node becomes a soma child;
                        // without a border point the end node itself is attached.
                        TracePoint firstPoint = currentEdge.SupportingPoints.Length > 0 ? currentEdge.SupportingPoints.Last() : currentEdge.StartNode.Position;
                        TracePoint secondPoint = currentEdge.EndNode.Position;
                        TracePoint? intersection = IntersectionWithBorder(isContainedInGeometry, firstPoint, secondPoint);
                        if(intersection != null)
                        {
                            editSupport.AddSupportingPoints(currentEdge, currentEdge.SupportingPoints.Length, new[] { intersection.Value });
                            SplitResult spltr = editSupport.SplitEdge(currentEdge, currentEdge.SupportingPoints.Length - 1, false);
                            newNodes.Add(spltr.Node);
                        }
                        else
                        {
                            newNodes.Add(currentEdge.EndNode);
                        }
                    }
                }

                // removal runs only after the traversal has finished, then each collected border
                // node is joined to the soma node by a new edge.
                foreach (TraceNode oldNode in oldNodes)
                {
                    RemoveTraceNodeAction action = new RemoveTraceNodeAction(editSupport, oldNode);
                    editSupport.Session.Execute(action);
                }
                foreach (TraceNode newNode in newNodes)
                {
                    AddTraceEdgeAction action = new AddTraceEdgeAction(editSupport, somaNode.Node, newNode, false, null, 0, null);
                    editSupport.Session.Execute(action);
                }
            }

            editSupport.Session.EndCompoundAction();
            point = somaNode;
        }

        /// <summary>
        /// shortens a traced point list so it starts where it leaves existing trace, moving start
        /// to the trace point it should attach to. Null returns null, and lists for non-neuron
        /// supports or whose points all stay within 1.25 times the start radius of the start come
        /// back unchanged. Four passes follow: cut at the last segment passing the start, advance
        /// start over points lying on existing trace, drop points running alongside nearby trace,
        /// and re-add a point on the start's sphere.
        /// </summary>
        public static TracePoint[] TrimPoints(ref TracePointReference start, TracePoint end, TracePoint[] points = null)
        {
            if (points == null)
            {
                return points;
            }

            const float minProximityFactor = 1.25f;
            const float maxProximityFactor = 1.25f;

            const int maxLineSegmentOverlapDepth = 3;

            NeuronEditSupport editSupport = start.EditSupport as NeuronEditSupport;
            TracePoint startPoint = start.PositionInStackSpace;
            if (editSupport == null || points.All(point => PointNumerics.Distance(startPoint, point) <= startPoint.Radius * minProximityFactor))
            {
                return points;
            }
            
            TracePointReference previousPointReference = null;

            if (points != null && points.Length > 0)
            {
                // maxDistance is twice the start radius, without any directional factor.
                double maxDistance = start.PositionInStackSpace.Radius * 2;
                int singleJunctionIndex = -1;
                TracePoint currentPos = end;
                double distance = 0;
                double position = 0;
                TracePoint closestPoint = default;
                // pass one walks the path backwards from end: each segment from currentPos to
                // points[i] is tested, and the first match, the one nearest end, whose closest
                // point to the start lies inside the segment and within maxDistance cuts the list.
                // Example: 8 points matching on the segment from points[6] to points[5] keeps
                // points 6 and 7.
                for (int i = points.Length - 1; i >= 0; i--)
                {
                    TracePoint point = points[i];

                    TraceNumerics.DistanceToLine(editSupport.Session.PixelSize, currentPos, point, start.PositionInStackSpace, out distance, out position, out closestPoint);
                    if (distance < maxDistance && position >= 0 && position < 1)
                    {
                        singleJunctionIndex = i;
                        break;
                    }
                    currentPos = point;
                }
                if (singleJunctionIndex > -1)
                {
                    points = points.Skip(singleJunctionIndex + 1).ToArray();
                    singleJunctionIndex = -1;
                }

                const int maxDepth = 5;
                // pass two goes forward and looks up an existing trace point within 1.25 times
                // each point's radius; every hit moves start there, and five misses in a row end
                // the search. Points up to the last hit are dropped, and the last dropped one is
                // kept as previousPointReference, wrapped in a new TraceNode that is not added to
                // the trace.
                currentPos = start.PositionInStackSpace;
                int previousOutOfRange = 0;
                for (int i = 0; i < points.Length; i++)
                {
                    TracePoint currentPoint = points[i];
                    TracePointReference junctionPointReference = editSupport.LocationProvider.FindPointInStackSpace(currentPoint.X, currentPoint.Y, currentPoint.Z, (float)(minProximityFactor * currentPoint.Radius), false, editSupport);
                    if (junctionPointReference != null)
                    {
                        singleJunctionIndex = i;
                        start = junctionPointReference;
                        previousOutOfRange = 0;
                    }
                    else if (++previousOutOfRange >= maxDepth)
                    {
                        break;
                    }
                }
                if (singleJunctionIndex > -1)
                {
                    previousPointReference = new TracePointReference(start.EditSupport, new TraceNode(-1, points[singleJunctionIndex], 0, 0, 0));
                    points = points.Skip(singleJunctionIndex + 1).ToArray();
                }
            }

            // the overlap pass uses a tighter factor, 1.25 × 0.1 = 0.125 of the directional
            // radius.
            RemoveLineSegmentOverlap(ref points, ref start, ref previousPointReference, maxLineSegmentOverlapDepth, minProximityFactor * 0.1f);
            ReclaimLastDeletedPoint(ref points, ref start, ref previousPointReference, minProximityFactor, maxProximityFactor);

            return points;
        }

        /// <summary>
        /// tests at most the first maxLineSegmentOverlapDepth segments of the path, beginning with
        /// start to points[0], for existing trace lying alongside them. Each match moves start to
        /// the matching trace point, so later segments are searched from there, and records i - 1;
        /// the last match decides which points are dropped. Example: a match on points[1] to
        /// points[2] (i = 2) drops points 0 and 1. A match on the first segment gives -1 and only
        /// moves start.
        /// </summary>
        private static void RemoveLineSegmentOverlap(ref TracePoint[] points, ref TracePointReference start, ref TracePointReference previousPointReference, int maxLineSegmentOverlapDepth, float minProximityFactor)
        {
            int singleJunctionIndex = -1;
            for (int i = 0; i <= points.Length - 1 && i < maxLineSegmentOverlapDepth; i++)
            {
                TracePoint lineStartPoint;
                TracePoint lineEndPoint;
                if (i == 0)
                {
                    lineStartPoint = start.PositionInStackSpace;
                    lineEndPoint = points[0];
                }
                else
                {
                    lineStartPoint = points[i - 1];
                    lineEndPoint = points[i];
                }
                TracePointReference junctionPointReference = IsLineSegmentOverlapping(start, lineStartPoint, lineEndPoint, maxLineSegmentOverlapDepth, minProximityFactor);
                if (junctionPointReference != null)
                {
                    start = junctionPointReference;
                    singleJunctionIndex = i - 1;
                }
            }
            if (singleJunctionIndex > -1)
            {
                previousPointReference = new TracePointReference(start.EditSupport, new TraceNode(-1, points[singleJunctionIndex], 0, 0, 0));
                points = points.Skip(singleJunctionIndex + 1).ToArray();
            }
        }

        /// <summary>
        /// breadth-first search outward from start through neighbouring trace points, level by
        /// level, for the point lying alongside the segment. A point counts when its projection
        /// falls strictly inside the segment, beyond the best one so far, and its distance is below
        /// its radius times the directional factor times minProximityFactor; the hit farthest along
        /// the segment is returned, or null. No visited set is kept, so a point can be queued again
        /// from a neighbour; the depth limit bounds the search.
        /// </summary>
        private static TracePointReference IsLineSegmentOverlapping(TracePointReference start, TracePoint lineStartPoint, TracePoint lineEndPoint, int maxDepth, float minProximityFactor)
        {
            TracePointReference lineSegmentJoinPoint = null;
            {
                int depthIndex = 0;
                // itemsRemainingOfCurrentLevel counts down the current level; when it reaches zero
                // the queued next level becomes current and depthIndex grows, so depths 0 through
                // maxDepth are scanned.
                int itemsRemainingOfCurrentLevel = 1;
                int itemsInNextLevel = 0;

                double minPosInSegment = 0; //go from p1 (0) to p2 (1)
                Queue<TracePointReference> pointsToExplore = new Queue<TracePointReference>();
                pointsToExplore.Enqueue(start);

                double distance = 0;
                double positionInLineSegment = 0;
                TracePoint distancePoint = default;

                while (depthIndex <= maxDepth && pointsToExplore.Count() != 0)
                {
                    TracePointReference lookFor = pointsToExplore.Dequeue();
                    TracePoint lookAt = lookFor.PositionInStackSpace;
                    itemsRemainingOfCurrentLevel--;

                    TraceNumerics.DistanceToLine(start.EditSupport.Session.PixelSize, lineStartPoint, lineEndPoint, lookAt, out distance, out positionInLineSegment, out distancePoint);

                    if (positionInLineSegment > 0 && positionInLineSegment < 1)
                    {
                        if (positionInLineSegment > minPosInSegment)
                        {
                            double factor = DirectionalRadiusFactor(PointNumerics.PointDifference(lookAt, distancePoint), start.EditSupport.Session.PixelSize);
                            double factoredRadius = lookAt.Radius * factor;
                            if (distance < factoredRadius * minProximityFactor)
                            {
                                lineSegmentJoinPoint = lookFor;
                                minPosInSegment = positionInLineSegment;
                            }
                        }
                    }

                    // neighbours of a supporting point are the previous and next supporting
                    // points, falling back to the edge's start or end node at either end.
                    if (lookFor.IsEdge)
                    {
                        if (lookFor.Index > 0)
                        {
                            pointsToExplore.Enqueue(new TracePointReference(lookFor.EditSupport, lookFor.Edge, lookFor.Index - 1));
                            itemsInNextLevel++;
                        }
                        else
                        {
                            pointsToExplore.Enqueue(new TracePointReference(lookFor.EditSupport, lookFor.Edge.StartNode));
                            itemsInNextLevel++;
                        }
                        if (lookFor.Index < (lookFor.Edge.SupportingPoints.Length - 1))
                        {
                            pointsToExplore.Enqueue(new TracePointReference(lookFor.EditSupport, lookFor.Edge, lookFor.Index + 1));
                            itemsInNextLevel++;
                        }
                        else
                        {
                            pointsToExplore.Enqueue(new TracePointReference(lookFor.EditSupport, lookFor.Edge.EndNode));
                            itemsInNextLevel++;
                        }
                    }
                    else
                    {
                        // neighbours of a node are the nearest supporting point of each incoming
                        // and outgoing edge, or the node at its far end when the edge has none.
                        foreach (TraceEdge incomingEdge in lookFor.EditSupport.Trace.GetIncoming(lookFor.Node))
                        {
                            if (incomingEdge.SupportingPoints.Length == 0)
                            {
                                pointsToExplore.Enqueue(new TracePointReference(lookFor.EditSupport, incomingEdge.StartNode));
                                itemsInNextLevel++;
                            }
                            else
                            {
                                pointsToExplore.Enqueue(new TracePointReference(lookFor.EditSupport, incomingEdge, incomingEdge.SupportingPoints.Length - 1));
                                itemsInNextLevel++;
                            }
                        }
                        foreach (TraceEdge outgoingEdge in lookFor.EditSupport.Trace.GetOutgoing(lookFor.Node))
                        {
                            if(outgoingEdge.SupportingPoints.Length == 0)
                            {
                                pointsToExplore.Enqueue(new TracePointReference(lookFor.EditSupport, outgoingEdge.EndNode));
                                itemsInNextLevel++;
                            }
                            else
                            {
                                pointsToExplore.Enqueue(new TracePointReference(lookFor.EditSupport, outgoingEdge, 0));
                                itemsInNextLevel++;
                            }
                        }
                    }

                    if(itemsRemainingOfCurrentLevel == 0)
                    {
                        itemsRemainingOfCurrentLevel = itemsInNextLevel;
                        itemsInNextLevel = 0;
                        depthIndex++;
                    }
                }
            }

            return lineSegmentJoinPoint;
        }

        /// <summary>
        /// after trimming, the path may begin well outside the start's sphere while the dropped
        /// previous point lay inside it. In that case the point where the segment from the previous
        /// point to points[0] leaves the sphere, of radius 1.25 times the directional radius, is
        /// put in front of the list, closing the gap at the sphere surface. Nothing happens when
        /// the list is empty or no point was dropped.
        /// </summary>
        private static void ReclaimLastDeletedPoint(ref TracePoint[] points, ref TracePointReference start, ref TracePointReference previousPointReference, float minProximityFactor, float maxProximityFactor)
        {
            if (points.Length > 0 && previousPointReference != null)
            {
                TracePoint previousPoint = previousPointReference.PositionInStackSpace;

                double distanceToFirst = PointNumerics.Distance(start.PositionInStackSpace, points[0]);
                double factorTo = DirectionalRadiusFactor(PointNumerics.PointDifference(start.PositionInStackSpace, points[0]), start.EditSupport.Session.PixelSize);
                double factoredRadiusTo = start.PositionInStackSpace.Radius * factorTo;

                double distanceToPrevious = PointNumerics.Distance(start.PositionInStackSpace, previousPoint);
                double factorFrom = DirectionalRadiusFactor(PointNumerics.PointDifference(start.PositionInStackSpace, previousPoint), start.EditSupport.Session.PixelSize);
                double factoredRadiusFrom = start.PositionInStackSpace.Radius * factorFrom;

                if (factoredRadiusTo * maxProximityFactor < distanceToFirst && distanceToPrevious < factoredRadiusFrom * minProximityFactor)
                {
                    TracePoint? doesCross = SphereAndLineSegmentIntersection(start.EditSupport, start.PositionInStackSpace, previousPoint, points[0], minProximityFactor);
                    if (doesCross.HasValue)
                    {
                        TracePoint newFirst = doesCross.Value;
                        TracePoint[] newPoints = new TracePoint[points.Length + 1];
                        newPoints[0] = newFirst;
                        Array.Copy(points, 0, newPoints, 1, points.Length);
                        points = newPoints;
                    }
                }
            }
        }

        /// <summary>
        /// finds where the segment from previousPoint to firstPoint leaves a sphere around
        /// startPoint. Positions go to world space, the radius is scaled by pixelSize.X, and t
        /// solves |p + t·d|² = r² with the p-q formula, taking the larger root; t is then applied
        /// to the stack-space difference Ds. Example on the x axis with pixel size 1: center 0,
        /// previous -2, first 4, r = 1 gives middle -2/3, end 1/12, discriminant 1/36, t = 1/3 +
        /// 1/6 = 0.5, point x = 1.
        /// </summary>
        private static TracePoint? SphereAndLineSegmentIntersection(TraceEditSupport editSupport, TracePoint startPoint, TracePoint previousPoint, TracePoint firstPoint, float minProximityFactor)
        {
            var pixelSize = editSupport.Session.PixelSize;
            Point3DD center = PointNumerics.ToWorldSpace(startPoint, pixelSize);
            Point3DD startLineSegment = PointNumerics.ToWorldSpace(previousPoint, pixelSize);
            Point3DD endLineSegment = PointNumerics.ToWorldSpace(firstPoint, pixelSize);
            
            double radius = startPoint.Radius * pixelSize.X * minProximityFactor;

            double p_x = startLineSegment.X - center.X;
            double p_y = startLineSegment.Y - center.Y;
            double p_z = startLineSegment.Z - center.Z;

            double d_x = endLineSegment.X - startLineSegment.X;
            double d_y = endLineSegment.Y - startLineSegment.Y;
            double d_z = endLineSegment.Z - startLineSegment.Z;

            double Ds_x = firstPoint.X - previousPoint.X;
            double Ds_y = firstPoint.Y - previousPoint.Y;
            double Ds_z = firstPoint.Z - previousPoint.Z;

            // a segment starting exactly at the center leaves the sphere at t = r / |d|; null when
            // the segment is too short to reach the surface.
            if (p_x == 0 && p_y == 0 && p_z == 0)
            {
                //s is given
                double length = PointNumerics.Length(new Point3DD(d_x, d_y, d_z));
                if (length == 0 || radius >= length)
                {
                    return null;
                }
                double position = radius / length;
                return new TracePoint(
                    previousPoint.X + position * Ds_x,
                    previousPoint.Y + position * Ds_y,
                    previousPoint.Z + position * Ds_z,
                    previousPoint.Radius);
            }

            double r2 = radius * radius;
            double p_x2 = p_x * p_x;
            double d_x2 = d_x * d_x;
            double p_y2 = p_y * p_y;
            double d_y2 = d_y * d_y;
            double p_z2 = p_z * p_z;
            double d_z2 = d_z * d_z;

            if (d_x2 + d_y2 + d_z2 == 0 || p_x2 + p_y2 + p_z2 == 0)
            {
                return null;
            }

            double middlePQ = 2 * (p_x * d_x + p_y * d_y + p_z * d_z) / (d_x2 + d_y2 + d_z2);
            double endPQ = (p_x2 + p_y2 + p_z2 - r2) / (d_x2 + d_y2 + d_z2);

            double discriminant = middlePQ * middlePQ / 4 - endPQ;
            // a negative discriminant means the line misses the sphere; t outside [0, 1] means the
            // exit lies beyond the segment.
            if (discriminant < 0)
            {
                return null;
            }

            double position2 = -(middlePQ / 2) + Math.Sqrt(discriminant);
            if (position2 < 0 || position2 > 1)
            {
                return null;
            }

            // the new point takes previousPoint's radius.
            return new TracePoint(
                previousPoint.X + position2 * Ds_x,
                previousPoint.Y + position2 * Ds_y,
                previousPoint.Z + position2 * Ds_z,
                previousPoint.Radius);
        }

        /// <summary>
        /// turns a radius measured in X pixels into the length it spans along direction p on an
        /// anisotropic grid: the unit direction is scaled by (1, X/Y, X/Z) and its length taken.
        /// Example: pixel size (1, 1, 4) gives 1 along x and 0.25 straight along z. A zero vector
        /// returns 1.
        /// </summary>
        private static double DirectionalRadiusFactor(Point3DD p, calnera.ImageAbstraction.PixelSize pixelSize)
        {
            if (PointNumerics.Length(p) == 0)
            {
                return 1;
            }
            return PointNumerics.Length(
                    PointNumerics.MultiplyElementWise(
                        PointNumerics.Normalize(p),
                        new Point3DD(
                            1,
                            pixelSize.X / pixelSize.Y,
                            pixelSize.X / pixelSize.Z)));
        }

        /// <summary>
        /// adds a node at the end position and connects the start point to it;
        /// if the start lies on the soma, the new node goes into a neurite component
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="directed"></param>
        /// <param name="points"></param>
        /// <param name="color"></param>
        /// <param name="geometry"></param>
        public static TraceEdgeReference AddTraceTo(TracePointReference start, TracePoint end, bool directed = false, TracePoint[] points = null, int color = 0, StorageObject geometry = null)
        {
            NeuronEditSupport editSupport = start.EditSupport as NeuronEditSupport;
            if (editSupport == null)
            {
                return null;
            }

            // the finally block closes the compound action on every return, including the early
            // null returns.
            editSupport.Session.BeginCompoundAction();
            try
            {
                TraceNode toConnect = start.IsEdge ? start.Edge.EndNode : start.Node;
                TraceComponentReference sourceComponent = editSupport.GetComponent(toConnect);
                RegionMask3D sourceComponentGeometry = editSupport.ReferenceBuffer.GetReferenceGeometry(sourceComponent.Component);
                TraceComponentReference targetComponent = sourceComponent;
                // an end inside the soma's reference geometry returns null; otherwise the first
                // existing Neurite component is reused before a new one is added.
                if (start.ComponentType == SemanticType.Soma)
                {
                    if (!sourceComponentGeometry.IsEmpty && sourceComponentGeometry.Contains(new Point3D((int)end.X, (int)end.Y, (int)end.Z)))
                    {
                        return null;
                    }
                    targetComponent = editSupport.Trace.Trace.Components.Where(comp => comp.Type == SemanticType.Neurite).Select(comp => new TraceComponentReference(editSupport, comp)).FirstOrDefault()
                        ?? editSupport.AddComponent(SemanticType.Neurite, 0);
                }

                TracePointReference target = AddNode(targetComponent, end);
                if(target == null)
                {
                    return null;
                }

                // connects directly with the requested direction, bypassing the direction choice
                // of AddConnectionCore, so the result is never marked swapped.
                return editSupport.AddConnectionInNeuron(start, target, false, points, color, geometry, false);
            }
            finally
            {
                editSupport.Session.EndCompoundAction();
            }
        }

        /// <summary>
        /// removes everything below the given point, first splitting an edge so the cut happens at
        /// a node. When ExtendBranchRemoval agrees, that node, or its source component's root, goes
        /// too, and point becomes null. Otherwise the node with its incoming edges and connections
        /// is passed to subset.Remove, only the rest of the subset is deleted, and point refers to
        /// the kept node.
        /// </summary>
        public static void RemoveBranch(ref TracePointReference point, RemovalCleanupMode removalCleanup)
        {
            NeuronEditSupport editSupport = point.EditSupport as NeuronEditSupport;
            if (editSupport == null)
            {
                return;
            }

            editSupport.Session.BeginCompoundAction();
            try
            {
                TraceNode toRemove;
                if (point.IsEdge)
                {
                    var splitAction = new SplitTraceEdgeAction(editSupport, point.Edge, point.Index, true);
                    editSupport.Session.Execute(splitAction);
                    toRemove = splitAction.Node;
                }
                else
                {
                    toRemove = point.Node;
                }

                TraceNode toCompare;
                if(editSupport.ExtendBranchRemoval(toRemove, removalCleanup, out toCompare))
                {
                    // the whole outgoing subtree from toCompare is removed, which is toRemove
                    // itself or, in DanglingComponents mode, the root of the component connected
                    // to it.
                    TraceSubset subset = TraceConnectedComponentExtractor.GetConnectedComponent(editSupport.Trace, toCompare, ExtractionConnectionType.Outgoing);
                    RemoveConnectedComponentAction removeAction = new RemoveConnectedComponentAction(editSupport, subset);
                    editSupport.Session.Execute(removeAction);
                    point = null;
                }
                else
                {
                    TraceSubset subset = TraceConnectedComponentExtractor.GetConnectedComponent(editSupport.Trace, toRemove, ExtractionConnectionType.Outgoing);
                    // outgoing and outgoingConnections hold toRemove's incoming edges and
                    // connections.
                    IEnumerable<TraceEdge> outgoing = editSupport.Trace.GetIncomingEdges(toRemove);
                    IEnumerable<TraceComponentConnection> outgoingConnections = editSupport.Trace.GetIncomingConnections(toRemove);
                    subset.Remove(editSupport.Trace.GetComponent(toRemove), toRemove, outgoing.ToArray(), outgoingConnections.ToArray());
                    // when nothing remains in the subset, no removal action is executed.
                    if (subset.Components.Any())
                    {
                        RemoveConnectedComponentAction removeAction = new RemoveConnectedComponentAction(editSupport, subset);
                        editSupport.Session.Execute(removeAction);
                    }
                    point = new TracePointReference(editSupport, toRemove);
                }
            }
            finally
            {
                editSupport.Session.EndCompoundAction();
            }
        }

        /// <summary>
        /// decides whether the removal reaches past node. With mode None, or when node has an
        /// incoming edge, only the subtree below it goes. A node with neither an incoming edge nor
        /// an incoming connection is a root, so the whole tree from it is removed. With an incoming
        /// connection, DanglingComponents mode may extend the removal to the connection's source
        /// node; other modes keep node.
        /// </summary>
        private bool ExtendBranchRemoval(TraceNode node, RemovalCleanupMode removalCleanup, out TraceNode extendedNode)
        {
            extendedNode = node;
            if (removalCleanup == RemovalCleanupMode.None)
            {
                return false;
            }
            if (Trace.HasIncomingEdges(node))
            {
                return false;
            }
            if (!Trace.HasIncomingConnections(node))
            {
                return true;
            }

            if (removalCleanup == RemovalCleanupMode.DanglingComponents)
            {
                TraceNode sourceComponentRoot = Trace.GetIncomingConnections(node).First().StartNode;
                // only the first incoming connection is checked; a count of 1 means that
                // connection is the source node's only edge or connection, and the removal then
                // starts at the source node.
                if (Trace.GetEdgesAndConnectionsCount(sourceComponentRoot) == 1)
                {
                    extendedNode = sourceComponentRoot;
                }
                return true;
            }

            return false;
        }

        #endregion
    }
}
