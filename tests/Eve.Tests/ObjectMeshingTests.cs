using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using calnera;
using calnera.browser.preferences;
using calnera.eve;
using calnera.eve.Rendering.Geometry;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.meshing;
using SharpDX;
using Xunit;

namespace Eve.Tests
{
    public class ObjectMeshingTests
    {
        public ObjectMeshingTests()
        {
            if (Browser.PreferencesService == null)
                Browser.PreferencesService = new FilePreferencesService(Path.Combine(Path.GetTempPath(), "eve-tests-preferences.xml"));
        }

        private static SegmentObject Box()
        {
            // No stored geometries: the object's region is its whole bounding box, 8 x 6 x 5 voxels.
            return new SegmentObject { Id = 7, Color = unchecked((int)0xFFFF0000), Bounds = new ObjectBounds(10, 17, 20, 25, 3, 7, 0, 0), Geometries = new List<Geometry>() };
        }

        [Fact]
        public void SegmentedBoxIsMeshedToAClosedSurfaceAroundItAndKeepsItsColour()
        {
            var settings = new ObjectMeshingSettings { SurfaceQuality = SurfaceQuality.High, SmoothingIterations = 2, ErrorToleranceFactor = 0.5f, MaxSurfaceAreaMetricRatio = 1.1f };

            var instance = ObjectMesher.GetGeoInstance(Box(), settings, new MeshingProgressMonitor(CancellationToken.None));

            Assert.NotNull(instance);
            Assert.Equal(new Color3(1f, 0f, 0f), instance.SurfaceColor);
            var geometry = instance.GeometryReference;
            Assert.True(geometry.FaceCount > 0);
            Assert.Equal(geometry._Vertices.Count, geometry._Normals.Count);
            // Every edge is shared by two triangles: the surface is closed.
            var edges = new Dictionary<(int, int), int>();
            foreach (var f in geometry._Faces)
                foreach (var (a, b) in new[] { (f.V0, f.V1), (f.V1, f.V2), (f.V2, f.V0) })
                {
                    var key = a < b ? (a, b) : (b, a);
                    edges[key] = edges.TryGetValue(key, out var n) ? n + 1 : 1;
                }
            Assert.All(edges.Values, n => Assert.Equal(2, n));
            // Vertices lie round the box: the world positions span about its 8 x 6 x 5 extent.
            var world = geometry._Vertices.Select(v => (Vector3)v + instance.Position).ToList();
            Assert.InRange(world.Max(v => v.X) - world.Min(v => v.X), 5f, 10f);
            Assert.InRange(world.Max(v => v.Z) - world.Min(v => v.Z), 3f, 7f);
        }

        [Fact]
        public void MeshIsSavedForTheObjectStoreAndLoadedBackAsTheSameGeometry()
        {
            var settings = new ObjectMeshingSettings { SurfaceQuality = SurfaceQuality.Medium, SmoothingIterations = 0 };
            var mesherResult = ObjectMesher.GetMesh(Box(), settings, new MeshingProgressMonitor(CancellationToken.None));
            var geometry = new CachedGeometry { Id = 7, Geometry = MeshUtilities.InstanceFromTriangleMesh(MeshUtilities.ConvertToTriangleMesh(mesherResult)) };
            geometry.Geometry.Scaling = new Vector3(1, 1, 2.5f);

            var stored = MeshSerialization.SerializeGeometry(geometry);
            var loaded = MeshSerialization.DeserializeMesh(stored, null, Vector3.Zero);

            var before = geometry.Geometry.GeometryReference;
            var after = loaded.Geometry.GeometryReference;
            Assert.Equal(before.FaceCount, after.FaceCount);
            Assert.Equal(before._Vertices, after._Vertices);
            Assert.Equal(new Vector3(1, 1, 2.5f), loaded.Geometry.Scaling);
            Assert.Equal(before._Faces.Select(f => (f.V0, f.V1, f.V2)), after._Faces.Select(f => (f.V0, f.V1, f.V2)));
        }

