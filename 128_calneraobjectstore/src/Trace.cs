/*
 * Defines the in-memory trace graph: TracePoint holds a position with a radius, and nodes, edges,
 * components and component connections build on TraceBase, which gives each an int id, a color and
 * a long reference id. A Trace is the root holding components, each with its own nodes and edges,
 * plus connections that join nodes across components. Points compare by position within a relative
 * tolerance, while graph elements compare by id alone. The Trace can list every non-zero reference
 * id in its graph and clear references that are not in a given set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace calnera.objectstore;

[DebuggerDisplay("X={X}, Y={Y}, Z={Z}, R={Radius}")]
public struct TracePoint
{
    public double X;
    public double Y;
    public double Z;
    public double Radius;

    public TracePoint(double x, double y, double z, double radius)
    {
        X = x;
        Y = y;
        Z = z;
        Radius = radius;
    }

    /// <summary>
    /// Tolerance is 0.1% of the smaller value with float.Epsilon as the floor: 1000 and 1000.5 give
    /// threshold 1 and difference 0.5, so they match, while 0 and 0.0001 get only float.Epsilon and
    /// differ.
    /// </summary>
    private static bool EpsilonEquals(double left, double right)
    {
        var threshold = Math.Max(
            float.Epsilon,
            Math.Min(left, right) * 0.001);

        var difference = Math.Abs(left - right);
        return difference <= threshold;
    }

    public static implicit operator geometry.Point3DD(TracePoint p) => new geometry.Point3DD(p.X, p.Y, p.Z); // the position, as the point numerics (039) take it
    /// <summary>
    /// Only X, Y and Z take part, so two points at the same position with different radii are
    /// equal.
    /// </summary>
    public static bool operator ==(TracePoint left, TracePoint right)
    {
        return EpsilonEquals(left.X, right.X) &&
               EpsilonEquals(left.Y, right.Y) &&
               EpsilonEquals(left.Z, right.Z);
    }

    public static bool operator !=(TracePoint left, TracePoint right)
    {
        return !(left == right);
    }

    public override bool Equals(object? obj)
    {
        if (!(obj is TracePoint p))
            return false;

        return this == p;
    }

    public override int GetHashCode()
    {
        return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
    }
}

/// <summary>
/// Base of every trace graph element; Equals and GetHashCode use Id alone, so any two elements with
/// the same Id are equal whatever their subclass or other fields.
/// </summary>
public abstract class TraceBase
{
    public int Id;
    public int Color;
    /// <summary>
    /// Zero means no reference: GetReferenceObjectIds skips it, and UpdateReferences and
    /// TraceLayoutFactory.Translate write it for references they drop.
    /// </summary>
    public long ReferenceObjectId { get; set; }

    protected TraceBase(int id, int color = 0, long referenceObjectId = 0)
    {
        Id = id;
        Color = color;
        ReferenceObjectId = referenceObjectId;
    }

    public override bool Equals(object? obj)
    {
        return (obj is TraceBase other) && other.Id == Id;
    }

    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }
}

[DebuggerDisplay("{Id}: {Position}")]
public class TraceNode : TraceBase
{
    public TracePoint Position;
    public NodeType Type;
    public int BranchLevel;
    public int BranchDepth;

    public TraceNode(
        int id,
        TracePoint position,
        NodeType type = NodeType.Undefined,
        int color = 0,
        long referenceObjectId = 0)
        : base(id, color, referenceObjectId)
    {
        Position = position;
        Type = type;
    }
}

[DebuggerDisplay("{StartNode} -> {EndNode}")]
public class TraceEdge : TraceBase
{
    public TraceNode StartNode;
    public TraceNode EndNode;
    public TracePoint[] SupportingPoints;
    public bool Directed;

    /// <summary>
    /// An edge takes its branch values from its end node, so they follow any change to that node's
    /// fields.
    /// </summary>
    public int BranchLevel => EndNode.BranchLevel;

    public int BranchDepth => EndNode.BranchDepth;

    public TraceEdge(
        int id,
        TraceNode startNode,
        TraceNode endNode,
        bool directed = false,
        TracePoint[]? points = null,
        int color = 0,
        long referenceObjectId = 0)
        : base(id, color, referenceObjectId)
    {
        StartNode = startNode;
        EndNode = endNode;
        Directed = directed;

        // A null points array becomes an empty one, so SupportingPoints starts out non-null for
        // the serializer and bounds loops.
        SupportingPoints = points ?? [];
    }
}

[DebuggerDisplay("{Id}")]
public class TraceComponent : TraceBase
{
    public TraceNode[] Nodes;
    public TraceEdge[] Edges;
    public SemanticType Type;

    public TraceComponent(int id, SemanticType type = SemanticType.Undefined, int color = 0, long referenceObjectId = 0)
        : base(id, color, referenceObjectId)
    {
        // Starts with the shared static empty arrays from Trace rather than new ones.
        Nodes = Trace.NoNodes;
        Edges = Trace.NoEdges;
        Type = type;
    }

    public TraceComponent(
        int id,
        TraceNode[] nodes,
        TraceEdge[] edges,
        SemanticType type = SemanticType.Undefined,
        int color = 0,
        long referenceObjectId = 0)
        : base(id, color, referenceObjectId)
    {
        Nodes = nodes;
        Edges = edges;
        Type = type;
    }
}

/// <summary>
/// An edge whose two endpoint nodes may lie in different components, which it records alongside the
/// nodes; the serializer writes all four ids.
/// </summary>
public class TraceComponentConnection : TraceEdge
{
    public TraceComponent StartComponent;
    public TraceComponent EndComponent;

    public TraceComponentConnection(
        int id,
        TraceComponent startComponent,
        TraceNode startNode,
        TraceComponent endComponent,
        TraceNode endNode,
        bool directed = false,
        TracePoint[]? points = null,
        int color = 0,
        long referenceObjectId = 0)
        : base(id, startNode, endNode, directed, points, color, referenceObjectId)
    {
        StartComponent = startComponent;
        EndComponent = endComponent;
    }
}

public class Trace : TraceBase
{
    public TraceComponent[] Components;
    public TraceComponentConnection[] ComponentConnections;
    public TraceType Type;

    public static TraceNode[] NoNodes = [];
    public static TraceEdge[] NoEdges = [];
    public static TraceComponent[] NoComponents = [];
    public static TraceComponentConnection[] NoConnections = [];

    /// <summary>
    /// The root always gets id -1 and color 0; the serializer writes neither.
    /// </summary>
    public Trace(TraceType graphType = TraceType.Undefined, long referenceObjectId = 0)
        : base(-1, referenceObjectId: referenceObjectId)
    {
        Components = NoComponents;
        ComponentConnections = NoConnections;
        Type = graphType;
    }

    public Trace(
        TraceComponent[] components,
        TraceComponentConnection[] componentConnections,
        TraceType graphType = TraceType.Undefined,
        long referenceObjectId = 0)
        : base(-1, referenceObjectId: referenceObjectId)
    {
        Components = components ?? NoComponents;
        ComponentConnections = componentConnections ?? NoConnections;
        Type = graphType;
    }

    /// <summary>
    /// Yields in graph order: the trace's own id, then per component its own id, its nodes' ids and
    /// its edges' ids, then the connections' ids; zeros are skipped and repeats are not removed.
    /// </summary>
    public IEnumerable<long> GetReferenceObjectIds()
    {
        if (ReferenceObjectId != 0)
            yield return ReferenceObjectId;

        foreach (var component in Components)
        {
            if (component.ReferenceObjectId != 0)
                yield return component.ReferenceObjectId;

            foreach (var id in component.Nodes.Select(node => node.ReferenceObjectId).Where(id => id != 0))
                yield return id;

            foreach (var id in component.Edges.Select(edge => edge.ReferenceObjectId).Where(id => id != 0))
                yield return id;
        }

        foreach (var id in ComponentConnections.Select(edge => edge.ReferenceObjectId).Where(id => id != 0))
            yield return id;
    }

    /// <summary>
    /// Resets to 0 each reference whose id is missing from the set; an id of 0 stays 0 either way.
    /// For example, with the set {5}, references 5 and 7 end as 5 and 0.
    /// </summary>
    public void UpdateReferences(ISet<long> availableReferences)
    {
        if (!availableReferences.Contains(ReferenceObjectId))
            ReferenceObjectId = 0;

        foreach (var component in Components)
        {
            if (!availableReferences.Contains(component.ReferenceObjectId))
                component.ReferenceObjectId = 0;

            foreach (var node in component.Nodes.Where(node => !availableReferences.Contains(node.ReferenceObjectId)))
                node.ReferenceObjectId = 0;

            foreach (var edge in component.Edges.Where(edge => !availableReferences.Contains(edge.ReferenceObjectId)))
                edge.ReferenceObjectId = 0;
        }

        foreach (var connection in ComponentConnections.Where(conn => !availableReferences.Contains(conn.ReferenceObjectId)))
            connection.ReferenceObjectId = 0;
    }

}
