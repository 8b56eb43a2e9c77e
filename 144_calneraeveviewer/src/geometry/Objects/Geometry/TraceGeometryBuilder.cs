using calnera.eve;
using calnera.eve.meshing;
using calnera.eve.Rendering.Geometry;
using calnera.eve.support;
using calnera.objectstore;
using calnera.objectstore.meshing;
using calnera.objectstore.meshing.preferences;
using calnera.objectstore.styles;
using calnera.objectstore.styles.trace;
using Microsoft.Extensions.Logging;
using SharpDX;
using System.Drawing;
using Color = System.Drawing.Color;

namespace calnera.eveviewer.geometry.Objects.Geometry;

/// <summary>
/// Builds render geometry for traces in three styles: tube cones with caps, node spheres, and line
/// strips. All methods are stateless; positions are shifted by the given offset, and where voxel
/// scaling applies, meshes are built in scaled space and mapped back by the inverse scale.
/// </summary>
internal static class TraceGeometryBuilder
{
    private static ILogger logger = LogManager.GetLogger(typeof(TraceGeometryBuilder));

    /// <summary>
    /// Determines the semantic hint for a trace node based on the component's type and node's type.
    /// This function categorizes nodes into semantic types such as CellBody, Spine, StartPoint, BranchPoint, TerminalPoint, or Default
    /// based on the component's type and node's type.
    /// </summary>
    /// <param name="startComp">The component whose type is used to refine the geometry hint for the given node.</param>
    /// <param name="node">The node for which the geometry is being built.</param>
    /// <returns>
    /// A <see cref="TraceGeometrySemanticHint"/> describing the semantic role of the node within the trace structure.
    /// </returns>
    internal static TraceGeometrySemanticHint GetSemanticHint(TraceComponent startComp, TraceNode node)
    {
        // The component type wins over the node type. Every node of a CellBody or Spine component
        // gets that hint, whatever the node's own type.
        TraceGeometrySemanticHint semanticHint;
        switch (startComp.Type)
        {
            case calnera.objectstore.SemanticType.CellBody:
                semanticHint = TraceGeometrySemanticHint.CellBody;
                break;

            case calnera.objectstore.SemanticType.Spine:
                semanticHint = TraceGeometrySemanticHint.Spine;
                break;

            default:
                // Determine semantic hint based on node type.
                switch (node.Type)
                {
                    case calnera.objectstore.NodeType.SpineHolder:
                        semanticHint = TraceGeometrySemanticHint.Spine;
                        break;

                    case calnera.objectstore.NodeType.StartPoint:
                        semanticHint = TraceGeometrySemanticHint.StartPoint;
                        break;

                    case calnera.objectstore.NodeType.BranchPoint:
                        semanticHint = TraceGeometrySemanticHint.BranchPoint;
                        break;

                    case calnera.objectstore.NodeType.EndPoint:
                        semanticHint = TraceGeometrySemanticHint.TerminalPoint;
                        break;

                    default:
                        semanticHint = TraceGeometrySemanticHint.Default;
                        break;
                }
                break;
        }
        return semanticHint;
    }

    /// <summary>
    /// Determines the semantic hint for a connection between two trace components.
    /// This function categorizes connections based on the semantic nature of its start and end components.
    /// </summary>
    /// <param name="startComp">The starting component of the connection.</param>
    /// <param name="endComp">The ending component of the connection.</param>
    /// <returns>
    /// A <see cref="TraceGeometrySemanticHint"/> describing the semantic role of the connection within the trace structure.
    /// </returns>
    internal static TraceGeometrySemanticHint GetSemanticHint(TraceComponent startComp, TraceComponent endComp)
    {
        // Only the end component decides the hint. A connection from a spine to a neurite stays
        // Default.
        if (endComp.Type == calnera.objectstore.SemanticType.Spine)
        {
            return TraceGeometrySemanticHint.Spine;
        }
        return TraceGeometrySemanticHint.Default;
    }

    /// <summary>
    /// Maps 0..255 channels to 0..1 floats and drops alpha, e.g. R=128 gives about 0.502.
    /// </summary>
    private static Color3 Color3FromColor(Color color) => new((float)color.R / 255, (float)color.G / 255, (float)color.B / 255);

