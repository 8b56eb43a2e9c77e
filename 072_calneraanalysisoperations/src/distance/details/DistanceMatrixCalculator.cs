/*
 * Fills a sparse reference-by-subject matrix with distances between objects. Initialize must run
 * first to create the matrix from the reference and subject lists. Calculate then builds an octree
 * over the references, processes the subjects in parallel and returns the matrix. For each
 * subject, GetNodes yields the octree nodes within the measure's positive range, sorted nearest
 * first and filtered by the parent or sibling relation. One of several per-subject routines then
 * keeps either the single closest reference, the N closest, or every in-range reference. Each
 * worker thread owns its own pair of object-store command objects, which are disposed when that
 * worker finishes.
 */
namespace calnera.analysisoperations.distance.details;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using analysis;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.objectstore;
using calnera.objectstore.math;
using calnera.units;

using Point = objectstore.math.Point3D;
using BehaviorSettings = calnera.analysis.BehaviorSettings;

/// <summary>
/// Per-worker store commands, created by the Parallel.For local initializer and disposed in its
/// local finalizer, so no two threads share a command object.
/// </summary>
internal class ThreadLocalCommands 
{
    public IObjectStoreCommands Subjects;
    public IObjectStoreCommands References;
}

/// <summary>
/// A node's distance paired with its references after the relation filter; Objects is lazy and
/// filters as it is enumerated.
/// </summary>
internal class FilteredOctreeNode
{
    public double Distance;
    public IEnumerable<ReferenceObject> Objects;
}

internal class DistanceMatrixCalculator
{
    public DistanceGeometryLoader ReferenceGeometryLoader { get; }
    public DistanceGeometryLoader SubjectGeometryLoader { get; }
    public DistanceMeasure Measure { get; }
    public SubjectReferenceRelation Relation { get; }
    /// <summary>
    /// These switches pick the per-subject routine in Calculate. LimitToClosestTarget and
    /// BackupForReferences also choose matrix flags in Initialize, so they must be set before that
    /// call.
    /// </summary>
    public bool LimitToClosestTarget { get; set; }
    public bool FilterTargets { get; set; }
    /// <summary>
    /// N for the N-closest mode; zero, the default, disables that mode even when SetLimitForTargets
    /// is true.
    /// </summary>
    public int UserDefinedNClosest { get; }
    public bool SetLimitForTargets { get; set; }
    public bool BackupForReferences { get; set; } = true;

    private ISparseMatrix<ReferenceObject, DistanceObject, DistanceInRange> m_colocMatrix;
    private OctreeNode<ReferenceObject> m_objectOctree;
    private ParallelProgressMonitor m_monitor;

    public DistanceMatrixCalculator(DistanceMeasure measure,
        DistanceGeometryLoader referenceLoader,
        DistanceGeometryLoader subjectLoader,
        SubjectReferenceRelation relation,
        int userDefinedNClosest = 0)
    {
        Measure = measure;
        ReferenceGeometryLoader = referenceLoader;
        SubjectGeometryLoader = subjectLoader;
        Relation = relation;
        UserDefinedNClosest = userDefinedNClosest;
    }

    /// <summary>
    /// Must run before Calculate, which reads the matrix. LimitToClosestTarget adds the one-to-many
    /// and many-to-one flags, and turning BackupForReferences off adds IndividualValues.
    /// </summary>
    public void Initialize(IList<ReferenceObject> references, IList<DistanceObject> subjects)
    {
        SparseMatrixCreationProperties properties = SparseMatrixCreationProperties.SkipOpposites |
                                                    SparseMatrixCreationProperties.IndexBased |
                                                    SparseMatrixCreationProperties.SubjectBased;

        if (LimitToClosestTarget)
            properties |= SparseMatrixCreationProperties.OneReferenceToManySubjects | SparseMatrixCreationProperties.ManyReferencesToOneSubject;
        if (!BackupForReferences)
            properties |= SparseMatrixCreationProperties.IndividualValues;

        m_colocMatrix = SparseMatrixCreator.CreateMatrix<ReferenceObject, DistanceObject, DistanceInRange>(references, subjects, properties);
    }

