using SharpDX;
using System;

namespace calnera.eve.meshing
{
    /// <summary>
    /// By far the biggest improvement to Dual Contouring is to use a QEF (Quadratic Error Function) instead of for vertex placement. 
    /// The standard DC algorithm places all the vertices at the centroids of the cells, which can blunt the corners of the model. 
    /// Instead the QEF is minimizing with respect to both the surface normal and the point density. 
    /// The result is the insides of the mesh are smooth but sharp features like corners are preserved.
    /// The idea is to place the vertex for each cell to minimize the squared distance to all planes given by the crossings in the cell.
    /// </summary>
    internal class QEFSolver
    {
        /// <summary>
        /// Normal equations of the plane-distance least squares. ATA sums n·nᵀ with only the upper
        /// triangle stored, ATb sums (n·p)n, and bTb sums (n·p)². Mass is the running mean of the
        /// added points.
        /// </summary>
        internal class Data
        {
            public float ATA00;
            public float ATA01;
            public float ATA02;
            public float ATA11;
            public float ATA12;
            public float ATA22;

            public float ATb_x;
            public float ATb_z;
            public float ATb_y;

            public float bTb;
            public Vector3 Mass;

            /// <summary>
            /// The lower triangle mirrors the upper one, so the matrix is exactly symmetric.
            /// </summary>
            public Matrix3x3 ATA => new Matrix3x3(
                ATA00, ATA01, ATA02,
                ATA01, ATA11, ATA12,
                ATA02, ATA12, ATA22);

            public Vector3 ATb => new Vector3(ATb_x, ATb_y, ATb_z);

            public void Clear()
            {
                ATA00 = 0;
                ATA01 = 0;
                ATA02 = 0;
                ATA11 = 0;
                ATA12 = 0;
                ATA22 = 0;

                ATb_x = 0;
                ATb_z = 0;
                ATb_y = 0;

                bTb = 0;
                Mass = Vector3.Zero;
            }

            public override string ToString()
            {
                return string.Format("ATA = \n{0}\nATb = {1}\nbTb = {2}\nPmass = {3}\n", ATA, ATb, bTb, Mass);
            }

            public void CopyTo(Data other)
            {
                other.ATA00 = ATA00;
                other.ATA01 = ATA01;
                other.ATA02 = ATA02;
                other.ATA11 = ATA11;
                other.ATA12 = ATA12;
                other.ATA22 = ATA22;

                other.ATb_x = ATb_x;
                other.ATb_y = ATb_y;
                other.ATb_z = ATb_z;

                other.bTb = bTb;
                other.Mass = Mass;
            }

            public Data Clone()
            {
                Data clone = new Data();
                CopyTo(clone);
                return clone;
            }
        }

        /// <summary>
        /// ATA and ATb are cached copies of data, refreshed by Solve and by GetError before a
        /// solve.
        /// </summary>
        private Data data;
        private Matrix3x3 ATA;
        private Vector3 ATb;
        private Vector3 minimizer;
        private int count;

        public QEFSolver() 
        {
            data = new Data();
        }

        /// <summary>
        /// The given data counts as one sample in the running mean of Mass, so count starts at 1.
        /// The default constructor starts at 0.
        /// </summary>
        public QEFSolver(Data data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            this.data = data;
            count = 1;
        }

        public bool HasSolution { get; private set; }
        /// <summary>
        /// Available only after Solve. Any Add or Reset clears HasSolution.
        /// </summary>
        public float Error 
        {
            get 
            {
                if (!HasSolution)
                    throw new InvalidOperationException("QEF not solved.");
                return GetError(minimizer);
            }
        }
        public Vector3 Minimizer => minimizer;
        public Vector3 Mass => data.Mass;

        public void Add(Vector3 p, Vector3 n)
        {
            // A new plane makes a previous minimizer and the cached matrices stale.
            HasSolution = false;

            data.ATA00 += n.X * n.X;
            data.ATA01 += n.X * n.Y;
            data.ATA02 += n.X * n.Z;
            data.ATA11 += n.Y * n.Y;
            data.ATA12 += n.Y * n.Z;
            data.ATA22 += n.Z * n.Z;

            // The plane through p with unit normal n has the residual n·x − d. With unit normals,
            // these sums make GetError the total squared distance to the planes.
            float d = Vector3.Dot(n, p);
            data.ATb_x += d * n.X;
            data.ATb_y += d * n.Y;
            data.ATb_z += d * n.Z;
            data.bTb += d * d;

            // Running mean of the points. Adding x=0 then x=2 to an empty solver gives Mass 0
            // (count 1, weight 1), then 1 (count 2, weight 1/2).
            count++;
            data.Mass += 1.0f / count * (p - data.Mass);
        }

        public void Add(Data other)
        {
            HasSolution = false;

            data.ATA00 += other.ATA00;
            data.ATA01 += other.ATA01;
            data.ATA02 += other.ATA02;
            data.ATA11 += other.ATA11;
            data.ATA12 += other.ATA12;
            data.ATA22 += other.ATA22;

            data.ATb_x += other.ATb_x;
            data.ATb_y += other.ATb_y;
            data.ATb_z += other.ATb_z;

            data.bTb += other.bTb;

            // The other mass point counts as a single sample, however many points built it.
            count++;
            data.Mass += 1.0f / count * (other.Mass - data.Mass);
        }

        public void Reset()
        {
            HasSolution = false;
            data.Clear();
            count = 0;
        }

        public Data GetData()
        {
            return data.Clone();
        }

        public float GetError(Vector3 x)
        {
            // Before Solve the cached matrices may be stale, so they are refreshed from data.
            // After Solve they already match.
            if(!HasSolution)
            {
                ATA = data.ATA;
                ATb = data.ATb;
            }

            Vector3 temp = MultiplySymmetric(ATA, x);
            // Evaluates xᵀ·ATA·x − 2x·ATb + bTb.
            return Vector3.Dot(x, temp) - 2.0f * Vector3.Dot(x, ATb) + data.bTb;
        }

        public float Solve(out Vector3 outX)
        {
            if (count == 0)
                throw new InvalidOperationException("Empty qef");

            // Solving around the mass point means directions the pseudo-inverse discards (flat or
            // edge-only cells) stay at the mass point instead of drifting toward the origin.
            Vector3 mass_point = data.Mass;
            ATA = data.ATA;
            ATb = data.ATb;

            // Compute A^T * A * massPoint
            Vector3 pmulAtA = MultiplySymmetric(ATA, mass_point);

            // Solve Ax = b
            Vector3 tempb = ATb - pmulAtA;
            // Solves for the offset from the mass point. sigma is the squared residual of this
            // shifted system, not the plane error.
            float sigma = SVD.SolveSymmetric(ATA, tempb, out minimizer);

            // Translate result back to world coords
            minimizer += mass_point;
            outX = minimizer;

            HasSolution = true;
            return sigma;
        }

        /// <summary>
        /// Multiplies by columns. This equals M·v only because M is symmetric.
        /// </summary>
        private Vector3 MultiplySymmetric(Matrix3x3 M, Vector3 v)
        {
            return new Vector3(v.X * M.M11 + v.Y * M.M21 + v.Z * M.M31,
                                    v.X * M.M12 + v.Y * M.M22 + v.Z * M.M32,
                                    v.X * M.M13 + v.Y * M.M23 + v.Z * M.M33);
        }
    }
}
