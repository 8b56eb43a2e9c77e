using System;
using System.Collections.Generic;
using System.Linq;

using calnera.analysis;
using calnera.analysis.core;
using calnera.analysisoperations.distance.details;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.featureprovider.coloc;
using calnera.objectstore.math;
using calnera.objectstore.regionmask;

using Length = calnera.units.Length;
using static calnera.analysis.AnalysisCore;

namespace calnera.analysisoperations.coloc
{
    class CompartmentRunner : IDisposable
    {
        private Pipeline m_pipeline;
        private List<CompartmentNode> m_nodes = new List<CompartmentNode>();
        private ObjectStorage m_outputStorage;

        private Dictionary<IDocument, IObjectStoreCommands> m_dbCommands = new Dictionary<IDocument, IObjectStoreCommands>();
        private DistanceGeometryLoader m_distanceGeometryLoader;

        private ObjectStoreUpdater m_outputUpdater;
        private ObjectTagIdentifier m_outputTag;

        private List<long> m_managed = new List<long>();

        private CompartmentUndoInfo m_undoInfo = new CompartmentUndoInfo();

        public CompartmentRunner(Pipeline pipeline, CompartmentNode rootNode, ObjectStorage outputStorage)
        {
            m_pipeline = pipeline;
            // The flat list must keep parents before their children, because ProcessNode builds
            // each parent octree from the parent node's Items filled earlier in the same time
            // point.
            m_nodes = rootNode.ToFlatList();
            m_outputStorage = outputStorage;

            var outputCommands = GetDbCommands(m_outputStorage.Document);
            m_outputUpdater = new ObjectStoreUpdater(outputCommands);
            // The first tag of the output extent is the general output tag added to every
            // processed object.
            m_outputTag = outputStorage.Extent.ObjectTags.First();

            m_distanceGeometryLoader = new DistanceGeometryLoader("Geometry", m_outputStorage.Extent.PixelSize);
        }

        public CompartmentUndoInfo UndoInfo => m_undoInfo;

        public void Run(IProgressMonitor monitor, Extent extent)
        {
            // Tasks are counted per node and time point, so progress advances once per node inside
            // the time loop.
            var totalTasksCount = extent.CroppedBounds.SizeT * (long)m_nodes.Count;
            monitor.BeginTask(totalTasksCount);

            for (int timepoint = extent.CroppedBounds.T1;
                timepoint <= extent.CroppedBounds.T2;
                timepoint++)
            {
                // process all nodes of the hierarchy, collecting the managed objects of this time point
                m_managed.Clear();
                // Cancellation stops the remaining nodes of this time point, but the grouping and
                // AddManaged below still run on whatever was collected.
                foreach (var node in m_nodes)
                {
                    if (monitor.IsCanceled)
                        break;

                    // Items only hold the current time point; clearing them here keeps a parent
                    // octree from matching objects from an earlier time point.
                    node.Items.Clear();
                    ProcessNode(timepoint, node, monitor.Token);
                    monitor.Worked();
                }

                // add the collected children to their parent items, skipping existing children and ancestors
                var parentItems = m_nodes
                    .SelectMany((node) => node.Items)
                    .Where((item) => item.Children.Count > 0);

                // Parents are processed in reverse of collection order, which puts deeper parents
                // first, so their bounds are updated before an enclosing ancestor recomputes its
                // own.
                foreach (var item in parentItems.Reverse()) // need to reverse to pop the boxes into the right order
                {
                    var ancestorIds = m_outputUpdater.Commands.GetAncestorIds(item.ReferenceObject);
                    var existingChildIds = m_outputUpdater.Commands.GetChildrenIds(item.ReferenceObject);

                    // Ancestors are left out so an object never becomes its own descendant, and
                    // existing children are left out so nothing is inserted twice.
                    var childrenIdsToRemove = item.Children
                        .Except(existingChildIds)
                        .Except(ancestorIds)
                        .ToList();

                    if (childrenIdsToRemove.Count > 0)
                    {
                        m_outputUpdater.Commands.InsertGroupChildren(item.ReferenceObject, childrenIdsToRemove);
                        // Only the children actually inserted are recorded, so undo never removes
                        // a link that existed before the run.
                        m_undoInfo.AddChildren(item.ReferenceObject, childrenIdsToRemove);
                        m_outputUpdater.Commands.UpdateAncestorAndSelfBounds(item.ReferenceObject);
                    }
                }

                // inform storage about managed objects
                m_outputStorage.AddManaged(m_managed);
            }

            // One reset is raised after all time points, not one per update.
            Site.RaiseObjectsReset(m_outputStorage.Document, true);
        }