    /// <summary>
    /// Builds cone tubes geometry for a <see cref="Trace"/>-object based on the connected edge information.
    /// The function collects connected edge information for each component and creates a list of <see cref="TraceGeometryInstance"/>
    /// </summary>
    /// <param name="offset">The offset vector to be applied to the geometry to position it correctly within the trace structure.</param>
    /// <param name="voxelScaling">The scaling vector for voxel dimensions.</param>
    /// <param name="trace">The trace object containing the structure and nodes to be visualized.</param>
    /// <param name="colorSelector">The color selector used to determine colors for edges and nodes.</param>
    /// <returns>
    /// A list of TraceGeometryInstance objects representing the cone (edges, cone line and spheres visualization of the trace.
    /// </returns>
    internal static List<TraceGeometryInstance> BuildConeGeometry(Vector3 offset, Vector3 voxelScaling, Trace trace, TracePartColorSelector colorSelector)
    {
        List<TraceGeometryInstance> instances = [];
        // One unit-diameter sphere is shared by every cell body in this call. Each instance sets
        // its own position, scale and colour.
        GeometricObject sphere = GeometryProvider.ProvideSphere(0.5f, 18, 9, false); // create a sphere

        // on cell bodies we have spheres, not edges - thus treat them differently
        foreach (TraceComponent comp in trace.Components)
        {
            // if it is not a cell body, we have edges and can build the cone tube geometry
            if (comp.Type != calnera.objectstore.SemanticType.CellBody)
            {
                List<ConnectedEdgeInfo> edgeStrips = CollectConnectedEdgeInfo(comp, colorSelector, offset);
                List<TraceGeometryInstance> coneInstances = CreateEdgeStripGeometries(comp, edgeStrips, colorSelector, offset, voxelScaling);
                instances.AddRange(coneInstances);
            }
            else if (comp.Nodes.Length > 0) // if it is a cell body, we handle it with a sphere
            {
                // Takes the first node as the body centre. Other nodes of a cell body component
                // add nothing here, and a body with no nodes is skipped by the check above.
                TraceNode bodyNode = comp.Nodes.First(); // in cell bodies, there is only one node, which is used to generate the sphere
                float bodyRadius = (float)bodyNode.Position.Radius;

                GeometryInstance sphereInstance = BuildNodeSphere(offset, voxelScaling, sphere, bodyNode.Position, bodyRadius, colorSelector.GetNodeColor(comp, bodyNode), false);
                instances.Add(new TraceGeometryInstance(sphereInstance, TraceGeometryType.CAP, GetSemanticHint(comp, bodyNode), bodyNode.Id));
            }
        }

        //  build the line geometry for spine connections 
        foreach (TraceComponentConnection connection in trace.ComponentConnections)
        {
            // Only connections ending in a spine get tube geometry here. Other component
            // connections produce nothing in cone mode.
            if (connection.EndComponent.Type == calnera.objectstore.SemanticType.Spine)
            {
                List<TraceGeometryInstance> spineConnectionGeometries = CreateSpineComponentConnectionGeometry(connection, colorSelector, offset, voxelScaling);
                instances.AddRange(spineConnectionGeometries);
            }
        }

        return instances;
    }

    /// <summary>
    /// Creates a geometry instance for a spine component connection.
    /// </summary>
    /// <param name="connection"></param>
    /// <param name="colorSelector"></param>
    /// <param name="offset"></param>
    /// <param name="voxelScaling"></param>
    /// <returns></returns>
    private static List<TraceGeometryInstance> CreateSpineComponentConnectionGeometry(TraceComponentConnection connection, calnera.objectstore.styles.trace.TracePartColorSelector colorSelector, Vector3 offset, Vector3 voxelScaling)
    {
        List<TraceGeometryInstance> instances = [];
        // Only the end colour of the connection is used, and it colours the whole tube.
        colorSelector.GetConnectionColor(connection, out Color _, out Color edgeEndColor);
        Color spineStartColor = colorSelector.GetNodeColor(connection.StartComponent, connection.StartNode);
        Color spineEndColor = colorSelector.GetNodeColor(connection.EndComponent, connection.EndNode);

        // A TraceComponentConnection is passed where a TraceEdge is expected, so the same vertex
        // collection applies to connections.
        List<Vector4> tubeStripPositions = CollectTubeStripVertices(connection, offset);
        TraceTubeGeometry traceTubeGeometry = GenerateTraceTubeGeometry(tubeStripPositions, edgeEndColor, spineStartColor, spineEndColor, voxelScaling);
        instances.Add(new TraceGeometryInstance(traceTubeGeometry.Cone, TraceGeometryType.CONE, connection.Id));
        // No start cap is added. The spine tube starts at a node that already belongs to the
        // parent branch's geometry.
        instances.Add(new TraceGeometryInstance(traceTubeGeometry.EndCap, TraceGeometryType.CAP, connection.EndNode.Id));
        return instances;
    }

