/*
 * Measures the volume, voxel count and surface area of the region covered by a neuron trace,
 * restricted to one semantic component type or to all types. CreateInstance walks the augmented
 * trace breadth-first from its roots and adds node and edge masks to a matching mask or a
 * non-matching mask. Edges that lead into a different component are assigned by
 * EdgeBelongsToEndComponent. At the end the non-matching mask is subtracted, and the remaining
 * voxels are turned into physical volume and area.
 */
using System;
using System.Collections.Generic;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.regionmask;
using calnera.objectstore.trace;

namespace calnera.objectstore.featureprovider
{
    [GenerateIndexAccessor]
    public partial record NeuronVolumeFeature : IFeature
    {
        /// <summary>
        /// The numbers in the attributes give each member's position in the feature's value order:
        /// volume, voxel count, area.
        /// </summary>
        [VolumeFeatureMember("Volume", 0)]
        public double Volume { get; init; }

        [UnitlessFeatureMember("VoxelCount", 1, ValueDataType.Int64)]
        public long VoxelCount { get; init; }

        [AreaFeatureMember("Surface Area", 2)]
        public double Area { get; init; }
    }

    public class NeuronVolumeFeatureDescriptor : FeatureDescriptor<NeuronVolumeFeature>
    {
        public const string ID = "calnera.analysis.features.neuron.volume";

        public NeuronVolumeFeatureDescriptor()
            : base(ID, "Neuron Volume (Total)")
        {
        }

        /// <summary>
        /// Spine gets "Experimental" and other types except Neurite get "Advanced"; Neurite keeps
        /// whatever Categories the base sets.
        /// </summary>
        public NeuronVolumeFeatureDescriptor(SemanticType type)
            : base(GetFeatureId(ID, type), GetFeatureName(type))
        {
            Type = type;
            if (type == SemanticType.Spine)
            {
                Categories = new string[] { "Experimental" };
            }
            else if (type != SemanticType.Neurite)
            {
                Categories = new string[] { "Advanced" };
            }
        }

        public override string Group => "Traces";

        public SemanticType Type { get; }

        //Register additional cell variants for the same type
        public static void RegisterVariants(FeatureRegistry featureRegistry)
        {
            // Unlike the structure feature, a Spine variant is registered here, and it uses the
            // separate "Spine Volume" name.
            featureRegistry.RegisterFeature(new NeuronVolumeFeatureDescriptor(SemanticType.Neurite));
            featureRegistry.RegisterFeature(new NeuronVolumeFeatureDescriptor(SemanticType.Dendrite));
            featureRegistry.RegisterFeature(new NeuronVolumeFeatureDescriptor(SemanticType.Axon));
            featureRegistry.RegisterFeature(new NeuronVolumeFeatureDescriptor(SemanticType.Soma));
            featureRegistry.RegisterFeature(new NeuronVolumeFeatureDescriptor(SemanticType.Spine));
        }

        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.LabelSystem;
        }