        private void ProcessNode(int timepoint, CompartmentNode compartmentNode, System.Threading.CancellationToken token)
        {
            var parentNode = compartmentNode.Parent;
            bool hasChildNodes = compartmentNode.Children.Count > 0;
            // if our node has no parent and no children there is nothing to do
            if (parentNode == null && !hasChildNodes)
                return;

            var nodeCommands = GetDbCommands(compartmentNode);
            var selection = GetSelection(timepoint, compartmentNode);
            selection.SetParts(ObjectParts.Bounds | ObjectParts.Children | ObjectParts.Tags | ObjectParts.Geometry);

            // create parent octree with all parent items in our node
            var parentOctree = parentNode == null
                ? null
                : CompartmentOctreeCreator.CreateOctree(parentNode.Items, m_outputStorage.Extent.PixelSize);

            // we want to create a tag for the node's input name plus a given suffix
            var insideOutputTag = compartmentNode.Settings.OutputName + " inside";
            var intersectingOutputTag = compartmentNode.Settings.OutputName + " intersecting";
            var closeOutputTag = compartmentNode.Settings.OutputName + " close";
            // Mode tags only tell modes apart, so they are skipped when just one mode is enabled.
            bool provideModeTags = compartmentNode.Settings.ProvideModeTags && compartmentNode.Settings.Modes.Count() > 1;

            bool provideDistanceFeature = 
                parentNode != null &&
                compartmentNode.Settings.ProvideDistanceAsFeature &&
                compartmentNode.Settings.Modes.HasFlag(CompartmentMode.Close);

            bool provideOverlapFeature =
                parentNode != null &&
                compartmentNode.Settings.ProvideOverlapAsFeature &&
                compartmentNode.Settings.Modes.HasFlag(CompartmentMode.Intersecting);

            bool provideFeatures = provideDistanceFeature || provideOverlapFeature;

            // The search range is zero unless Close is enabled; with only Inside or Intersecting,
            // the octree only returns parents that touch the child.
            var maximumDistance = compartmentNode.Settings.Modes.HasFlag(CompartmentMode.Close) ? compartmentNode.Settings.MaximumDistance : 0;
            var hasDistance = maximumDistance > 0;

            Func<CompartmentItem, CompartmentItem, EvaluatedCompartment> evaluator;

            // Close includes the overlap checks, so when Close is set it is used even if other
            // modes are enabled as well.
            if (compartmentNode.Settings.Modes.HasFlag(CompartmentMode.Close))
            {
                evaluator = (item1, item2) => EvaluateClose(m_distanceGeometryLoader, item1, item2, compartmentNode.Settings.Overlap, compartmentNode.Settings.MaximumDistance, token);
            }
            else if (compartmentNode.Settings.Modes.HasFlag(CompartmentMode.Intersecting))
            {
                evaluator = (item1, item2) => EvaluateIntersecting(item1, item2, compartmentNode.Settings.Overlap);
            }
            else
            {
                evaluator = EvaluateInside;
            }

            HashSet<long> parentsWithAnyChildren = new();
            List<EvaluatedCompartment> evaluations = provideFeatures ? new() : null;

            // for each node get all objects and post child items
            foreach (var o in nodeCommands.Store.LoadObjects(selection))
            {
                if (token.IsCancellationRequested)
                    break;

                var currentItem = new CompartmentItem(o);

                if (parentNode != null)
                {
                    // None starts with the largest distance, so the first octree node is always
                    // examined.
                    EvaluatedCompartment evaluated = EvaluatedCompartment.None;
                    double[] resolutions = new double[] { m_outputStorage.Extent.PixelSize.X, m_outputStorage.Extent.PixelSize.Y, m_outputStorage.Extent.PixelSize.Z };

                    // search the octree for the nearest objects
                    foreach (var n in parentOctree.GetNodesInRange(new OctreeNodeBounds(currentItem.ReferenceBounds, resolutions), maximumDistance, hasDistance))
                    {
                        // Octree nodes come nearest first; once a node is farther than the best
                        // match found, no later node can improve it.
                        if (n.Distance > evaluated.Distance)
                            break;

                        foreach (var parentItem in n.Objects)
                        {
                            if (currentItem.ReferenceObject != parentItem.ReferenceObject)
                            {
                                evaluated = EvaluatedCompartment.GetCloser(evaluated, evaluator(parentItem, currentItem));

                                // Inside is the best possible result, so the search stops at the
                                // first enclosing parent.
                                if (evaluated.Mode == CompartmentMode.Inside)
                                    break;
                            }
                        }

                        if (evaluated.Mode == CompartmentMode.Inside)
                            break;
                    }


                    // The evaluator may return a mode that was not selected, for example Inside
                    // while only Close is set; such children are skipped.
                    if ((evaluated.Mode & compartmentNode.Settings.Modes) == 0) // if object did not fit criteria just continue
                        continue;

                    // add managed child to list
                    evaluated.Parent.Children.Add(currentItem.ReferenceObject);

                    // add parents to list of parents 
                    parentsWithAnyChildren.Add(evaluated.Parent.ReferenceObject);

                    if (provideFeatures)
                        evaluations.Add(evaluated);

                    // apply optional mode tags to this child object
                    if (provideModeTags)
                    {
                        if (evaluated.Mode.HasFlag(CompartmentMode.Inside))
                        {
                            var newTagId = m_outputUpdater.AddTag(currentItem.ReferenceObject, insideOutputTag);
                            m_undoInfo.AddTag(newTagId, currentItem.ReferenceObject);

                        }

                        if (evaluated.Mode.HasFlag(CompartmentMode.Intersecting))
                        {
                            var newTagId = m_outputUpdater.AddTag(currentItem.ReferenceObject, intersectingOutputTag);
                            m_undoInfo.AddTag(newTagId, currentItem.ReferenceObject);
                        }

                        if (evaluated.Mode.HasFlag(CompartmentMode.Close))
                        {
                            var newTagId = m_outputUpdater.AddTag(currentItem.ReferenceObject, closeOutputTag);
                            m_undoInfo.AddTag(newTagId, currentItem.ReferenceObject);
                        }
                    }
                }

                // Items are kept only when this node has children, because only then does a later
                // node need them as parents.
                if (hasChildNodes)
                {
                    compartmentNode.Items.Add(currentItem);
                }

                m_outputUpdater.AddTag(currentItem.ReferenceObject, m_outputTag.Name);
                if (compartmentNode.Settings.ProvideAsOutput)
                {
                    m_outputUpdater.AddTag(currentItem.ReferenceObject, compartmentNode.OutputTag.Name);
                }
                m_managed.Add(currentItem.ReferenceObject);
            }

            if (compartmentNode.Settings.ProvideAsFilteredOutputForParent)
            {
                foreach (var parentObject in parentsWithAnyChildren)
                {
                    m_outputUpdater.AddTag(parentObject, compartmentNode.FilteredOutputForParentTag.Name);
                }
            }

            if (provideDistanceFeature)
            {
                // store distance feature values
                StoreDistanceFeatureValues(compartmentNode.DistanceFeature, evaluations);
                // Evaluations hold every matched child of this node, including Inside and
                // Intersecting ones, so distance values are written for all of them.
                m_undoInfo.AddStoredDistanceValues(compartmentNode.DistanceFeature, evaluations.Select(item => item.Id));
            }

            if (provideOverlapFeature)
            {
                // store overlap feature values
                StoreOverlapFeatureValues(compartmentNode.OverlapFeature, evaluations);
                m_undoInfo.AddStoredDistanceValues(compartmentNode.OverlapFeature, evaluations.Select(item => item.Id));
            }
        }


