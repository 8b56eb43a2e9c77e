/*
 * An immutable reference to one pickable point of a trace: either a node, or one supporting point
 * of an edge by index, together with the edit support that owns the trace. The world position is
 * computed once in the constructor from stack coordinates times the session pixel size, so later
 * changes to the node or edge are not reflected. IsValid checks whether the reference still
 * matches the current trace. As a record it compares by value over its fields, which lets the
 * octree remove a point using a freshly built equal reference.
 */
using calnera.ImageAbstraction;
using System;
using System.Linq;
using SharpDXV3 = SharpDX.Vector3;

namespace calnera.objectstore.edit.trace
{
    [System.Diagnostics.DebuggerDisplay("{this.IsNode?'N':'P'} at {this.PositionInStackSpace}")]
    public record TracePointReference
    {
        private readonly TraceEditSupport editSupport;
        private readonly TraceBase part;
        /// <summary>
        /// Index stays 0 for node references.
        /// </summary>
        private readonly int index;
        private readonly SharpDXV3 worldPosition;
        public TraceEditSupport EditSupport => editSupport;
        internal TraceBase Part => part;
        public int Index => index;

        public bool IsValid
        {
            get
            {
                if (Part == null)
                {
                    return false;
                }
                else if (Part is TraceNode node)
                {
                    // is the Node part of the trace
                    if (!this.EditSupport.Trace.Contains(node))
                    {
                        return false;
                    }
                }
                else if (Part is TraceEdge edge)
                {
                    // are start and end nodes part of the trace
                    if (!this.EditSupport.Trace.Contains(edge.StartNode))
                    {
                        return false;
                    }
                    if (!this.EditSupport.Trace.Contains(edge.EndNode))
                    {
                        return false;
                    }

                    // is the edge really from start to end
                    if (!this.EditSupport.Trace.GetOutgoing(edge.StartNode).Contains(edge))
                    {
                        return false;
                    }

                    // check index in boundaries
                    if (Index < 0 || Index >= Edge.SupportingPoints.Length)
                    {
                        return false;
                    }
                }
                else
                {
                    // Any part that is neither a node nor an edge counts as invalid.
                    return false;
                }
                return true;
            }
        }

        public bool IsNode => Part is TraceNode;
        public bool IsEdge => Part is TraceEdge;
        public bool IsConnection => Part is TraceComponentConnection;


        public TraceNode Node => this.Part as TraceNode;
        public TraceEdge Edge => this.Part as TraceEdge;
        public SharpDXV3 PositionInWorldSpace => worldPosition;
        public TracePoint PositionInStackSpace
        {
            get
            {
                if (IsNode)
                {
                    return Node.Position;
                }
                else if (Index < Edge.SupportingPoints.Length)
                {
                    return Edge.SupportingPoints[Index];
                }

                return default;
            }
        }

        public SemanticType ComponentType
        {
            get
            {
                if (IsNode)
                {
                    return this.EditSupport.Trace.GetComponentType(Node);
                }
                else
                {
                    // An edge takes the component type of its start node.
                    return this.EditSupport.Trace.GetComponentType(Edge.StartNode);
                }
            }
        }


        public TracePointReference(TraceEditSupport editSupport, TraceNode node)
        {
            this.editSupport = editSupport;
            this.part = node;
            var pixelSize = editSupport.Session.PixelSize;
            // Each axis is scaled separately. For example, a node at (10, 4, 2) with pixel size
            // (0.5, 0.5, 2) sits at (5, 2, 4).
            this.worldPosition = new SharpDXV3((float)(node.Position.X * pixelSize.X), (float)(node.Position.Y * pixelSize.Y), (float)(node.Position.Z * pixelSize.Z));
        }
        public TracePointReference(TraceEditSupport editSupport, TraceEdge edge, int index)
        {
            this.editSupport = editSupport;
            this.part = edge;
            this.index = index;
            var pixelSize = editSupport.Session.PixelSize;
            // index must lie within SupportingPoints, because the constructor reads that point
            // immediately.
            this.worldPosition = new SharpDXV3((float)(edge.SupportingPoints[index].X * pixelSize.X), (float)(edge.SupportingPoints[index].Y * pixelSize.Y), (float)(edge.SupportingPoints[index].Z * pixelSize.Z));
        }
    }
}