        [Fact]
        public void MeshMetadataWithADecimalValueIsSavedAndLoadedBackWithTheOtherSettings()
        {
            var settings = new ObjectMeshingSettings { SurfaceQuality = SurfaceQuality.Medium, SmoothingIterations = 0 };
            var mesherResult = ObjectMesher.GetMesh(Box(), settings, new MeshingProgressMonitor(CancellationToken.None));
            var geometry = new CachedGeometry { Id = 7, Geometry = MeshUtilities.InstanceFromTriangleMesh(MeshUtilities.ConvertToTriangleMesh(mesherResult)) };
            geometry.Metadata["Spacing"] = 0.5;
            geometry.Quality = 80;

            var loaded = MeshSerialization.DeserializeMesh(MeshSerialization.SerializeGeometry(geometry), null, Vector3.Zero);

            Assert.Equal(80, loaded.Quality);
            Assert.Equal("0.5", (string)loaded.Metadata["Spacing"]);
        }
            [Fact]
        public void ObjectsExportedAsObjAreScaledByThePixelSizeAndReadBack()
        {
            if (Browser.Product == null)
                Browser.Product = new calneraPro.CalneraProduct();
            var settings = new ObjectMeshingSettings { SurfaceQuality = SurfaceQuality.Medium, SmoothingIterations = 0 };
            var mesh = MeshUtilities.ConvertToTriangleMesh(ObjectMesher.GetMesh(Box(), settings, new MeshingProgressMonitor(CancellationToken.None)));
            var instance = MeshUtilities.InstanceFromTriangleMesh(mesh);
            instance.SurfaceColor = new Color3(1f, 0f, 0f);
            var folder = Path.Combine(Path.GetTempPath(), "eve-obj-" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "objects.obj");

            ObjFileWriter.ExportObjects(new calnera.ImageAbstraction.NullProgressMonitor(), Vector3.One, file,
                new List<ObjectGeometry> { new ObjectGeometry(7, 0, "", instance) }, new Vector3(0.5f, 0.5f, 2f));

            var lines = File.ReadAllLines(file);
            Assert.Equal(mesh.FaceCount, lines.Count(l => l.StartsWith("f ")));
            var read = ObjFileReader.LoadTriangleMeshes(file, new calnera.ImageAbstraction.NullProgressMonitor());
            Assert.Single(read);
            Assert.Equal(mesh.FaceCount, read[0].FaceCount);
            // Positions are in micrometres: x and y halved, z doubled.
            var zs = Enumerable.Range(0, read[0].VertexCount).Select(i => read[0].GetPosition(i).Z).ToList();
            var zsBefore = Enumerable.Range(0, mesh.VertexCount).Select(i => mesh.GetPosition(i).Z).ToList();
            Assert.Equal(2f * (zsBefore.Max() - zsBefore.Min()), zs.Max() - zs.Min(), 3);
            Directory.Delete(folder, true);
            // The material file's name is joined with a backslash; without path mapping it lands beside the folder.
            File.Delete(folder + "\\objects.mtl");
        }

        [Fact]
        public void ObjFileWithTwoObjectsReadsBothWithFileWideIndices()
        {
            var file = Path.Combine(Path.GetTempPath(), "eve-two-objects-" + Guid.NewGuid() + ".obj");
            File.WriteAllLines(file, new[]
            {
                "o first", "v 0 0 0", "v 1 0 0", "v 0 1 0", "f 1 2 3",
                "o second", "v 0 0 1", "v 1 0 1", "v 0 1 1", "f 4 5 6",
            });

            var read = ObjFileReader.LoadTriangleMeshes(file, new calnera.ImageAbstraction.NullProgressMonitor());
            File.Delete(file);

            Assert.Equal(2, read.Count);
            Assert.All(read, mesh => Assert.Equal(1, mesh.FaceCount));
            // The second object's face uses its own vertices, which lie at z = 1.
            Assert.All(Enumerable.Range(0, read[1].VertexCount), i => Assert.Equal(1f, read[1].GetPosition(i).Z));
        }

        [Fact]
        public void CombinedTraceSurfaceIsPlacedWhereItsPartsLie()
        {
            var part = new GeometricObject { GeometryType = GeometryType.Triangles };
            part.addVertex(new Vertex(0, 0, 0));
            part.addVertex(new Vertex(2, 0, 0));
            part.addVertex(new Vertex(0, 2, 0));
            for (var i = 0; i < 3; i++)
                part.addNormal(new Normal(0, 0, 1));
            part.AddFace(new FaceLightweight(0, 1, 2));
            var placed = new GeometryInstance(part, calnera.eve.UsageHint.Read) { Position = new Vector3(10, 20, 30) };

            var surface = MeshUtilities.SealedInstanceFromTriangleMesh(MeshUtilities.ConvertToTriangleMesh(new List<GeometryInstance> { placed }));

            var world = surface.GeometryReference._Vertices.Select(v => (Vector3)v + surface.Position).ToList();
            Assert.Equal(new Vector3(10, 20, 30), world[0]);
            Assert.Equal(new Vector3(12, 20, 30), world[1]);
            Assert.Equal(new Vector3(10, 22, 30), world[2]);
        }
    }
}
