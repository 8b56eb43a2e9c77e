/*
 * Converts between a stored track layout (sections of spots linked by section-to-section
 * connections) and a node graph in physical units, and back again. Load resolves a track and its
 * layout and hands them to Transform, which scales spot positions by the image pixel size and
 * links nodes in time order. UpdateCenterInformation rewrites spot positions from the center
 * feature picked by GetCenterFeature. Convert divides by the pixel size again, turning a node
 * graph into one track per connected group of nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace calnera.objectstore.featureprovider.graph
{
    public class TrackGraphLoader
    {

        /// <summary>
        /// Returns null for a null context, a zero trackId, an object that is not a TrackObject, or
        /// a track with no layout available.
        /// </summary>
        public static TrackGraph? Load(calnera.objectstore.features.IFeatureContext context, long trackId)
        {
            if (context == null || trackId == 0) { return null; }

            var track = context.GetObject(trackId) as calnera.objectstore.TrackObject;
            if (track == null) { return null; }

            // A layout already on the track is reused; only when it is missing is it fetched
            // through the context commands.
            var layout = track.Layout ?? context.GetCommands().GetTrackLayout(trackId);
            if (layout == null) { return null; }

            // Both links are set so that later code can reach the track from the layout and the
            // layout from the track.
            track.Layout = layout;
            layout.Track = track;

            var image = context.GetDocumentScope(track);
            return Transform(track, image);
        }

        /// <summary>
        /// Within a section, consecutive spots are linked only when time strictly increases. Across
        /// sections, the last node of the From section is linked to the first node of the To
        /// section under the same rule. Pairs that break the rule are logged and left unlinked, and
        /// the graph is still returned.
        /// </summary>
        public static calnera.objectstore.featureprovider.graph.TrackGraph? Transform(calnera.objectstore.TrackObject? track, calnera.ImageAbstraction.IImage5D? image)
        {
            if (track?.Layout == null) { return null; }

            Dictionary<long, Node<TrackNodeData>> nodes = new Dictionary<long, Node<TrackNodeData>>();
            // Spots with Id 0 get ids counting down from here. The first gets 0, the next -1, then
            // -2, so they stay apart from stored ids.
            long nextInvalidId = 0;
            Dictionary<TrackSection, Node<TrackNodeData>[]> nodesBySection = new Dictionary<TrackSection, Node<TrackNodeData>[]>();

            foreach (var section in track.Layout.Sections)
            {

                // Nodes are keyed by id, so a later spot with a repeated id replaces the earlier
                // one in nodes. nodesBySection still holds both.
                Node<TrackNodeData>[] sectionNodes = section.Spots
                    .Select(spot => Transform(spot, image, ref nextInvalidId))
                    .Select(node => { nodes[node.Id] = node; return node; })
                    .ToArray();

                nodesBySection[section] = sectionNodes;

                if (sectionNodes.Length >= 2)
                {
                    Node<TrackNodeData> previous = sectionNodes.First();

                    foreach (var current in sectionNodes.Skip(1))
                    {
                        // When a pair is skipped, previous still moves on, so the next spot is
                        // compared with the rejected one, not with the last linked one.
                        if (current.Data.T <= previous.Data.T)
                        {
                            calnera.objectstore.features.FeatureRegistry.Instance.LoggerFactory.CreateLogger<TrackGraphLoader>().LogWarning("The track {id} contains invalid sections.", track.Id);
                        }
                        else
                        {
                            previous.Connect(current);
                        }
                        previous = current;
                    }
                }
            }

            if (track.Layout.Connections != null)
            {
                foreach (var connection in track.Layout.Connections)
                {
                    // A section with no spots yields null here, and that connection is ignored.
                    var from = nodesBySection[connection.From].LastOrDefault();
                    if (from != null)
                    {
                        var to = nodesBySection[connection.To].FirstOrDefault();
                        if (to != null)
                        {
                            if (to.Data.T <= from.Data.T)
                            {
                                calnera.objectstore.features.FeatureRegistry.Instance.LoggerFactory.CreateLogger<TrackGraphLoader>().LogWarning("The track {id} contains invalid connections.", track.Id);
                            }
                            else
                            {
                                from.Connect(to);
                            }
                        }
                    }
                }
            }

            // Only the node dictionary is returned. Section membership lives only in
            // nodesBySection and is dropped.
            return new TrackGraph() { Nodes = nodes };
        }

        /// <summary>
        /// Without an image, coordinates stay in pixels and T is the frame index. With one, X, Y
        /// and Z are multiplied by the pixel size and T is the frame's time in seconds. For
        /// example, spot X 10 with pixel size X 0.5 gives 5.
        /// </summary>
        private static Node<TrackNodeData> Transform(TrackSpot spot, calnera.ImageAbstraction.IImage5D? image, ref long nextInvalidId)
        {
            if (image == null)
            {
                return new Node<TrackNodeData>()
                {
                    Id = spot.Id != 0 ? spot.Id : nextInvalidId--,
                    Data = new TrackNodeData()
                    {
                        X = spot.X,
                        Y = spot.Y,
                        Z = spot.Z,
                        Frame = spot.T,
                        T = spot.T
                    }
                };
            }
            else
            {
                return new Node<TrackNodeData>()
                {
                    Id = spot.Id != 0 ? spot.Id : nextInvalidId--,
                    Data = new TrackNodeData()
                    {
                        X = spot.X * image.PixelSize.X,
                        Y = spot.Y * image.PixelSize.Y,
                        Z = spot.Z * image.PixelSize.Z,
                        Frame = spot.T,
                        T = image.GetTime(spot.T).TotalSeconds
                    }
                };
            }
        }

        /// <summary>
        /// CenterOfIntensity uses the channel's center-of-mass feature only when centerChannel lies
        /// in [0, SizeC). Otherwise, or with no image, it falls back to the geometric centroid. Any
        /// other center type gives null.
        /// </summary>
        public static calnera.objectstore.features.IFeatureDescriptor<calnera.objectstore.features.IFeature>? GetCenterFeature(calnera.ImageAbstraction.IImage5D? image, TrackCenterType centerType, int centerChannel)
        {
            switch (centerType)
            {
            case TrackCenterType.CenterOfBoundingBox:
                return features.FeatureRegistry.Instance.GetFeatureDescriptor("calnera.analysis.features.location");
            case TrackCenterType.CenterOfGeometry:
                return features.FeatureRegistry.Instance.GetFeatureDescriptor("calnera.analysis.features.geometric-centroid");
            case TrackCenterType.CenterOfIntensity:
                if (image != null && centerChannel >= 0 && centerChannel < image.Bounds.SizeC)
                {
                    string id = calnera.objectstore.features.KnownFeatures.GetChannelFeatureId("calnera.analysis.features.center-of-mass", centerChannel);
                    return features.FeatureRegistry.Instance.GetFeatureDescriptor(id);

                }
                else
                {
                    return features.FeatureRegistry.Instance.GetFeatureDescriptor("calnera.analysis.features.geometric-centroid");
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces each spot with one whose X, Y, Z come from values 3, 4 and 5 of the center
        /// feature and whose T is the frame feature's value minus one. A frame value of 1 gives T
        /// 0. Spots for which either feature yields null keep their old data. monitor.Done is
        /// called on every exit path.
        /// </summary>
        public static void UpdateCenterInformation(
            calnera.ImageAbstraction.IDocument? document,
            calnera.ImageAbstraction.IImage5D image,
            bool useAnalysis,
            TrackLayout layout,
            calnera.ImageAbstraction.IProgressMonitor monitor)
        {

            if (document == null || layout?.Sections == null || layout.Sections.Count == 0)
            {
                monitor.Done();
                return;
            }

            var centerFeature = GetCenterFeature(image, layout.CenterType, layout.CenterChannel);

            if (centerFeature == null)
            {
                monitor.Done();
                return;
            }

            var frameFeature = features.FeatureRegistry.Instance.GetFeatureDescriptor("calnera.analysis.features.frame");


            // The total is the spot count over all sections. Skipped spots are not reported as
            // worked, so progress may end below the total.
            monitor.BeginTask("Updating center positions.", layout.Sections.Sum(section => section.Spots.Length));

            // Inside this block, features names the feature context, not the namespace used for
            // FeatureRegistry above.
            using (var features = calnera.objectstore.features.FeatureContextFactory.ForDocument(document, useAnalysis, centerFeature, frameFeature))
            {
                foreach (var section in layout.Sections)
                {
                    for (int i = 0; i < section.Spots.Length; i++)
                    {
                        var location = centerFeature.CreateInstance(features, section.Spots[i].Id, monitor.Token);
                        if (location != null)
                        {
                            var frame = frameFeature.CreateInstance(features, section.Spots[i].Id, monitor.Token);
                            if (frame != null)
                            {
                                section.Spots[i] = new TrackSpot()
                                {
                                    Id = section.Spots[i].Id,
                                    X = location.GetDoubleValue(3),
                                    Y = location.GetDoubleValue(4),
                                    Z = location.GetDoubleValue(5),
                                    T = (int)frame.GetInt64Value(0).Value - 1
                                };
                                monitor.Worked();
                            }
                        }
                    }
                }
            }
            monitor.Done();
        }

        /// <summary>
        /// Splits the nodes into connected components, reached by following edges to children and parents, and
        /// yields one track per component. Cancellation stops the output at any stage.
        /// </summary>
        public static IEnumerable<TrackObject> Convert<NodeData>(
            TrackCenterType centerType,
            int centerChannel,
            calnera.ImageAbstraction.PixelSize pixelSize,
            IEnumerable<Node<NodeData>> nodes,
            CancellationToken token)
            where NodeData : TrackNodeData
        {
            // Shared across all components so that a node already placed in a track is never put
            // in another.
            HashSet<Node<NodeData>> visitedNodes = new HashSet<Node<NodeData>>();

            foreach (Node<NodeData> node in nodes)
            {
                if (token.IsCancellationRequested) { break; }
                if (visitedNodes.Contains(node)) { continue; }

                TrackLayout layout = new TrackLayout();
                var connections = layout.Connections;
                Dictionary<Node<NodeData>, TrackSection> sections = new Dictionary<Node<NodeData>, TrackSection>();
                Queue<Node<NodeData>> nodesToVisit = new Queue<Node<NodeData>>();
                // Breadth-first walk over Connections. A node may be queued more than once, so the
                // visited check on dequeue keeps each node handled once.
                nodesToVisit.Enqueue(node);

                while (nodesToVisit.Count > 0)
                {
                    Node<NodeData> current = nodesToVisit.Dequeue();
                    if (!visitedNodes.Contains(current))
                    {
                        visitedNodes.Add(current);

                        foreach (Node<NodeData> child in current.Connections)
                        {
                            if (!visitedNodes.Contains(child))
                            {
                                nodesToVisit.Enqueue(child);
                            }
                        }

                        // A node starts a section when it has no parent, several parents, or a
                        // single parent with more than one child. For example, if A has children B
                        // and C, both B and C open sections.
                        if (current.ParentCount != 1 || current.Parents.First().ChildCount > 1)
                        {
                            sections[current] = layout.AddSection();
                        }
                    }
                }

                // A cancelled component is dropped whole rather than yielded half built.
                if (token.IsCancellationRequested) { break; }

                foreach (KeyValuePair<Node<NodeData>, TrackSection> section in sections)
                {
                    List<TrackSpot> spots = new List<TrackSpot>();

                    // Each section begins at its start node and follows first children until it
                    // reaches a node that opens another section. After a branch every child opens
                    // a section, so the walk stops right there.
                    Node<NodeData> current = section.Key;
                    spots.Add(new TrackSpot()
                    {
                        Id = current.Id,
                        X = current.Data.X / pixelSize.X,
                        Y = current.Data.Y / pixelSize.Y,
                        Z = current.Data.Z / pixelSize.Z,
                        T = current.Data.Frame
                    });

                    while (current.HasChildren)
                    {
                        Node<NodeData> child = current.Children.First();
                        if (sections.ContainsKey(child))
                        {
                            break;
                        }
                        current = child;
                        spots.Add(new TrackSpot()
                        {
                            Id = current.Id,
                            X = current.Data.X / pixelSize.X,
                            Y = current.Data.Y / pixelSize.Y,
                            Z = current.Data.Z / pixelSize.Z,
                            T = current.Data.Frame
                        });
                    }

                    // The section's last node links to every child that starts a section. Each
                    // child either has more than one parent, or its parent has more than one
                    // child, so each needs its own section.
                    if (current.HasChildren)
                    {
                        foreach (var child in current.Children)
                        {
                            if (sections.TryGetValue(child, out TrackSection? toSection))
                            {
                                connections.Add(new TrackConnection()
                                {
                                    From = section.Value,
                                    To = toSection
                                });
                            }
                        }
                    }

                    // ordered: false leaves the spots in the order collected by the walk, which is
                    // parent-to-child order.
                    section.Value.SetSpots(spots.ToArray(), ordered: false);
                }

                if (token.IsCancellationRequested) { break; }

                layout.CenterType = centerType;
                layout.CenterChannel = centerChannel;

                var bounds = layout.GetBounds();

                // Only spots with positive ids become child segment objects. Spots whose ids were
                // generated as zero or negative in Transform are left out.
                yield return new TrackObject()
                {
                    Name = "Track",
                    Bounds = bounds,

                    Children = sections.Values.SelectMany(section => section.Spots).Where(spot => spot.Id > 0).Select(spot => { var so = new SegmentObject(); so.Id = spot.Id; return so; }).ToList<StorageObject>(),
                    Layout = layout,
                    Geometries = new List<calnera.objectstore.geometry.Geometry>() { new calnera.objectstore.geometry.BoundingBoxGeometry(bounds) }
                };
            }
        }
    }
}
