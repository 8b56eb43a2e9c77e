/*
 * Writes a trace to a version-tagged little-endian byte array and reads it back, and offers
 * helpers to build an empty layout and remap reference ids. Writing first sums the exact size of
 * every record, then fills a fixed buffer in the order trace header, components with their nodes
 * and edges, then connections. Edges and connections store their endpoints as ids, so reading
 * keeps one id map for the whole trace and resolves each id against the nodes and components
 * already read. Version 0 data lacks node branch values and carries extra bytes that the reader
 * skips.
 */
using System.Collections.Generic;
using System.IO;

namespace calnera.objectstore;

internal class TraceLayoutSerializer
{
    /// <summary>
    /// Sizes follow BinaryWriter's fixed encodings: 1 byte per byte or bool, 4 per int, 8 per long
    /// or double.
    /// </summary>
    private const int SIZE_VERSION = sizeof(byte);
    private const int SIZE_ARRAY_LENGTH = sizeof(int);
    /// <summary>
    /// A point is four doubles, X, Y, Z and Radius: 32 bytes.
    /// </summary>
    private const int SIZE_POINT = sizeof(double) + sizeof(double) + sizeof(double) + sizeof(double);
    private const int SIZE_TYPE = sizeof(byte);
    private const int SIZE_LEVELS = sizeof(int) + sizeof(int);
    private const int SIZE_BASE_ID = sizeof(int);
    private const int SIZE_BASE_COLOR = sizeof(int);
    private const int SIZE_BASE_GEOMETRY = sizeof(long);
    private const int SIZE_EDGE_DIRECTED = sizeof(bool);
    /// <summary>
    /// Version 1 adds branch depth and level to each node record.
    /// </summary>
    private const byte CURRENT_VERSION = 1;

    public static byte[] Write(Trace trace)
    {
        // A null trace becomes an empty array, which Read turns back into null.
        if (trace == null)
            return [];

        // The buffer is sized exactly from the records below; a MemoryStream over a fixed array
        // cannot grow, so each GetBufferSize must match its Write method byte for byte.
        var bufferSize = GetBufferSize(trace);
        var buffer = new byte[bufferSize];
        using (var stream = new MemoryStream(buffer))
        using (var writer = new BinaryWriter(stream))
        {
            writer.Write(CURRENT_VERSION);
            WriteTrace(writer, trace);
        }

        return buffer;
    }

    private static int GetBufferSize(Trace trace)
    {
        var bufferSize = 0;

        // Header: version, reference id, type and the two array counts; an empty trace takes
        // 1+8+1+4+4 = 18 bytes.
        bufferSize += SIZE_VERSION;
        bufferSize += SIZE_BASE_GEOMETRY;
        bufferSize += SIZE_TYPE;
        bufferSize += SIZE_ARRAY_LENGTH;

        foreach (var component in trace.Components)
            bufferSize += GetBufferSize(component);

        bufferSize += SIZE_ARRAY_LENGTH;
        foreach (var edge in trace.ComponentConnections)
            bufferSize += GetBufferSize(edge);

        return bufferSize;
    }

    private static void WriteTrace(BinaryWriter writer, Trace trace)
    {
        // Trace id and color are not written; Read recreates the root with id -1 and color 0.
        writer.Write(trace.ReferenceObjectId);
        writer.Write((byte)trace.Type);

        writer.Write(trace.Components.Length);
        foreach (var component in trace.Components)
            WriteComponent(writer, component);

        writer.Write(trace.ComponentConnections.Length);
        foreach (var connection in trace.ComponentConnections)
            WriteConnection(writer, connection);
    }

    private static int GetBufferSize(TraceComponent component)
    {
        var bufferSize = 0;

        bufferSize += SIZE_BASE_ID;
        bufferSize += SIZE_BASE_COLOR;
        bufferSize += SIZE_BASE_GEOMETRY;
        bufferSize += SIZE_TYPE;
        bufferSize += SIZE_ARRAY_LENGTH;
        foreach (var node in component.Nodes)
            bufferSize += GetBufferSize(node);

        bufferSize += SIZE_ARRAY_LENGTH;
        foreach (var edge in component.Edges)
            bufferSize += GetBufferSize(edge);

        return bufferSize;
    }

    private static void WriteComponent(BinaryWriter writer, TraceComponent component)
    {
        writer.Write(component.Id);
        writer.Write(component.Color);
        writer.Write(component.ReferenceObjectId);
        writer.Write((byte)component.Type);

        writer.Write(component.Nodes.Length);
        foreach (var node in component.Nodes)
            WriteNode(writer, node);

        writer.Write(component.Edges.Length);
        foreach (var edge in component.Edges)
            WriteEdge(writer, edge);
    }

    /// <summary>
    /// Node records have a fixed size: 4+4+8+1+8+32 = 57 bytes.
    /// </summary>
    private static int GetBufferSize(TraceNode _)
    {
        return
            SIZE_BASE_ID +
            SIZE_BASE_COLOR +
            SIZE_BASE_GEOMETRY +
            SIZE_TYPE +
            SIZE_LEVELS +
            SIZE_POINT;
    }

