/*
 * Converts between the stored Mesh model and the renderable CachedGeometry, using TriangleMesh as
 * the intermediate form in both directions. DeserializeMesh copies positions, normals and faces
 * into a GeometricObject and moves the stored position and transform onto the GeometryInstance.
 * SerializeGeometry walks the same data back, adding the metadata entries as well. The two
 * legacy-position helpers compute centre points that callers can pass as the legacyPosition
 * argument.
 */
using calnera.eve;
using calnera.eve.Rendering.Geometry;
using calnera.ImageAbstraction;

using SharpDX;

using Color3 = SharpDX.Color3;

namespace calnera.objectstore.meshing;

public static class MeshSerialization
{
    /// <summary>
    /// Centre of inclusive voxel bounds, measured to the far edge of the last voxel. For example,
    /// X1 = 0 and X2 = 9 give (9 + 0 + 1) * 0.5 = 5, the middle of a ten-voxel span.
    /// </summary>
    public static Vector3 GetLegacySegmentPosition(ObjectBounds bounds)
        => new Vector3(
            (bounds.X2 + bounds.X1 + 1) * 0.5f,
            (bounds.Y2 + bounds.Y1 + 1) * 0.5f,
            (bounds.Z2 + bounds.Z1 + 1) * 0.5f);

    /// <summary>
    /// Image origin plus half its size. For example, X = 10 and SizeX = 20 give 20. A null image
    /// yields the zero vector.
    /// </summary>
    public static Vector3 GetLegacySurfacePosition(IImage5D image)
    {
        if (image is null)
        {
            return default(Vector3);
        }

        var bounds = image.Bounds;
        var size = new Vector3(bounds.SizeX, bounds.SizeY, bounds.SizeZ);
        return size / 2 + new Vector3(bounds.X, bounds.Y, bounds.Z);
    }

    /// <summary>
    /// Returns null when TriangleMeshIO produces no mesh. Vertices and normals are appended in the
    /// same index order, so face indices copied below keep pointing at the same corners.
    /// </summary>
    public static CachedGeometry DeserializeMesh(Mesh mesh, IImage5D image, Vector3 legacyPosition)
    {
        var trianglemesh = TriangleMeshIO.DeserializeFromModel(mesh, image, legacyPosition);
        if (trianglemesh is null)
        {
            return null;
        }

        var geometricObject = new GeometricObject();
        geometricObject.GeometryType = GeometryType.Triangles;

        for (var vertex_index = 0; vertex_index < trianglemesh.VertexCount; vertex_index++)
        {
            var vertex = trianglemesh.GetPosition(vertex_index);
            var normal = trianglemesh.GetNormal(vertex_index);

            geometricObject.addVertex(new Vertex(vertex.X, vertex.Y, vertex.Z));
            geometricObject.addNormal(new Normal(normal.X, normal.Y, normal.Z));
        }

        for (var face_index = 0; face_index < trianglemesh.FaceCount; face_index++)
        {
            var face = trianglemesh.GetFace(face_index);
            geometricObject.AddFace(new FaceLightweight(face.V0, face.V1, face.V2));
        }

        var geoInst = new GeometryInstance(geometricObject, UsageHint.Read | UsageHint.Static)
        {
            Position = trianglemesh.OriginalPosition,
            Translation = trianglemesh.Transform.Translate,
            Scaling = trianglemesh.Transform.Scale,
            Rotation = trianglemesh.Transform.EulerAngles
        };

        // The triangle mesh's metadata becomes the cached geometry's metadata, which carries
        // Quality and SmoothingIterations along with it.
        return new CachedGeometry() { Id = mesh.Id, Geometry = geoInst, Metadata = trianglemesh.Metadata };
    }

    /// <summary>
    /// Reads normals by the vertex index, so the geometry must hold at least as many normals as
    /// vertices.
    /// </summary>
    public static Mesh SerializeGeometry(CachedGeometry geometry)
    {
        var geometricObject = geometry.Geometry.GeometryReference;

        var trianglemesh = new TriangleMesh(geometricObject.FaceCount, geometricObject._Vertices.Count);
        // Normals are requested before any vertex is added, matching the two-argument AddVertex
        // calls below.
        trianglemesh.RequestNormals();
        trianglemesh.OriginalPosition = geometry.Geometry.Position;

        var geoVertices = geometricObject._Vertices;
        var geoNormals = geometricObject._Normals;
        for (var i = 0; i < geoVertices.Count; ++i)
        {
            trianglemesh.AddVertex(
                new Vector3(geoVertices[i].X, geoVertices[i].Y, geoVertices[i].Z),
                new Vector3(geoNormals[i].X, geoNormals[i].Y, geoNormals[i].Z));
        }

        var geoFaces = geometricObject._Faces;
        for (var i = 0; i < geoFaces.Count; ++i)
        {
            trianglemesh.AddFace(geoFaces[i].V0, geoFaces[i].V1, geoFaces[i].V2);
        }

        trianglemesh.Transform = new Transformation()
        {
            Translate = geometry.Geometry.Translation,
            Scale = geometry.Geometry.Scaling,
            EulerAngles = geometry.Geometry.Rotation
        };

        foreach (var metadatum in geometry.Metadata)
        {
            trianglemesh.Metadata.Add(metadatum.Key, metadatum.Value);
        }

        return TriangleMeshIO.SerializeToModel(trianglemesh);
    }
}
