/*
 * Turns extracted spine paths into trace components attached to nearby dendrites. A subclass's
 * ExtractSpinesCore fills a bounded queue on the calling thread, while a background task in
 * ExtractSpines takes each spine, drops it in 3D preview when its head lies outside the preview
 * box, and calls AssignSpine. AssignSpine adds a node at the head and connects it to the first
 * acceptable trace point near the base. GetClosestPointOnEdge and ProjectOnLine let that
 * connection land partway along a segment. Both threads work on the same edit session.
 */
using calnera.ImageAbstraction;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
// using calnera.analysis.imageProcessing.structuring; // a namespace this code base lacks; nothing of it is used
using calnera.analysis.imageProcessing.strategies;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.operations.dl;
using calnera.analysis.preview;
using calnera.ipl;
using calnera.objectstore;
using calnera.objectstore.commands.trace;
using calnera.objectstore.edit;
using calnera.objectstore.edit.trace;
using calnera.objectstore.geometry;
// using calnera.objectstore.geometry.shapes; // a namespace this code base lacks; nothing of it is used
// using calnera.objectstore.operations; // a namespace this code base lacks; nothing of it is used
// using calnera.objectstore.properties; // a namespace this code base lacks; nothing of it is used
using calnera.analysis.utils;

using static calnera.analysis.preview.PreviewLayerDescription;
using static calnera.objectstore.SemanticType;
// using static calnera.objectstore.operations.MemoryUtils; // a class this code base lacks; nothing of it is used
// using static calnera.analysis.imageProcessing.utils.BlockingUtils; // a class this code base lacks; nothing of it is used
using PixelSize = calnera.ImageAbstraction.PixelSize;

namespace calnera.analysis.tracing.spineTracer {
    public class SpineExtractionBlock {
        public Block Block;
        public ImageRegion RegionWithBorder;
        public GeometryBounds BoundsWithBorder;
        public Image IntensityImage;
        public Image ProbabilityImage;
        public IProgressMonitor Monitor;
    }

    /// <summary>
    /// The base class reads only MaxSpineLength; the whole object is handed to the processors that
    /// the subclasses build.
    /// </summary>
    public class SpineExtractionSettings {
        public double HeadThreshold { get; set; }
        /// <summary>
        /// A physical length: AssignSpine divides it by the X pixel size, so 2 with an X pixel size
        /// of 0.5 gives 4 voxels.
        /// </summary>
        public double MaxSpineLength { get; set; }
        public double MaxOverlap { get; set; }
        public string ModelFilePath { get; set; }
        public ModelMetaData ONNXModelMetadata { get; set; }
        public int ClassIndex { get; set; }
        public UnitRangeSetting SpineHeadFilter { get; set; }
    }

    internal abstract class SpineExtractorBase : ISpineExtractor {
        /// <summary>
        /// Measured in X-sized voxels: TooClose treats points closer than MinDistance times
        /// pixelSize.X as coincident.
        /// </summary>
        public const int MinDistance = 2;
        
        /// <summary>
        /// Implementations add found spines to extractedSpines; ExtractSpines completes the queue
        /// after this returns or throws.
        /// </summary>
        protected abstract OperationResult ExtractSpinesCore(TraceEditSession session, SpineTracerInput input, int t, BlockingCollection<ExtractedSpine> extractedSpines,
            PreviewLayerDescription[] previewLayers, IProgressMonitor monitor);

        public SpineExtractionSettings Settings { get; set; }

