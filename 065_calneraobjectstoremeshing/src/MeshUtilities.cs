/*
 * Turns mesher output and triangle meshes into renderable GeometryInstances and TriangleMeshes,
 * shifting vertices so their bounding-box centre sits at the origin. That centre is recorded as
 * Position or OriginalPosition, so placement is restored when the instance is drawn or rebuilt.
 * The remaining helpers derive downsampling factors and surface-quality tiers from voxel counts.
 */
using System;
using System.Collections.Generic;

using calnera.eve;
using calnera.eve.meshing;
using calnera.eve.Rendering;
using calnera.eve.Rendering.Geometry;
using calnera.ImageAbstraction;

using SharpDX;

using Color3 = SharpDX.Color3;
using Vertex = calnera.eve.Rendering.Geometry.Vertex;

namespace calnera.objectstore.meshing;

public static class MeshUtilities
{
    /// <summary>
    /// Scaling mutates the caller's MesherResult in place, so the same result must not be converted
    /// twice with a scale.
    /// </summary>
    public static GeometryInstance ConvertMeshToGeometricObject(MesherResult mesh,
        Vector3? scaleToTargetSpace = null,
        UsageHint usageHint = UsageHint.Dynamic)
    {
        // scale positions and renormalize normals in place
        if (scaleToTargetSpace.HasValue && scaleToTargetSpace.Value != Vector3.One)
        {
            for (var i = 0; i < mesh.Vertices.Length; ++i)
            {
                mesh.Vertices[i].Position *= scaleToTargetSpace.Value;
                // Dividing the normal by the scale keeps it perpendicular under non-uniform
                // scaling. For example, scale (2,1,1) turns the normal (1,1,0) into (0.5,1,0),
                // which is then normalized.
                mesh.Vertices[i].Normal = Vector3.Normalize(mesh.Vertices[i].Normal / scaleToTargetSpace.Value);
            }
        }

        // centering - get min and max of mesh
        var minVector = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        // Extreme start values let the first vertex set both bounds. With no vertices the bounds
        // stay at these extremes and the centre is not finite.
        var maxVector = new Vector3(float.MinValue, float.MinValue, float.MinValue);

        foreach (var vertex in mesh.Vertices)
        {
            minVector.X = Math.Min(minVector.X, vertex.Position.X);
            minVector.Y = Math.Min(minVector.Y, vertex.Position.Y);
            minVector.Z = Math.Min(minVector.Z, vertex.Position.Z);

            maxVector.X = Math.Max(maxVector.X, vertex.Position.X);
            maxVector.Y = Math.Max(maxVector.Y, vertex.Position.Y);
            maxVector.Z = Math.Max(maxVector.Z, vertex.Position.Z);
        }

        // Midpoint of the box. For example, min (0,0,0) and max (10,4,2) give a centre of (5,2,1),
        // which is subtracted from every vertex and stored as Position.
        var center = minVector + ((maxVector - minVector) / 2);

        var geoInst = new GeometricObject();
        geoInst.GeometryType = GeometryType.Triangles;

        foreach (var vertex in mesh.Vertices)
        {
            var tmp = vertex.Position - center;
            geoInst.addVertex(new Vertex(tmp.X, tmp.Y, tmp.Z));
            geoInst.addNormal(new Normal(vertex.Normal.X, vertex.Normal.Y, vertex.Normal.Z));
        }

        for (var i = 0; i < mesh.Faces.Length; ++i)
        {
            geoInst.AddFace(new FaceLightweight(mesh.Faces[i].V0, mesh.Faces[i].V1, mesh.Faces[i].V2));
        }

        var color = new Vector3(0, 1f, 1);
        return new GeometryInstance(geoInst, usageHint)
        {
            Visible = true,
            SupportDrop = true,
            SurfaceColor = (Color3)color,
            Position = center
        };
    }

    /// <summary>
    /// Null or empty input yields null. Otherwise it uses the same centring as
    /// ConvertMeshToGeometricObject, but keeps the centre in OriginalPosition.
    /// </summary>
    public static TriangleMesh ConvertToTriangleMesh(MesherResult mesherResult)
    {
        if (mesherResult is null || mesherResult.IsEmpty)
        {
            return null;
        }

        var minVector = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        var maxVector = new Vector3(float.MinValue, float.MinValue, float.MinValue);

        foreach (var vertex in mesherResult.Vertices)
        {
            minVector.X = Math.Min(minVector.X, vertex.Position.X);
            minVector.Y = Math.Min(minVector.Y, vertex.Position.Y);
            minVector.Z = Math.Min(minVector.Z, vertex.Position.Z);

            maxVector.X = Math.Max(maxVector.X, vertex.Position.X);
            maxVector.Y = Math.Max(maxVector.Y, vertex.Position.Y);
            maxVector.Z = Math.Max(maxVector.Z, vertex.Position.Z);
        }

        var center = minVector + ((maxVector - minVector) / 2);

        var mesh = new TriangleMesh(mesherResult.Faces.Length, mesherResult.Vertices.Length);
        mesh.OriginalPosition = center;
        mesh.RequestNormals();
        foreach (var vertex in mesherResult.Vertices)
        {
            mesh.AddVertex(vertex.Position - center, vertex.Normal);
        }

        foreach (var face in mesherResult.Faces)
        {
            mesh.AddFace(face.V0, face.V1, face.V2);
        }

        return mesh;
    }

