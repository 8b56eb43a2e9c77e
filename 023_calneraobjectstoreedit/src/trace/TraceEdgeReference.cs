/*
 * Describes a stretch of one trace edge or connection as a pair of indices into its supporting
 * points, where -1 stands for the start node and SupportingPoints.Length for the end node.
 * FromPoints turns two point references into such a range, storing the lower index first and
 * recording in SwappedRequestedOrder whether the caller's order was reversed.
 * GetSupportingPointsBetween reads that range to return the inner points in the caller's order.
 */
using calnera.browser.util;
using calnera.objectstore.commands;
using calnera.objectstore.trace;
using System;
using System.Linq;

namespace calnera.objectstore.edit.trace
{
    public class TraceEdgeReference
    {
        public TraceEditSupport EditSupport { get; }
        public TraceEdge Edge { get; }
        public bool IsConnection { get { return Edge is TraceComponentConnection; } }
        public TraceComponentConnection Connection { get { return Edge as TraceComponentConnection; } }
        public int StartIndex { get; }
        public int EndIndex { get; }
        /// <summary>
        /// Maps an index back to a point reference: below zero gives the start node, an index
        /// inside the array gives a supporting point, and anything at or past the end gives the end
        /// node.
        /// </summary>
        public TracePointReference StartPoint
        {
            get
            {
                if (StartIndex < 0) return new TracePointReference(EditSupport, Edge.StartNode);
                if (StartIndex < Edge.SupportingPoints.Length) return new TracePointReference(EditSupport, Edge, StartIndex);
                else return new TracePointReference(EditSupport, Edge.EndNode);
            }
        }
        public TracePointReference EndPoint
        {
            get
            {
                if (EndIndex < 0) return new TracePointReference(EditSupport, Edge.StartNode);
                if (EndIndex < Edge.SupportingPoints.Length) return new TracePointReference(EditSupport, Edge, EndIndex);
                else return new TracePointReference(EditSupport, Edge.EndNode);
            }
        }
        public bool SwappedRequestedOrder { get; internal set; }

        /// <summary>
        /// Creates a TraceEdgeReference assumes start at StartNode
        /// </summary>
        public TraceEdgeReference(TraceEditSupport editSupport, TraceEdge edge, bool swappedRequestedOrder = false)
        {
            EditSupport = editSupport;
            Edge = edge;
            // The range covers the whole edge, from the start node (-1) to the end node (Length).
            StartIndex = -1;
            EndIndex = edge.SupportingPoints.Length;
            SwappedRequestedOrder = swappedRequestedOrder;
        }

        /// <summary>
        /// creates a TraceEdgeReference based on indices of the points in SupportingPoints.
        /// index -1 means StartNode, index SupportingPoints.Length means EndNode
        /// </summary>
        public TraceEdgeReference(TraceEditSupport editSupport, TraceEdge edge, int startIndex, int endIndex, bool swappedRequestedOrder = false)
        {
            EditSupport = editSupport;
            Edge = edge;
            StartIndex = startIndex;
            EndIndex = endIndex;
            SwappedRequestedOrder = swappedRequestedOrder;
        }