    private static List<TraceGeometryInstance> CreateEdgeStripGeometries(TraceComponent traceComponent, List<ConnectedEdgeInfo> edgesStrips, calnera.objectstore.styles.trace.TracePartColorSelector colorSelector, Vector3 offset, Vector3 voxelScaling)
    {
        List<TraceGeometryInstance> instances = [];

        foreach (ConnectedEdgeInfo edgesStrip in edgesStrips)
        {
            List<TraceGeometryInstance> itemInstances = CreateEdgeStripGeometry(edgesStrip, traceComponent, colorSelector, voxelScaling);
            instances.AddRange(itemInstances);
        }

        return instances;
    }

    private static List<TraceGeometryInstance> CreateEdgeStripGeometry(ConnectedEdgeInfo edgeInfo, TraceComponent traceComponent, calnera.objectstore.styles.trace.TracePartColorSelector colorSelector, Vector3 voxelScaling)
    {
        List<TraceGeometryInstance> instances = [];

        List<Vector4> tubeStripPositions = edgeInfo.Positions;
        Color startNodeColor = colorSelector.GetNodeColor(traceComponent, edgeInfo.FirstEdge.StartNode);
        Color endNodeColor = colorSelector.GetNodeColor(traceComponent, edgeInfo.LastEdge.EndNode);
        TraceTubeGeometry traceTubeGeometry = GenerateTraceTubeGeometry(tubeStripPositions, edgeInfo.EdgeColor, startNodeColor, endNodeColor, voxelScaling);
        instances.Add(new TraceGeometryInstance(traceTubeGeometry.Cone, TraceGeometryType.CONE, edgeInfo.FirstEdge.Id));
        // Strips starting at a spine holder get no caps. When the start is not a spine holder,
        // both start and end caps are added together.
        if (edgeInfo.FirstEdge.StartNode.Type != calnera.objectstore.NodeType.SpineHolder)
        {
            instances.Add(new TraceGeometryInstance(traceTubeGeometry.StartCap, TraceGeometryType.CAP, edgeInfo.FirstEdge.StartNode.Id));
            instances.Add(new TraceGeometryInstance(traceTubeGeometry.EndCap, TraceGeometryType.CAP, edgeInfo.LastEdge.EndNode.Id));
        }
        return instances;
    }

    /// <summary>
    /// Needs at least two positions, since the caps read positions[0..1] and positions[^1..^2].
    /// CollectTubeStripVertices always adds the end node, and adds the start node or at least one
    /// supporting point, so this holds unless supporting points are all dropped as duplicates while
    /// the start node is also skipped.
    /// </summary>
    private static TraceTubeGeometry GenerateTraceTubeGeometry(List<Vector4> positions, Color edgeColor, Color startNodeColor, Color endNodeColor, Vector3 voxelScaling)
    {
        GeometryInstance coneInstance = GenerateConeStrip(positions, voxelScaling, edgeColor);
        // Caps are anchored at the first and last mesh vertices in world space, so they meet the
        // tube's actual ends rather than the raw node positions.
        Vector3 coneStartPosition = (Vector3)coneInstance.GeometryReference._Vertices.First() + coneInstance.Position;
        Vector3 coneEndPosition = (Vector3)coneInstance.GeometryReference._Vertices.Last() + coneInstance.Position;

        GeometryInstance startCapInstance = GenerateCap(positions[0], positions[1], coneStartPosition, voxelScaling, startNodeColor);
        // The direction for each cap points outward, from the inner neighbour toward the end
        // point, so each half sphere faces away from the tube.
        GeometryInstance endCapInstance = GenerateCap(positions[^1], positions[^2], coneEndPosition, voxelScaling, endNodeColor);

        return new TraceTubeGeometry(coneInstance, startCapInstance, endCapInstance);
    }