        private static EvaluatedCompartment EvaluateClose(DistanceGeometryLoader geometryLoader, CompartmentItem parent, CompartmentItem child, double overlap, double maximumDistance, System.Threading.CancellationToken token)
        {
            // Overlap is the share of the child's voxels lying inside the parent. For example, 30
            // shared voxels of a 120 voxel child gives 0.25.
            double intersectingVoxels = RegionMaskOperations3D.Intersection(parent.ReferenceGeometry, child.ReferenceGeometry).GetVoxelCount();
            double childVoxels = child.ReferenceGeometry.GetVoxelCount();

            // If every child voxel lies inside the parent, the child counts as Inside whatever the
            // overlap threshold is.
            if (intersectingVoxels >= childVoxels)
                return new EvaluatedCompartment() { Id = child.ReferenceObject, Parent = parent, Mode = CompartmentMode.Inside, Overlap = 1 };

            var computedOverlap = intersectingVoxels / childVoxels;

            if (intersectingVoxels > 0)
            {
                if (computedOverlap >= overlap)
                    return new EvaluatedCompartment() { Id = child.ReferenceObject, Parent = parent, Mode = CompartmentMode.Intersecting, Overlap = computedOverlap };

                // A child that touches the parent but stays below the threshold is rejected
                // outright and never tested as Close.
                return EvaluatedCompartment.None;
            }

            // Distance geometry is loaded lazily and cached on the item, so each object is loaded
            // at most once while items are reused.
            if (parent.ReferenceDistanceGeometry == null)
                parent.ReferenceDistanceGeometry = geometryLoader.LoadGeometry(parent.ReferenceGeometry, token);

            if (child.ReferenceDistanceGeometry == null)
                child.ReferenceDistanceGeometry = geometryLoader.LoadGeometry(child.ReferenceGeometry, token);

            if (token.IsCancellationRequested)
                return EvaluatedCompartment.None;

            var onSamePlane =
                parent.ReferenceDistanceGeometry.IsSinglePlane && child.ReferenceDistanceGeometry.IsSinglePlane && MinimumHausdorffDistanceMeasure.IsOnSamePlane(parent.ReferenceDistanceGeometry, child.ReferenceDistanceGeometry);

            // The cheap bounding box distance is a lower bound on the true distance; the exact
            // distance is only computed when this bound is within range.
            var distance = BoundingBoxDistanceCalculator.CalculateDistanceBoundsToBoundsCore(parent.ReferenceDistanceGeometry, child.ReferenceDistanceGeometry, onSamePlane);

            if (distance <= maximumDistance)
            {

                distance = MinimumHausdorffDistanceCalculator.CalculateDistanceGeometryToGeometry(parent.ReferenceDistanceGeometry, child.ReferenceDistanceGeometry, maximumDistance, onSamePlane, token);

                if (distance <= maximumDistance)
                    return new EvaluatedCompartment() { Id = child.ReferenceObject, Parent = parent, Mode = CompartmentMode.Close, Distance = distance };
            }

            return EvaluatedCompartment.None;
        }