        public static TraceEdgeReference FromPoints(TracePointReference start, TracePointReference end)
        {
            if (start.EditSupport != end.EditSupport) return null;
            AugmentedTrace augTrace = start.EditSupport.Trace;

            TraceEdge edge = null;
            int startIndex = -1;
            int endIndex = int.MaxValue;
            bool switchedOrder = false;
            if (start.IsNode)
            {
                if (end.IsNode)
                {
                    //check if connection has end-start order
                    foreach (var conn in augTrace.GetIncoming(start.Node))
                    {
                        if (conn.StartNode == end.Node)
                        {
                            edge = conn;
                            startIndex = -1;
                            endIndex = conn.SupportingPoints.Length;
                            switchedOrder = true;
                        }
                    }

                    //check if connection is start-end order
                    foreach (var conn in augTrace.GetOutgoing(start.Node))
                    {
                        if (conn.EndNode == end.Node)
                        {
                            edge = conn;
                            startIndex = -1;
                            endIndex = conn.SupportingPoints.Length;
                            switchedOrder = false;
                        }
                    }
                }
                else
                {
                    // The range runs from the node's end of the edge to the point. For example,
                    // when the node is the end node and the point has index 2 on a 5-point edge,
                    // the range is 2..5 and swapped, because the caller moves backward along the
                    // edge.
                    if (end.Edge.StartNode == start.Node)
                    {
                        edge = end.Edge;
                        startIndex = -1;
                        endIndex = end.Index;
                    }
                    else if (end.Edge.EndNode == start.Node)
                    {
                        edge = end.Edge;
                        startIndex = end.Index;
                        endIndex = edge.SupportingPoints.Length;
                        switchedOrder = true;
                    }

                }
            }
            else
            {
                if (end.IsNode)
                {
                    // This mirrors the case above. The range is swapped when the node is the
                    // edge's start node, because the caller moves from the point back toward it.
                    if (start.Edge.StartNode == end.Node)
                    {
                        edge = start.Edge;
                        startIndex = -1;
                        endIndex = start.Index;
                        switchedOrder = true;
                    }
                    else if (start.Edge.EndNode == end.Node)
                    {
                        edge = start.Edge;
                        startIndex = start.Index;
                        endIndex = edge.SupportingPoints.Length;
                    }
                }
                else
                {
                    // Two points on different edges give no range. On the same edge the indices
                    // are sorted: start 3 and end 1 give 1..3, swapped. Equal indices fall into
                    // the else branch and give an empty, swapped range.
                    if (start.Edge == end.Edge)
                    {
                        edge = start.Edge;
                        if (start.Index < end.Index)
                        {
                            startIndex = start.Index;
                            endIndex = end.Index;
                        }
                        else
                        {
                            startIndex = end.Index;
                            endIndex = start.Index;
                            switchedOrder = true;
                        }
                    }
                }
            }

            if (edge == null) return null;

            return new TraceEdgeReference(start.EditSupport, edge, startIndex, endIndex, switchedOrder);
        }

        public static TracePoint[] GetSupportingPointsBetween(TracePointReference start, TracePointReference end, bool includeStartEnd = false)
        {
            // Null references, points not joined by one edge, and neighbouring positions without
            // includeStartEnd all give an empty array.
            if (start == null || end == null) return new TracePoint[0];

            TraceEdgeReference edgeRef = TraceEdgeReference.FromPoints(start, end);
            if (edgeRef != null)
            {
                // A point lies strictly between the ends only when the indices differ by two or
                // more. For example, -1..4 skips 0 and takes 4, returning every point of a 4-point
                // edge, while 1..3 returns only point 2.
                if (edgeRef.StartIndex + 2 <= edgeRef.EndIndex)
                {
                    var points = edgeRef.Edge.SupportingPoints.Skip(edgeRef.StartIndex + 1).Take(edgeRef.EndIndex - edgeRef.StartIndex - 1);
                    // The range is stored in ascending order, so reversing the points restores the
                    // direction from start to end that the caller asked for.
                    if (edgeRef.SwappedRequestedOrder)
                        points = points.Reverse();

                    if (includeStartEnd)
                        points = new TracePoint[] { start.PositionInStackSpace }.Concat(points).Concat(new TracePoint[] { end.PositionInStackSpace });

                    return points.ToArray();
                }
                else
                {
                    if (includeStartEnd)
                        return new TracePoint[] { start.PositionInStackSpace, end.PositionInStackSpace };
                }
            }
            return new TracePoint[0];
        }

        public override bool Equals(object obj)
        {
            TraceEdgeReference edge = obj as TraceEdgeReference;

            // SwappedRequestedOrder is not compared, so the same range reached from either
            // direction counts as equal. The hash likewise uses only the edit support, the edge
            // and the indices.
            return edge != null && EditSupport == edge.EditSupport && Edge == edge.Edge && StartIndex == edge.StartIndex && EndIndex == edge.EndIndex;
        }

        public override int GetHashCode()
        {
            return HashHelper.CombineHashes(EditSupport.ObjectId.GetHashCode(), Edge.Id.GetHashCode(), StartIndex.GetHashCode(), EndIndex.GetHashCode());
        }
    }
}