    /// <summary>
    /// Collects connected edge information for a given trace component. The function traverses the graph of edges and nodes to identify
    /// connected edges.
    /// This allows for building of for example cones or tubes for the connected edges.
    /// </summary>
    /// <param name="traceComponent"></param>
    /// <param name="colorSelector"></param>
    /// <param name="offset"></param>
    /// <returns></returns>
    internal static List<ConnectedEdgeInfo> CollectConnectedEdgeInfo(TraceComponent traceComponent, calnera.objectstore.styles.trace.TracePartColorSelector colorSelector, Vector3 offset)
    {
        List<ConnectedEdgeInfo> edgesStrips = [];

        var incomingEdgeByEndNode = new Dictionary<TraceNode, TraceEdge>();
        // Leaves are nodes that never start an edge. Removing every edge's start node leaves only
        // end points.
        var candidateLeaves = new HashSet<TraceNode>(traceComponent.Nodes);
        foreach (TraceEdge edge in traceComponent.Edges)
        {
            // Keyed by end node, so each node is assumed to have at most one incoming edge (a
            // tree). A second incoming edge to the same node overwrites the first, and that edge
            // is never drawn.
            incomingEdgeByEndNode[edge.EndNode] = edge;
            candidateLeaves.Remove(edge.StartNode);
        }

        var leavesToProcess = new Queue<TraceNode>(candidateLeaves);
        while (leavesToProcess.Count > 0)
        {
            TraceNode startNode = leavesToProcess.Dequeue();
            // Nodes without an incoming edge, such as the root or an already-consumed node, end
            // their path here.
            if (!incomingEdgeByEndNode.TryGetValue(startNode, out TraceEdge currentEdge))
            {
                continue;
            }

            // Removing the edge as it is consumed keeps each edge in exactly one strip, even if a
            // node is queued more than once.
            incomingEdgeByEndNode.Remove(startNode);
            TraceEdge lastEdge = currentEdge;
            List<Vector4> tubeStripPositions = CollectTubeStripVertices(currentEdge, offset);

            while (incomingEdgeByEndNode.TryGetValue(lastEdge.StartNode, out TraceEdge incomingEdge))
            {
                if (!CanJoin(traceComponent, incomingEdge))
                {
                    break;
                }

                incomingEdgeByEndNode.Remove(lastEdge.StartNode);
                List<Vector4> incomingStrip = CollectTubeStripVertices(incomingEdge, offset);
                // The joined edge is prepended. Skip(1) drops the shared node so it is not
                // repeated. For example, [A,B] joined before [B,C] gives [A,B,C].
                incomingStrip.AddRange(tubeStripPositions.Skip(1));
                tubeStripPositions = incomingStrip;
                lastEdge = incomingEdge;
            }

            // The node where joining stopped starts the next strip upstream. The root is also
            // queued, but it has no incoming edge and is skipped on dequeue.
            leavesToProcess.Enqueue(lastEdge.StartNode);

            Color edgeColor = Color.Black;
            // The colour comes from the leaf-side edge and is used for the whole joined strip.
            // Black remains when there is no selector.
            colorSelector?.GetEdgeColor(traceComponent, currentEdge, out Color _, out edgeColor);
            // lastEdge is the upstream end and currentEdge the leaf end. They are passed to
            // ConnectedEdgeInfo in that order as first and last.
            edgesStrips.Add(new ConnectedEdgeInfo(tubeStripPositions, edgeColor, lastEdge, currentEdge));
        }
        return edgesStrips;
    }

    /// <summary>
    /// Determines if two edges can be joined based on the type of the start node of the incoming edge.
    /// </summary>
    /// <param name="traceComponent"></param>
    /// <param name="incomingEdge"></param>
    /// <returns></returns>
    private static bool CanJoin(TraceComponent traceComponent, TraceEdge incomingEdge)
    {
        // Joining depends on the node shared with the strip already built, which is the incoming
        // edge's end node.
        if (incomingEdge.EndNode.Type == calnera.objectstore.NodeType.SpineHolder)
        {
            return true; // can still join
        }
        else
        {
            return false; // branch point or start point, not joinable
        }
    }

    private static List<Vector4> CollectTubeStripVertices(TraceEdge edge, Vector3 offset)
    {
        List<Vector4> tubeStripPositions = [];
        // A negative node radius is clamped to 0 on the node itself. Unlike supporting points,
        // this changes the trace data.
        if (edge.StartNode.Position.Radius < 0)
        {
            logger.Warn("Radius of StartNode is below 0, setting to 0. Radius: " + edge.StartNode.Position.Radius.ToString());
            edge.StartNode.Position.Radius = 0;
        }
        // A spine-holder start with supporting points is left out, so the tube starts at the first
        // supporting point instead of the holder.
        if (edge.SupportingPoints.Length == 0 || edge.StartNode.Type != calnera.objectstore.NodeType.SpineHolder)
        {
            tubeStripPositions.Add(new Vector4(new Vector3((float)edge.StartNode.Position.X, (float)edge.StartNode.Position.Y, (float)edge.StartNode.Position.Z) + offset, (float)edge.StartNode.Position.Radius));            
        }

        foreach (TracePoint tracePoint in edge.SupportingPoints)
        {
            TracePoint supportingPoint = tracePoint;
            double radius = supportingPoint.Radius;
            if (radius < 0)
            {
                logger.Warn("Radius of SupportingPoint is below 0, setting to 0. Radius: " + supportingPoint.Radius.ToString());
                radius = 0;
            }
            Vector4 newPoint = new Vector4(new Vector3((float)supportingPoint.X, (float)supportingPoint.Y, (float)supportingPoint.Z) + offset, (float)radius);
            // only add if it's different from the previous point - per definition the radius is different in most cases even if the position is the same.
            // to not to have a strip with the exact same position and thus twice the same triangles, we check the distance here.
            if (tubeStripPositions.Count == 0 || Vector4.DistanceSquared(newPoint, tubeStripPositions.Last()) > 0.01f)
            {
                tubeStripPositions.Add(newPoint);
            }
        }

        if (edge.EndNode.Position.Radius < 0)
        {
            logger.Warn("Radius of EndNode is below 0, setting to 0. Radius: " + edge.EndNode.Position.Radius.ToString());
            edge.EndNode.Position.Radius = 0;
        }
        tubeStripPositions.Add(new Vector4(new Vector3((float)edge.EndNode.Position.X, (float)edge.EndNode.Position.Y, (float)edge.EndNode.Position.Z) + offset, (float)edge.EndNode.Position.Radius));
        return tubeStripPositions;
    }

