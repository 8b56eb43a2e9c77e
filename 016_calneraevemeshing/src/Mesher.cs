using System;
using System.Collections.Generic;
using System.Threading;
using SharpDX;

namespace calnera.eve.meshing
{
    /// <summary>
    /// Polygonizes a raster model by dual contouring: the model is sampled on a cubic grid whose
    /// side is a power of two, each cell the surface crosses gets one vertex from its QEF, the
    /// cells are kept in an octree (merged where the settings allow), and the octree's edges give
    /// the triangles.
    /// </summary>
    public static class Mesher
    {
        public static MesherResult Run(MesherSettings settings, IProgress<double> progress, CancellationToken cancellationToken)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));
            IImplicitModel model = settings.Model;
            Int3 resolution = settings.SamplingResolution;

            // The octree needs a power-of-two number of cells per side; the grid starts at the
            // raster position of the model's lower bounds.
            int cells = 1;
            while (cells < Math.Max(resolution.X, Math.Max(resolution.Y, resolution.Z)) - 1)
                cells <<= 1;
            Vector3 voxel = settings.VoxelSize;
            Vector3 min = model.Bounds.Minimum;
            Int3 offset = new Int3((int)Math.Floor(min.X / voxel.X), (int)Math.Floor(min.Y / voxel.Y), (int)Math.Floor(min.Z / voxel.Z));

            var field = new ScalarField(min, new Int3(0, 0, 0), cells + 1, voxel);
            // A raster model reads its data for the region first; a plain implicit model samples directly.
            (model as IRasterModel)?.PrepareSampling(model.Bounds, resolution, cancellationToken);
            model.Sample(field);
            cancellationToken.ThrowIfCancellationRequested();
            progress?.Report(0.3);

            DualContouring.Data data = settings.UseISPC ? DualContouring.ContourIspc(field) : DualContouring.Contour(field);
            cancellationToken.ThrowIfCancellationRequested();
            progress?.Report(0.5);

            OctreeNode root = Build(new OctreeNode(null, new Int3(0, 0, 0), cells), field, data, settings, cancellationToken);
            progress?.Report(0.7);
            var result = new MesherResult();
            if (root == null || root.IsLeaf)
                return result;

            var vertices = new List<Vertex>();
            Index(root, vertices);
            if (vertices.Count > Limits.MaxVertices)
                throw new LimitExceededException($"The mesh would have {vertices.Count} vertices, more than the limit of {Limits.MaxVertices}.");

            var faces = new List<Face>();
            DualContouring.ContourCellProc(root, faces, cancellationToken);
            // Around an edge of a merged cell two of the four cells can be the same leaf; the
            // triangle that then repeats a vertex has no area and is dropped.
            faces.RemoveAll(f => f.V0 == f.V1 || f.V1 == f.V2 || f.V2 == f.V0);
            progress?.Report(1.0);

            result.Vertices = vertices.ToArray();
            result.Faces = faces.ToArray();
            return result;
        }

        /// <summary>The subtree of the node that holds contour cells, or null when it holds none.</summary>
        private static OctreeNode Build(OctreeNode node, ScalarField field, DualContouring.Data data, MesherSettings settings, CancellationToken cancellationToken)
        {
            if (node.Size == 1)
            {
                if (!data.TryGet(node.Offset, out QEFSolver.Data qef, out int mcCase, out Vector3 mass, out Vector3 normal))
                    return null;
                node.Data = new OctreeNodeData { MCCase = mcCase, N = normal, Qef = qef, Position = Place(qef, node, field, settings) };
                return node;
            }

            cancellationToken.ThrowIfCancellationRequested();
            node.Expand();
            for (int i = 0; i < 8; i++)
            {
                if (Build(node.Childs[i], field, data, settings, cancellationToken) == null)
                    node.Collapse(i);
            }
            if (node.CanCollapse)
                return null;

            if (settings.Adaptive)
                TryMerge(node, field, settings);
            return node;
        }

        /// <summary>
        /// Replaces eight leaf children by one vertex when the summed QEF places it within the
        /// error tolerance and the node's own corners still straddle the surface.
        /// </summary>
        private static void TryMerge(OctreeNode node, ScalarField field, MesherSettings settings)
        {
            var solver = new QEFSolver();
            Vector3 normal = Vector3.Zero;
            for (int i = 0; i < 8; i++)
            {
                OctreeNode child = node.Childs[i];
                if (child == null) continue;
                if (!child.IsContourLeaf) return;
                solver.Add(child.Data.Qef);
                normal += child.Data.N;
            }

            solver.Solve(out Vector3 position);
            if (solver.GetError(position) > settings.ErrorTolerance)
                return;

            int mcCase = 0;
            for (int k = 0; k < 8; k++)
                mcCase |= Sign(field, node.Offset + DualContouring.CHILD_OFFSETS[k] * node.Size) ? 1 << k : 0;
            if (mcCase == 0 || mcCase == 255 || !KeepsTopology(node, field, mcCase))
                return;

            QEFSolver.Data qef = solver.GetData();
            node.Collapse();
            node.Data = new OctreeNodeData { MCCase = mcCase, N = Vector3.Normalize(normal), Qef = qef, Position = Place(qef, node, field, settings) };
        }

        private static bool Sign(ScalarField field, Int3 p) => field.Load(p.X, p.Y, p.Z) > 0;

        /// <summary>
        /// Whether one vertex can stand for the node's surface: its corners above and below the
        /// iso level each form one connected set along the cube's edges, and the sample at the
        /// middle of every edge, face and of the cube has the sign of one of that element's
        /// corners (the topology test of dual contouring on an octree).
        /// </summary>
        private static bool KeepsTopology(OctreeNode node, ScalarField field, int mcCase)
        {
            for (int side = 0; side < 2; side++)
            {
                int corners = side == 0 ? mcCase : ~mcCase & 0xff;
                int first = 0;
                while ((corners >> first & 1) == 0) first++;
                int reached = 1 << first;
                for (bool grown = true; grown;)
                {
                    grown = false;
                    for (int e = 0; e < 12; e++)
                    {
                        int a = DualContouring.EDGE_MAP[e, 0], b = DualContouring.EDGE_MAP[e, 1];
                        if ((corners >> a & corners >> b & 1) == 0) continue;
                        int next = reached | ((reached >> a & 1) << b) | ((reached >> b & 1) << a);
                        grown |= next != reached;
                        reached = next;
                    }
                }
                if (reached != corners)
                    return false;
            }

            int half = node.Size / 2;
            Int3 centre = node.Offset + new Int3(half, half, half);
            // Edge middles against the edge's two corners.
            for (int e = 0; e < 12; e++)
            {
                int a = DualContouring.EDGE_MAP[e, 0], b = DualContouring.EDGE_MAP[e, 1];
                Int3 middle = node.Offset + (DualContouring.CHILD_OFFSETS[a] + DualContouring.CHILD_OFFSETS[b]) * half;
                if (!SignOfOne(Sign(field, middle), mcCase, (1 << a) | (1 << b)))
                    return false;
            }
            // Face middles against the face's four corners (corner bits: x = 4, y = 2, z = 1).
            for (int axisBit = 1; axisBit <= 4; axisBit <<= 1)
            {
                for (int high = 0; high < 2; high++)
                {
                    int faceCorners = 0;
                    for (int k = 0; k < 8; k++)
                        if (((k & axisBit) != 0) == (high == 1))
                            faceCorners |= 1 << k;
                    Int3 middle = centre;
                    int shift = (high == 1 ? half : -half);
                    if (axisBit == 4) middle.X += shift;
                    else if (axisBit == 2) middle.Y += shift;
                    else middle.Z += shift;
                    if (!SignOfOne(Sign(field, middle), mcCase, faceCorners))
                        return false;
                }
            }
            return SignOfOne(Sign(field, centre), mcCase, 0xff);
        }

        private static bool SignOfOne(bool sign, int mcCase, int corners)
        {
            int same = sign ? mcCase : ~mcCase & 0xff;
            return (same & corners) != 0;
        }

        /// <summary>
        /// The QEF minimizer when vertices are optimized and it lies in the node's cube (half a
        /// voxel of slack), else the mass point of the crossings.
        /// </summary>
        private static Vector3 Place(QEFSolver.Data qef, OctreeNode node, ScalarField field, MesherSettings settings)
        {
            if (!settings.OptimizeVertices)
                return qef.Mass;

            new QEFSolver(qef.Clone()).Solve(out Vector3 x);
            Vector3 slack = field.Spacing * 0.5f;
            Vector3 low = field.RasterToWorld(node.Offset) - slack;
            Vector3 high = field.RasterToWorld(node.Offset + new Int3(node.Size, node.Size, node.Size)) + slack;
            bool inside = x.X >= low.X && x.Y >= low.Y && x.Z >= low.Z && x.X <= high.X && x.Y <= high.Y && x.Z <= high.Z;
            return inside ? x : qef.Mass;
        }

        /// <summary>Numbers the contour leaves in depth-first order and adds their vertices.</summary>
        private static void Index(OctreeNode node, List<Vertex> vertices)
        {
            if (node.IsContourLeaf)
            {
                node.Data.Index = vertices.Count;
                vertices.Add(new Vertex(node.Data.Position, node.Data.N));
                return;
            }
            if (node.Childs == null) return;
            foreach (OctreeNode child in node.Childs)
                if (child != null)
                    Index(child, vertices);
        }
    }
}