    public ISparseMatrix<ReferenceObject, DistanceObject, DistanceInRange> Calculate(IProgressMonitor monitor, IObjectStoreFactory subjectStoreFactory, IObjectStoreFactory referenceStoreFactory)
    {
        m_monitor = new ParallelProgressMonitor(monitor);
        // One unit of work per subject, plus one for building the octree.
        m_monitor.BeginTask("Colocalize object sets", m_colocMatrix.SubjectCount + 1);

        
        // The octree holds the references at the reference loader's pixel size and is shared by
        // all workers.
        m_objectOctree = ReferenceObjectObjectOctreeCreator.CreateOctree(m_colocMatrix.References, ReferenceGeometryLoader.PixelSize);

        m_monitor.Worked();

        ParallelOptions options = new()
        {
            MaxDegreeOfParallelism = Environment.ProcessorCount
        };
        
        // Closest-target mode takes precedence over the N-closest limit. The N-closest mode needs
        // both SetLimitForTargets and a non-zero N; otherwise every in-range reference is kept.
        if (LimitToClosestTarget)
        {
            Parallel.For(0, m_colocMatrix.SubjectCount, options,
                () => new ThreadLocalCommands { Subjects = subjectStoreFactory.CreateCommands(), References = referenceStoreFactory.CreateCommands() },
                (subjectIndex, state, commands) =>
                {
                    CalculateClosestValueForSubject(subjectIndex, commands);
                    return commands;
                },
                static (local) =>
            {
                local.Subjects.Dispose();
                local.References.Dispose();
            });
        }
        else if (SetLimitForTargets && UserDefinedNClosest != 0)
        {
            Parallel.For(0, m_colocMatrix.SubjectCount, options,
                () => new ThreadLocalCommands { Subjects = subjectStoreFactory.CreateCommands(), References = referenceStoreFactory.CreateCommands() },
                (subjectIndex, state, commands) =>
                {
                    // The behavior setting chooses between two routines for this mode. The "4.5"
                    // routine collects its results in a dictionary; the other uses an
                    // OrderedDistanceList.
                    if (BehaviorSettings.DistanceMatrixCalculator_CalculateStatistics == "4.5")
                        CalculateNClosestValuesForSubject45(subjectIndex, commands);
                    else
                        CalculateNClosestValuesForSubject(subjectIndex, commands);
                    return commands;
                },
                static (local) =>
                {
                    local.Subjects.Dispose();
                    local.References.Dispose();
                });
        }
        else
        {
            Parallel.For(0, m_colocMatrix.SubjectCount, options,
                () => new ThreadLocalCommands { Subjects = subjectStoreFactory.CreateCommands(), References = referenceStoreFactory.CreateCommands() },
                (subjectIndex, state, commands) =>
                {
                    // With the "4.5" setting, a subject's entries are written only when the
                    // running minimum tracked there is in range. The other routine writes whenever
                    // any reference is in range.
                    if (BehaviorSettings.DistanceMatrixCalculator_CalculateStatistics == "4.5")
                        CalculateValuesForSubject45(subjectIndex, commands);
                    else
                        CalculateValuesForSubject(subjectIndex, commands);
                    return commands;
                },
                static (local) =>
                {
                    local.Subjects.Dispose();
                    local.References.Dispose();
                });
        }

        monitor.Done();

        return m_colocMatrix;
    }

