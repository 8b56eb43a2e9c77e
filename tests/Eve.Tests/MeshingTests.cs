using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using calnera.eve.meshing;
using SharpDX;
using Xunit;

namespace Eve.Tests
{
    public class MeshingTests
    {
        /// <summary>A ball of the given radius round the origin: positive inside, negative outside.</summary>
        private sealed class Ball : IRasterModel
        {
            private readonly float _radius;
            public Ball(float radius) { _radius = radius; }
            public BoundingBox Bounds => new BoundingBox(new Vector3(-1), new Vector3(1));
            public void Sample(ScalarField scalarField) => scalarField.Fill(p => _radius - p.Length());
            public bool HasZeroCrossing(BoundingBox region) => true;
            public void PrepareSampling(BoundingBox region, Int3 samplingResolution, CancellationToken cancellationToken) { }
        }

        /// <summary>A plain implicit model, as the isosurface extraction's data provider is: no raster to prepare.</summary>
        private sealed class Threshold : IImplicitModel
        {
            public BoundingBox Bounds => new BoundingBox(new Vector3(-1), new Vector3(1));
            public void Sample(ScalarField scalarField) => scalarField.Fill(p => 0.6f - Math.Max(Math.Abs(p.X), Math.Max(Math.Abs(p.Y), Math.Abs(p.Z))));
            public bool HasZeroCrossing(BoundingBox region) => true;
        }

        private static (int edges, bool closed) Edges(Face[] faces)
        {
            var count = new Dictionary<(int, int), int>();
            void Add(int a, int b)
            {
                var key = a < b ? (a, b) : (b, a);
                count[key] = count.TryGetValue(key, out var n) ? n + 1 : 1;
            }
            foreach (var f in faces) { Add(f.V0, f.V1); Add(f.V1, f.V2); Add(f.V2, f.V0); }
            return (count.Count, count.Values.All(n => n == 2));
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(true, true)]
        public void SphereFieldGivesAClosedSurfaceOnTheSphere(bool optimizeVertices, bool adaptive)
        {
            var settings = new MesherSettings(new Ball(0.7f), new Int3(32, 32, 32)) { OptimizeVertices = optimizeVertices };
            if (adaptive) settings.SetErrorThreshold(1e-4f);

            var mesh = Mesher.Run(settings, null, CancellationToken.None);

            Assert.False(mesh.IsEmpty);
            float voxel = settings.VoxelSize.X;
            Assert.All(mesh.Vertices, v => Assert.InRange(v.Position.Length(), 0.7f - voxel, 0.7f + voxel));
            var (edges, closed) = Edges(mesh.Faces);
            Assert.True(closed);
            // A closed surface of genus 0: V - E + F = 2.
            Assert.Equal(2, mesh.Vertices.Length - edges + mesh.Faces.Length);
            if (adaptive)
            {
                // Simplification merges cells where the sphere is flat enough.
                var full = Mesher.Run(new MesherSettings(new Ball(0.7f), new Int3(32, 32, 32)) { OptimizeVertices = true }, null, CancellationToken.None);
                Assert.True(mesh.Vertices.Length < full.Vertices.Length, $"{mesh.Vertices.Length} of {full.Vertices.Length} vertices");
            }
        }

        [Fact]
        public void SmoothingKeepsTheSphereAndTurnsNormalsOutwards()
        {
            var mesh = Mesher.Run(new MesherSettings(new Ball(0.7f), new Int3(24, 24, 24)), null, CancellationToken.None);

            mesh.HighOrderSmooth(SmoothType.Cotan, 5, 0.4f, 1.0f);

            Assert.All(mesh.Vertices, v => Assert.InRange(v.Position.Length(), 0.6f, 0.8f));
            // Normals from the face winding point away from the centre (or all towards it).
            var outward = mesh.Vertices.Count(v => Vector3.Dot(v.Normal, v.Position) > 0);
            Assert.True(outward == mesh.Vertices.Length || outward == 0, $"{outward} of {mesh.Vertices.Length} normals point outwards");
        }
    

        [Fact]
        public void IsosurfaceOfAnImplicitFieldIsClosedAndKeptInPlaceByLaplacianSmoothing()
        {
            var mesh = Mesher.Run(new MesherSettings(new Threshold(), new Int3(24, 24, 24)) { OptimizeVertices = true }, null, CancellationToken.None);

            Assert.False(mesh.IsEmpty);
            Assert.True(Edges(mesh.Faces).closed);
            mesh.HighOrderSmooth(SmoothType.Laplacian, 3, 0.4f, 1.0f);
            Assert.All(mesh.Vertices, v => Assert.InRange(Math.Max(Math.Abs(v.Position.X), Math.Max(Math.Abs(v.Position.Y), Math.Abs(v.Position.Z))), 0.45f, 0.7f));
        }
    }
}