    private static GeometryInstance GenerateConeStrip(List<Vector4> positions, Vector3 voxelScaling, Color edgeColor)
    {
        // Positions are scaled into physical space so the tube radius (W, not scaled) is round in
        // real units. The mesh is then mapped back with the inverse scale.
        List<Vector4> voxelScaledPositions = new List<Vector4>(positions);
        for (int i = 0; i < positions.Count; i++)
        {
            voxelScaledPositions[i] = new Vector4(voxelScaledPositions[i].X * voxelScaling.X, voxelScaledPositions[i].Y * voxelScaling.Y, voxelScaledPositions[i].Z * voxelScaling.Z, voxelScaledPositions[i].W);
        }
        // The scale argument passed here is Vector3.One because scaling was already applied to the
        // positions above.
        var tubeStrip = calnera.eve.meshing.TubeStrip.ProvideTubeStrip(voxelScaledPositions, Vector3.One, MeshingPreferences.TubeStripSegmentCount);
        GeometryInstance tubeStripInstance = MeshUtilities.ConvertMeshToGeometricObject(tubeStrip, voxelScaling.OneOver(), UsageHint.DynamicDraw);
        tubeStripInstance.GeometryReference.GeometryType = calnera.eve.Rendering.Geometry.GeometryType.Line;
        tubeStripInstance.Visible = true;
        tubeStripInstance.SupportDrop = true;
        tubeStripInstance.RenderBackdrop = true;
        tubeStripInstance.SurfaceColor = Color3FromColor(edgeColor);
        tubeStripInstance.LineWidth = 3;
        return tubeStripInstance;
    }

    private static GeometryInstance GenerateCap(Vector4 tubeVertexOne, Vector4 tubeVertexTwo, Vector3 position, Vector3 voxelScaling, Color color)
    {
        Vector3 tubeOne = (Vector3)tubeVertexOne * voxelScaling;
        Vector3 tubeTwo = (Vector3)tubeVertexTwo * voxelScaling;
        Vector3 startPositionVoxelScaled = position * voxelScaling;

        Vector3 diff = tubeOne - tubeTwo;
        diff.Normalize();

        // The half sphere is built in voxel-scaled space with the end vertex's unscaled radius,
        // which matches the tube built in GenerateConeStrip.
        var halfSphere = calnera.eve.meshing.Sphere.ProvideHalfSphere(tubeOne, tubeVertexOne.W, diff, Vector3.One, MeshingPreferences.TubeStripSegmentCount, startPositionVoxelScaled);
        GeometryInstance halfsphereInstance = MeshUtilities.ConvertMeshToGeometricObject(halfSphere, voxelScaling.OneOver(), UsageHint.DynamicDraw);
        halfsphereInstance.GeometryReference.GeometryType = calnera.eve.Rendering.Geometry.GeometryType.Line;
        halfsphereInstance.Visible = true;
        halfsphereInstance.SupportDrop = true;
        halfsphereInstance.RenderBackdrop = true;
        halfsphereInstance.SurfaceColor = Color3FromColor(color);
        halfsphereInstance.LineWidth = 3;
        return halfsphereInstance;
    }

