/*
 * Builds a dual-contouring surface in two stages. Contour, or ContourIspc through native code,
 * scans a regular grid of cells and records each cell's corner sign mask. For cells the surface
 * crosses, it also packs a quadratic error function, a mean crossing point and an averaged normal
 * into compact arrays reached through CellMappings. ContourCellProc, ContourFaceProc and
 * ContourEdgeProc then walk an octree, recursing through shared faces and edges until four leaves
 * meet around one edge. There ContourProcessEdge adds two triangles if that edge changes sign. All
 * the walkers append to the same face list and poll the cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using SharpDX;

namespace calnera.eve.meshing
{
    internal class DualContouring
    {
        /// <summary>
        /// Upper bound on edge crossings accumulated per cell; once it is reached, the remaining
        /// edges of that cell are not examined.
        /// </summary>
        public const int MaxCrossing = 6;

        #region Helpers

        /// <summary>
        /// Accumulates the least-squares system for points x on the planes n·x = n·p: the upper
        /// triangle of AᵀA, Aᵀb and bᵀb. Example: Add((1,2,3),(0,0,1)) adds 1 to ATA22, 3 to ATb_z
        /// and 9 to bTb.
        /// </summary>
        internal struct QEF : System.IEquatable<QEF>
        {
            public float ATA00, ATA01, ATA02, ATA11, ATA12, ATA22;
            public float ATb_x, ATb_y, ATb_z, bTb;

            public void Add(Vector3 p, Vector3 n)
            {
                ATA00 += n.X * n.X;
                ATA01 += n.X * n.Y;
                ATA02 += n.X * n.Z;
                ATA11 += n.Y * n.Y;
                ATA12 += n.Y * n.Z;
                ATA22 += n.Z * n.Z;

                float dot = Vector3.Dot(n, p);

                ATb_x += dot * n.X;
                ATb_y += dot * n.Y;
                ATb_z += dot * n.Z;
                bTb += dot * dot;
            }

            /// <summary>
            /// Exact float comparison of all ten sums.
            /// </summary>
            public bool Equals(QEF other)
            {
                return ATA00 == other.ATA00 && ATA01 == other.ATA01 && ATA02 == other.ATA02 &&
                       ATA11 == other.ATA11 && ATA12 == other.ATA12 && ATA22 == other.ATA22 &&
                       ATb_x == other.ATb_x && ATb_y == other.ATb_y && ATb_z == other.ATb_z &&
                       bTb == other.bTb;
            }
        }

        /// <summary>
        /// MCCases and CellMappings are indexed by x + y*stride + z*stride². QEF, Mass and Normal
        /// are compact arrays filled in order of discovery. CellMappings converts a cell index into
        /// a compact index, and ActiveCellCount says how many compact entries are filled.
        /// </summary>
        public class Data
        {
            internal Data(int cellCount, int stride)
            {
                TotalCellCount = cellCount;

                QEF = new QEF[cellCount];
                Mass = new Vector3[cellCount];
                Normal = new Vector3[cellCount];
                MCCases = new int[cellCount];
                ActiveCells = new int[cellCount];
                CellMappings = new int[cellCount];

                // Example: stride 4 gives Strides {4, 16}, so cell (1,2,3) has index 1 + 8 + 48 =
                // 57.
                Strides = new int[] {stride, stride * stride};
            }

            public QEF[] QEF { get; }
            public Vector3[] Mass { get; }
            public Vector3[] Normal { get; }
            public int[] MCCases { get; }
            public int[] ActiveCells { get; }
            public int[] CellMappings { get; }
            public int[] Strides { get; }
            public int TotalCellCount { get; }
            public int ActiveCellCount { get; internal set; }

            /// <summary>
            /// Succeeds only for masks strictly between 0 and 255, that is, cells whose corners
            /// have both signs; Contour writes no CellMappings entry for other cells. The sums and
            /// the mean point are copied into a new QEFSolver.Data.
            /// </summary>
            internal bool TryGet(Int3 p, out QEFSolver.Data qef, out int mcCase, out Vector3 mass, out Vector3 normal)
            {
                int cell = p.X + p.Y * Strides[0] + p.Z * Strides[1];
                mcCase = MCCases[cell];

                if (mcCase > 0 && mcCase < 255)
                {
                    int i = CellMappings[cell];
                    mass = Mass[i];
                    normal = Normal[i];

                    qef = new QEFSolver.Data();
                    qef.ATA00 = QEF[i].ATA00;
                    qef.ATA01 = QEF[i].ATA01;
                    qef.ATA02 = QEF[i].ATA02;
                    qef.ATA11 = QEF[i].ATA11;
                    qef.ATA12 = QEF[i].ATA12;
                    qef.ATA22 = QEF[i].ATA22;
                    qef.ATb_x = QEF[i].ATb_x;
                    qef.ATb_y = QEF[i].ATb_y;
                    qef.ATb_z = QEF[i].ATb_z;
                    qef.bTb = QEF[i].bTb;
                    qef.Mass = mass;
                    return true;
                }

                mass = Vector3.Zero;
                normal = Vector3.Zero;
                qef = null;
                return false;
            }
        }

        #endregion

        #region Vertex and Edge Information

        /// <summary>
        /// Corner k of a cell lies at offset (bit 2, bit 1, bit 0) of k; for example, k=5 is
        /// (1,0,1). Bit k of a sign mask refers to the same corner.
        /// </summary>
        public static readonly Int3[] CHILD_OFFSETS =
        {
            new Int3(0, 0, 0),
            new Int3(0, 0, 1),
            new Int3(0, 1, 0),
            new Int3(0, 1, 1),
            new Int3(1, 0, 0),
            new Int3(1, 0, 1),
            new Int3(1, 1, 0),
            new Int3(1, 1, 1)
        };

        /// <summary>
        /// Corner pairs for the 12 cell edges. Pairs along x differ by 4, along y by 2 and along z
        /// by 1, and edges 4a to 4a+3 run along axis a.
        /// </summary>
        public static readonly int[,] EDGE_MAP =
        {
            {0, 4}, {1, 5}, {2, 6}, {3, 7}, // x-axis 
            {0, 2}, {1, 3}, {4, 6}, {5, 7}, // y-axis
            {0, 1}, {2, 3}, {4, 5}, {6, 7} // z-axis
        };

        /// <summary>
        /// Float form of CHILD_OFFSETS.
        /// </summary>
        private static readonly Vector3[] VERTEX_MAP =
        {
            new Vector3(0, 0, 0),
            new Vector3(0, 0, 1),
            new Vector3(0, 1, 0),
            new Vector3(0, 1, 1),
            new Vector3(1, 0, 0),
            new Vector3(1, 0, 1),
            new Vector3(1, 1, 0),
            new Vector3(1, 1, 1)
        };

        private static readonly int[,] FACE_MASK =
        {
            {4, 8, 5, 9},
            {6, 10, 7, 11},
            {0, 8, 1, 10},
            {2, 9, 3, 11},
            {0, 4, 2, 6},
            {1, 5, 3, 7}
        };

        /// <summary>
        /// The 12 pairs of sibling children that share an interior face, with the face's axis in
        /// the third column. The first child of each pair is on the lower side.
        /// </summary>
        private static readonly int[,] CELLPROC_FACEMASK =
        {
            {0, 4, 0},
            {1, 5, 0},
            {2, 6, 0},
            {3, 7, 0},
            {0, 2, 1},
            {4, 6, 1},
            {1, 3, 1},
            {5, 7, 1},
            {0, 1, 2},
            {2, 3, 2},
            {4, 5, 2},
            {6, 7, 2}
        };

        /// <summary>
        /// The six groups of four children around an interior edge of a node, with the edge's axis
        /// last. For example, children 0–3 all have x=0 and meet along a line running in x.
        /// </summary>
        private static readonly int[,] CELLPROC_EDGEMASK =
        {
            {0, 1, 2, 3, 0},
            {4, 5, 6, 7, 0},
            {0, 4, 1, 5, 1},
            {2, 6, 3, 7, 1},
            {0, 2, 4, 6, 2},
            {1, 3, 5, 7, 2}
        };

        /// <summary>
        /// For two nodes adjacent along axis dir: the four child pairs that touch across the shared
        /// face, given as (child of the lower node, child of the upper node), plus their axis.
        /// </summary>
        private static readonly int[,,] FACEPROC_FACEMASK =
        {
            {{4, 0, 0}, {5, 1, 0}, {6, 2, 0}, {7, 3, 0}},
            {{2, 0, 1}, {6, 4, 1}, {3, 1, 1}, {7, 5, 1}},
            {{1, 0, 2}, {3, 2, 2}, {5, 4, 2}, {7, 6, 2}}
        };

        /// <summary>
        /// For each of the four edges lying in a shared face: a row of FACE_NODE_ORDER choosing
        /// which of the two nodes supplies each edge node, then four child indices, then the edge's
        /// axis.
        /// </summary>
        private static readonly int[,,] FACEPROC_EDGEMASK = new int[,,]
        {
            {{1, 4, 0, 5, 1, 1}, {1, 6, 2, 7, 3, 1}, {0, 4, 6, 0, 2, 2}, {0, 5, 7, 1, 3, 2}},
            {{0, 2, 3, 0, 1, 0}, {0, 6, 7, 4, 5, 0}, {1, 2, 0, 6, 4, 2}, {1, 3, 1, 7, 5, 2}},
            {{1, 1, 0, 3, 2, 0}, {1, 5, 4, 7, 6, 0}, {0, 1, 5, 0, 4, 1}, {0, 3, 7, 2, 6, 1}}
        };

        /// <summary>
        /// Splits an edge along dir into two halves, giving the child to take from each of the four
        /// surrounding nodes plus the axis.
        /// </summary>
        private static readonly int[,,] EDGEPROC_EDGEMASK = new int[,,]
        {
            {{3, 2, 1, 0, 0}, {7, 6, 5, 4, 0}},
            {{5, 1, 4, 0, 1}, {7, 3, 6, 2, 1}},
            {{6, 4, 2, 0, 2}, {7, 5, 3, 1, 2}}
        };

        /// <summary>
        /// For each of the four nodes around an edge along dir, which of that node's 12 cube edges
        /// is the shared one. For x, node 0 uses edge 3 (corners 3 and 7), its high-y, high-z edge.
        /// </summary>
        private static readonly int[,] PROCESS_EDGEMASK =
        {
            {3, 2, 1, 0},
            {7, 5, 6, 4},
            {11, 10, 9, 8}
        };

        /// <summary>
        /// Row 0 picks nodes 0,0,1,1 and row 1 picks nodes 0,1,0,1.
        /// </summary>
        private static readonly int[,] FACE_NODE_ORDER =
        {
            {0, 0, 1, 1},
            {0, 1, 0, 1}
        };

        #endregion

        /// <summary>
        /// Produces the same Data layout as Contour, filled by NativeMethods.DualContouring.
        /// </summary>
        public static Data ContourIspc(ScalarField scalarField)
        {
            int stride = scalarField.UpperRange;
            Data data = new Data(scalarField.CellCount, stride);

            NativeMethods.DualContouring(scalarField, data);
            return data;
        }

        public static Data Contour(ScalarField scalarField)
        {
            int stride = scalarField.UpperRange;
            Data data = new Data(scalarField.CellCount, stride);

            // w is the z coordinate. Cells are visited x-fastest, matching the cell index, so
            // compact indices follow scan order.
            for (int w = 0; w < stride; w++)
            for (int y = 0; y < stride; y++)
            for (int x = 0; x < stride; x++)
            {
                // STEP 1: get the digital signal where signal under isolevel is 0 and above is 1
                // cube is all 1's if (i & (1 << j)) is true
                int mc = 0;
                float[] values = new float[8];
                for (int k = 0; k < 8; k++)
                {
                    Int3 p = new Int3(x, y, w) + CHILD_OFFSETS[k];

                    // Corner coordinates reach stride, one past the last cell, so the field is
                    // read on a (stride+1)³ lattice.
                    values[k] = scalarField.Load(p.X, p.Y, p.Z);
                    mc |= (values[k] > 0) ? 1 << k : 0;
                }

                int cell = x + y * data.Strides[0] + w * data.Strides[1];
                data.MCCases[cell] = mc;
                // A mask of 0 or 255 means every corner is on one side. The mask is still stored
                // so that lookups such as TryGet can reject the cell.
                if (mc == 0 || mc == 255) continue;

                // STEP 2: Find the vertices where the surface intersects the cube
                //        these values will be averaged later
                Vector3 mass = Vector3.Zero;
                Vector3 normal = Vector3.Zero;
                QEF qef = new QEF();
                int crossings = 0;
                // Edges are taken in EDGE_MAP order, so when more than MaxCrossing edges change
                // sign, the later ones are dropped.
                for (int i = 0; i < 12 && crossings < MaxCrossing; i++)
                {
                    int c0 = EDGE_MAP[i, 0];
                    int c1 = EDGE_MAP[i, 1];

                    int m0 = (mc >> c0) & 1;
                    int m1 = (mc >> c1) & 1;
                    if ((m0 ^ m1) != 0)
                    {
                        Vector3 p0 = new Vector3(x + CHILD_OFFSETS[c0].X, y + CHILD_OFFSETS[c0].Y,
                            w + CHILD_OFFSETS[c0].Z);
                        Vector3 p1 = new Vector3(x + CHILD_OFFSETS[c1].X, y + CHILD_OFFSETS[c1].Y,
                            w + CHILD_OFFSETS[c1].Z);

                        // The normal is evaluated at the raster-space point before conversion,
                        // while Mass and the QEF receive the world-space point.
                        float t = GetRoot(values[c0], values[c1]);
                        Vector3 p = Vector3.Lerp(p0, p1, t);
                        Vector3 n = scalarField.Normal(p);
                        p = scalarField.RasterToWorld(p);

                        crossings++;

                        qef.Add(p, n);
                        normal += n;
                        // Running mean: after k crossings, mass is the average of the k points.
                        // Example: points (0,0,0) then (2,0,0) give (0,0,0), then (1,0,0).
                        mass += 1f / crossings * (p - mass);
                    }
                }

                // STEP 3: Create the vertex
                normal = Vector3.Normalize(normal);
                // Compact slots are assigned in scan order, one for each cell the surface crosses.
                data.CellMappings[cell] = data.ActiveCellCount;
                data.QEF[data.ActiveCellCount] = qef;
                data.Mass[data.ActiveCellCount] = mass;
                data.Normal[data.ActiveCellCount] = normal;

                data.ActiveCellCount++;
            }

            return data;
        }

        // top level
        public static void ContourCellProc(OctreeNode node, List<Face> faces, CancellationToken cancellationToken)
        {
            // Leaves have no interior. For an internal node, the children are processed first,
            // then the 12 faces and 6 edges between children. Missing children arrive as null and
            // are ignored by the callees.
            if (node.IsLeaf) return;

            for (int i = 0; i < 8; i++)
                if (node.Childs[i] != null)
                    ContourCellProc(node.Childs[i], faces, cancellationToken);

            for (int i = 0; i < 12; i++)
            {
                OctreeNode[] faceNodes =
                {
                    node.Childs[CELLPROC_FACEMASK[i, 0]],
                    node.Childs[CELLPROC_FACEMASK[i, 1]]
                };

                ContourFaceProc(faceNodes, CELLPROC_FACEMASK[i, 2], faces, cancellationToken);
            }

            for (int i = 0; i < 6; i++)
            {
                OctreeNode[] edgeNodes = new OctreeNode[4];
                for (int j = 0; j < 4; j++)
                    edgeNodes[j] = node.Childs[CELLPROC_EDGEMASK[i, j]];

                ContourEdgeProc(edgeNodes, CELLPROC_EDGEMASK[i, 4], faces, cancellationToken);
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        public static void ContourFaceProc(OctreeNode[] nodes, int dir, List<Face> faces,
            CancellationToken cancellationToken)
        {
            // A face missing a node on either side yields nothing. Two leaves sharing a face add
            // nothing here; triangles come only from ContourEdgeProc.
            if (nodes[0] == null || nodes[1] == null) return;

            if (nodes[0].IsLeaf && nodes[1].IsLeaf) return;

            for (int i = 0; i < 4; i++)
            {
                OctreeNode[] faceNodes = new OctreeNode[2];
                for (int j = 0; j < 2; j++)
                {
                    // A leaf stays in place when its neighbour is subdivided, so a large cell is
                    // paired with each smaller cell it touches.
                    if (nodes[j].IsLeaf)
                    {
                        faceNodes[j] = nodes[j];
                        continue;
                    }

                    faceNodes[j] = nodes[j].Childs[FACEPROC_FACEMASK[dir, i, j]];
                }

                ContourFaceProc(faceNodes, FACEPROC_FACEMASK[dir, i, 2], faces, cancellationToken);
            }

            for (int i = 0; i < 4; i++)
            {
                OctreeNode[] edgeNodes = new OctreeNode[4];

                int[] indices =
                {
                    FACEPROC_EDGEMASK[dir, i, 1],
                    FACEPROC_EDGEMASK[dir, i, 2],
                    FACEPROC_EDGEMASK[dir, i, 3],
                    FACEPROC_EDGEMASK[dir, i, 4]
                };

                int order = FACEPROC_EDGEMASK[dir, i, 0];
                for (int j = 0; j < 4; j++)
                {
                    int m = FACE_NODE_ORDER[order, j];
                    if (nodes[m].IsLeaf)
                    {
                        edgeNodes[j] = nodes[m];
                        continue;
                    }

                    edgeNodes[j] = nodes[m].Childs[indices[j]];
                }

                // Each of the four edges inside the shared face is passed on with its own axis.
                ContourEdgeProc(edgeNodes, FACEPROC_EDGEMASK[dir, i, 5], faces, cancellationToken);
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        public static void ContourEdgeProc(OctreeNode[] nodes, int dir, List<Face> faces,
            CancellationToken cancellationToken)
        {
            // check
            if (nodes[0] == null ||
                nodes[1] == null ||
                nodes[2] == null ||
                nodes[3] == null)
            {
                return;
            }

            // Only when all four nodes are leaves with Data does the edge become triangles.
            // Otherwise each non-leaf is replaced by its child on each half of the edge, and both
            // halves are recursed.
            if (nodes[0].IsLeaf && nodes[1].IsLeaf && nodes[2].IsLeaf && nodes[3].IsLeaf)
            {
                if (nodes[0].Data != null && nodes[1].Data != null && nodes[2].Data != null && nodes[3].Data != null)
                    ContourProcessEdge(nodes, dir, faces, cancellationToken);
            }
            else
            {
                // recursion
                for (int i = 0; i < 2; i++)
                {
                    OctreeNode[] edgeNodes = new OctreeNode[4];

                    int[] indices =
                    {
                        EDGEPROC_EDGEMASK[dir, i, 0],
                        EDGEPROC_EDGEMASK[dir, i, 1],
                        EDGEPROC_EDGEMASK[dir, i, 2],
                        EDGEPROC_EDGEMASK[dir, i, 3]
                    };

                    for (int j = 0; j < 4; j++)
                    {
                        if (nodes[j].IsLeaf)
                        {
                            edgeNodes[j] = nodes[j];
                            continue;
                        }

                        edgeNodes[j] = nodes[j].Childs[indices[j]];
                    }

                    ContourEdgeProc(edgeNodes, EDGEPROC_EDGEMASK[dir, i, 4], faces, cancellationToken);
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Linear zero crossing between values a and b, as a fraction of the way from a. It returns
        /// 0 or 1 when an end value is zero, and 0.5 when the two values are equal. Example: a=-1,
        /// b=3 gives 1/4 = 0.25.
        /// </summary>
        public static float GetRoot(float a, float b)
        {
            if (MathUtil.IsZero(a)) return 0;
            if (MathUtil.IsZero(b)) return 1;
            float denom = b - a;
            if (MathUtil.IsZero(denom)) return 0.5f;
            return -a / denom;
        }

        /// <summary>
        /// Uses the smallest of the four nodes, the first one on ties. Its sign change decides
        /// whether triangles are emitted, and the sign of its first edge corner decides the
        /// winding.
        /// </summary>
        private static void ContourProcessEdge(OctreeNode[] nodes, int dir, List<Face> faces,
            CancellationToken cancellationToken)
        {
            int minSize = int.MaxValue;
            int minIndex = 0;
            int[] indices = new[] {-1, -1, -1, -1};
            bool flip = false;

            bool[] signChange = new bool[4];
            for (int i = 0; i < 4; i++)
            {
                int edge = PROCESS_EDGEMASK[dir, i];
                int c1 = EDGE_MAP[edge, 0];
                int c2 = EDGE_MAP[edge, 1];

                // c1 and c2 are the ends of this node's copy of the shared edge, with c1 the one
                // EDGE_MAP lists first.
                int m1 = (nodes[i].Data.MCCase >> c1) & 1;
                int m2 = (nodes[i].Data.MCCase >> c2) & 1;

                if (nodes[i].Size < minSize)
                {
                    minSize = nodes[i].Size;
                    minIndex = i;
                    flip = m1 != 0;
                }

                indices[i] = nodes[i].Data.Index;

                signChange[i] = (m1 ^ m2) == 1;
            }

            // The quad is split along nodes 0–3 when their normals agree more than those of nodes
            // 1 and 2; otherwise it is split along 1–2. Example: indices a,b,c,d with no flip and
            // a 0–3 split give (a,b,d) and (a,d,c). flip swaps the last two indices of each
            // triangle, reversing the winding.
            if (signChange[minIndex])
            {
                float d13 = Vector3.Dot(nodes[0].Data.N, nodes[3].Data.N);
                float d24 = Vector3.Dot(nodes[1].Data.N, nodes[2].Data.N);
                if (!flip)
                {
                    if (d13 > d24)
                    {
                        faces.Add(new Face(indices[0], indices[1], indices[3]));
                        faces.Add(new Face(indices[0], indices[3], indices[2]));
                    }
                    else
                    {
                        faces.Add(new Face(indices[1], indices[3], indices[2]));
                        faces.Add(new Face(indices[1], indices[2], indices[0]));
                    }
                }
                else
                {
                    if (d13 > d24)
                    {
                        faces.Add(new Face(indices[0], indices[3], indices[1]));
                        faces.Add(new Face(indices[0], indices[2], indices[3]));
                    }
                    else
                    {
                        faces.Add(new Face(indices[1], indices[2], indices[3]));
                        faces.Add(new Face(indices[1], indices[0], indices[2]));
                    }
                }
            }

            cancellationToken.ThrowIfCancellationRequested();
        }
    }
}
