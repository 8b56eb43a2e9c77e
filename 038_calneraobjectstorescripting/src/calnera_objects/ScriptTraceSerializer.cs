/*
 * Converts a trace graph to and from a versioned little-endian byte layout. The layout is a
 * version byte, then the trace's reference object id and type, then its components, each carrying
 * its nodes and edges, then the connections between components. Write first sums the exact byte
 * size through the GetBufferSize overloads, allocates one array and fills it with the matching
 * Write methods, so each size overload must stay in step with its writer. Read walks the same
 * order. It resolves the ids stored in edges and connections through dictionaries filled while
 * nodes and components are read, and gives every rebuilt object a fresh sequential id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using calnera.ImageAbstraction;
using calnera.objectstore.trace;
// using calnera.objectstore.trace.data; (not in this code base; nothing of it is used here)
// using calnera.objectstore.trace.graph; (not in this code base; nothing of it is used here)
// using calnera.objectstore.trace.layout; (not in this code base; nothing of it is used here)

namespace calnera.objectstore.scripting.calnera_objects
{
    internal static class ScriptTraceSerializer
    {
        private const int SIZE_VERSION        = 1;
        /// <summary>
        /// Byte count of a 32-bit length prefix; the size methods also use it for each 32-bit id an
        /// edge or connection stores.
        /// </summary>
        private const int SIZE_ARRAY_LENGTH   = 4;
        /// <summary>
        /// Four doubles per point, X, Y, Z and Radius, at eight bytes each.
        /// </summary>
        private const int SIZE_POINT          = 32;
        private const int SIZE_TYPE           = 1;
        /// <summary>
        /// Eight bytes, read back as two 32-bit integers for a node's BranchDepth and BranchLevel;
        /// GetBufferSize(Trace) also uses it to count the trace's 8-byte reference object id.
        /// </summary>
        private const int SIZE_LEVELS         = 8;
        private const int SIZE_BASE_ID        = 4;
        private const int SIZE_BASE_COLOR     = 4;
        /// <summary>
        /// Eight bytes, counted for the 64-bit reference object id that components, nodes, edges
        /// and connections carry after their id and color.
        /// </summary>
        private const int SIZE_BASE_GEOMETRY  = 8;
        /// <summary>
        /// BinaryWriter writes a bool as a single byte.
        /// </summary>
        private const int SIZE_EDGE_DIRECTED  = 1;
        
        /// <summary>
        /// Written as the first byte of every non-empty output; Read throws for any other first
        /// byte.
        /// </summary>
        private const byte CURRENT_VERSION = 1;

        /// <summary>
        /// A null trace yields an empty array, which Read turns back into null. A MemoryStream
        /// built over a given array cannot grow, so writing more bytes than GetBufferSize counted
        /// throws NotSupportedException, and writing fewer leaves trailing zero bytes.
        /// </summary>
        public static byte[] Write(Trace trace)
        {
            if (trace == null) { return new byte[0]; }
            var buffer = new byte[GetBufferSize(trace)];
            using (var memoryStream = new MemoryStream(buffer))
            {
                using (var writer = new BinaryWriter(memoryStream))
                {
                    writer.Write(CURRENT_VERSION);
                    WriteTrace(writer, trace);
                }
            }
            // The stream only wraps buffer, so once the writer is disposed the array itself holds
            // the serialized bytes.
            return buffer;
        }

        /// <summary>
        /// Example: one component with two nodes and one edge without supporting points, and no
        /// connections, needs 1 + 8 + 1 + 4 = 14 header bytes, plus 25 + 2 × 57 + 29 = 168 for the
        /// component, plus 4 for the connection count, 186 in all.
        /// </summary>
        private static int GetBufferSize(Trace trace)
        {
            var length = 0;
            length++; // version
            length += SIZE_LEVELS; // reference object id
            length++; // trace.Type
            length += SIZE_ARRAY_LENGTH; // component_count

            foreach (var component in trace.Components)
            {
                length += GetBufferSize(component);
            }
            
            length += SIZE_ARRAY_LENGTH; // connection_count
            foreach (var connection in trace.ComponentConnections)
            {
                length += GetBufferSize(connection);
            }
            
            return length;
        }
        
        /// <summary>
        /// Components must precede connections, because on read a connection resolves its component
        /// and node ids through maps filled while the components are read.
        /// </summary>
        private static void WriteTrace(BinaryWriter writer, Trace trace)
        {
            writer.Write(trace.ReferenceObjectId);
            writer.Write((byte) trace.Type);

            // Each count is written as a 32-bit value ahead of its elements, so the reader can
            // size its arrays before reading them.
            writer.Write(trace.Components.Length);
            foreach (var component in trace.Components)
            {
                WriteComponent(writer, component);
            }
            
            writer.Write(trace.ComponentConnections.Length);
            foreach (var connection in trace.ComponentConnections)
            {
                WriteConnection(writer, connection);
            }
        }
        
        private static int GetBufferSize(TraceComponent component)
        {
            var length = 0;
            length += SIZE_BASE_ID;
            length += SIZE_BASE_COLOR;
            length += SIZE_BASE_GEOMETRY;
            length += SIZE_TYPE;
            length += SIZE_ARRAY_LENGTH; // node_count
            
            foreach (var node in component.Nodes)
            {
                length += GetBufferSize(node);
            }

            length += SIZE_ARRAY_LENGTH; // edge_count
            
            foreach (var edge in component.Edges)
            {
                length += GetBufferSize(edge);
            }
            
            return length;
        }
        
        /// <summary>
        /// Nodes are written before edges because ReadComponent resolves each edge's start and end
        /// node ids against the nodes already read. Connections refer to this component by the same
        /// Id written here.
        /// </summary>
        private static void WriteComponent(BinaryWriter writer, TraceComponent component)
        {
            writer.Write(component.Id);
            writer.Write(component.Color);
            writer.Write(component.ReferenceObjectId);
            writer.Write((byte) component.Type);
            
            writer.Write(component.Nodes.Length);
            foreach (var node in component.Nodes)
            {
                WriteNode(writer, node);
            }
            
            writer.Write(component.Edges.Length);
            foreach (var edge in component.Edges)
            {
                WriteEdge(writer, edge);
            }
        }
        
        private static int GetBufferSize(TraceNode node)
        {
            var length = 0;
            length += SIZE_BASE_ID;
            length += SIZE_BASE_COLOR;
            length += SIZE_BASE_GEOMETRY;
            length += SIZE_TYPE;
            length += SIZE_LEVELS;
            length += SIZE_POINT;
            
            return length;
        }
        
        private static void WriteNode(BinaryWriter writer, TraceNode node)
        {
            writer.Write(node.Id);
            writer.Write(node.Color);
            writer.Write(node.ReferenceObjectId);
            writer.Write((byte) node.Type);
            
            // Read back as two 32-bit integers, together SIZE_LEVELS bytes.
            writer.Write(node.BranchDepth);
            writer.Write(node.BranchLevel);

            writer.Write(node.Position.X);
            writer.Write(node.Position.Y);
            writer.Write(node.Position.Z);
            writer.Write(node.Position.Radius);
        }
        
        /// <summary>
        /// Example: an edge with three supporting points takes 4 + 4 + 8 + 1 + 8 + 4 + 3 × 32 = 125
        /// bytes.
        /// </summary>
        private static int GetBufferSize(TraceEdge edge)
        {
            var length = 0;
            length += SIZE_BASE_ID;
            length += SIZE_BASE_COLOR;
            length += SIZE_BASE_GEOMETRY;
            length += SIZE_EDGE_DIRECTED;
            length += SIZE_ARRAY_LENGTH * 2; // start and end node ids
            length += SIZE_ARRAY_LENGTH; // supporting_point_count
            length += SIZE_POINT * edge.SupportingPoints.Length;

            return length;
        }
        
        private static void WriteEdge(BinaryWriter writer, TraceEdge edge)
        {
            writer.Write(edge.Id);
            writer.Write(edge.Color);
            writer.Write(edge.ReferenceObjectId);
            // Only the start and end node ids are stored, and ReadEdge looks them up in this
            // component's node map alone, so both ids must belong to nodes of the same component.
            writer.Write(edge.Directed);
            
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
        /// Like an edge, but with four ids (start and end component, start and end node), so a
        /// connection with no points takes 37 bytes.
        /// </summary>
        private static int GetBufferSize(TraceComponentConnection connection)
        {
            var length = 0;
            length += SIZE_BASE_ID;
            length += SIZE_BASE_COLOR;
            length += SIZE_BASE_GEOMETRY;
            length += SIZE_EDGE_DIRECTED;

            length += SIZE_ARRAY_LENGTH * 4; // start and end component and node ids
            
            length += SIZE_ARRAY_LENGTH; // supporting_point_count
            length += SIZE_POINT * connection.SupportingPoints.Length;

            return length;
        }
        
        private static void WriteConnection(BinaryWriter writer, TraceComponentConnection connection)
        {
            writer.Write(connection.Id);
            writer.Write(connection.Color);
            writer.Write(connection.ReferenceObjectId);
            writer.Write(connection.Directed);
            
            // Each endpoint is a component id followed by a node id; on read, the node id is
            // looked up only among that component's nodes.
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

        /// <summary>
        /// Null or empty input gives null. A first byte other than CURRENT_VERSION throws
        /// ArgumentOutOfRangeException. A count too large for the remaining bytes, or an id with no
        /// matching object, throws InvalidDataException. Data that ends early makes BinaryReader
        /// throw EndOfStreamException.
        /// </summary>
        public static Trace Read(byte[] data)
        {
            if (data == null) { return null; }
            if (data.Length == 0) { return null; }

            using (var memoryStream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(memoryStream))
                {
                    var version = reader.ReadByte();
                    if (version != CURRENT_VERSION)
                    {
                        throw new ArgumentOutOfRangeException("Unsupported version " + version);
                    }

                    return ReadTrace(reader);
                }
            }
        }

        /// <summary>
        /// traceIdMap maps serialized component ids to rebuilt components, and nodeIdMap maps a
        /// component id and then a node id to a rebuilt node. Both maps span all components, so
        /// connections read afterwards can reach any of them. If two components share a serialized
        /// id, the later one replaces the earlier in both maps.
        /// </summary>
        private static Trace ReadTrace(BinaryReader reader)
        {
            // One source per call numbers nodes, edges, components and connections in the order
            // they are created, starting at 1, so serialized ids are not kept. Example: one
            // component with two nodes and one edge, then one connection, gives nodes 1 and 2,
            // edge 3, component 4 and connection 5.
            var idSource = new IdSource();
            var traceIdMap = new Dictionary<int, TraceComponent>();
            var nodeIdMap = new Dictionary<int, Dictionary<int, TraceNode>>();
            var objectId = reader.ReadInt64();
            var traceType = (TraceType) reader.ReadByte();
            // The smallest possible component, with no nodes or edges, is 25 bytes; this bounds
            // the count before the array is allocated.
            var components = new TraceComponent[ReadCount(reader, SIZE_BASE_ID + SIZE_BASE_COLOR + SIZE_BASE_GEOMETRY + SIZE_TYPE + SIZE_ARRAY_LENGTH * 2)];
            for (int i = 0; i < components.Length; i++)
            {
                components[i] = ReadComponent(reader, idSource, traceIdMap, nodeIdMap);
            }

            // A connection without points takes at least 37 bytes: id, color, reference id,
            // direction flag, four ids and the point count.
            var connections = new TraceComponentConnection[ReadCount(reader, SIZE_BASE_ID + SIZE_BASE_COLOR + SIZE_BASE_GEOMETRY + SIZE_EDGE_DIRECTED + SIZE_ARRAY_LENGTH * 5)];
            for (int i = 0; i < connections.Length; i++)
            {
                connections[i] = ReadConnection(reader, idSource, traceIdMap, nodeIdMap);
            }
            
            return new Trace(components, connections, traceType, objectId);
        }
        
        /// <summary>
        /// Nodes get their new ids first, then edges, and the component last, since it is
        /// constructed from the finished arrays.
        /// </summary>
        private static TraceComponent ReadComponent(BinaryReader reader, IdSource idSource, Dictionary<int, TraceComponent> traceIdMap, Dictionary<int, Dictionary<int, TraceNode>> nodeIdMap)
        {
            var id = reader.ReadInt32();
            var color = reader.ReadInt32();
            var objectId = reader.ReadInt64();
            var componentType = (SemanticType) reader.ReadByte();
            
            // This map is local to one component, so edges can only reference nodes of their own
            // component. After the loop it is stored in nodeIdMap under the serialized component
            // id for use by connections.
            var idMap = new Dictionary<int, TraceNode>();
            // A node is exactly 57 bytes, since it has no variable-length part.
            var nodes = new TraceNode[ReadCount(reader, SIZE_BASE_ID + SIZE_BASE_COLOR + SIZE_BASE_GEOMETRY + SIZE_TYPE + SIZE_LEVELS + SIZE_POINT)];
            for (int i = 0; i < nodes.Length; i++)
            {
                nodes[i] = ReadNode(reader, idSource, idMap);
            }
            
            // The smallest possible edge is 29 bytes, with no supporting points.
            var edges = new TraceEdge[ReadCount(reader, SIZE_BASE_ID + SIZE_BASE_COLOR + SIZE_BASE_GEOMETRY + SIZE_EDGE_DIRECTED + SIZE_ARRAY_LENGTH * 3)];
            for (int i = 0; i < edges.Length; i++)
            {
                edges[i] = ReadEdge(reader, idSource, idMap);
            }
            
            var component = new TraceComponent(idSource.NextId(), nodes, edges, componentType, color, objectId);
            // Registered under the serialized id, not the new one, because connections in the data
            // still carry the serialized ids.
            traceIdMap[id]= component;
            nodeIdMap[id] = idMap;
            
            return component;
        }
        
        private static TraceNode ReadNode(BinaryReader reader, IdSource idSource, Dictionary<int, TraceNode> nodeIdMap)
        {
            var id = reader.ReadInt32();
            var color = reader.ReadInt32();
            var objectId = reader.ReadInt64();
            var type = (NodeType) reader.ReadByte();
            var branchDepth = reader.ReadInt32();
            var branchLevel = reader.ReadInt32();
            // Four doubles in the written order X, Y, Z, Radius; C# evaluates arguments left to
            // right, so the reads line up with that order.
            var position = new TracePoint(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());
            // If a serialized node id repeats within one component, the later node replaces the
            // earlier in the map, and edges resolve to the later node.
            var node = new TraceNode(idSource.NextId(), position, type, color, objectId) { BranchDepth = branchDepth, BranchLevel = branchLevel}; 
            nodeIdMap[id] = node;
            return node;
        }
        
        private static TraceEdge ReadEdge(BinaryReader reader, IdSource idSource, Dictionary<int, TraceNode> nodeIdMap)
        {
            var id = reader.ReadInt32();
            var color = reader.ReadInt32();
            var objectId = reader.ReadInt64();
            var directed = reader.ReadBoolean();
            
            // Both ids are resolved at once against this component's nodes, which are all read
            // before any edge, so an id not among them throws InvalidDataException.
            var startNode = Lookup(nodeIdMap, reader.ReadInt32());
            var endNode = Lookup(nodeIdMap, reader.ReadInt32());
            
            // Each supporting point is exactly 32 bytes.
            var points = new TracePoint[ReadCount(reader, SIZE_POINT)];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = new TracePoint(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());
            } 
            
            return new TraceEdge(idSource.NextId(), startNode, endNode, directed, points, color, objectId);
        }
        
        private static TraceComponentConnection ReadConnection(BinaryReader reader, IdSource idSource, Dictionary<int, TraceComponent> componentIdMap, Dictionary<int, Dictionary<int, TraceNode>> nodeIdMap)
        {
            var id = reader.ReadInt32();
            var color = reader.ReadInt32();
            var objectId = reader.ReadInt64();
            var directed = reader.ReadBoolean();
            
            var startComponentId = reader.ReadInt32();
            var startNodeId = reader.ReadInt32();
            var endComponentId = reader.ReadInt32();
            var endNodeId = reader.ReadInt32();
            // Both the component lookup and the node lookup start from the serialized component
            // id, so an unknown component id throws before the node id is examined.
            var startComponent = Lookup(componentIdMap, startComponentId);
            var startNode = Lookup(Lookup(nodeIdMap, startComponentId), startNodeId);
            var endComponent = Lookup(componentIdMap, endComponentId);
            var endNode = Lookup(Lookup(nodeIdMap, endComponentId), endNodeId);
            
            var points = new TracePoint[ReadCount(reader, SIZE_POINT)];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = new TracePoint(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());
            } 
            
            return new TraceComponentConnection(idSource.NextId(), startComponent, startNode, endComponent, endNode, directed, points, color, objectId);
        }

        /// <summary>
        /// Checks a length prefix against the bytes left in the stream. A negative count, or one
        /// whose minimum total size exceeds the remainder, throws InvalidDataException before any
        /// array is allocated. The product is computed in long, so a huge count cannot overflow int
        /// and pass the check. Example: 1,000 nodes at 57 bytes need 57,000 bytes, so with 500
        /// bytes left the count is rejected. Passing the check does not mean the elements are
        /// complete.
        /// </summary>
        private static int ReadCount(BinaryReader reader, int minElementSize)
        {
            var count = reader.ReadInt32();
            var remaining = reader.BaseStream.Length - reader.BaseStream.Position;
            if (count < 0 || (long) count * minElementSize > remaining)
            {
                throw new InvalidDataException("Invalid element count " + count);
            }
            return count;
        }

        /// <summary>
        /// A missing key surfaces as InvalidDataException naming the id, the same exception type
        /// ReadCount throws.
        /// </summary>
        private static TValue Lookup<TValue>(Dictionary<int, TValue> map, int key)
        {
            if (!map.TryGetValue(key, out var value))
            {
                throw new InvalidDataException("Unknown id " + key);
            }
            return value;
        }
        
        /// <summary>
        /// Each ReadTrace call creates its own instance, so numbering restarts at 1 for every
        /// decoded trace and rises by one per NextId call.
        /// </summary>
        private class IdSource
        {
            private int nextId = 1;

            public int NextId()
            {
                return nextId++;
            }
        }
    }
}