    private static void WriteNode(BinaryWriter writer, TraceNode node)
    {
        writer.Write(node.Id);
        writer.Write(node.Color);
        writer.Write(node.ReferenceObjectId);
        writer.Write((byte)node.Type);
        // Depth goes before level; ReadNode reads them in that same order.
        writer.Write(node.BranchDepth);
        writer.Write(node.BranchLevel);
        writer.Write(node.Position.X);
        writer.Write(node.Position.Y);
        writer.Write(node.Position.Z);
        writer.Write(node.Position.Radius);
    }

    /// <summary>
    /// An edge with two supporting points takes 4+4+8+1+8+4+64 = 93 bytes.
    /// </summary>
    private static int GetBufferSize(TraceEdge edge)
    {
        return
            SIZE_BASE_ID +
            SIZE_BASE_COLOR +
            SIZE_BASE_GEOMETRY +
            SIZE_EDGE_DIRECTED +
            SIZE_BASE_ID * 2 +
            SIZE_ARRAY_LENGTH +
            SIZE_POINT * edge.SupportingPoints.Length;
    }

    private static void WriteEdge(BinaryWriter writer, TraceEdge edge)
    {
        writer.Write(edge.Id);
        writer.Write(edge.Color);
        writer.Write(edge.ReferenceObjectId);
        writer.Write(edge.Directed);
        // Endpoints are stored as node ids only; reading resolves them through the id map, so each
        // must be the id of a node written earlier in this or a preceding component.
        writer.Write(edge.StartNode.Id);
        writer.Write(edge.EndNode.Id);
        writer.Write(edge.SupportingPoints.Length);
        foreach (var point in edge.SupportingPoints)
        {
            writer.Write(point.X);
            writer.Write(point.Y);
            writer.Write(point.Z);
            writer.Write(point.Radius);
        }
    }

    /// <summary>
    /// Same as an edge plus two more ids, the four ids covering both components and both nodes.
    /// </summary>
    private static int GetBufferSize(TraceComponentConnection connection)
    {
        return
            SIZE_BASE_ID +
            SIZE_BASE_COLOR +
            SIZE_BASE_GEOMETRY +
            SIZE_EDGE_DIRECTED +
            SIZE_ARRAY_LENGTH * 4 +
            SIZE_ARRAY_LENGTH +
            SIZE_POINT * connection.SupportingPoints.Length;
    }


    private static void WriteConnection(BinaryWriter writer, TraceComponentConnection connection)
    {
        writer.Write(connection.Id);
        writer.Write(connection.Color);
        writer.Write(connection.ReferenceObjectId);
        writer.Write(connection.Directed);
        // Components enter the id map only after all their nodes and edges are read, and
        // connections come after all components, so both component ids resolve by then.
        writer.Write(connection.StartComponent.Id);
        writer.Write(connection.StartNode.Id);
        writer.Write(connection.EndComponent.Id);
        writer.Write(connection.EndNode.Id);
        writer.Write(connection.SupportingPoints.Length);
        foreach (var point in connection.SupportingPoints)
        {
            writer.Write(point.X);
            writer.Write(point.Y);
            writer.Write(point.Z);
            writer.Write(point.Radius);
        }
    }

    public static Trace Read(byte[] data)
    {
        // Null or empty input gives a null trace, the counterpart of Write on null.
        if (data == null || data.Length == 0)
            return null;

        using var stream = new MemoryStream(data);
        using var reader = new BinaryReader(stream);
        var version = reader.ReadByte();
        // Version 0 data has seven further bytes after the version byte, which are skipped.
        if (version == 0)
            reader.ReadBytes(7);

        return ReadTrace(reader, version);
    }

    private static Trace ReadTrace(BinaryReader reader, byte version)
    {
        // One map serves the whole trace, so nodes and components share a single id space and a
        // later element with an existing id replaces the earlier entry.
        var traceIdMap = new Dictionary<int, TraceBase>();
        var referenceObjectId = reader.ReadInt64();
        var type = (TraceType)reader.ReadByte();

        var components = new TraceComponent[reader.ReadInt32()];
        for (var i = 0; i < components.Length; i++)
            components[i] = ReadComponent(reader, traceIdMap, version);

        var componentConnections = new TraceComponentConnection[reader.ReadInt32()];
        for (var i = 0; i < componentConnections.Length; i++)
            componentConnections[i] = ReadConnection(reader, traceIdMap, version);

        return new Trace(components, componentConnections, type, referenceObjectId);
    }