        private static EvaluatedCompartment EvaluateIntersecting(CompartmentItem parent, CompartmentItem child, double overlap)
        {
            double intersectingVoxels = RegionMaskOperations3D.Intersection(parent.ReferenceGeometry, child.ReferenceGeometry).GetVoxelCount();

            // Checking for an empty intersection first avoids counting child voxels for parents
            // that do not touch.
            if (intersectingVoxels == 0)
                return EvaluatedCompartment.None;

            double childVoxels = child.ReferenceGeometry.GetVoxelCount();

            if (intersectingVoxels >= childVoxels)
                return new EvaluatedCompartment() { Id = child.ReferenceObject, Parent = parent, Mode = CompartmentMode.Inside, Overlap = 1 };

            var computedOverlap = intersectingVoxels / childVoxels;

            if (computedOverlap >= overlap)
                return new EvaluatedCompartment() { Id = child.ReferenceObject, Parent = parent, Mode = CompartmentMode.Intersecting, Overlap = computedOverlap };

            return EvaluatedCompartment.None;
        }


        private static EvaluatedCompartment EvaluateInside(CompartmentItem parent, CompartmentItem child)
        {
            var intersectingVoxels = RegionMaskOperations3D.Intersection(parent.ReferenceGeometry, child.ReferenceGeometry).GetVoxelCount();

            var childVoxels = child.ReferenceGeometry.GetVoxelCount();

            if (intersectingVoxels >= childVoxels)
                return new EvaluatedCompartment() { Id = child.ReferenceObject, Parent = parent, Mode = CompartmentMode.Inside, Overlap = 1 };

            return EvaluatedCompartment.None;
        }