    public static TriangleMesh ConvertToTriangleMesh(List<GeometryInstance> geometryList)
    {
        if (geometryList is null || geometryList.Count == 0)
        {
            return null;
        }

        var maxFacets = 0;
        foreach (var geoInst in geometryList)
        {
            var meshing = geoInst.GeometryReference;
            maxFacets += meshing.FaceCount;
        }

        // Both capacities come from the summed face count of every instance, including
        // non-triangle instances that are skipped below.
        var mesh = new TriangleMesh(maxFacets, maxFacets);

        mesh.RequestNormals();
        var minVector = new Vector3(float.MaxValue);
        var maxVector = new Vector3(float.MinValue);
        long count = 0;

        // Bounds are taken over the world-space positions of all triangle instances.
        foreach (var boundsGeoInst in geometryList)
        {
            if (boundsGeoInst.GeometryReference.GeometryType == GeometryType.Triangles)
            {
                var boundsVertices = boundsGeoInst.GeometryReference._Vertices;
                for (var i = 0; i < boundsVertices.Count; ++i)
                {
                    var worldPosition = (Vector3)boundsVertices[i] + boundsGeoInst.Position;
                    minVector = Vector3.Min(worldPosition, minVector);
                    maxVector = Vector3.Max(worldPosition, maxVector);
                }
            }
        }

        // If no instance holds triangles, the bounds stay at their start values and the centre is
        // not meaningful.
        var center = (minVector + maxVector) / 2;

        foreach (var meshGeoInst in geometryList)
        {
            if (meshGeoInst.GeometryReference.GeometryType == GeometryType.Triangles)
            {
                var vertices = meshGeoInst.GeometryReference._Vertices;
                var faces = meshGeoInst.GeometryReference._Faces;
                var normals = meshGeoInst.GeometryReference._Normals;

                // One group per triangle instance, named with a five-digit counter (the fourth is
                // "traceSection 00003"). FaceIndex is the face count before this instance's faces
                // are added, so the group covers exactly those faces.
                var group = new TriangleMesh.FacetGroup()
                {
                    Name = $"traceSection {count:00000}",
                    FaceIndex = mesh.FaceCount,
                    FaceCount = faces.Count
                };

                mesh.AddFaceGroup(group);
                count++;

                // Face indices are local to each instance and are shifted past the vertices
                // already added. For example, after a 100-vertex first instance, the face (0,1,2)
                // becomes (100,101,102).
                var vertexOffset = mesh.VertexCount;
                for (var i = 0; i < vertices.Count; ++i)
                {
                    // Vertices are moved to world space by adding the instance Position and stored
                    // relative to the combined centre, which goes into OriginalPosition.
                    mesh.AddVertex(
                        new Vector3(vertices[i].X, vertices[i].Y, vertices[i].Z) + meshGeoInst.Position - center,
                        new Vector3(normals[i].X, normals[i].Y, normals[i].Z));
                }

                foreach (var face in faces)
                {
                    mesh.AddFace(vertexOffset + face.V0, vertexOffset + face.V1, vertexOffset + face.V2);
                }
            }
        }

        mesh.OriginalPosition = center;

        return mesh;
    }

    /// <summary>
    /// Position is set to zero, so the mesh's OriginalPosition is not applied and vertices render
    /// at their stored offsets.
    /// </summary>
    public static GeometryInstance InstanceFromTriangleMesh(TriangleMesh mesh)
    {
        var geoInst = new GeometricObject();
        geoInst.GeometryType = GeometryType.Triangles;

        for (var i = 0; i < mesh.VertexCount; ++i)
        {
            var v = mesh.GetPosition(i);
            geoInst.addVertex(new Vertex(v.X, v.Y, v.Z));

            var n = mesh.GetNormal(i);
            geoInst.addNormal(new Normal(n.X, n.Y, n.Z));
        }

        for (var i = 0; i < mesh.FaceCount; ++i)
        {
            var face = mesh.GetFace(i);
            geoInst.AddFace(new FaceLightweight(face.V0, face.V1, face.V2));
        }

        var color = new Vector3(0, 1f, 1);
        var geoInstance = new GeometryInstance(geoInst, UsageHint.Read | UsageHint.Static)
        {
            Visible = true,
            SupportDrop = true,
            SurfaceColor = (Color3)color,
            Position = Vector3.Zero
        };

        return geoInstance;
    }

    /// <summary>
    /// Builds the object straight from the mesh's vertex, normal and face collections, and places
    /// it at OriginalPosition.
    /// </summary>
    public static GeometryInstance SealedInstanceFromTriangleMesh(TriangleMesh mesh)
    {
        var geoInst = new GeometricObject(mesh.Vertices, mesh.Normals, mesh.Faces);

        var color = new Vector3(0, 1f, 1);
        var geoInstance = new GeometryInstance(geoInst, UsageHint.Read | UsageHint.Static)
        {
            Visible = true,
            SupportDrop = true,
            SurfaceColor = (Color3)color,
            Position = mesh.OriginalPosition
        };

        return geoInstance;
    }