        public override bool IsObjectSupported(byte objectTypeID)
        {
            switch (objectTypeID)
            {
                case 50:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns null only when no trace loads; this method does not check the token.
        /// </summary>
        public override NeuronVolumeFeature CreateInstance(IFeatureContext context, long objectId, System.Threading.CancellationToken token)
        {
            var traceObject = TraceLayoutFeatureLoader.LoadTrace(context, objectId, TraceType.Neuron);
            if (traceObject == null)
            {
                return null;
            }

            var augmentedTrace = AugmentedTrace.AugmentTrace(traceObject.Trace);
            IImage5D documentScope = context.GetDocumentScope(traceObject.TraceObject);
            PixelSize pixelSize = documentScope == null ? PixelSize.Default : documentScope.PixelSize;
            // The builder rasterises nodes and edges using the physical pixel sizes, so the masks
            // are in the image's voxel grid.
            var traceRegionMaskBuilder = new TraceRegionMaskBuilder(new double[] { pixelSize.X, pixelSize.Y, pixelSize.Z }, 0, 0, 0, 1, 1, 1);
            var regionMask = new RegionMask3D();
            var nonMatchingRegionMask = new RegionMask3D();
            // Every root starts the walk; the visited set lets nodes reached along several paths
            // be processed once.
            var queue = new Queue<TraceNode>();
            foreach (var root in augmentedTrace.Roots)
            {
                queue.Enqueue(root);
            }
            var visitedNodes = new HashSet<TraceNode>();
            while (queue.Count > 0)
            {
                var currentNode = queue.Dequeue();
                if (visitedNodes.Contains(currentNode))
                {
                    continue;
                }
                visitedNodes.Add(currentNode);
                // Each node's own mask goes to exactly one of the two masks, according to whether
                // its component type matches.
                var matchesComponent = MatchesComponent(augmentedTrace.GetComponentType(currentNode));
                if (matchesComponent)
                {
                    regionMask = RegionMaskOperations3D.Union(regionMask, traceRegionMaskBuilder.GetRegionMask(currentNode));
                }
                else
                {
                    nonMatchingRegionMask = RegionMaskOperations3D.Union(nonMatchingRegionMask, traceRegionMaskBuilder.GetRegionMask(currentNode));
                }
                foreach (var edge in augmentedTrace.GetOutgoing(currentNode))
                {
                    var endNodeType = augmentedTrace.GetComponentType(edge.EndNode);
                    bool matches = MatchesComponent(endNodeType);
                    // From a non-matching node every successor is queued, so the walk passes
                    // through foreign components to reach matching ones further on.
                    if (!matchesComponent)
                    {
                        // An edge leaving a non-matching node joins the result only when it enters
                        // a matching component that owns its incoming edges. With Type Spine, for
                        // example, a dendrite-to-spine edge counts toward the spine.
                        if (matches && EdgeBelongsToEndComponent(endNodeType))
                        {
                            //Previous node doesn't match, so define this as "new" edge and the start node as "previous" edge.
                            regionMask = RegionMaskOperations3D.Union(regionMask, traceRegionMaskBuilder.GetRegionMask(edge, true, false));
                        }
                        else
                        {
                            //Insert full edge to be removed later
                            nonMatchingRegionMask = RegionMaskOperations3D.Union(nonMatchingRegionMask, traceRegionMaskBuilder.GetRegionMask(edge, true, false));
                        }
                        queue.Enqueue(edge.EndNode);
                    }
                    else if (matches)
                    {
                        //Insert full edge
                        regionMask = RegionMaskOperations3D.Union(regionMask, traceRegionMaskBuilder.GetRegionMask(edge, true, false));
                        // From a matching node only matching successors are queued. An edge to a
                        // non-matching node is added when that edge does not belong to the end
                        // component; otherwise, such as a dendrite-to-spine edge for the Dendrite
                        // variant, it is left out entirely.
                        queue.Enqueue(edge.EndNode);
                    }
                    else if (!EdgeBelongsToEndComponent(endNodeType))
                    {
                        //Insert full edge
                        regionMask = RegionMaskOperations3D.Union(regionMask, traceRegionMaskBuilder.GetRegionMask(edge, true, false));
                    }
                }
            }

            // Subtracting at the end removes any voxel of a matching node or edge that overlaps a
            // non-matching part, whatever order the walk found them in.
            regionMask = RegionMaskOperations3D.Difference(regionMask, nonMatchingRegionMask);

            var voxelCount = regionMask.GetVoxelCount();
            // Physical volume is voxels times the voxel size; for example, 1000 voxels at 0.5 ×
            // 0.5 × 1 give 250.
            var volume = voxelCount * pixelSize.X * pixelSize.Y * pixelSize.Z;
            var area = SurfaceAreaFeatureDescriptor.CalculateSurfaceArea(regionMask, pixelSize);
            return new NeuronVolumeFeature
            {
                VoxelCount = voxelCount,
                Volume = units.Volume.CubicMicroMeters(volume).Value,
                Area = units.Area.SquareMicroMeters(area).Value
            };
        }

        /// <summary>
        /// Undefined matches every component type, including spines.
        /// </summary>
        private bool MatchesComponent(SemanticType componentType)
        {
            if (Type == SemanticType.Undefined)
            {
                return true;
            }
            return componentType == Type;
        }

        /// <summary>
        /// Decides whether an edge crossing into another component counts toward the component it
        /// enters. This holds for every edge under Undefined, and otherwise only when the edge
        /// enters a Spine.
        /// </summary>
        private bool EdgeBelongsToEndComponent(SemanticType endComponentType)
        {
            if (Type == SemanticType.Undefined)
            {
                return true;
            }
            if (endComponentType == SemanticType.Spine)
            {
                return true;
            }
            return false;
        }

        private static string GetFeatureId(string baseId, SemanticType type)
        {
            return baseId + "[" + Enum.GetName(typeof(SemanticType), type) + "]";
        }

        /// <summary>
        /// Neurite and Spine have fixed labels; other types use the enum member name.
        /// </summary>
        private static string GetFeatureName(SemanticType type)
        {
            if (type == SemanticType.Neurite)
            {
                return "Neuron Volume (Neurite)";
            }
            if (type == SemanticType.Spine)
            {
                return "Spine Volume";
            }
            return $"Neuron Volume ({Enum.GetName(typeof(SemanticType), type)})";
        }
    }
}
