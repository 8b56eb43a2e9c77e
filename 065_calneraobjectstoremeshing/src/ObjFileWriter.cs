/*
 * Exports object geometries as a Wavefront OBJ file with a companion MTL material file.
 * ExportObjects first creates one diffuse material per object, keyed by geometry instance id, and
 * writes the MTL under a name that does not overwrite an existing file. It then streams each
 * object into the OBJ through writeToFile, which transforms vertices and normals into world units
 * and offsets face indices by the counts already written. Cancellation during the OBJ pass deletes
 * the partial OBJ.
 */
using static calnera.Browser;
using calnera.eve;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Color = System.Drawing.Color;

namespace calnera.objectstore.meshing;

public static class ObjFileWriter
{
    private static ILogger Logger => LogManager.GetLogger(typeof(ObjFileWriter));

    public static void ExportObjects(IProgressMonitor monitor, Vector3 volumeSizeScaling, string filename,
        List<ObjectGeometry> objectsToExport, Vector3 pixelSize)
    {
        var materials = new List<Material>();
        // Filled with Dictionary.Add, so two objects sharing an instance id throw
        // ArgumentException.
        var materialMapping = new Dictionary<int, string>(); //objectID, materialID

        // create materials
        var materialId = 1;
        foreach (var objectGeo in objectsToExport)
        {
            if (monitor.IsCanceled) return;
            var m = new Material("Material." + materialId++);
            // Object colours are 0-255 channels, while OBJ Kd values are 0-1 floats.
            m.DiffuseColor = new Color3(objectGeo.Color.R / 255.0f, objectGeo.Color.G / 255.0f, objectGeo.Color.B / 255.0f);
            materials.Add(m);
            materialMapping.Add(objectGeo.Geometry.InstanceId, m.Name);
        }

        // create material file
        var mtlBaseFilename = Path.GetDirectoryName(filename) + "\\" + Path.GetFileNameWithoutExtension(filename);
        // If scene.mtl exists, scene1.mtl, scene2.mtl and so on are tried in turn until a free
        // name is found.
        var tmpMtlFilename = mtlBaseFilename + ".mtl";
        var tmpCount = 1;
        while (File.Exists(tmpMtlFilename))
        {
            tmpMtlFilename = mtlBaseFilename + tmpCount + ".mtl";
            tmpCount++;
        }

        // Failures are logged inside writeMaterialMappingToFile and not rethrown, so the OBJ is
        // still written.
        writeMaterialMappingToFile(tmpMtlFilename, materials);

        // write objects to file
        StreamWriter writer = null;
        try
        {
            writer = new StreamWriter(filename);
            // Writer header information
            writer.WriteLine("# " + Product.GetApplicationName());
            // Only the file name is written, so the OBJ refers to the material file relative to
            // its own directory.
            writer.WriteLine("mtllib " + Path.GetFileName(tmpMtlFilename));

            // OBJ indices are global across the file, so each object's indices are shifted by the
            // vertex and normal totals written before it.
            var vertexOffset = 0;
            var normalOffset = 0;

            foreach (var objectGeo in objectsToExport)
            {
                if (monitor.IsCanceled)
                {
                    writer.Close();
                    // Only the OBJ is deleted; the material file written earlier stays in place.
                    File.Delete(filename);
                    return;
                }

                var geo = objectGeo.Geometry;
                writeToFile(writer, geo, materialMapping[geo.InstanceId], vertexOffset, normalOffset, pixelSize);
                vertexOffset += geo.GeometryReference._Vertices.Count;
                normalOffset += geo.GeometryReference._Normals.Count;
                // Progress advances by a fixed 100 units per exported object.
                monitor.Worked(100d);
            }
        }
        finally
        {
            if (writer != null) writer.Close();
        }
    }

    /// <summary>
    /// Writes one newmtl/Kd pair per material in the invariant culture, so decimals use a period
    /// whatever the locale. Errors are logged and swallowed.
    /// </summary>
    private static void writeMaterialMappingToFile(string filename, List<Material> materials)
    {
        StreamWriter writer = null;
        var invariantCulture = CultureInfo.InvariantCulture;
        try
        {
            writer = new StreamWriter(filename);
            // Writer header information
            writer.WriteLine("# " + Product.GetApplicationName());

            foreach (var m in materials)
            {
                writer.WriteLine("newmtl " + m.Name);
                writer.WriteLine("Kd " + m.DiffuseColor.Red.ToString(invariantCulture) + " " + m.DiffuseColor.Green.ToString(invariantCulture) + " " + m.DiffuseColor.Blue.ToString(invariantCulture));
            }
        }
        catch (UnauthorizedAccessException)
        {
            Logger.Error(
                "Error trying to export material: Insufficient rights to access given file.");
        }
        catch (Exception ex)
        {
            Logger.Error("Error trying to export material: " + ex);
        }
        finally
        {
            if (writer != null) writer.Close();
        }
    }