    /// <summary>
    /// Builds edge sphere geometry for a <see cref="Trace"/>-object based on a given <see cref="GeometricObject"/> (only spheres).
    /// </summary>
    /// <param name="offset">The offset vector to be applied to the geometry to position it correctly within the trace structure.</param>
    /// <param name="voxelScaling">The scaling vector for voxel dimensions.</param>
    /// <param name="sphere">The <see cref="GeometricObject"/> - only spheres are considered here.</param>
    /// <param name="trace">The trace object containing the structure and nodes to be visualized.</param>
    /// <param name="colorSelector">The color selector used to determine colors for edges and nodes.</param>
    /// <param name="fixedRadius">Optional fixed radius for spheres. If provided, all spheres will have the same radius.</param>
    /// <returns>
    /// A list of <see cref="TraceGeometryInstance"/> objects representing the edges (and cell bodies) of the trace.
    /// </returns>
    internal static List<TraceGeometryInstance> BuildEdgeSphereGeometry(Vector3 offset, Vector3 voxelScaling, GeometricObject sphere, Trace trace, calnera.objectstore.styles.trace.TracePartColorSelector colorSelector, float? fixedRadius = null)
    {
        List<TraceGeometryInstance> instances = [];

        float? originalRadius = fixedRadius;

        // Before cell bodies were only spheres in the trace.
        // Now with cell bodies defined as surface, we need to build the spheres for components with edges, but none for cell bodies
        // -> determine by Edges and not by Type
        IEnumerable<TraceComponent> componentsWithEdges = trace.Components.Where(c => c.Edges.Count() > 0);

        // Create spheres for cell bodies.
        foreach (TraceComponent comp in trace.Components.Where(c => c.Edges.Count() == 0))
        {
            foreach (TraceNode node in comp.Nodes)
            {
                float radius = fixedRadius ?? (float)node.Position.Radius;
                GeometryInstance sphereInstance = BuildNodeSphere(offset, voxelScaling, sphere, node.Position, radius, colorSelector.GetNodeColor(comp, node), true);
                // we don't want the spine representations as nodes as we don't show them in the vector mode - add others to the instances list
                if (node.Type != NodeType.SpineHolder || ObjectStyleDefaults.TraceShowSpineConnectionSupportingPoints)
                {
                    instances.Add(new TraceGeometryInstance(sphereInstance, TraceGeometryType.SPHERE, GetSemanticHint(comp, node), node.Id));
                }
            }
        }

        // Create spheres for nodes.
        foreach (TraceComponent comp in componentsWithEdges) // exclude body components
        {
            // Reset for every component so the spine scaling below is not compounded from one
            // spine component to the next.
            fixedRadius = originalRadius;
            if (fixedRadius != null && comp.Type == calnera.objectstore.SemanticType.Spine)
            {
                fixedRadius = fixedRadius * ObjectStyleDefaults.TraceSpineCentroidScaling;
            }
            foreach (TraceEdge edge in comp.Edges)
            {
                // Inner nodes are visited once per touching edge, so they get one sphere per edge
                // in the output list.
                float radius = fixedRadius ?? (float)edge.StartNode.Position.Radius;
                GeometryInstance sphereInstance = BuildNodeSphere(offset, voxelScaling, sphere, edge.StartNode.Position, radius, colorSelector.GetNodeColor(comp, edge.StartNode), true);
                if (edge.StartNode.Type != NodeType.SpineHolder || ObjectStyleDefaults.TraceShowSpineConnectionSupportingPoints)
                {
                    instances.Add(new TraceGeometryInstance(sphereInstance, TraceGeometryType.SPHERE, GetSemanticHint(comp, edge.StartNode), edge.StartNode.Id));
                }
                radius = fixedRadius ?? (float)edge.EndNode.Position.Radius;
                sphereInstance = BuildNodeSphere(offset, voxelScaling, sphere, edge.EndNode.Position, radius, colorSelector.GetNodeColor(comp, edge.EndNode), true);
                if (edge.EndNode.Type != NodeType.SpineHolder || ObjectStyleDefaults.TraceShowSpineConnectionSupportingPoints)
                {
                    instances.Add(new TraceGeometryInstance(sphereInstance, TraceGeometryType.SPHERE, GetSemanticHint(comp, edge.EndNode), edge.EndNode.Id));
                }
            }
        }

        fixedRadius = originalRadius;
        // Create spheres for connection nodes.
        foreach (TraceComponentConnection con in trace.ComponentConnections)
        {
            float radius = fixedRadius ?? (float)con.StartNode.Position.Radius;
            GeometryInstance sphereInstance = BuildNodeSphere(offset, voxelScaling, sphere, con.StartNode.Position, radius, colorSelector.GetNodeColor(con.StartComponent, con.StartNode), true);
            // This condition is the reverse of the component loops: the start sphere is built
            // every time, but added only for spine holders when that setting is on.
            if (con.StartNode.Type == NodeType.SpineHolder && ObjectStyleDefaults.TraceShowSpineConnectionSupportingPoints)
            {
                instances.Add(new TraceGeometryInstance(sphereInstance, TraceGeometryType.SPHERE, GetSemanticHint(con.StartComponent, con.StartNode), con.StartNode.Id));
            }
            if (con.SupportingPoints.Length > 0)
            {
                if (con.EndComponent.Type == calnera.objectstore.SemanticType.Spine)
                {
                    TracePoint supportingPoint = con.SupportingPoints.First();
                    radius = fixedRadius ?? (float)supportingPoint.Radius;
                    if (con.EndComponent.Type == calnera.objectstore.SemanticType.Spine && ObjectStyleDefaults.TraceShowSpineConnectionSupportingPoints)
                    {
                        sphereInstance = BuildNodeSphere(offset, voxelScaling, sphere, supportingPoint, radius, colorSelector.GetNodeColor(con.EndComponent, con.EndNode), true);
                        instances.Add(new TraceGeometryInstance(sphereInstance, TraceGeometryType.SPHERE, GetSemanticHint(con.EndComponent, con.EndNode), con.EndNode.Id));
                    }
                }
            }
            radius = fixedRadius ?? (float)con.EndNode.Position.Radius;
            // With a fixed radius, spine end nodes are shrunk by the spine scaling. Radii taken
            // from the node itself are left as they are.
            if (fixedRadius != null && con.EndComponent.Type == calnera.objectstore.SemanticType.Spine)
            {
                radius *= ObjectStyleDefaults.TraceSpineCentroidScaling;
            }
            // The colour comes from con.StartNode paired with the end component, while the hint
            // and id use EndNode.
            sphereInstance = BuildNodeSphere(offset, voxelScaling, sphere, con.EndNode.Position, radius, colorSelector.GetNodeColor(con.EndComponent, con.StartNode), true);
            instances.Add(new TraceGeometryInstance(sphereInstance, TraceGeometryType.SPHERE, GetSemanticHint(con.EndComponent, con.EndNode), con.EndNode.Id));
        }

        return instances;
    }