        public OperationResult ExtractSpines(TraceEditSession session, SpineTracerInput input, int t,
            PreviewLayerDescription[] previewLayers, IProgressMonitor monitor) {
            var nullMonitor = new NullProgressMonitor(monitor);

            // The extraction queue is bounded to 1000 items, so a producer blocks once the consumer
            // falls that far behind; the publish queue is unbounded.
            var extractedSpines = new BlockingCollection<ExtractedSpine>(1000);
            var objectsToPublish = new BlockingCollection<StorageObject>();
            var assigningTask = Task.Factory.StartNew(() => {
                // IsCompleted turns true only after CompleteAdding and once the queue is empty;
                // TryTake without a timeout returns false at once on an empty queue, so the loop
                // keeps polling until then or until cancellation.
                while (!extractedSpines.IsCompleted && !monitor.IsCanceled) {
                    if (extractedSpines.TryTake(out var spine)) {
                        // A spine dropped here never touches the session; the head is the last
                        // path point.
                        if (input.CalculatePreview && input.Is3DPreview && CheckIfSpineHeadIsOutsidePreviewBox(input, spine))
                            continue;

                        // Only spines that were attached and carry a storage object are queued for
                        // publishing.
                        if (AssignSpine(session, spine) && spine.SpineObject != null)
                            objectsToPublish.Add(spine.SpineObject);
                    }
                }
                objectsToPublish.CompleteAdding();
            });

            OperationResult result;

            try {
                result = ExtractSpinesCore(session, input, t, extractedSpines, previewLayers, monitor);
            } finally {
                // This runs even when the core throws; otherwise IsCompleted never turns true, and
                // the consumer loop would end only on cancellation.
                extractedSpines.CompleteAdding();
            }

            // Every queued spine is assigned before the monitor is marked done and the result is
            // returned.
            assigningTask.Wait();

            monitor.Done();

            return result + monitor.Result();
        }

        /// <summary>
        /// Returns true at the first candidate that passes the filters and CanConnect; when none
        /// does, the new component is removed and false is returned.
        /// </summary>
        protected bool AssignSpine(TraceEditSession session, ExtractedSpine spine) {
            // Example: a base radius of 1.5 plus 4 voxels of length gives a search sphere of
            // radius 5.5 around the first path point.
            var maxSpineLengthVoxel = Settings.MaxSpineLength / session.PixelSize.X;

            // add spine component to edit session
            TraceComponentReference spineComp = session.GetTraceEditSupport(0).AddComponent(TracingComponent, 0, null);

            // add start point
            var startNode = spine.Path.Last();
            var spineStart = TraceEditSupport.AddNode(spineComp, startNode, 0, 0, null);

            var spinePoint = spine.Path.First();
            // Candidates are tried in the order the location provider returns them.
            foreach (var candidate in session.LocationProvider.FindPointsInStackSpace(spinePoint.X, spinePoint.Y, spinePoint.Z, (float)(spinePoint.Radius + maxSpineLengthVoxel), false, spine.NeuronEditSupport)) {
                // Avoid connection to spine head
                if (candidate.ComponentType == TracingComponent)
                    continue;

                if (candidate.IsEdge) {
                    // Connections that end in a tracing component are skipped as well, so a spine
                    // is not attached onto another spine's connection.
                    if (candidate.Edge is TraceComponentConnection && (candidate.Edge as TraceComponentConnection).EndComponent.Type == TracingComponent)
                        continue;
                }

                // Check whether we can connect, and if yes, add connection
                if (TraceEditSupport.CanConnect(candidate, spineStart) == 0) {
                    TracePointReference secondSuitablePoint, connectPoint;
                    TracePoint projection;
                    // When the base projects strictly inside a segment next to the candidate, the
                    // connection goes onto that segment at the projection rather than at the
                    // candidate.
                    if (GetClosestPointOnEdge(candidate, spinePoint, out secondSuitablePoint, out connectPoint, out projection)) {
                        TraceEditSupport.RefineSupportingPoints(ref secondSuitablePoint, ref connectPoint, new TracePoint[] { projection });
                        var connectionEdge = TraceEdgeReference.FromPoints(secondSuitablePoint, connectPoint);
                        // The connection uses the supporting point at the index after the refined
                        // edge's start index.
                        AddConnection(new TracePointReference(connectionEdge.EditSupport, connectionEdge.Edge, connectionEdge.StartIndex + 1), spineStart, spine);
                    } else {
                        AddConnection(candidate, spineStart, spine);
                    }

                    return true;
                }
            }

            // The session keeps no unattached spine node.
            TraceEditSupport.RemoveComponent(spineComp);

            return false;
        }