    private static TraceComponent ReadComponent(BinaryReader reader, Dictionary<int, TraceBase> traceIdMap, byte version)
    {
        var id = reader.ReadInt32();
        var color = reader.ReadInt32();
        var referenceObjectId = reader.ReadInt64();
        var type = (SemanticType)reader.ReadByte();
        // A stored type byte of 0 is read as SemanticType.Undefined.
        if ((byte)type == 0)
            type = SemanticType.Undefined;

        var nodes = new TraceNode[reader.ReadInt32()];
        for (var i = 0; i < nodes.Length; i++)
            nodes[i] = ReadNode(reader, traceIdMap, version);

        var edges = new TraceEdge[reader.ReadInt32()];
        for (var i = 0; i < edges.Length; i++)
            edges[i] = ReadEdge(reader, traceIdMap, version);

        var component = new TraceComponent(id, nodes, edges, type, color, referenceObjectId);

        traceIdMap[id] = component;

        return component;
    }

    private static TraceNode ReadNode(BinaryReader reader, Dictionary<int, TraceBase> traceIdMap, byte version)
    {
        var id = reader.ReadInt32();
        var color = reader.ReadInt32();
        var referenceObjectId = reader.ReadInt64();
        var type = (NodeType)reader.ReadByte();
        // Version 0 node records lack branch values, which then default to 0.
        var branchDepth = version > 0 ? reader.ReadInt32() : 0;
        var branchLevel = version > 0 ? reader.ReadInt32() : 0;
        var position = new TracePoint(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());

        var node = new TraceNode(id, position, type, color, referenceObjectId) { BranchDepth = branchDepth, BranchLevel = branchLevel };

        traceIdMap[id] = node;

        return node;
    }

    private static TraceEdge ReadEdge(BinaryReader reader, Dictionary<int, TraceBase> traceIdMap, byte version)
    {
        var id = reader.ReadInt32();
        var color = reader.ReadInt32();
        var referenceObjectId = reader.ReadInt64();
        var directed = reader.ReadBoolean();
        // Version 0 edge records carry an extra int after the directed flag, read and discarded.
        if (version == 0)
            reader.ReadInt32();

        // The indexer throws KeyNotFoundException for an id not yet read, and the cast throws if
        // the id belongs to a component.
        var startNode = (TraceNode)traceIdMap[reader.ReadInt32()];
        var endNode = (TraceNode)traceIdMap[reader.ReadInt32()];
        var points = new TracePoint[reader.ReadInt32()];
        for (var i = 0; i < points.Length; i++)
            points[i] = new TracePoint(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());

        return new TraceEdge(id, startNode, endNode, directed, points, color, referenceObjectId);
    }

    private static TraceComponentConnection ReadConnection(BinaryReader reader, Dictionary<int, TraceBase> traceIdMap, byte version)
    {
        var id = reader.ReadInt32();
        var color = reader.ReadInt32();
        var referenceObjectId = reader.ReadInt64();
        var directed = reader.ReadBoolean();
        if (version == 0)
            reader.ReadInt32();

        var startComponent = (TraceComponent)traceIdMap[reader.ReadInt32()];
        var startNode = (TraceNode)traceIdMap[reader.ReadInt32()];
        var endComponent = (TraceComponent)traceIdMap[reader.ReadInt32()];
        var endNode = (TraceNode)traceIdMap[reader.ReadInt32()];
        var points = new TracePoint[reader.ReadInt32()];
        for (var i = 0; i < points.Length; i++)
            points[i] = new TracePoint(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());

        return new TraceComponentConnection(id, startComponent, startNode, endComponent, endNode, directed, points, color, referenceObjectId);
    }
}

/// <summary>
/// Builds empty layouts and rewrites reference ids across a layout's whole trace.
/// </summary>
public static class TraceLayoutFactory
{
    public static TraceLayout Empty()
    {
        return new TraceLayout() { Trace = null };
    }

    /// <summary>
    /// Maps every element's reference id, the trace root included, through the mapping; ids missing
    /// from it, 0 among them unless mapped, become 0, so {5→9} turns 5 and 7 into 9 and 0.
    /// Invalidate then forces Data to be rebuilt from the edited trace.
    /// </summary>
    public static void Translate(TraceLayout layout, IDictionary<long, long> mapping)
    {
        foreach (var geometry in GetTraceGeometryComponents(layout))
        {
            if (mapping.TryGetValue(geometry.ReferenceObjectId, out var newReferenceId))
                geometry.ReferenceObjectId = newReferenceId;
            else
                geometry.ReferenceObjectId = 0;
        }

        layout.Invalidate();
    }

    /// <summary>
    /// Yields the root, then each component followed by its nodes and edges, then the connections;
    /// nothing when the layout or its trace is null. Reading Trace may deserialize.
    /// </summary>
    private static IEnumerable<TraceBase> GetTraceGeometryComponents(TraceLayout? layout)
    {
        if (layout?.Trace == null)
            yield break;

        yield return layout.Trace;

        foreach (var component in layout.Trace.Components)
        {
            yield return component;

            foreach (var node in component.Nodes)
                yield return node;

            foreach (var edge in component.Edges)
                yield return edge;
        }

        foreach (var connection in layout.Trace.ComponentConnections)
            yield return connection;
    }
}