    /// <summary>
    /// Queries the octree with the subject bounds and the subject voxel size, out to
    /// MaximumPositiveDistance divided by 1e-06. The nodes are sorted by distance, so callers can
    /// stop at the first node beyond their current bound.
    /// </summary>
    private IEnumerable<FilteredOctreeNode> GetNodes(DistanceObject subject, ThreadLocalCommands commands)
    {
        PixelSize subjectVoxelSize = SubjectGeometryLoader.PixelSize;
        double[] subjectVoxelMiddle = [subjectVoxelSize.X, subjectVoxelSize.Y, subjectVoxelSize.Z];
        var nodes = m_objectOctree.GetNodesInRange(new OctreeNodeBounds(subject.Bounds, subjectVoxelMiddle), Measure.MaximumPositiveDistance.Value / 1e-06, false).OrderBy(node => node.Distance);
        switch (Relation)
        {
            // Parent keeps only references whose Id is one of the subject's parent ids. Sibling
            // keeps those that share at least one parent with the subject. Any other relation
            // keeps all references.
            case SubjectReferenceRelation.Parent:
                var subjectParentArray = commands.Subjects.GetParentIds(subject.Id).ToArray();
                return nodes.Select(node => new FilteredOctreeNode { Distance = node.Distance, Objects = node.Objects.Where(o => subjectParentArray.Contains(o.Id)) });
            case SubjectReferenceRelation.Sibling:
                var subjectParents = new HashSet<long>(commands.Subjects.GetParentIds(subject.Id));
                return nodes.Select(node => new FilteredOctreeNode { Distance = node.Distance, Objects = node.Objects.Where(o => IsSibling(subjectParents, o, commands.References)) });
            default:
                return nodes.Select(node => new FilteredOctreeNode { Distance = node.Distance, Objects = node.Objects });
        }
    }

    /// <summary>
    /// Starts from an out-of-range infinite distance, so the first accepted candidate always
    /// replaces it, and writes at most one matrix entry. A cancelled subject returns without
    /// reporting work.
    /// </summary>
    private void CalculateClosestValueForSubject(int subjectIndex, ThreadLocalCommands commands)
    {
        DistanceInRange closestDistance = new DistanceInRange(false, Length.Infinity);
        int closestReference = -1;
        var subject = m_colocMatrix.GetSubject(subjectIndex);

        var subjectDistanceObject = SubjectGeometryLoader.LoadDistanceGeometry(subject, m_monitor.Token);
        // Nodes arrive nearest first. Once a node lies beyond the best distance found so far (with
        // negative distances clamped to zero), no later node can improve it, and the loop stops.
        foreach (var node in GetNodes(subject, commands))
        {
            // check all references in the current node
            // if we are larger than the max z, we can abort the loop
            if ((node.Distance) > Math.Max(0, closestDistance.Distance.Value / 1e-06))
                break;

            foreach (ReferenceObject referenceObject in node.Objects)
            {
                // A reference with the same Id is the subject itself and is skipped.
                if (subject.Id == referenceObject.Id)
                    continue;

                if (m_monitor.Token.IsCancellationRequested)
                    return;
                
                var referenceDistanceObject = ReferenceGeometryLoader.LoadReferenceDistanceGeometry(referenceObject, m_monitor.Token);
                var newDistance = Measure.Colocalized(referenceDistanceObject, subjectDistanceObject, m_monitor);

                // With FilterTargets set, out-of-range candidates are ignored. Without it they may
                // become the best, and then nothing is stored below.
                if (FilterTargets && !newDistance.InRange)
                    continue;

                // we use the same tie resolution as with EDT
                if (newDistance.AbsoluteDistance <= closestDistance.AbsoluteDistance && newDistance.Distance < closestDistance.Distance)
                {
                    // If we found a counter part that is closer than what we have so far, remember it
                    closestReference = referenceObject.Index;
                    // Replacement needs both a magnitude that is not larger and a signed value
                    // that is smaller. From 3, a candidate of -1 wins (1 ≤ 3 and -1 < 3); from -2,
                    // a candidate of 1 does not, since 1 is not below -2.
                    closestDistance = newDistance;
                }
            }
        }

        // Only an in-range winner is written. If no candidate was accepted, the distance is still
        // the initial out-of-range value and closestReference stays -1.
        if (closestDistance.InRange)
        {
            // add the counter part to the matrix
            m_colocMatrix.SetValue(closestReference, subjectIndex, closestDistance);
        }

        m_monitor.Worked();
    }

