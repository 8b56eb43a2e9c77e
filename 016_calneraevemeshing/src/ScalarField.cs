/*
 * Holds a cube of Size³ float samples in one array with x varying fastest, placed in world space
 * by Origin, the integer Offset and per-axis Spacing. Load and Store address samples directly,
 * while Fetch clamps to the cube so reads past an edge repeat the border sample. Sample builds
 * trilinear interpolation on Fetch, Gradient and Normal difference Sample, and Fill evaluates a
 * world-space function at every sample.
 */
using SharpDX;
using System;

namespace calnera.eve.meshing
{
    /// <summary>
    /// A scalar field is a discrete 3d function of a single scalar.
    /// </summary>
    // Assumes x-fastest memory layout
    public class ScalarField
    {
        private const float GradientEpsilon = 0.5f;

        private float[] elements;

        public ScalarField(Vector3 origin, Int3 offset, int size, Vector3 spacing)
        {
            if (size <= 0)
                throw new ArgumentException("Invalid size.");

            // Grid/raster space
            Offset = offset;

            // World space
            Spacing = spacing;
            Origin = origin;

            // Raster/world space
            Size = size;
            // Largest valid index on each axis; with Size 4 the samples are 0..3 and there are 3
            // cells per axis between them.
            UpperRange = Size - 1;

            // Element steps for one y step and one z step; an x step is 1.
            Strides = new[] { Size, Size * Size };
            ElementCount = Strides[1] * Size;

            elements = new float[ElementCount];
        }

        // NOTE: disregarding border cells by subtracting second layer
        public int CellCount => (UpperRange) * (UpperRange) * (UpperRange);
        public int Size { get; }
        public int UpperRange { get; }
        public int ElementCount { get; }
        public int[] Strides { get; }
        public Memory<float> Buffer => new Memory<float>(elements);
        public Span<float> Span => new Span<float>(elements);

        public BoundingBox Bounds
        {
            get
            {
                Vector3 min = Origin + (Vector3)Offset * Spacing;
                Vector3 max = min + Size * Spacing;
                return new BoundingBox(min, max);
            }
        }

        public Span<float> Slice(int x, int y, int z, int length)
        {
            // Only the end of the slice is bounds-checked, so a long slice continues through the
            // following rows in memory.
            var start = LinearIndex(x, y, z);

            // Invalid length
            if (start + length > ElementCount)
                throw new ArgumentOutOfRangeException("length");

            return new Span<float>(elements, start, length);
        }

        public Int3 Offset { get; }
        public Vector3 Spacing { get; }
        public Vector3 Origin { get; }

        /// <summary>
        /// E.g. with Size 4, (1,2,3) maps to 1 + 2·4 + 3·16 = 57, and Subscript(57) gives back 57 %
        /// 4 = 1, (57 % 16) / 4 = 2 and 57 / 16 = 3.
        /// </summary>
        public int LinearIndex(int x, int y, int z) => x + (y * Strides[0]) + (z * Strides[1]);
        public Int3 Subscript(int linearIndex) => new Int3(
            linearIndex % Strides[0],
            linearIndex % Strides[1] / Strides[0],
            linearIndex / Strides[1]);

        public float Load(int x, int y, int z)
        {
            // Each coordinate must be in 0..UpperRange, since only the final array index is
            // range-checked.
            var index = LinearIndex(x, y, z);
            return elements[index];
        }

        public void Store(int x, int y, int z, float value)
        {
            var index = LinearIndex(x, y, z);
            elements[index] = value;
        }

        public float Fetch(int x, int y, int z)
        {
            // Clamping repeats the edge samples, so interpolation and gradients at the border read
            // no data outside the cube.
            x = MathUtil.Clamp(x, 0, UpperRange);
            y = MathUtil.Clamp(y, 0, UpperRange);
            z = MathUtil.Clamp(z, 0, UpperRange);
            return Load(x, y, z);
        }