    /// <summary>
    /// Builds line geometry for a <see cref="Trace"/> based on its edges and nodes.
    /// The function creates a list of <see cref="TraceGeometryInstance"/> objects that represent the lines connecting the nodes of the trace.
    /// </summary>
    /// <param name="offset"></param>
    /// <param name="trace"></param>
    /// <param name="colorSelector"></param>
    /// <returns></returns>
    internal static List<TraceGeometryInstance> BuildLineGeometry(Vector3 offset, Trace trace, calnera.objectstore.styles.trace.TracePartColorSelector colorSelector)
    {
        List<TraceGeometryInstance> instances = [];

        // Build the line geometry defining the whole trace
        foreach (TraceComponent comp in trace.Components)
        {
            foreach (TraceEdge edge in comp.Edges)
            {
                colorSelector.GetEdgeColor(comp, edge, out Color edgeStartColor, out Color edgeEndColor);
                Color neuriteColor = colorSelector.GetComponentColor(comp);
                List<TraceGeometryInstance> edgeInstances = BuildEdgeLineGeometry(edge, comp, comp, edgeStartColor, edgeEndColor, neuriteColor, offset);
                instances.AddRange(edgeInstances);
            }
        }
        // Because it is different objects on a lower level, we need to treat connections differently.
        foreach (TraceComponentConnection edge in trace.ComponentConnections)
        {
            colorSelector.GetConnectionColor(edge, out Color edgeStartColor, out Color edgeEndColor);
            Color neuriteColor = colorSelector.GetComponentColor(edge.StartComponent);
            var instance = BuildEdgeLineGeometry(edge, edge.StartComponent, edge.EndComponent, edgeStartColor, edgeEndColor, neuriteColor, offset);
            instances.AddRange(instance);
        }
        return instances;
    }

