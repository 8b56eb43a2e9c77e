/*
 * Holds a traced neuron as a forest of nodes joined by parent-to-child edges, where each node has
 * at most one parent and its Valence counts its child edges. Each edge is stored both in the
 * model's edge list and in its parent node's list. The add and remove methods update both lists
 * together with the child's Parent link. GetPathesByMaximumLength splits the forest into
 * leaf-to-root paths chosen by longest distance, and pruning (FilterPathes, RemoveMedusaHairs) and
 * type labelling (LabelComponents) build on those paths. Models are filled from native trace lists
 * and written out as SWC-style text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace calnera.ipl
{
    public class TraceModel
    {
        /// <summary>
        /// Stays -1 until set; CreateFromNativeTraceList overwrites it with the value reported for
        /// each trace.
        /// </summary>
        public int SomaIndex { get; set; } = -1;

        public int NodeCount => this.m_nodes.Count;
        public int EdgeCount => this.m_edges.Count;

        public IEnumerable<Node> Nodes => this.m_nodes;
        public IEnumerable<Edge> Edges => this.m_edges;

        /// <summary>
        /// The new node has no parent and no edges. Its position in the node list becomes the index
        /// used by AddEdge(int, int), GetNodeByIndex and export.
        /// </summary>
        public Node AddNode(Float3 p, float radius = 1f, NodeType type = NodeType.Undefined)
        {
            Node node = new Node(p, radius, type);
            this.m_nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Removes one node, turns each of its children into a root that keeps its own subtree, and
        /// drops the edge from its parent. Returns false for null or for a node that is not in this
        /// model.
        /// </summary>
        public bool RemoveNode(Node node)
        {
            if (node == null)
            {
                return false;
            }

            if (this.m_nodes.Remove(node))
            {
                // remove edges
                foreach (Edge childEdge in node.Edges)
                {
                    // Clearing the child's Parent makes it a root, so later AddEdge calls may
                    // attach it again.
                    childEdge.Child.Parent = null;
                    this.m_edges.Remove(childEdge);
                }
                node.ClearEdges();

                if (node.Parent != null)
                {
                    // AddEdge refuses a second parent, so at most one edge of the parent points
                    // here. Breaking right after RemoveEdge is also required, because the parent's
                    // edge list is being enumerated and modifying a List<T> makes the next step of
                    // a foreach throw.
                    foreach (var parentEdge in node.Parent.Edges)
                    {
                        if (ReferenceEquals(parentEdge.Child, node))
                        {
                            this.m_edges.Remove(parentEdge);
                            node.Parent.RemoveEdge(parentEdge);
                            break;
                        }
                    }
                    node.Parent = null;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Batch form of RemoveNode that rebuilds both lists with one filtering pass each. Returns
        /// true only if at least one given node belonged to the model.
        /// </summary>
        public bool RemoveNodes(IEnumerable<Node> nodesToRemove)
        {
            if (nodesToRemove == null || !nodesToRemove.Any())
            {
                return false;
            }

            var oldCount = m_nodes.Count;
            // The hash set gives constant-time Contains for the filters below and drops
            // duplicates, so each node is handled once in the loop.
            nodesToRemove = new HashSet<Node>(nodesToRemove);

            m_nodes = m_nodes.Where(node => !nodesToRemove.Contains(node)).ToList();
            // An edge survives only if neither of its ends is being removed.
            m_edges = m_edges.Where(edge => !nodesToRemove.Contains(edge.Child) && !nodesToRemove.Contains(edge.Parent)).ToList();

            foreach (var node in nodesToRemove)
            {
                // Children lose their parent link even when they are removed too; surviving
                // children become roots.
                foreach (var childEdge in node.Edges)
                {
                    childEdge.Child.Parent = null;
                }

                // A surviving parent loses its edge to this node, which lowers its Valence. The
                // break again keeps the enumeration of the parent's list valid.
                if (node.Parent != null)
                {
                    foreach (var parentEdge in node.Parent.Edges)
                    {
                        if (ReferenceEquals(parentEdge.Child, node))
                        {
                            node.Parent.RemoveEdge(parentEdge);
                            break;
                        }
                    }
                    node.Parent = null;
                }
            }

            return m_nodes.Count != oldCount; 
        }

        /// <summary>
        /// Indices are positions in the node list; an index out of range throws from the list
        /// indexer.
        /// </summary>
        public Edge AddEdge(int parentNodeIndex, int childNodeIndex)
        {
            return AddEdge(this.m_nodes[parentNodeIndex], this.m_nodes[childNodeIndex]);
        }

        public Edge AddEdge(Node parent, Node child)
        {
            // Enforces the tree rule of one parent per node, and throws before any link or list is
            // changed.
            if (child.Parent != null)
            {
                throw new InvalidOperationException("Child node is already connected to another parent node");
            }

            Edge edge = new Edge(parent, child);
            child.Parent = parent;
            parent.AddEdge(edge);
            this.m_edges.Add(edge);
            return edge;
        }

        /// <summary>
        /// Each child is linked as it is visited. The sequence is appended to the model's edge list
        /// only after the loop, so it is enumerated twice.
        /// </summary>
        public void AddEdges(IEnumerable<Edge> edges)
        {
            foreach (var edge in edges)
            {
                if (edge.Child.Parent != null)
                {
                    throw new InvalidOperationException("Source node is already connected to another node");
                }
                edge.Child.Parent = edge.Parent;
                edge.Parent.AddEdge(edge);
            }
            this.m_edges.AddRange(edges);
        }

        /// <summary>
        /// Removes only the edge: the child becomes a root and keeps its subtree. An edge that is
        /// not in this model returns false and leaves its nodes untouched.
        /// </summary>
        public bool RemoveEdge(Edge edge)
        {
            if (edge == null)
            {
                return false;
            }

            if (this.m_edges.Remove(edge))
            {
                edge.Child.Parent = null;
                edge.Parent.RemoveEdge(edge);
                return true;
            }
            return false;
        }

        public Node GetNodeByIndex(int index)
        {
            return this.m_nodes[index];
        }

        private void Clear()
        {
            this.m_nodes.Clear();
            this.m_edges.Clear();
        }

        /// <summary>
        /// Only grows capacity, never shrinks it, to avoid reallocations when a model is filled
        /// from native buffers.
        /// </summary>
        private void Reserve(int nodeCount, int edgeCount)
        {
            this.m_nodes.Capacity = Math.Max(this.m_nodes.Capacity, nodeCount);
            this.m_edges.Capacity = Math.Max(this.m_edges.Capacity, edgeCount);
        }

        /// <summary>
        /// A leaf is any node without child edges, including an isolated node.
        /// </summary>
        public IEnumerable<Node> EnumerateLeaves()
        {
            foreach (var node in this.m_nodes)
            {
                if (node.Valence == 0)
                {
                    yield return node;
                }
            }
        }

        /// <summary>
        /// A root is any node without a parent; a forest has one per connected component.
        /// </summary>
        public IEnumerable<Node> EnumerateRoots()
        {
            foreach (var node in this.m_nodes)
            {
                if (node.Parent == null)
                {
                    yield return node;
                }
            }
        }

        /// <summary>
        /// Removes every path whose physical length, measured with pixelSize, is below
        /// minimumLength. It removes the nodes from the leaf up to and including the path root and
        /// stops at the root's parent, which is kept. GetPathesByMaximumLength computes all paths
        /// before returning, so every length refers to the model as it was before pruning. For
        /// example, a side branch of length 3 with minimumLength 5 is removed, while the branch it
        /// hangs from stays.
        /// </summary>
        public void FilterPathes(double minimumLength, PixelSize pixelSize, IProgress<double> progress, CancellationToken cancellationToken)
        {
            foreach(var path in GetPathesByMaximumLength(pixelSize, progress, cancellationToken))
            {
                if (path.Length < minimumLength)
                {
                    Node node = path.Leaf;
                    // Read before any removal. If the root's parent is itself removed later, this
                    // stays a valid stop node, because RemoveNode only clears links.
                    Node stop = path.Root.Parent;
                    while(!ReferenceEquals(node, stop))
                    {
                        // The parent has to be taken first, because RemoveNode clears the node's
                        // Parent.
                        var nextNode = node.Parent;
                        this.RemoveNode(node);
                        node = nextNode;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the defaults of at most 100 edges and a length ratio of 0.33.
        /// </summary>
        public void RemoveMedusaHairs(PixelSize pixelSize, CancellationToken cancellationToken)
        {
            RemoveMedusaHairs(pixelSize, 100, 0.33, cancellationToken);
        }

        /// <summary>
        /// For each edge leaving a soma-typed root, walks the subtree below the edge's child
        /// depth-first and sums its edge count and physical length. That total excludes the first
        /// edge. The subtree is removed when it has at most maxNodeCount edges and the first edge's
        /// length divided by the total exceeds maxLengthRatio, or the total is zero. For example, a
        /// first edge of 4 over a remainder of 10 gives 0.4 &gt; 0.33, so it is removed; over a
        /// remainder of 20 it gives 0.2, so it is kept. The soma itself is never removed.
        /// </summary>
        public void RemoveMedusaHairs(PixelSize pixelSize, int maxNodeCount, double maxLengthRatio, CancellationToken cancellationToken)
        {
            List<Node> nodesToRemove = new List<Node>();
            List<Node> subnodes = new List<Node>();
            Stack<Node> nodeStack = new Stack<Node>();

            foreach (var root in EnumerateRoots())
            {
                // Removal is deferred to the end, so returning here discards what was collected
                // and leaves the model unchanged.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                if (root.Type != NodeType.Soma)
                    continue;

                foreach (var edge in root.Edges)
                {
                    double initialSubedgeDistance = TraceModelHelper.Distance(edge.Parent, edge.Child, pixelSize);

                    double length = 0;
                    int count = 0;
                    nodeStack.Clear();
                    subnodes.Clear();

                    nodeStack.Push(edge.Child);
                    subnodes.Add(edge.Child);

                    while (nodeStack.Count > 0)
                    {
                        var node = nodeStack.Pop();

                        foreach (var subEdge in node.Edges)
                        {
                            count++;
                            length += TraceModelHelper.Distance(subEdge.Parent, subEdge.Child, pixelSize);
                            subnodes.Add(subEdge.Child);

                            if (subEdge.Child.Valence > 0)
                            {
                                nodeStack.Push(subEdge.Child);
                            }
                        }
                        // An oversized subtree is kept anyway, so the walk stops early. The check
                        // runs after each popped node's edges, so count can end up several edges
                        // past the limit.
                        if (count > maxNodeCount)
                            break;
                    }

                    bool removeSubnodes = count <= maxNodeCount;
                    // A childless first node has length 0 and count 0, so it stays marked for
                    // removal as a single-node hair.
                    if (removeSubnodes && length != 0 && !(initialSubedgeDistance / length > maxLengthRatio)) 
                        removeSubnodes = false;

                    if (removeSubnodes)
                    {
                        nodesToRemove.AddRange(subnodes);
                    }
                }
            }

            if (nodesToRemove.Count > 0)
            {
                RemoveNodes(nodesToRemove);
            }
        }

        /// <summary>
        /// Lazily yields one section per non-pass-through node, meaning a leaf or a fork whose
        /// parent is not a soma. Each section reaches up to the nearest ancestor that is a root, is
        /// not a one-child node, or has a soma parent. For example, in the chain L→b→a→F, where F
        /// forks and has a parent, L gives the section (L, F) with inner nodes b and a.
        /// Cancellation throws OperationCanceledException during enumeration, and changing the node
        /// list while enumerating makes the Where throw.
        /// </summary>
        public IEnumerable<Section> EnumerateSections(CancellationToken cancellationToken)
        {
            foreach (var node in this.m_nodes.Where(node => node.Valence != 1 && node.Parent != null && node.Parent.Type != NodeType.Soma))
            {
                cancellationToken.ThrowIfCancellationRequested();

                var parent = node;
                // The do-while steps up at least once, so the end of a section is always a proper
                // ancestor of its beginning.
                do
                {
                    parent = parent.Parent;
                }
                while (parent.Parent != null && parent.Valence == 1 && parent.Parent.Type != NodeType.Soma);

                yield return new Section(node, parent);
            }
        }

        /// <summary>
        /// Soma nodes keep their type; other nodes become End with no children, Undefined with one
        /// child, and Fork with more.
        /// </summary>
        public void AssignNodeTypesByValence()
        {
            foreach (var node in this.Nodes)
            {
                if(node.Type == NodeType.Soma)
                    continue;

                switch (node.Valence)
                {
                    case 0: node.Type = NodeType.End; break;
                    case 1: node.Type = NodeType.Undefined; break;
                    default: node.Type = NodeType.Fork; break;
                }
            }
        }

        public void LabelComponents(PixelSize pixelSize)
        {
            LabelComponents(pixelSize, null, CancellationToken.None);
        }

        /// <summary>
        /// Works in three phases over paths that give no length to edges entering a soma. First,
        /// the longest path rooted at a soma node becomes the Axon. Second, each untyped path
        /// climbs its parent paths and takes the first type it finds. It falls back to
        /// BasalDendrite when the climb runs out, or when it reaches a path whose root hangs
        /// directly from a soma node. Third, the types are written to the nodes.
        /// </summary>
        public void LabelComponents(PixelSize pixelSize, IProgress<double> progress, CancellationToken cancellationToken)
        {
            var pathes = GetPathesByMaximumLength(pixelSize, true, false, progress, cancellationToken).ToArray();
            Dictionary<Path, NodeType> pathTypes = new Dictionary<Path, NodeType>();

            Path maximumPathFromSoma = null;
            foreach (Path path in pathes)
            {
                if(path.Root.Type == NodeType.Soma)
                {
                    if (maximumPathFromSoma == null || maximumPathFromSoma.Length < path.Length)
                    {
                        maximumPathFromSoma = path;
                    }
                }
            }

            if (maximumPathFromSoma != null)
            {
                pathTypes[maximumPathFromSoma] = NodeType.Axon;
            }

            foreach (var path in pathes)
            {
                // find the nearest path with an assigned type
                if (!pathTypes.ContainsKey(path))
                {
                    // When a typed ancestor path is found, parent equals that path, so the
                    // assignment loop below stops just before it. When the climb runs off the top,
                    // parent is null, and every path on the way is assigned.
                    var subpath = path;
                    var parent = subpath.Parent;
                    NodeType foundType = NodeType.BasalDendrite;

                    while(subpath != null)
                    {
                        if (pathTypes.TryGetValue(subpath, out foundType))
                        {
                            break;
                        }
                        foundType = NodeType.BasalDendrite;
                        // A path that hangs from a soma node starts a neurite of its own, so it
                        // does not take the type of the path running through that soma.
                        if (subpath.Root.Parent?.Type == NodeType.Soma)
                        {
                            parent = subpath.Parent;
                            break;
                        }
                        subpath = subpath.Parent;
                        parent = subpath;
                    }

                    // assign the found type to the pathes up to it
                    subpath = path;
                    while (!ReferenceEquals(subpath, parent))
                    {
                        // Every path in the chain before the stop point was untyped, otherwise the
                        // climb would have stopped there, so Add never meets a duplicate key.
                        pathTypes.Add(subpath, foundType);
                        subpath = subpath.Parent;
                    }
                }
            }

            foreach (var path in pathes)
            {
                // The second phase always assigns the path it started from, so every path has an
                // entry here.
                var pathType = pathTypes[path];
                path.Leaf.Type = NodeType.End;
                // The leaf has already been set to End, so it is skipped. Nodes with more than one
                // child become Fork and soma nodes stay as they are.
                foreach (var node in path.EnumerateNodes().Skip(1))
                {
                    if (node.Type != NodeType.Soma)
                    {
                        node.Type = node.Valence > 1 ? NodeType.Fork : pathType;
                    }
                }
            }
        }

        /// <summary>
        /// A chain from Leaf up through Parent links to Root. Parent is the path that owns the node
        /// Root hangs from, and it is null when Root is a tree root. Length covers the distance
        /// from leaf to root plus the connecting edge to the parent path. Level is 1 plus the
        /// number of nodes with more than one child passed below Root.
        /// </summary>
        public class Path
        {
            public Path Parent { get; internal set; }
            public Node Root { get; internal set; }
            public Node Leaf { get; internal set; }
            /// <summary>
            /// Compares references, so a single-node path is Empty.
            /// </summary>
            public bool Empty => this.Leaf == this.Root;
            public double Length { get; internal set; }
            public int Level { get; internal set; }

            /// <summary>
            /// Yields from the leaf up to the root, both included.
            /// </summary>
            public IEnumerable<Node> EnumerateNodes()
            {
                Node cur = this.Leaf;
                while (!ReferenceEquals(cur, this.Root))
                {
                    yield return cur;
                    cur = cur.Parent;
                }
                yield return this.Root;
            }
        }

        /// <summary>
        /// A run of nodes from Begin up to its ancestor End. EnumerateInnerNodes yields the nodes
        /// strictly between the two, from Begin's parent upward, and yields nothing when End is
        /// Begin's parent.
        /// </summary>
        public class Section
        {
            public Section(Node begin, Node end)
            {
                Begin = begin;
                End = end;
            }

            public Node Begin { get; set; }
            public Node End { get; set; }

            public IEnumerable<Node> EnumerateInnerNodes()
            {
                Node cur = this.Begin.Parent;
                while (!ReferenceEquals(cur, this.End))
                {
                    yield return cur;
                    cur = cur.Parent;
                }
            }
        }

        /// <summary>
        /// Uses the defaults that give no length to edges entering a soma and do not give split
        /// leaves infinite length.
        /// </summary>
        public IEnumerable<Path> GetPathesByMaximumLength(PixelSize pixelSize, IProgress<double> progress, CancellationToken cancellationToken)
        {
            return GetPathesByMaximumLength(pixelSize, true, false, progress, cancellationToken);
        }
        /// <summary>
        /// In phase one, each leaf pushes its accumulated distance upward, and every node records
        /// the longest distance from any leaf below it in lengths and which leaf gives it in
        /// nextNodes. In phase two, a leaf's path climbs while each ancestor's best leaf is that
        /// leaf. For example, at fork F, branch A of length 5 claims F and continues up, while
        /// branch B of length 3 stops below F and becomes a child path of A with length 3. All work
        /// runs at call time; only the sort is deferred.
        /// </summary>
        public IEnumerable<Path> GetPathesByMaximumLength(PixelSize pixelSize, bool excludeInnerSomaDistance, bool infiniteSplitPathLength, IProgress<double> progress = null, CancellationToken cancellationToken = default)
        {
            if (pixelSize == null)
            {
                // A null pixel size means unit spacing on every axis.
                pixelSize = new PixelSize(1.0);
            }

            double workingProgress = 0;

            Node[] leaves = EnumerateLeaves().ToArray();

            Dictionary<Node, int> nodeIndicesMap = new Dictionary<Node, int>();
            for (int i = 0; i < this.m_nodes.Count; i++)
            {
                nodeIndicesMap[this.m_nodes[i]] = i;
            }

            double[] lengths = new double[this.m_nodes.Count];
            Node[] nextNodes = new Node[this.m_nodes.Count];

            foreach (var leaf in leaves)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var node = leaf;
                var parent = leaf.Parent;
                var index = nodeIndicesMap[node];
                nextNodes[index] = leaf;
                // Undefined leaves get infinite length when requested, so they win every fork
                // above them.
                lengths[index] = infiniteSplitPathLength && leaf.Type == NodeType.Undefined ? 
                    double.PositiveInfinity : 
                    0;

                while (parent != null)
                {
                    var parentIndex = nodeIndicesMap[parent];

                    var dist = lengths[index];
                    // With the exclusion on, an edge into a soma-typed parent adds nothing, so a
                    // soma's size does not change which branch wins.
                    if (!excludeInnerSomaDistance || parent.Type != NodeType.Soma)
                    {
                        dist += TraceModelHelper.Distance(node, parent, pixelSize);
                    }

                    // Ancestors already hold a longer branch, so the climb can stop. Ties do not
                    // stop it, so the leaf processed later takes over an equal branch.
                    if (dist < lengths[parentIndex])
                        break;

                    lengths[parentIndex] = dist;
                    nextNodes[parentIndex] = nextNodes[index];

                    node = parent;
                    index = parentIndex;
                    parent = parent.Parent;
                }

                // Phase one reports up to 75% of progress and phase two the remaining 25%.
                workingProgress += 0.75 / leaves.Length;
                progress?.Report(workingProgress);
            }

            Path[] allPathes = new Path[leaves.Length];
            Dictionary<Node, Path> nodePathMap = new Dictionary<Node, Path>();
            for (int i = 0; i < allPathes.Length; i++)
            {
                allPathes[i] = new Path();
                nodePathMap[leaves[i]] = allPathes[i];
            }

            foreach (var leaf in leaves)
            {
                cancellationToken.ThrowIfCancellationRequested();

                var last = leaf;
                var curParent = leaf.Parent;
                int level = 1;
                // The path continues up only through nodes whose best leaf is this leaf; the first
                // ancestor claimed by another leaf belongs to that leaf's path.
                while (curParent != null && ReferenceEquals(nextNodes[nodeIndicesMap[curParent]], leaf))
                {
                    if(last.Valence > 1)
                        level++;

                    last = curParent;
                    curParent = last.Parent;
                }
                
                var path = nodePathMap[leaf];
                path.Leaf = leaf;
                path.Root = last;
                path.Level = level;
                // The stored value at the path root is the distance from the leaf to that root.
                path.Length = lengths[nodeIndicesMap[last]];

                if (curParent == null)
                {
                    path.Parent = null;
                }
                else
                {
                    // Adds the edge joining this path to the node it branches from; nextNodes of
                    // that node names the leaf whose path becomes the parent path.
                    path.Length += TraceModelHelper.Distance(last, curParent, pixelSize);
                    var parentNode = nextNodes[nodeIndicesMap[curParent]];
                    path.Parent = nodePathMap[parentNode];
                }

                workingProgress += 0.25 / leaves.Length;
                progress?.Report(workingProgress);
            }

            // Sorted longest first.
            return allPathes.OrderByDescending(x => x.Length);
        }

        /// <summary>
        /// Builds one model per native trace. For each trace it queries the buffer sizes, copies
        /// out the nodes and edges, adds the nodes in native order so that the edge indices address
        /// them, then links the edges and reads the soma index. radiusModifier scales every radius;
        /// for example, 2 doubles a native radius of 1.5 to 3. A zero handle throws
        /// ArgumentNullException.
        /// </summary>
        internal static TraceModel[] CreateFromNativeTraceList(IntPtr traceList, double radiusModifier = 1)
        {
            if (traceList == IntPtr.Zero)
            {
                throw new ArgumentNullException(nameof(traceList));
            }

            Interop.HandleResult(
                Interop.iplTraceListGetCount(traceList, out int count));

            var models = new TraceModel[count];

            for(int traceIndex=0; traceIndex<count; traceIndex++)
            {
                // Fetch the trace node & edge buffer size
                Interop.HandleResult(
                    Interop.iplTraceListGetBufferSizes(traceList, traceIndex, out int nodeBufferSize, out int edgeBufferSize));

                // Get the trace model elements
                var nodeBuffer = new Interop.IplTraceNode[nodeBufferSize];
                var edgeBuffer = new Interop.IplTraceEdge[edgeBufferSize];

                // The out argument replaces the requested size with the count written back, and
                // Reserve then uses that count.
                Interop.HandleResult(
                    Interop.iplTraceListGetNodes(traceList, traceIndex, nodeBuffer, nodeBufferSize, out nodeBufferSize));

                Interop.HandleResult(
                    Interop.iplTraceListGetEdges(traceList, traceIndex, edgeBuffer, edgeBufferSize, out edgeBufferSize));

                TraceModel model = new TraceModel();

                model.Reserve(nodeBufferSize, edgeBufferSize);

                // Create trace model
                foreach (var nativeNode in nodeBuffer)
                {
                    // The model is new, so the i-th native node lands at index i in the node list,
                    // which the edge indices rely on.
                    model.AddNode(nativeNode.Position, (float)(nativeNode.Radius * radiusModifier), nativeNode.Type);
                }

                foreach (var edge in edgeBuffer)
                {
                    // AddEdge throws if the native data gives a node a second parent.
                    model.AddEdge(edge.ParentIndex, edge.ChildIndex);
                }

                Interop.HandleResult(Interop.iplTraceListGetSomaIndex(traceList, traceIndex, out int somaIndex));
                model.SomaIndex = somaIndex;

                models[traceIndex] = model;
            }
            return models;
        }

        /// <summary>
        /// Multiplies every radius and casts the result back to float, e.g. 2.0 with a factor of
        /// 1.5 becomes 3.0.
        /// </summary>
        public void AdjustRadius(double scaleFactor)
        {
            foreach(var node in m_nodes)
            {
                node.Radius = (float)(node.Radius * scaleFactor);
            }
        }

        public void Simplify(PixelSize pixelSize, int smoothIterations, double errorThreshold)
        {
            Simplify(pixelSize, smoothIterations, errorThreshold, null, CancellationToken.None);
        }
        public void Simplify(PixelSize pixelSize, int smoothIterations, double errorThreshold, IProgress<double> progress, CancellationToken cancellationToken)
        {
            TraceModelSimplifier.SmoothAndSimplify(this, pixelSize, smoothIterations, errorThreshold, progress, cancellationToken);
        }

        public void Smooth(PixelSize pixelSize, int niterations)
        {
            Smooth(pixelSize, niterations, null, CancellationToken.None);
        }
        public void Smooth(PixelSize pixelSize, int niterations, IProgress<double> progress, CancellationToken cancellationToken)
        {
            // Uses a fixed lambda of 0.5.
            Smooth(pixelSize, 0.5, niterations, progress, cancellationToken);
        }
        public void Smooth(PixelSize pixelSize, double lambda, int niterations, IProgress<double> progress, CancellationToken cancellationToken)
        {
            TraceModelSmoother.SmoothModel(this, pixelSize, lambda, niterations, progress, cancellationToken);
        }

        /// <summary>
        /// Positions in this list are node indices. Nodes and Edges expose these lists directly,
        /// and RemoveNodes assigns new lists, so an enumerable obtained earlier keeps pointing at
        /// the old contents.
        /// </summary>
        private List<Node> m_nodes = new List<Node>();
        private List<Edge> m_edges = new List<Edge>();

        /// <summary>
        /// An immutable parent-child pair. Its constructor is internal, so callers get edges only
        /// from AddEdge.
        /// </summary>
        public class Edge
        {
            internal Edge(Node parent, Node child)
            {
                Parent = parent;
                Child = child;
            }

            public Node Parent { get; }
            public Node Child { get; }
        }

        /// <summary>
        /// Keeps its child edges in its own list. Parent is set only inside the assembly, through
        /// the model's add and remove methods.
        /// </summary>
        public class Node
        {
            private List<Edge> m_edges = new List<Edge>();

            internal Node()
            {

            }
            internal Node(Float3 p, float radius, NodeType type = NodeType.Undefined)
            {
                this.Position = p;
                this.Radius = radius;
                this.Type = type;
            }

            public Node Parent { get; internal set; }
            public Float3 Position { get; set; }
            public NodeType Type { get; set; }
            public float Radius { get; set; }

            public IEnumerable<Edge> Edges => this.m_edges;

            /// <summary>
            /// Counts child edges only, not the parent link: 0 for a leaf, 1 along a chain and 2 or
            /// more at a fork.
            /// </summary>
            public int Valence => this.m_edges.Count;

            internal void AddEdge(Edge edge)
            {
                this.m_edges.Add(edge);
            }

            internal void RemoveEdge(Edge edge)
            {
                this.m_edges.Remove(edge);
            }

            internal void ClearEdges()
            {
                this.m_edges.Clear();
            }
        }

        /// <summary>
        /// Writes header lines, then one line per node with its 1-based id, numeric type, position,
        /// radius, and the parent's id or -1 for a root. FileMode.Create overwrites an existing
        /// file. Invariant formatting keeps a dot as the decimal separator whatever the current
        /// culture.
        /// </summary>
        public void ExportSWC(string filename, string infoString = "")
        {
            Dictionary<Node, int> nodeIndexMap = new Dictionary<Node, int>();

            using (var fileWriter = new System.IO.FileStream(filename, System.IO.FileMode.Create))
            {
                using (var textWriter = new System.IO.StreamWriter(fileWriter))
                {
                    textWriter.WriteLine("#creator calnera V4D");
                    if (!string.IsNullOrWhiteSpace(infoString))
                    {
                        textWriter.WriteLine($"#comment {infoString}");
                    }
                    textWriter.WriteLine("#id, type, x, y, z, radius, parent");

                    // The id map is filled before any line is written, so a parent stored after
                    // its child still resolves.
                    for (int i = 0; i < this.m_nodes.Count; i++)
                    {
                        nodeIndexMap[this.m_nodes[i]] = i + 1;
                    }

                    for (int i = 0; i < this.m_nodes.Count; i++)
                    {
                        Node node = this.m_nodes[i];
                        int parentIndex = node.Parent != null ? nodeIndexMap[node.Parent] : -1;

                        textWriter.WriteLine(FormattableString.Invariant($"{i + 1} {(int)node.Type} {node.Position.X} {node.Position.Y} {node.Position.Z} {node.Radius} {parentIndex}"));
                    }
                }
            }
        }

        /// <summary>
        /// Produces the same node lines as ExportSWC under the column header only, without the
        /// creator and comment lines.
        /// </summary>
        public string ToExportString()
        {
            Dictionary<Node, int> nodeIndexMap = new Dictionary<Node, int>();
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.AppendLine("#id, type, x, y, z, radius, parent");

            for (int i = 0; i < this.m_nodes.Count; i++)
            {
                nodeIndexMap[this.m_nodes[i]] = i + 1;
            }

            for (int i = 0; i < this.m_nodes.Count; i++)
            {
                Node node = this.m_nodes[i];
                int parentIndex = node.Parent != null ? nodeIndexMap[node.Parent] : -1;

                stringBuilder.AppendLine(FormattableString.Invariant($"{i + 1} {(int)node.Type} {node.Position.X} {node.Position.Y} {node.Position.Z} {node.Radius} {parentIndex}"));
            }

            return stringBuilder.ToString();
        }
    }
}