    /// <summary>
    /// Records every in-range reference with its distance. The counter starts at 1, so the search
    /// stops once at least N references are found and the next node lies beyond the tracked bound.
    /// The N smallest signed distances are then stored.
    /// </summary>
    private void CalculateNClosestValuesForSubject45(int subjectIndex, ThreadLocalCommands commands)
    {
        if (m_monitor.IsCanceled)
            return;

        DistanceInRange farestDistance = new DistanceInRange(false, Length.Infinity);
        Dictionary<int, DistanceInRange> colocs = new Dictionary<int, DistanceInRange>();

        var subject = m_colocMatrix.GetSubject(subjectIndex);

        var subjectDistanceObject = SubjectGeometryLoader.LoadDistanceGeometry(subject, m_monitor.Token);
        var nodes = GetNodes(subject, commands);
        int nFoundValues = 1;
        foreach (var node in nodes)
        {
            // if we have enough values and are beyond the farest one, we can abort the loop
            if ((nFoundValues > UserDefinedNClosest) && (node.Distance > Math.Max(0, farestDistance.Distance.Value / 1e-06)))
                break;

            // check all references in the current node
            foreach (ReferenceObject referenceObject in node.Objects)
            {
                if (subject.Id == referenceObject.Id)
                    continue;

                if (m_monitor.Token.IsCancellationRequested)
                    return;

                var referenceDistanceObject = ReferenceGeometryLoader.LoadReferenceDistanceGeometry(referenceObject, m_monitor.Token);
                var newDistance = Measure.Colocalized(referenceDistanceObject, subjectDistanceObject, m_monitor);
                if (newDistance.InRange)
                {
                    colocs.Add(referenceObject.Index, newDistance);
                    nFoundValues++;
                }

                // FilterTargets only affects the running bound here; in-range results were already
                // recorded above.
                if (FilterTargets && !newDistance.InRange)
                    continue;
                // find farest value
                // we use the same tie resolution as with EDT
                if (newDistance.AbsoluteDistance <= farestDistance.AbsoluteDistance && newDistance.Distance < farestDistance.Distance)
                    farestDistance = newDistance;
            }
        }

        // Results are sorted by signed distance before Take, so the smallest values fill the N
        // slots.
        if (farestDistance.InRange && colocs.Count > 0)
        {
            // add the counter part to the matrix
            var result = colocs.OrderBy(el => el.Value.Distance);
            m_colocMatrix.SetSubjectValues(subjectIndex, result.Take(UserDefinedNClosest));
        }

        m_monitor.Worked();
    }

    /// <summary>
    /// Keeps an OrderedDistanceList sized to N. The search stops when a node lies beyond the list's
    /// GetMaxDistance bound, clamped at zero, and only the list's in-range entries are stored.
    /// </summary>
    private void CalculateNClosestValuesForSubject(int subjectIndex, ThreadLocalCommands commands)
    {
        if (m_monitor.IsCanceled)
            return;

        var orderedList = new OrderedDistanceList(UserDefinedNClosest);

        var subject = m_colocMatrix.GetSubject(subjectIndex);

        var subjectDistanceObject = SubjectGeometryLoader.LoadDistanceGeometry(subject, m_monitor.Token);
        var nodes = GetNodes(subject, commands);

        foreach (var node in nodes)
        {
            // check all references in the current Node
            if ((node.Distance) > Math.Max(0, orderedList.GetMaxDistance().Value / 1e-06))
                break;

            foreach (ReferenceObject referenceObject in node.Objects)
            {
                if (subject.Id == referenceObject.Id)
                    continue;

                if (m_monitor.Token.IsCancellationRequested)
                    return;
                
                var referenceDistanceObject = ReferenceGeometryLoader.LoadReferenceDistanceGeometry(referenceObject, m_monitor.Token);
                var newDistance = Measure.Colocalized(referenceDistanceObject, subjectDistanceObject, m_monitor);
                if (FilterTargets && !newDistance.InRange)
                    continue;

                orderedList.Add(referenceObject.Index, newDistance);
            }
        }

        if (orderedList.GetInRange().Any())
        {
            // add the counter part(s) to the matrix
            m_colocMatrix.SetSubjectValues(subjectIndex, orderedList.GetInRange());
        }

        m_monitor.Worked();
    }