    private static List<TraceGeometryInstance> BuildEdgeLineGeometry(TraceEdge edge, TraceComponent startComp, TraceComponent endComp, Color edgeStartColor, Color edgeEndColor, Color neuriteColor, Vector3 offset)
    {
        List<TraceGeometryInstance> instances = [];

        // create the line geometry for the edge, including the supporting points
        List<Vector3> points = new List<Vector3>();
        points.Add(new Vector3((float)edge.StartNode.Position.X, (float)edge.StartNode.Position.Y, (float)edge.StartNode.Position.Z) + offset);
        IEnumerable<TracePoint> supportingPoints = edge.SupportingPoints.ToList();

        long geometricObjectPartIndex = -1;
        // An edge that ends in a spine component is split. The first segment, up to the first
        // supporting point, takes the neurite colour and the start component's hint; the rest
        // belongs to the spine.
        if (supportingPoints.Any() && startComp.Type != endComp.Type && endComp.Type == calnera.objectstore.SemanticType.Spine)
        {
            SharpDX.Color3 neuriteSurfaceColor = Color3FromColor(neuriteColor);
            TracePoint firstSupportingPoint = supportingPoints.First();
            points.Add(new Vector3((float)firstSupportingPoint.X, (float)firstSupportingPoint.Y, (float)firstSupportingPoint.Z) + offset);
            GeometryInstance neuriteLineInstance = BuildLineGeometry(points, neuriteSurfaceColor);
            // Part indices are 0 for the neurite piece and 1 for the spine piece. An unsplit edge
            // keeps -1.
            instances.Add(new TraceGeometryInstance(neuriteLineInstance, TraceGeometryType.LINE, GetSemanticHint(startComp, endComp), edge.Id, ++geometricObjectPartIndex));
            geometricObjectPartIndex++;
            // build a new list of points. Otherwise, we would need to get rid of the first point in the following generation
            points = [];
            // Setting both components to the same one makes the hint below depend only on the end
            // component for the spine piece.
            startComp = endComp;
        }

        SharpDX.Color3 surfaceColor = Color3FromColor(edgeEndColor);
        foreach (TracePoint supportingPoint in supportingPoints)
        {
            points.Add(new Vector3((float)supportingPoint.X, (float)supportingPoint.Y, (float)supportingPoint.Z) + offset);
        }
        points.Add(new Vector3((float)edge.EndNode.Position.X, (float)edge.EndNode.Position.Y, (float)edge.EndNode.Position.Z) + offset);
        GeometryInstance lineInstance = BuildLineGeometry(points, surfaceColor);
        instances.Add(new TraceGeometryInstance(lineInstance, TraceGeometryType.LINE, GetSemanticHint(startComp, endComp), edge.Id, geometricObjectPartIndex));
        return instances;
    }

    private static GeometryInstance BuildLineGeometry(List<Vector3> points, SharpDX.Color3 color)
    {
        return new GeometryInstance(GeometryProvider.ProvideLinestrip(points), UsageHint.DynamicDraw)
        {
            Visible = true,
            SupportDrop = true,
            RenderBackdrop = true,
            SurfaceColor = color,
            LineWidth = 3f
        };
    }

    /// <summary>
    /// Builds a sphere geometry instance for a given <see cref="TracePoint"/> with specific parameters.
    /// </summary>
    /// <param name="offset">The offset vector to be applied to the geometry to position it correctly within the trace structure.</param>
    /// <param name="voxelScaling">The scaling vector for voxel dimensions.</param>
    /// <param name="sphere">The <see cref="GeometricObject"/> representing the sphere to be instantiated.</param>
    /// <param name="point">The <see cref="TracePoint"/> where the sphere will be positioned.</param>
    /// <param name="radius">The radius of the sphere.</param>
    /// <param name="color">The <see cref="Color"/> to be applied to the sphere.</param>
    /// <returns>A <see cref="GeometryInstance"/> representing the sphere geometry positioned at the specified point.</returns>
    public static GeometryInstance BuildNodeSphere(Vector3 offset, Vector3 voxelScaling, GeometricObject sphere, TracePoint point, float radius, Color color, bool useInstancing = true)
    {
        // Ratios are taken relative to X: the sphere keeps X at the world diameter and divides Y
        // and Z by the ratio. With scaling (1,1,3) and radius 2, the scale is (4,4,1.33). The
        // centre itself is placed in unscaled coordinates.
        float yScaling = (float)(voxelScaling.Y / voxelScaling.X);
        float zScaling = (float)(voxelScaling.Z / voxelScaling.X);

        float diameter = (float)radius * 2.0f;
        // This catches negative radii, including ones scaled by fixed-radius settings. The warning
        // logs the point's own radius, which may differ from the radius passed in.
        if (diameter < 0)
        {
            logger.Warn("Radius of TracePoint is below 0, setting to 0. Radius: " + point.Radius.ToString());
            diameter = 0;
        }
        Vector3 voxelPoint = new Vector3((float)point.X, (float)point.Y, (float)point.Z);
        GeometryInstance sphereInstance = new GeometryInstance(sphere, useInstancing ? UsageHint.Instancing : UsageHint.DynamicDraw)
        {
            SurfaceColor = new SharpDX.Color3(color.R / 255f, color.G / 255f, color.B / 255f),
            Position = voxelPoint + offset,
            Scaling = new Vector3(diameter, diameter / yScaling, diameter / zScaling),
            Visible = true,
            SupportDrop = true
        };
        return sphereInstance;
    }
}