        public float Sample(Vector3 p) => Sample(p.X, p.Y, p.Z);
        public float Sample(float x, float y, float z)
        {
            // Lower bound
            int ix = (int)x;
            int iy = (int)y;
            int iz = (int)z;

            // The remaining fraction
            float tx = x - ix;
            float ty = y - iy;
            float tz = z - iz;

            // Corner names give the x, y, z step from (ix, iy, iz); e.g. x = 1.25 gives ix 1 and
            // tx 0.25, so the x lerps weight index 1 by 0.75 and index 2 by 0.25.
            float c000 = Fetch(ix, iy, iz);
            float c100 = Fetch(ix + 1, iy, iz);
            float c010 = Fetch(ix, iy + 1, iz);
            float c110 = Fetch(ix + 1, iy + 1, iz);
            float c001 = Fetch(ix, iy, iz + 1);
            float c101 = Fetch(ix + 1, iy, iz + 1);
            float c011 = Fetch(ix, iy + 1, iz + 1);
            float c111 = Fetch(ix + 1, iy + 1, iz + 1);

            // Lerp on the x axis
            float x00 = MathUtil.Lerp(c000, c100, tx);
            float x10 = MathUtil.Lerp(c010, c110, tx);
            float x01 = MathUtil.Lerp(c001, c101, tx);
            float x11 = MathUtil.Lerp(c011, c111, tx);

            // Lerp on the y axis
            float y0 = MathUtil.Lerp(x00, x10, ty);
            float y1 = MathUtil.Lerp(x01, x11, ty);

            // Lerp on the z axis
            return MathUtil.Lerp(y0, y1, tz);
        }

        public Vector3 Gradient(Vector3 p) => Gradient(p.X, p.Y, p.Z);
        /// <summary>
        /// Per-axis central difference of Sample, then divided component-wise by Spacing.
        /// </summary>
        public Vector3 Gradient(float x, float y, float z)
        {
            // The two samples are 2 × GradientEpsilon = 1 raster unit apart, which is Spacing in
            // world units, so dividing by Spacing gives the derivative per world unit.
            float u = 1.0f;
            return new Vector3(
                (Sample(x + GradientEpsilon, y, z) - Sample(x - GradientEpsilon, y, z)) * u / Spacing.X,
                (Sample(x, y + GradientEpsilon, z) - Sample(x, y - GradientEpsilon, z)) * u / Spacing.Y,
                (Sample(x, y, z + GradientEpsilon) - Sample(x, y, z - GradientEpsilon)) * u / Spacing.Z);
        }

        public Vector3 Normal(Vector3 p) => Normal(p.X, p.Y, p.Z);
        public Vector3 Normal(float x, float y, float z)
        {
            // Negating the gradient points the normal toward decreasing field values.
            return Vector3.Normalize(-Gradient(x, y, z));
        }

        public Vector3 RasterToWorld(Int3 p) => RasterToWorld(p.X, p.Y, p.Z);
        public Vector3 RasterToWorld(Vector3 p) => RasterToWorld(p.X, p.Y, p.Z);
        public Vector3 RasterToWorld(int x, int y, int z) => RasterToWorld((float)x, (float)y, (float)z);
        /// <summary>
        /// Offset is added before scaling, matching Bounds, so raster (0,0,0) lands at Origin +
        /// Offset·Spacing.
        /// </summary>
        public Vector3 RasterToWorld(float x, float y, float z) => new Vector3(
            Origin.X + (x + Offset.X) * Spacing.X,
            Origin.Y + (y + Offset.Y) * Spacing.Y,
            Origin.Z + (z + Offset.Z) * Spacing.Z);

        public void Fill(float value) => Array.Fill(elements, value);
        public void Fill(Func<Vector3, float> func)
        {
            for (int i = 0; i < elements.Length; i++)
            {
                // Converts the flat index back to raster coordinates so func receives each
                // sample's world position.
                Int3 p = Subscript(i);
                Vector3 q = RasterToWorld(p);
                elements[i] = func(q);
            }
        }
    }
}