        /// <summary>
        /// Looks for a neighbour of point such that spinePoint projects inside the segment between
        /// them. startPoint is always point; on false, endPoint is null and projection is point's
        /// own position.
        /// </summary>
        protected bool GetClosestPointOnEdge(TracePointReference point, TracePoint spinePoint, out TracePointReference startPoint, out TracePointReference endPoint, out TracePoint projection) {
            startPoint = point;
            endPoint = null;
            projection = point.PositionInStackSpace;

            var editSupport = point.EditSupport;
            var pixelSize = point.EditSupport.Session.PixelSize;

            // First check on edge segment
            if (point.IsEdge) {
                // Check before
                double dist = 0;
                // For an edge point, the previous neighbour is the start node at index 0 and the
                // next is the end node at the last index; the previous segment is tried first, and
                // the first accepted segment wins.
                if (point.Index == 0) {
                    // check at the node
                    if (ProjectOnLine( pixelSize, point.Edge.StartNode.Position, point.PositionInStackSpace, spinePoint, out dist, out projection)) {
                        endPoint = new TracePointReference(editSupport, point.Edge.StartNode);
                        return true;
                    }
                } else {
                    if (ProjectOnLine(pixelSize, point.Edge.SupportingPoints[point.Index - 1], point.PositionInStackSpace, spinePoint, out dist, out projection)) {
                        endPoint = new TracePointReference(editSupport, point.Edge, point.Index - 1);
                        return true;
                    }
                }

                // Check after
                if (point.Index == point.Edge.SupportingPoints.Length - 1) {
                    // check at the node
                    if (ProjectOnLine(pixelSize, point.Edge.EndNode.Position, point.PositionInStackSpace, spinePoint, out dist, out projection)) {
                        endPoint = new TracePointReference(editSupport, point.Edge.EndNode);
                        return true;
                    }
                } else {
                    if (ProjectOnLine(pixelSize, point.Edge.SupportingPoints[point.Index + 1], point.PositionInStackSpace, spinePoint, out dist, out projection)) {
                        endPoint = new TracePointReference(editSupport, point.Edge, point.Index + 1);
                        return true;
                    }
                }
            } else {
                // For a node, every incoming and outgoing edge is checked, and the neighbour with
                // the smallest distance is kept; on a tie the first one found stays.
                var minDist = double.PositiveInfinity;
                // Incoming
                foreach (var edge in point.EditSupport.Trace.GetIncomingEdges(point.Node)) {
                    if (edge.SupportingPoints.Length == 0) {
                        // Check node of incoming edge
                        double dist;
                        TracePoint proj;
                        if (ProjectOnLine(pixelSize, edge.StartNode.Position, point.PositionInStackSpace, spinePoint, out dist, out proj) && dist < minDist) {
                            endPoint = new TracePointReference(editSupport, edge.StartNode);
                            projection = proj;
                            minDist = dist;
                        }
                    } else {
                        // Check last support point of incoming edge
                        double dist;
                        TracePoint proj;
                        // The neighbour is the supporting point adjacent to the node: the last one
                        // on incoming edges and the first one on outgoing edges.
                        if (ProjectOnLine(pixelSize, edge.SupportingPoints[edge.SupportingPoints.Length - 1], point.PositionInStackSpace, spinePoint, out dist, out proj) && dist < minDist) {
                            endPoint = new TracePointReference(editSupport, edge, edge.SupportingPoints.Length - 1);
                            projection = proj;
                            minDist = dist;
                        }
                    }
                }

                // Outgoing
                foreach (var edge in point.EditSupport.Trace.GetOutgoingEdges(point.Node)) {
                    if (edge.SupportingPoints.Length == 0) {
                        // Check node of outgoing edge
                        double dist;
                        TracePoint proj;
                        if (ProjectOnLine(pixelSize, edge.EndNode.Position, point.PositionInStackSpace, spinePoint, out dist, out proj) && dist < minDist) {
                            endPoint = new TracePointReference(editSupport, edge.EndNode);
                            projection = proj;
                            minDist = dist;
                        }
                    } else {
                        // Check first support point of outgoing edge
                        double dist;
                        TracePoint proj;
                        if (ProjectOnLine(pixelSize, edge.SupportingPoints[0], point.PositionInStackSpace, spinePoint, out dist, out proj) && dist < minDist) {
                            endPoint = new TracePointReference(editSupport, edge, 0);
                            projection = proj;
                            minDist = dist;
                        }
                    }
                }

                if (endPoint != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Accepts the projection only if its line coordinate lies strictly between 0 and 1 and the
        /// foot is not too close to either end. Example: on a 10-voxel segment with equal pixel
        /// sizes, a foot 5 voxels from each end passes, and one 1 voxel from an end fails.
        /// </summary>
        protected bool ProjectOnLine(PixelSize pixelSize, TracePoint p1, TracePoint p2, TracePoint target, out double distance, out TracePoint projection) {
            double coordinate = 0;
            distance = (double)0;
            projection = default;
            TraceNumerics.DistanceToLine(pixelSize, p1, p2, target, out distance, out coordinate, out projection);

            if (coordinate <= 0 || coordinate >= 1)
                return false;

            // Check whether line is too short
            if (TooClose(pixelSize, p1, projection) || TooClose(pixelSize, p2, projection))
                return false;

            return true;
        }

        /// <summary>
        /// Compares the squared physical distance, with each axis scaled by its own pixel size,
        /// against (MinDistance·pixelSize.X)². Example: pixel sizes 0.2, 0.2 and 0.5 with a 1-voxel
        /// step in Z give 0.25 against 0.16, so the points are not too close.
        /// </summary>
        protected bool TooClose(PixelSize pixelSize, TracePoint p1, TracePoint p2) {
            var dx = pixelSize.X * (p1.X - p2.X);
            var dy = pixelSize.Y * (p1.Y - p2.Y);
            var dz = pixelSize.Z * (p1.Z - p2.Z);
            var dist = dx*dx + dy*dy + dz*dz;
            return (dist < MinDistance * MinDistance * pixelSize.X * pixelSize.X);
        }

        /// <summary>
        /// The supporting points are the path without its last point, which is the spine node.
        /// Example: a 5-point path passes Path[0..3]; if the attach point is within MinDistance of
        /// Path[0], that point is dropped too, leaving Path[1..3].
        /// </summary>
        protected void AddConnection(TracePointReference supportingPoint, TracePointReference spinePoint, ExtractedSpine spine) {
            if (spine.Path.Length == 1) {
                TraceEditSupport.AddConnection(supportingPoint, spinePoint, false, null, 0, null);
            } else if (TooClose(supportingPoint.EditSupport.Session.PixelSize, supportingPoint.PositionInStackSpace, spine.Path[0])) {
                TraceEditSupport.AddConnection(supportingPoint, spinePoint, false,
                    spine.Path.Skip(1).Take(Math.Max(0, spine.Path.Length - 2)).ToArray(), 0, null);
            } else {
                TraceEditSupport.AddConnection(supportingPoint, spinePoint, false,
                    spine.Path.Take(Math.Max(0, spine.Path.Length - 1)).ToArray(), 0, null);
            }
        }

        /// <summary>
        /// A missing input, box or path, or an empty path, returns false, so such spines are kept;
        /// the box bounds count as inside.
        /// </summary>
        private bool CheckIfSpineHeadIsOutsidePreviewBox(SpineTracerInput input, ExtractedSpine spine){
            if(input == null || input.PreviewObjectROI == null|| spine?.Path == null || spine.Path.Length == 0){
                return false;
            }
            var head = spine.Path.Last();
            if(head.X < input.PreviewObjectROI.X1 || head.X > input.PreviewObjectROI.X2 || head.Y < input.PreviewObjectROI.Y1 || head.Y > input.PreviewObjectROI.Y2 || head.Z < input.PreviewObjectROI.Z1 || head.Z > input.PreviewObjectROI.Z2){
                return true; 
            }
            return false;
        }
    }
}