    private static void writeToFile(StreamWriter writer, GeometryInstance geo, string material, int vertexOffset, int normalOffset, Vector3 pixelSize)
    {
        var invariantCulture = CultureInfo.InvariantCulture;

        // Create transformation matrix from transformation definition
        var scaleMatrix = Matrix.Scaling(pixelSize * geo.Scaling);
        var rotX = Matrix.RotationX(-geo.Rotation.X);
        var rotY = Matrix.RotationY(geo.Rotation.Y);
        var rotZ = Matrix.RotationZ(-geo.Rotation.Z);
        var translate = Matrix.Translation(pixelSize * (geo.Position + geo.Translation));
        // SharpDX multiplies row vectors, so this applies scale, then rotations about X, Y and Z,
        // then translation; the X and Z angles are negated and Y is not. Position plus Translation
        // is scaled by pixelSize.
        var trafo = scaleMatrix * rotX * rotY * rotZ * translate;

        // invert rotation for normals transformation
        var invRotZ = Matrix.RotationZ((geo.Rotation.Z));
        var invRotY = Matrix.RotationY(-geo.Rotation.Y);
        var invRotX = Matrix.RotationX(geo.Rotation.X);

        var invScale = Matrix.Scaling(1.0f / (pixelSize * geo.Scaling));

        // Each factor undoes its counterpart in trafo, in reverse order, giving the inverse of the
        // linear part. Transposing that yields the inverse-transpose, which keeps normals
        // perpendicular under non-uniform scale. Translation is omitted because normals are
        // directions.
        var nTrafo = invRotZ * invRotY * invRotX * invScale;
        nTrafo.Transpose();

        writer.WriteLine("g EveObject_" + geo.InstanceId);

        // Write vertices
        var vertices = new List<eve.Rendering.Geometry.Vertex>(geo.GeometryReference._Vertices);
        for (var i = 0; i < vertices.Count; i++)
        {
            var v = new Vector3(vertices[i].X, vertices[i].Y, vertices[i].Z);
            var vt = Vector3.Transform(v, trafo);
            writer.WriteLine("v " + vt.X.ToString(invariantCulture) + " " + vt.Y.ToString(invariantCulture) + " " + vt.Z.ToString(invariantCulture));
        }

        // Write normals
        var normals = new List<eve.Rendering.Geometry.Normal>(geo.GeometryReference._Normals);
        for (var i = 0; i < normals.Count; i++)
        {
            var n = new Vector3(normals[i].X, normals[i].Y, normals[i].Z);
            var nt = Vector3.Transform(n, nTrafo);
            // Scaling changes the normal's length, so it is renormalised.
            nt.Normalize();
            writer.WriteLine("vn " + nt.X.ToString(invariantCulture) + " " + nt.Y.ToString(invariantCulture) + " " +
                             nt.Z.ToString(invariantCulture));
        }

        // use material
        writer.WriteLine("usemtl " + material);

        // write faces
        var faces = new List<eve.Rendering.Geometry.IFace>(geo.GeometryReference._Faces);
        for (var i = 0; i < faces.Count; i++)
        {
            var f = faces[i];
            // Geometry indices are 0-based and OBJ's are 1-based; V0 0 with 100 vertices already
            // written becomes 101.
            var f1 = (f.V0 + 1 + vertexOffset).ToString(invariantCulture) + "//" + (f.N0 + 1 + normalOffset).ToString(invariantCulture);
            var f2 = (f.V1 + 1 + vertexOffset).ToString(invariantCulture) + "//" + (f.N1 + 1 + normalOffset).ToString(invariantCulture);
            var f3 = (f.V2 + 1 + vertexOffset).ToString(invariantCulture) + "//" + (f.N2 + 1 + normalOffset).ToString(invariantCulture);
            writer.WriteLine("f " + f1 + " " + f2 + " " + f3);
        }
    }

}