    /// <summary>
    /// Collects every in-range reference across all returned nodes, with no early stop; the running
    /// minimum only decides whether anything is written.
    /// </summary>
    private void CalculateValuesForSubject45(int subjectIndex, ThreadLocalCommands commands)
    {
        if (m_monitor.IsCanceled)
            return;

        DistanceInRange farestDistance = new DistanceInRange(false, Length.Infinity);
        Dictionary<int, DistanceInRange> colocs = new Dictionary<int, DistanceInRange>();

        var subject = m_colocMatrix.GetSubject(subjectIndex);

        var subjectDistanceObject = SubjectGeometryLoader.LoadDistanceGeometry(subject, m_monitor.Token);
        var nodes = GetNodes(subject, commands);
        foreach (var node in nodes)
        {
            // check all references in the current node
            foreach (ReferenceObject referenceObject in node.Objects)
            {
                if (subject.Id == referenceObject.Id)
                    continue;

                if (m_monitor.Token.IsCancellationRequested)
                    return;
                
                var referenceDistanceObject = ReferenceGeometryLoader.LoadReferenceDistanceGeometry(referenceObject, m_monitor.Token);
                var newDistance = Measure.Colocalized(referenceDistanceObject, subjectDistanceObject, m_monitor);
                if (newDistance.InRange)
                    colocs.Add(referenceObject.Index, newDistance);

                // find farest value
                // we use the same tie resolution as with EDT
                if (newDistance.AbsoluteDistance <= farestDistance.AbsoluteDistance && newDistance.Distance < farestDistance.Distance)
                    farestDistance = newDistance;
            }
        }

        if (farestDistance.InRange && colocs.Count > 0)
        {
            // add the counter part to the matrix
            m_colocMatrix.SetSubjectValues(subjectIndex, colocs);
        }

        m_monitor.Worked();
    }

    /// <summary>
    /// Stores every in-range reference across all returned nodes, with no early stop.
    /// LoadDistanceGeometry still reaches the buffered reference path because each object here is a
    /// ReferenceObject.
    /// </summary>
    private void CalculateValuesForSubject(int subjectIndex, ThreadLocalCommands commands)
    {
        if (m_monitor.IsCanceled)
            return;

        Dictionary<int, DistanceInRange> colocs = new Dictionary<int, DistanceInRange>();

        var subject = m_colocMatrix.GetSubject(subjectIndex);

        var subjectDistanceObject = SubjectGeometryLoader.LoadDistanceGeometry(subject, m_monitor.Token);

        var nodes = GetNodes(subject, commands);

        foreach (var node in nodes)
        {
            // check all references in the current node
            foreach (ReferenceObject referenceObject in node.Objects)
            {
                if (subject.Id == referenceObject.Id)
                    continue;

                if (m_monitor.Token.IsCancellationRequested)
                    return;

                var referenceDistanceObject = ReferenceGeometryLoader.LoadDistanceGeometry(referenceObject, m_monitor.Token);
                var newDistance = Measure.Colocalized(referenceDistanceObject, subjectDistanceObject, m_monitor);
                if (newDistance.InRange)
                    colocs.Add(referenceObject.Index, newDistance);
            }
        }

        if (colocs.Count > 0)
        {
            // add the counter part(s) to the matrix
            m_colocMatrix.SetSubjectValues(subjectIndex, colocs);
        }

        m_monitor.Worked();
    }
    
    /// <summary>
    /// Drops the matrix, octree and monitor so they can be collected; Initialize must run again
    /// before another Calculate.
    /// </summary>
    public void Release() {
        m_colocMatrix = null;
        m_objectOctree = null;
        m_monitor = null;
    }

    /// <summary>
    /// A reference's parent ids are fetched once and cached on the object, so later subjects reuse
    /// them. The result is true when any parent is shared.
    /// </summary>
    internal static bool IsSibling(ISet<long> subjectParents, ReferenceObject referenceObject, IObjectStoreCommands referenceCommands)
    {
        referenceObject.ParentIds ??= referenceCommands.GetParentIds(referenceObject.Id).ToArray();
        return subjectParents.Overlaps(referenceObject.ParentIds);
    }
}