    /// <summary>
    /// Returns per-axis factors whose product keeps about targetVoxelCount voxels, and never
    /// enlarges the data. For example, 1000x1000x50 with a target of 10^7 gives scaling 0.2 and
    /// maxSlice 250, so x and y get sqrt(0.2) ≈ 0.447 while z stays 1.
    /// </summary>
    public static (double scalingX, double scalingY, double scalingZ)
        CalculateDataScaling(int width, int height, int depth, long targetVoxelCount, Vector3? voxelScaling = null)
    {
        if (voxelScaling is null)
        {
            voxelScaling = Vector3.One;
        }

        var totalSize = (long)width * (long)height * (long)depth;
        var scaling = Math.Min(1d, (double)targetVoxelCount / (double)totalSize);

        // The slice count the scale would imply, reduced by the z voxel spacing.
        var maxSlice = depth * (1d / scaling) / voxelScaling.Value.Z;

        // do not scale in z if the scaled slice count stays below both width and height
        if (maxSlice < width && maxSlice < height)
        {
            var scalingXy = Math.Pow(scaling, 1d / 2);
            return (scalingXy, scalingXy, 1);
        }

        // Otherwise all three axes share the reduction, each taking the cube root.
        scaling = Math.Pow(scaling, 1d / 3);
        return (scaling, scaling, scaling);
    }

    public static SurfaceQuality BestQualityForBounds(ObjectBounds bounds)
    {
        var max = new Vector3(bounds.X2, bounds.Y2, bounds.Z2);
        var min = new Vector3(bounds.X1, bounds.Y1, bounds.Z1);
        // Bounds are inclusive, so 0..9 on each axis gives 10x10x10 = 1000 voxels.
        var size = max - min + new Vector3(1f);
        var voxelCount = size.X * size.Y * size.Z;

        return GetHighestSurfaceQuality(voxelCount);
    }

    /// <summary>
    /// Caps are cubes of an edge length; Native is unlimited, and any unlisted value falls back to
    /// the Medium cap.
    /// </summary>
    public static long GetVoxelCountCap(SurfaceQuality surfaceQuality)
    {
        long voxelCount;
        switch (surfaceQuality)
        {
            case SurfaceQuality.ExtraLow:
                voxelCount = (long)Math.Pow(64, 3);
                break;
            case SurfaceQuality.VeryLow:
                voxelCount = (long)Math.Pow(128, 3);
                break;
            case SurfaceQuality.Low:
                voxelCount = (long)Math.Pow(256, 3);
                break;
            case SurfaceQuality.Medium:
                voxelCount = (long)Math.Pow(460, 3);
                break;
            case SurfaceQuality.High:
                voxelCount = (long)Math.Pow(700, 3);
                break;
            case SurfaceQuality.VeryHigh:
                voxelCount = (long)Math.Pow(1024, 3);
                break;
            case SurfaceQuality.Native:
                voxelCount = long.MaxValue;
                break;
            default:
                voxelCount = (long)Math.Pow(460, 3);
                break;
        }

        return voxelCount;
    }

    /// <summary>
    /// Checks the thresholds in order and returns the first tier whose cap holds the count; counts
    /// above the last cap give Native.
    /// </summary>
    public static SurfaceQuality GetHighestSurfaceQuality(float voxelCount)
    {
        if (voxelCount <= ObjectMeshingSettings.SurfaceQualityVoxelCap[0])
        {
            return SurfaceQuality.ExtraLow;
        }

        if (voxelCount <= ObjectMeshingSettings.SurfaceQualityVoxelCap[1])
        {
            return SurfaceQuality.VeryLow;
        }

        if (voxelCount <= ObjectMeshingSettings.SurfaceQualityVoxelCap[2])
        {
            return SurfaceQuality.Low;
        }

        if (voxelCount <= ObjectMeshingSettings.SurfaceQualityVoxelCap[3])
        {
            return SurfaceQuality.Medium;
        }

        if (voxelCount <= ObjectMeshingSettings.SurfaceQualityVoxelCap[4])
        {
            return SurfaceQuality.High;
        }

        if (voxelCount <= ObjectMeshingSettings.SurfaceQualityVoxelCap[5])
        {
            return SurfaceQuality.VeryHigh;
        }

        return SurfaceQuality.Native;
    }
}

/// <summary>
/// A named material that starts with grey ambient, diffuse and specular colours and no texture
/// data.
/// </summary>
public class Material
{
    public string Name;
    public Color3 AmbientColor;
    public Color3 DiffuseColor;
    public Color3 SpecularColor;
    public float SpecularExponent;

    public byte[] TextureFile;

    public Material(string name)
    {
        Name = name;
        AmbientColor = new Color3(.2f, .2f, .2f);
        DiffuseColor = new Color3(.6f, .6f, .6f);
        SpecularColor = new Color3(.3f, .3f, .3f);
        SpecularExponent = .9f;
        TextureFile = null;
    }
}