        private IObjectStoreCommands GetDbCommands(CompartmentNode node)
        {
            var outputPort = m_pipeline.FindObjectOutputPort(node.Input);
            return GetDbCommands(outputPort.Storage.Document);
        }

        private IObjectStoreCommands GetDbCommands(IDocument document)
        {
            // Commands are cached per document so each store gets one set of commands, and Dispose
            // releases them all.
            if (m_dbCommands.TryGetValue(document, out var value))
                return value;

            var factory = Site.GetObjectStoreFactory(document, true);
            var commands = factory.CreateCommands();

            m_dbCommands[document] = commands;

            return commands;
        }

        private Selection GetSelection(int timePoint, CompartmentNode node)
        {
            var port = m_pipeline.FindObjectOutputPort(node.Input);
            var storage = port.Storage as ObjectStorage;

            var selection = new Selection();
            selection.SetScope(storage.ScopeID);
            // The input tag is looked up by id, and First throws if the port extent has no tag
            // with that id.
            selection.SetTags(new[] { port.Extent.ObjectTags.First(tag => tag.Id == node.Input.Id).Name });
            selection.ObjectTypes = new[] { 30 };
            selection.SetBounds(new SelectionBounds() { T1 = timePoint, T2 = timePoint });

            return selection;
        }

        public void Dispose()
        {
            foreach (var dbCommands in m_dbCommands.Values)
            {
                dbCommands.Dispose();
            }
            m_dbCommands.Clear();

            m_outputUpdater.Dispose();
        }


        private void StoreDistanceFeatureValues(IFeatureDescriptor<IFeature> feature, IEnumerable<EvaluatedCompartment> values)
        {
            // create the feature
            var descriptor = DistanceFeature.CreateFeature(feature.Id, feature.Name);
            Site.AddStoredFeature(m_outputStorage.Document, descriptor, true);

            // get feature helper
            var helper = new StoredFeatureHelper(m_outputUpdater.Commands, descriptor.Id);

            // set feature value
            foreach (var value in values)
            {
                // The distance is stored in micrometres under index 0, and the parent id under
                // index 1.
                helper.SetFeatureValueDouble(0, value.Id, Length.Micrometers(value.Distance).Value);
                helper.SetFeatureValueInt64(1, value.Id, value.Parent.ReferenceObject);
            }
        }

        private void StoreOverlapFeatureValues(IFeatureDescriptor<IFeature> feature, IEnumerable<EvaluatedCompartment> values)
        {
            // create the feature
            var descriptor = OverlapFeature.CreateFeature(feature.Id, feature.Name);
            Site.AddStoredFeature(m_outputStorage.Document, descriptor, true);

            // get feature helper
            var helper = new StoredFeatureHelper(m_outputUpdater.Commands, descriptor.Id);

            // set feature value
            foreach (var value in values)
            {
                helper.SetFeatureValueDouble(0, value.Id, value.Overlap);
                helper.SetFeatureValueInt64(1, value.Id, value.Parent.ReferenceObject);
            }
        }
    }
}
