/*
 * Reads Wavefront OBJ geometry and its MTL material libraries, then turns every non-empty face
 * group into a renderable instance placed in an image's pixel space. LoadObjFile drives the path:
 * LoadTriangleMeshes calls ParseObjFile, which collects raw vertices, normals, texture coordinates
 * and 1-based face indices per object into MeshObject instances and makes them 0-based with
 * ResolveIndices. Resolve then turns each MeshObject into a TriangleMesh with one vertex per
 * distinct position/normal/texcoord triple. LoadObjFile rescales those vertices to pixel units,
 * compacts each group's vertices, centres them on their centroid and colours them by material.
 * Progress is split over nested SubProgressMonitor objects, and cancellation or a parse error
 * makes the public loaders return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.ImageAbstraction;
using System.IO;
using System.Globalization;
using calnera.eve;
using calnera.eve.support;
using calnera.eve.Rendering.Geometry;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using SharpDX;

namespace calnera.objectstore.meshing
{               
    /// <summary>
    /// Every member shown is static and there are no fields, so calls share no mutable state beyond
    /// the logger.
    /// </summary>
    public class ObjFileReader
    {
        /// <summary>
        /// The logger is looked up on each access rather than cached; the nested MeshObject logs
        /// through it as well.
        /// </summary>
        private static ILogger Logger
        {
            get
            {
                return LogManager.GetLogger(typeof(ObjFileReader));
            }
        }

        /// <summary>
        /// Parses an MTL file into materials in file order, or returns null when the file does not
        /// exist. Property lines that come before the first newmtl are logged and ignored. A number
        /// that Convert.ToSingle cannot parse throws out of this method after the finally block
        /// closes the reader; ParseObjFile catches that and aborts the whole OBJ load.
        /// </summary>
        public static List<Material> ParseMaterialFile(string filename)
        {
            if (!File.Exists(filename))
            {
                return null;
            }

            List<Material> materials = new List<Material>();
            StreamReader file = null;
            // The invariant culture keeps "0.8" meaning eight tenths on machines whose locale uses
            // a comma as the decimal separator.
            var invariantCulture = CultureInfo.InvariantCulture;
            try
            {
                file = new StreamReader(filename);
                Material mat = null;
                while (!file.EndOfStream)
                {
                    string line = file.ReadLine();
                    // The line[0] test is reached only for non-empty lines. An indented comment is
                    // not caught here, but its first token "#" matches no case below, so it is
                    // ignored anyway.
                    if (string.IsNullOrEmpty(line) || (line[0] == '#'))
                    {
                        continue;
                    }

                    // Splitting on single spaces means a run of spaces yields empty tokens, so
                    // values have to be separated by exactly one space to parse.
                    string[] data = line.TrimStart().Split(' ');
                    // A keyword with no argument is skipped, so a bare "newmtl" never opens a
                    // material.
                    if (data.Length > 1)
                    {
                        switch (data[0])
                        {
                            case "newmtl": // Define new material
                                // Each newmtl makes the new material current, and later property
                                // lines modify it until the next newmtl. Duplicate names give
                                // separate entries, and the usemtl lookup in ParseObjFile picks
                                // the first one.
                                mat = new Material(data[1]);
                                materials.Add(mat);
                                break;
                            case "Ns": // Specular exponent
                                if (mat != null)
                                {
                                    mat.SpecularExponent = Convert.ToSingle(data[1], invariantCulture);
                                }
                                else
                                {
                                    Logger.Error("Material name field missing from mtl file " + filename + ".");
                                }
                                break;
                            case "Ka": // Ambient color
                                if (mat != null)
                                {
                                    // Only the first three values are read and any extra tokens
                                    // are ignored. With fewer than three values the error is
                                    // logged and the colour stays as it was.
                                    if (data.Length < 4)
                                    {
                                        Logger.Error("Invalid color detected while reading mtl file " + filename + ": Not enough elements.");
                                    }
                                    else
                                    {
                                        float r = Convert.ToSingle(data[1], invariantCulture);
                                        float g = Convert.ToSingle(data[2], invariantCulture);
                                        float b = Convert.ToSingle(data[3], invariantCulture);
                                        mat.AmbientColor = new Color3(r, g, b);
                                    }
                                }
                                else
                                {
                                    Logger.Error("Material name field missing from mtl file " + filename + ".");
                                }
                                break;
                            case "Kd": // Diffuse color
                                if (mat != null)
                                {
                                    if (data.Length < 4)
                                    {
                                        Logger.Error("Invalid color detected while reading mtl file " + filename + ": Not enough elements.");
                                    }
                                    else
                                    {
                                        float r = Convert.ToSingle(data[1], invariantCulture);
                                        float g = Convert.ToSingle(data[2], invariantCulture);
                                        float b = Convert.ToSingle(data[3], invariantCulture);
                                        mat.DiffuseColor = new Color3(r, g, b);
                                    }
                                }
                                else
                                {
                                    Logger.Error("Material name field missing from mtl file " + filename + ".");
                                }
                                break;
                            case "Ks": // Specular color
                                if (mat != null)
                                {
                                    if (data.Length < 4)
                                    {
                                        Logger.Error("Invalid color detected while reading mtl file " + filename + ": Not enough elements.");
                                    }
                                    else
                                    {
                                        float r = Convert.ToSingle(data[1], invariantCulture);
                                        float g = Convert.ToSingle(data[2], invariantCulture);
                                        float b = Convert.ToSingle(data[3], invariantCulture);
                                        mat.SpecularColor = new Color3(r, g, b);
                                    }
                                }
                                else
                                {
                                    Logger.Error("Material name field missing from mtl file " + filename + ".");
                                }
                                break;
                            case "map_Kd": // Diffuse color map file
                                if (mat != null)
                                {
                                    // A wrong element count is only logged. The code still goes on
                                    // and uses data[1] as the file name, so for a name split by
                                    // spaces only its first word is used.
                                    if (data.Length != 2)
                                    {
                                        Logger.Error("Invalid diffuse map detected while reading mtl file '" + filename + ": Invalid number of elements.");
                                    }
                                    try
                                    {
                                        // The texture path is resolved relative to the MTL file's
                                        // folder. IsInsideFolder rejects names that lead
                                        // elsewhere, such as "../x.png", or a rooted path, for
                                        // which Path.Combine returns the second argument
                                        // unchanged.
                                        var materialFolder = Path.GetDirectoryName(filename);
                                        var textureFile = Path.Combine(materialFolder, data[1]);
                                        if (!IsInsideFolder(materialFolder, textureFile))
                                        {
                                            Logger.Error("Diffuse map for current material '" + mat.Name + "' lies outside the folder of mtl file " + filename + ".");
                                        }
                                        else
                                        {
                                            // The raw, undecoded bytes of the texture file are
                                            // stored on the material.
                                            mat.TextureFile = File.ReadAllBytes(textureFile);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // A read failure is logged and leaves the material without
                                        // a texture, and parsing of the MTL file continues.
                                        Logger.Error("Failed to read diffuse map for current material '" + mat.Name + "': " + e.Message);
                                    }
                                }
                                else
                                {
                                    Logger.Error("Material name field missing from mtl file " + filename + ".");
                                }
                                break;
                        }
                    }
                }
            }
            finally
            {
                // Runs on the normal path and on a thrown parse error alike, so the reader is
                // closed either way.
                if (file != null) file.Close();
            }
            return materials;
        }

        /// <summary>
        /// Returns one GeometryInstance per non-empty face group of every loaded mesh, with
        /// positions in the pixel coordinates of image. Returns null when no mesh could be loaded
        /// or on cancellation. settings chooses between physical scaling (ConversionFactor,
        /// RelativeToCenter) and fitting the whole file into the dataset (ScaleToDataset).
        /// </summary>
        public static List<GeometryInstance> LoadObjFile(IImage5D image, string file, ObjectImportSettings settings, IProgressMonitor monitor)
        {
            monitor.BeginTask("Loading geometry objects from obj file...", 100d);
            
            // 95 of the 100 progress units go to loading and resolving, and the remaining 5 go to
            // the conversion below.
            var triangleMeshList = ObjFileReader.LoadTriangleMeshes(file, new SubProgressMonitor(monitor, 95d));
            if (triangleMeshList == null || triangleMeshList.Count == 0)
            {
                Logger.Error("No objects found in obj file: " + file);
                return null;
            }
            
            // The bounding box starts inverted so the first vertex sets both corners. It spans all
            // meshes, so fitting to the dataset keeps their placement relative to each other.
            Vector3 globalMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue); 
            Vector3 globalMax = new Vector3(float.MinValue, float.MinValue, float.MinValue); 
            SubProgressMonitor objectListMonitor = new SubProgressMonitor(monitor, 5d);
            
            // The conversion task is measured in face groups rather than faces, and Worked is
            // called once per converted group.
            int numFaces = 0;
            foreach (var mesh in triangleMeshList)
            {
                numFaces += mesh.FaceGroupCount;
            }
            objectListMonitor.BeginTask("Converting geometry objects...", numFaces);            
            
            foreach (var mesh in triangleMeshList)
            {
                for (int i = 0; i < mesh.VertexCount; i++)
                {
                    var position = mesh.GetPosition(i);
                    if (monitor.IsCanceled) return null;

                    if (position.X < globalMin.X)
                        globalMin.X = position.X;
                    if (position.Y < globalMin.Y)
                        globalMin.Y = position.Y;
                    if (position.Z < globalMin.Z)
                        globalMin.Z = position.Z;

                    if (position.X > globalMax.X)
                        globalMax.X = position.X;
                    if (position.Y > globalMax.Y)
                        globalMax.Y = position.Y;
                    if (position.Z > globalMax.Z)
                        globalMax.Z = position.Z;
                }
            }

            // Fallback for groups whose MaterialIndex lies outside the mesh's material list, which
            // includes every group of a mesh without materials.
            Material defaultMat = new Material("eve_default");
            defaultMat.DiffuseColor = new Color3(0f, 0.8f, 0.2f);            

            List<GeometryInstance> objects = new List<GeometryInstance>();
            foreach (var mesh in triangleMeshList)
            {
                // One dictionary is reused for each mesh; CreateVertexMap clears it before each
                // group.
                var vertexMap = new Dictionary<int, int>();

                for (int k = 0; k < mesh.FaceGroupCount; k++)
                {
                    if (monitor.IsCanceled) return null;

                    var group = mesh.GetFaceGroup(k);
                    // A group can be empty when Resolve dropped all its faces because of bad
                    // references.
                    if (group.FaceCount == 0)
                        continue; // no degenerated face groups

                    Material material = defaultMat; // initialize with default
                    // FaceGroup starts with MaterialIndex 0, so a group with no matching usemtl
                    // takes the first material of the mesh's library if it has one.
                    if (group.MaterialIndex < mesh.MaterialCount && group.MaterialIndex >= 0)
                    {
                        material = mesh.GetMaterial(group.MaterialIndex);
                    }

                    var geomObj = new GeometricObject();
                    geomObj.GeometryType = eve.Rendering.Geometry.GeometryType.TRIANGLE_MESH;

                    // Afterwards vertexMap maps each mesh vertex used by this group to a compact
                    // index 0..n-1 in order of first use, and the arrays below are sized by it.
                    CreateVertexMap(vertexMap, mesh, group);
                    
                    var centroid = new Vector3(0);
                    try
                    {
                        var bounds = image.Bounds;
                        Vector3 spatialImageBounds = new Vector3((float)bounds.SizeX, (float)bounds.SizeY, (float)bounds.SizeZ);
                        Vector3 imageResolutions = new Vector3((float)image.PixelSize.X, (float)image.PixelSize.Y, (float)image.PixelSize.Z);
                        
                        // Half of the dataset's extent in the physical units of PixelSize: pixel
                        // count times pixel size, halved. Example: 200 pixels of 0.5 give 50.
                        Vector3 originalDatasetSizeInMicron = spatialImageBounds.ScaleVector(imageResolutions) / 2.0f;
                        
                        Vector3[] adjustedPositions = new Vector3[vertexMap.Count];
                        Vector3[] adjustedNormals = new Vector3[vertexMap.Count];
                        
                        foreach (var entry in vertexMap)
                        {
                            int vertexIndex = entry.Key;
                            int mappedIndex = entry.Value;
                            var position = mesh.GetPosition(vertexIndex);
                            var adjustedNormal = mesh.GetNormal(vertexIndex);                            

                            Vector3 adjustedPosition = new Vector3(position.X, position.Y, position.Z);
                            // Physical branch: scale file units by ConversionFactor, optionally
                            // shift so the file origin lands on the dataset centre, then divide by
                            // pixel size. Example: x=10, factor 1, RelativeToCenter, 200 pixels of
                            // 0.5 gives (10 + 50) / 0.5 = 120.
                            if (settings.ScaleToDataset == false)
                            {
                                adjustedPosition *= settings.ConversionFactor;                               
                                if (settings.RelativeToCenter == true)
                                {
                                    adjustedPosition += originalDatasetSizeInMicron;
                                }

                                adjustedPosition /= imageResolutions;                                
                            }
                            else
                            {
                                // Fit branch: the global box is mapped onto 0..image size per
                                // axis. Example: min 10, max 30, x=20 and 100 pixels give (20 -
                                // 10) / 20 * 100 = 50.
                                var normalizedRange = globalMax - globalMin;                                
                                                
                                adjustedPosition = ((adjustedPosition - globalMin) / normalizedRange) * spatialImageBounds;;
                            }

                            if (settings.ScaleToDataset == false)
                            {
                                // In the physical branch normals are scaled by pixel size per axis
                                // and are not renormalized here. In the fit branch they are left
                                // unused and rebuilt from the vertices after the loop.
                                adjustedNormal *= imageResolutions;
                            }
                            // Writing into the mappedIndex slot lines the arrays up with the
                            // compact indices that the faces get from vertexMap below.
                            adjustedPositions[mappedIndex] = adjustedPosition;
                            adjustedNormals[mappedIndex] = adjustedNormal;
                            centroid += adjustedPosition;
                        }

                        // normalize position
                        centroid /= vertexMap.Count;

                        // Vertices are stored relative to the centroid, and the centroid becomes
                        // the instance Position further down, so position plus vertex gives back
                        // the pixel location. Example: points at x=10 and x=30 become -10 and 10
                        // with Position 20.
                        for (int idx = 0; idx < adjustedPositions.Length; idx++)
                        {
                            geomObj.addVertex(new Vertex(adjustedPositions[idx].X - centroid.X, adjustedPositions[idx].Y - centroid.Y, adjustedPositions[idx].Z - centroid.Z));

                            // Normals are added only in the physical branch, one per vertex and in
                            // the same order.
                            if (settings.ScaleToDataset == false)
                            {
                                geomObj.addNormal(new Normal(adjustedNormals[idx].X, adjustedNormals[idx].Y, adjustedNormals[idx].Z));
                            }
                        }                       

                        // A group's faces lie contiguously in the mesh from FaceIndex, as Resolve
                        // laid them out. Every corner is a key in vertexMap because
                        // CreateVertexMap walked the same faces.
                        for (int l = 0; l < group.FaceCount; l++)
                        {
                            TriangleMesh.Facet face = mesh.GetFace(group.FaceIndex + l);
                            if (monitor.IsCanceled) return null;

                            var v0 = vertexMap[face.V0];
                            var v1 = vertexMap[face.V1];
                            var v2 = vertexMap[face.V2];
                            
                            geomObj.AddFace(new FaceLightweight(v0, v1, v2));
                        }

                        if (monitor.IsCanceled) return null;
                    }
                    catch (Exception ex)
                    {
                        // An exception drops only this group. continue also skips the Worked call,
                        // so the progress total is not reached.
                        Logger.Error("Invalid face definition detected while reading obj file " + file, ex);
                        geomObj = null;
                        continue;
                    }
                                        
                    if (settings.ScaleToDataset)
                    {
                        // Normals for the fit branch are derived from the already scaled and
                        // centred positions.
                        geomObj.GenerateNormalsFromVertices();
                    }

                    var geomInst = new GeometryInstance(geomObj, eve.UsageHint.None);
                    geomInst.Visible = true;
                    // Only the diffuse colour reaches the instance; ambient, specular and texture
                    // data are not transferred.
                    geomInst.SurfaceColor = (Color3)(new Vector3(material.DiffuseColor.Red, material.DiffuseColor.Green, material.DiffuseColor.Blue));             
                    
                    geomInst.Position = centroid;

                    if (geomObj != null)
                    {
                        objects.Add(geomInst);
                    }

                    objectListMonitor.Worked();
                }
            }

            // Done completes the parent task, which also covers the sub-monitors' share.
            monitor.Done();
            return objects;            
        }

        /// <summary>
        /// Walks the group's faces in order and gives each vertex seen for the first time the next
        /// compact index, equal to the map's current count. Example: faces (5,7,9) and (7,9,2) give
        /// 5→0, 7→1, 9→2, 2→3.
        /// </summary>
        private static void CreateVertexMap(Dictionary<int, int> vertexMap, TriangleMesh mesh, TriangleMesh.FacetGroup group)
        {
            vertexMap.Clear();

            for (int j = 0; j < group.FaceCount; j++)
            {
                int faceIdx = j + group.FaceIndex;
                var face = mesh.GetFace(faceIdx);

                // add vertices to map
                if (!vertexMap.ContainsKey(face.V0))
                {
                    vertexMap.Add(face.V0, vertexMap.Count);
                }

                if (!vertexMap.ContainsKey(face.V1))
                {
                    vertexMap.Add(face.V1, vertexMap.Count);
                }

                if (!vertexMap.ContainsKey(face.V2))
                {
                    vertexMap.Add(face.V2, vertexMap.Count);
                }
            }
        }

        /// <summary>
        /// Load triangle meshes from a wavefront obj file.
        /// </summary>
        /// <param name="file">The file to load.</param>
        /// <returns>A list of triangle meshes, one for each object in the obj file.</returns>
        public static List<TriangleMesh> LoadTriangleMeshes(string file, IProgressMonitor monitor)
        {
            // 70 units go to parsing and 30 to resolving; the 30 are split over the objects in
            // proportion to their face counts.
            monitor.BeginTask("Loading objects from obj file", 100.0);
            List<MeshObject> meshObjects = ParseObjFile(file, new SubProgressMonitor(monitor, 70.0));
            if (meshObjects == null)
            {
                return null;
            }
            double totalFaceCount = 0.0;
            double[] faceCounts = new double[meshObjects.Count];
            for (int i = 0; i < meshObjects.Count; i++)
            {
                faceCounts[i] = meshObjects[i].FaceCount;
                totalFaceCount += faceCounts[i];
            }
            var triangleMeshes = new List<TriangleMesh>(meshObjects.Count);
            for (int j = 0; j < meshObjects.Count; j++)
            {
                // Example: objects with 300 and 100 faces get 30*300/400 = 22.5 and 7.5 units.
                double workUnits = 30.0 * faceCounts[j] / totalFaceCount;
                // Resolve returns null only on cancellation, which ends the whole load.
                TriangleMesh triangleMesh = Resolve(meshObjects[j], new SubProgressMonitor(monitor, workUnits));
                if (triangleMesh == null)
                {
                    return null;
                }
                // Objects with no usable vertex or face are logged and dropped. The list can end
                // up empty, and LoadObjFile treats that as failure.
                if (triangleMesh.VertexCount == 0 || triangleMesh.FaceCount == 0)
                {
                    Logger.Error("The obj file contains an unreadable object.");                    
                }
                else
                {
                    if(!triangleMesh.HasNormals)
                    {
                        // Normals are computed only when the file supplied none for this object.
                        triangleMesh.ComputeNormals();
                    }
                    if (meshObjects[j].Materials != null)
                    {
                        // Group MaterialIndex values index into this array, which has the
                        // library's order.
                        triangleMesh.SetMaterials(meshObjects[j].Materials.ToArray());
                    }
                    triangleMeshes.Add(triangleMesh);
                }
            }
            monitor.Done();
            return triangleMeshes;           
        }

        /// <summary>
        /// Both paths are resolved to absolute form, which collapses ".." segments. The trailing
        /// separator stops "C:\data" from accepting "C:\database\x". The comparison ignores case,
        /// and an empty base means the current directory.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar))
            {
                fullBase += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Example: a second object after 8 file-wide vertices has offset 8, so "9" gives 1; with 3
        /// vertices read so far, "-1" gives 3. FixIndex then subtracts one. A result below 1, such
        /// as "0", clamps to 0, becomes -1 in FixIndex, and the face is dropped when Resolve's list
        /// lookup throws.
        /// </summary>
        private static int ToObjectIndex(string value, int count, int offset)
        {
            // Gives a 1-based index into the current object's lists. Negative values count back
            // from the items read so far; positive values are file-wide.
            int index = Convert.ToInt32(value);
            return Math.Max(0, index < 0 ? count + index + 1 : index - offset);
        }

        private static int CombineHashCodes(int h1, int h2)
        {
            // h1 is rotated left by 5 bits and h1 is added to it. Because + binds tighter than ^,
            // h2 is xored in last.
            return ((h1 << 5) | (int)((uint)h1 >> 27)) + h1 ^ h2;
        }

        /// <summary>
        /// Works in two phases: all lines are read into memory, then parsed in order. The parse
        /// keeps the current mesh, material library and face group, plus running offsets. It
        /// returns null on a missing file, cancellation, an I/O error, a malformed v, vn, vt or f
        /// line, or an exception while loading a material library.
        /// </summary>
        private static List<MeshObject> ParseObjFile(string file, IProgressMonitor monitor)
        {
            // It is never reassigned, so each |= line below sets its flag to true.
            bool hasNormals = true;
            if (!File.Exists(file))
            {
                return null;
            }
            var content = new List<string>();
            try
            {
                using (StreamReader reader = new StreamReader(file))
                {
                    while (!reader.EndOfStream)
                    { 
                        if (monitor.IsCanceled) 
                        {
                            return null;
                        }
                        content.Add(reader.ReadLine());
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error("An error occured while attempting to load obj file " + file, exception);

                return null;
            }
            List<MeshObject> meshList = new List<MeshObject>();
            MeshObject mesh = null;
            List<Material> materials = null;
            FaceGroup faceGroup = null;
            // These hold the vertex, normal and texcoord totals of all earlier objects.
            // ToObjectIndex subtracts them to turn file-wide positive indices into object-local
            // ones.
            int vertexOffset = 0, normalOffset = 0, texCoordOffset = 0;

            // The task total is the line count divided by 100, matched by one Worked call every
            // 100th line.
            monitor.BeginTask("Parsing obj file...", (double)(content.Count / 100));
            try
            {
                for (int i = 0; i < content.Count; i++)
                {
                    if (monitor.IsCanceled)
                    {
                        return null;
                    }
                    var line = content[i];
                    // Whitespace runs, tabs included, collapse to one space. A leading indent
                    // leaves an empty first token that matches no case, so indented lines are
                    // ignored, as are keywords without a case here.
                    string[] array2 = Regex.Replace(line, "\\s+", " ").Split(' ');
                    if (array2 != null && array2.Length != 0)
                    {
                        string text = array2[0];

                        var invariantCulture = CultureInfo.InvariantCulture;
                        switch (text)
                        {
                            case "mtllib":
                                try
                                {
                                    if (array2.Length < 2)
                                    {
                                        Logger.Error("Invalid material load request in obj file '" + file + "': No material file specified.");
                                        break;
                                    }
                                    var matfile = array2[1];
                                    // Rejoining the tokens keeps file names that contain spaces,
                                    // though runs of spaces have already been collapsed to one.
                                    for (int i2 = 2; i2 < array2.Length; i2++)
                                    {
                                        matfile += " " + array2[i2];
                                    }
                                    // The library path is built relative to the OBJ folder. A path
                                    // that IsInsideFolder rejects leaves materials null, as does a
                                    // missing file.
                                    var objFolder = Path.GetDirectoryName(file) + "\\";
                                    var matPath = objFolder + matfile;
                                    // The new library replaces the previous one. It reaches meshes
                                    // assigned from now on; meshes that already exist keep theirs
                                    // until a usemtl rebinds them.
                                    materials = IsInsideFolder(objFolder, matPath) ? ParseMaterialFile(matPath) : null;
                                    if (materials == null)
                                    {
                                        Logger.Error("Could not load or locate material file " + matfile);
                                    }
                                }
                                catch (Exception exception2)
                                {
                                    Logger.Error("Error parsing material file for obj file " + file, exception2);
                                    // An exception from ParseMaterialFile, such as an unparsable
                                    // number, aborts the whole OBJ parse.
                                    return null;
                                }
                                break;
                            case "usemtl":
                                if (array2.Length < 2)
                                {
                                    Logger.Error("Invalid material use declaration in obj file '" + file + "': No material name specified.");
                                    break;
                                }
                                string materialName = array2[1];
                                if (mesh == null)
                                {
                                    mesh = new MeshObject();
                                    meshList.Add(mesh);
                                }

                                // Rebinding here gives the current library to a mesh that was
                                // created before the mtllib line.
                                mesh.Materials = materials;

                                // An empty current group is reused so consecutive g or usemtl
                                // lines leave no empty groups. Otherwise a new group starts, so
                                // faces already read keep their material.
                                if (faceGroup == null || faceGroup.Faces.Count > 0)
                                {
                                    faceGroup = new FaceGroup();
                                    mesh.FaceGroups.Add(faceGroup);
                                }

                                if (mesh.Materials == null)
                                {
                                    Logger.Error("Invalid material reference '" + materialName + "': No material library (mtllib) specified or could not be found.");
                                    break;
                                }

                                // This is an exact, case-sensitive name match that takes the first
                                // material with that name. When nothing matches, the group keeps
                                // MaterialIndex 0.
                                int materialIndex = mesh.Materials.FindIndex((Material x) => x.Name == materialName);
                                if (materialIndex >= 0)
                                {
                                    faceGroup.MaterialIndex = materialIndex;
                                    break;
                                }

                                Logger.Error("Invalid material reference '" + materialName + "': Material library (mtllib) does not contain the referenced material.");
                                break;
                            case "v":
                                if (array2.Length < 3)
                                {
                                    Logger.Error("Invalid vertex detected while reading obj file '" + file + "': Not enough elements.");
                                    return null;
                                }
                                if (mesh == null)
                                {
                                    mesh = new MeshObject();
                                    mesh.Materials = materials;
                                    meshList.Add(mesh);
                                }
                                try
                                {
                                    // Only x, y and z are read and an optional fourth value is
                                    // ignored. A missing or unparsable coordinate throws inside
                                    // the try and aborts the load.
                                    mesh.Vertices.Add(new Vector3(Convert.ToSingle(array2[1], invariantCulture), Convert.ToSingle(array2[2], invariantCulture), Convert.ToSingle(array2[3], invariantCulture)));                                    
                                }
                                catch (Exception exception3)
                                {
                                    Logger.Error("Invalid vertex detected while reading obj file " + file, exception3);

                                    return null;
                                }
                                break;
                            case "vn":
                                if (array2.Length < 3)
                                {
                                    Logger.Error("Invalid normal detected while reading obj file '" + file + "': Not enough elements.");
                                    return null;
                                }
                                if (mesh == null)
                                {
                                    mesh = new MeshObject();
                                    mesh.Materials = materials;
                                    meshList.Add(mesh);
                                }
                                try
                                {
                                    // Normals go into the object's own list, so face normal
                                    // indices are made object-local with normalOffset.
                                    mesh.Normals.Add(new Vector3(Convert.ToSingle(array2[1], invariantCulture), Convert.ToSingle(array2[2], invariantCulture), Convert.ToSingle(array2[3], invariantCulture)));
                                }
                                catch (Exception exception4)
                                {
                                    Logger.Error("Invalid normal detected while reading obj file " + file, exception4);

                                    return null;
                                }
                                break;
                            case "vt":
                                if (array2.Length < 2)
                                {
                                    Logger.Error("Invalid texture coord detected while reading obj file '" + file + "': Not enough elements.");
                                    return null;
                                }
                                if (mesh == null)
                                {
                                    mesh = new MeshObject();
                                    mesh.Materials = materials;
                                    meshList.Add(mesh);
                                }
                                try
                                {
                                    // u and v are read; a missing or unparsable value aborts the
                                    // load.
                                    mesh.TexCoords.Add(new Vector2(Convert.ToSingle(array2[1], invariantCulture), Convert.ToSingle(array2[2], invariantCulture)));
                                }
                                catch (Exception exception5)
                                {
                                    Logger.Error("Invalid texture coord detected while reading obj file " + file, exception5);
                                    return null;
                                }
                                break;
                            case "o":
                                // The finished object's indices are resolved before the offsets
                                // advance. Then its counts are added, so the next object's
                                // file-wide indices subtract them. Example: a first object with 8
                                // vertices makes vertex "9" the first vertex of the second object.
                                mesh?.ResolveIndices();
                                if (mesh != null)
                                {
                                    vertexOffset += mesh.Vertices.Count;
                                    normalOffset += mesh.Normals.Count;
                                    texCoordOffset += mesh.TexCoords.Count;
                                }

                                mesh = new MeshObject();
                                mesh.Materials = materials;
                                meshList.Add(mesh);
                                // Clearing the group makes the next f, g or usemtl open a group in
                                // the new mesh instead of appending to the previous mesh's group.
                                faceGroup = null;
                                break;
                            case "g":
                                if (mesh == null)
                                {
                                    mesh = new MeshObject();
                                    mesh.Materials = materials;
                                    meshList.Add(mesh);
                                }
                                if (faceGroup == null || faceGroup.Faces.Count > 0)
                                {
                                    faceGroup = new FaceGroup();
                                    mesh.FaceGroups.Add(faceGroup);
                                }
                                break;
                            case "f":
                                if (array2.Length < 4)
                                {
                                    Logger.Error("Invalid face detected while reading obj file '" + file + "': Not enough elements.");
                                    return null;
                                }

                                // A face with no open group gets one with default values, which
                                // means MaterialIndex 0.
                                if (faceGroup == null)
                                {
                                    faceGroup = new FaceGroup();
                                    mesh.FaceGroups.Add(faceGroup);
                                }

                                // Only use first three vertices of an item
                                if (array2[1].Contains("//"))
                                {
                                    // The face format is picked from the first corner token alone,
                                    // and the other two corners are assumed to have the same
                                    // shape. Here "v//n" gives position and normal indices, with
                                    // no texcoord.
                                    try
                                    {
                                        string[] separator = new string[] { "//" };
                                        var splitData14 = array2[1].Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                        var splitData25 = array2[2].Split(separator, StringSplitOptions.RemoveEmptyEntries);
                                        var splitData36 = array2[3].Split(separator, StringSplitOptions.RemoveEmptyEntries);

                                        Face face = new Face();
                                        // Each index is made object-local against the count of its
                                        // own list and its own offset.
                                        face.V0 = new Index(ToObjectIndex(splitData14[0], mesh.Vertices.Count, vertexOffset), ToObjectIndex(splitData14[1], mesh.Normals.Count, normalOffset), -1);
                                        face.V1 = new Index(ToObjectIndex(splitData25[0], mesh.Vertices.Count, vertexOffset), ToObjectIndex(splitData25[1], mesh.Normals.Count, normalOffset), -1);
                                        face.V2 = new Index(ToObjectIndex(splitData36[0], mesh.Vertices.Count, vertexOffset), ToObjectIndex(splitData36[1], mesh.Normals.Count, normalOffset), -1);

                                        mesh.HasNormals |= hasNormals;

                                        faceGroup.Faces.Add(face);
                                    }
                                    catch (Exception exception6)
                                    {
                                        Logger.Error("Invalid face detected while reading obj file " + file, exception6);
                                        return null;
                                    }
                                }
                                else if (array2[1].Contains("/"))
                                {
                                    try
                                    {
                                        // "v/t/n" splits into three parts and "v/t" into two;
                                        // StringSplitOptions.None keeps the parts in position.
                                        string[] array3 = array2[1].Split(new char[] { '/' }, StringSplitOptions.None);
                                        string[] array4 = array2[2].Split(new char[] { '/' }, StringSplitOptions.None);
                                        string[] array5 = array2[3].Split(new char[] { '/' }, StringSplitOptions.None);
                                        Face face = new Face();
                                        // The part count of the first corner decides whether a
                                        // normal index is read; the texcoord index is always read
                                        // from part 1.
                                        if (array3.Length > 2)
                                        {
                                            face.V0 = new Index(ToObjectIndex(array3[0], mesh.Vertices.Count, vertexOffset), ToObjectIndex(array3[2], mesh.Normals.Count, normalOffset), ToObjectIndex(array3[1], mesh.TexCoords.Count, texCoordOffset));
                                            face.V1 = new Index(ToObjectIndex(array4[0], mesh.Vertices.Count, vertexOffset), ToObjectIndex(array4[2], mesh.Normals.Count, normalOffset), ToObjectIndex(array4[1], mesh.TexCoords.Count, texCoordOffset));
                                            face.V2 = new Index(ToObjectIndex(array5[0], mesh.Vertices.Count, vertexOffset), ToObjectIndex(array5[2], mesh.Normals.Count, normalOffset), ToObjectIndex(array5[1], mesh.TexCoords.Count, texCoordOffset));
                                            mesh.HasNormals |= hasNormals;
                                        }
                                        else
                                        {
                                            face.V0 = new Index(ToObjectIndex(array3[0], mesh.Vertices.Count, vertexOffset), -1, ToObjectIndex(array3[1], mesh.TexCoords.Count, texCoordOffset));
                                            face.V1 = new Index(ToObjectIndex(array4[0], mesh.Vertices.Count, vertexOffset), -1, ToObjectIndex(array4[1], mesh.TexCoords.Count, texCoordOffset));
                                            face.V2 = new Index(ToObjectIndex(array5[0], mesh.Vertices.Count, vertexOffset), -1, ToObjectIndex(array5[1], mesh.TexCoords.Count, texCoordOffset));
                                        }
                                        mesh.HasTexCoords |= hasNormals;
                                        faceGroup.Faces.Add(face);
                                    }
                                    catch (Exception exception7)
                                    {
                                        Logger.Error("Invalid face detected while reading obj file " + file, exception7);
                                        return null;
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        Face face = new Face();
                                        // Position-only corners: normal and texcoord are marked
                                        // -1.
                                        face.V0 = new Index(ToObjectIndex(array2[1], mesh.Vertices.Count, vertexOffset), -1, -1);
                                        face.V1 = new Index(ToObjectIndex(array2[2], mesh.Vertices.Count, vertexOffset), -1, -1);
                                        face.V2 = new Index(ToObjectIndex(array2[3], mesh.Vertices.Count, vertexOffset), -1, -1);
                                        faceGroup.Faces.Add(face);
                                    }
                                    catch (Exception exception8)
                                    {
                                        Logger.Error("Invalid face detected while reading obj file " + file, exception8);
                                        return null;
                                    }
                                }
                                break;
                        }
                    }
                    // Progress is reported once per 100 lines, matching the task total set above.
                    if (i % 100 == 0)
                    {
                        monitor.Worked();
                    }
                }
            }
            catch (Exception exception9)
            {
                Logger.Error("Error parsing file content for " + file, exception9);

                return null;
            }
            // The last object has no following "o", so its indices are resolved here; a file
            // without any "o" line is handled only here.
            mesh?.ResolveIndices();
            monitor.Done();
            return meshList;
        }

        /// <summary>
        /// Create a triangle mesh from obj file. 
        /// </summary>
        private static TriangleMesh Resolve(MeshObject obj, IProgressMonitor monitor)
        {
            // The map is keyed by the whole position/normal/texcoord triple, so a position used
            // with two different normals becomes two output vertices.
            int faceCount = obj.FaceCount;
            var vertexMap = new Dictionary<Index, int>(faceCount);
            monitor.BeginTask("Create triangle mesh", (double)faceCount);
            int[] array = new int[3];
            TriangleMesh triangleMesh = new TriangleMesh(faceCount, obj.Vertices.Count);
            if (obj.HasNormals)
            {
                triangleMesh.RequestNormals();
            }
            if (obj.HasTexCoords)
            {
                triangleMesh.RequestTexCoords();
            }
            foreach (var faces in obj.FaceGroups)
            {
                if (monitor.IsCanceled)
                {
                    return null;
                }
                // FaceIndex is the face count before this group's faces are added, so each group
                // covers a contiguous range; LoadObjFile relies on this.
                TriangleMesh.FacetGroup facetGroup = new TriangleMesh.FacetGroup
                {
                    Name = faces.Name,
                    FaceIndex = triangleMesh.FaceCount,
                    FaceCount = faces.Faces.Count,
                    MaterialIndex = faces.MaterialIndex
                };
                triangleMesh.AddFaceGroup(facetGroup);
                int skippedFaceCount = 0;
                foreach (Face face in faces.Faces)
                { 
                    bool invalidRefsFound = false;                    
                    for (int i = 0; i < 3; i++)
                    {
                        Index index = face[i];
                        // A triple seen before reuses its output vertex. Otherwise the new index
                        // is VertexCount before AddVertex. Example: corners (1,1), (2,1), (3,1),
                        // then (1,2) add a fourth vertex for position 1 with normal 2.
                        if (!vertexMap.TryGetValue(index, out array[i]))
                        {
                            array[i] = triangleMesh.VertexCount;                            
                            vertexMap.Add(index, array[i]);
                            
                            try
                            {                                
                                // An out-of-range position, normal or texcoord index throws from
                                // the list indexer and is caught below, which marks the face.
                                triangleMesh.AddVertex(obj.Vertices[index.V]);
                                if (triangleMesh.HasNormals)
                                {
                                    triangleMesh.SetNormal(array[i], obj.Normals[index.N]);
                                }
                                if (triangleMesh.HasTexCoords)
                                {
                                    triangleMesh.SetTexCoord(array[i], obj.TexCoords[index.T]);
                                }
                            }
                            catch (Exception)
                            {
                                invalidRefsFound = true;
                            }
                        }
                    }

                    if(invalidRefsFound)
                    {
                        // Lowering FaceCount keeps the group's range covering only the faces
                        // actually added, so the next group's FaceIndex starts right after them.
                        facetGroup.FaceCount--;
                        skippedFaceCount++;
                    }
                    else
                    {
                        triangleMesh.AddFace(array[0], array[1], array[2]);
                    }
                }

                if(skippedFaceCount > 0)
                {
                    Logger.Warn("Invalid vertice references detected while resolving faces from obj file: Skipped " + skippedFaceCount + " faces. Format of the given obj file is not fully supported");
                }

                // Progress counts every parsed face of the group, skipped ones included.
                monitor.Worked((double)faces.Faces.Count);
            }
            monitor.Done();
            return triangleMesh;
        }

        /// <summary>
        /// Identifies one face corner by position, normal and texcoord indices, with -1 meaning
        /// absent before FixIndex. Its value equality and matching hash let Resolve use it as a
        /// dictionary key. FixIndex changes the fields in place, before Resolve uses any Index as a
        /// key.
        /// </summary>
        private class Index
        {
            public Index()
                : this(-1, -1, -1)
            {
            }

            public Index(int v, int n, int t)
            {
                V = v;
                N = n;
                T = t;
            }
            public override bool Equals(object obj)
            {
                Index index = obj as Index;
                // Two corners are equal only when all three indices match.
                return index != null && (V == index.V && N == index.N && T == index.T);
            }
            public override int GetHashCode()
            {
                // Hashes the same three fields that Equals compares, so equal corners land in the
                // same bucket.
                return CombineHashCodes(CombineHashCodes(V.GetHashCode(), N.GetHashCode()), T.GetHashCode());
            }
            public int V;
            public int N;
            public int T;
        }

        private class Face
        {
            public Face()
            {
                V0 = new Index();
                V1 = new Index();
                V2 = new Index();
            }
            /// <summary>
            /// True when two corners share a position index, whatever their normals or texcoords.
            /// ResolveIndices checks it before FixIndex changes the indices.
            /// </summary>
            public bool Degenerated
            {
                get
                {
                    return V0.V == V1.V || V0.V == V2.V || V1.V == V2.V;
                }
            }
            /// <summary>
            /// Lets Resolve loop over the three corners by number; any other number throws.
            /// </summary>
            public Index this[int i]
            {
                get
                {
                    switch (i)
                    {
                        case 0:
                            return V0;
                        case 1:
                            return V1;
                        case 2:
                            return V2;
                        default:
                            throw new ArgumentException("i");
                    }
                }
            }
            public Index V0;
            public Index V1;
            public Index V2;
        }

        private class FaceGroup
        {
            /// <summary>
            /// A group keeps the name "Default" and material 0 unless a usemtl line sets
            /// MaterialIndex.
            /// </summary>
            public FaceGroup()
            {
                Name = "Default";
                MaterialIndex = 0;
                Faces = new List<Face>();
            }
            public string Name;
            public int MaterialIndex;
            public List<Face> Faces;
        }       

        /// <summary>
        /// Holds the raw data of one object: an "o" section, or the objects created implicitly
        /// before any "o". Its lists hold only this object's items, and after ResolveIndices the
        /// faces hold 0-based indices into them.
        /// </summary>
        private class MeshObject
        {
            /// <summary>
            /// Recomputed on each access by summing the face lists of all groups.
            /// </summary>
            public int FaceCount
            {
                get
                {
                    int num = 0;
                    foreach (FaceGroup item in FaceGroups)
                    {
                        num += item.Faces.Count;
                    }
                    return num;
                }
            }

            /// <summary>
            /// Call once per object, after all its lines are read.
            /// </summary>
            public void ResolveIndices()
            {
                // Clearing the flags when no data was read makes FixIndex skip those bound checks
                // and stops Resolve from requesting the attribute.
                if (TexCoords.Count == 0)
                {
                    HasTexCoords = false;
                }
                if (Normals.Count == 0)
                {
                    HasNormals = false;
                }
                // Rebuilds each group's face list, dropping degenerate faces and faces with an
                // index past the end of a list. Because && stops early, later corners of a failed
                // face are left unadjusted, but the face is dropped anyway.
                foreach (FaceGroup faces in FaceGroups)
                {
                    List<Face> newFaces = new List<Face>();
                    foreach (Face face in faces.Faces)
                    {
                        if (face.Degenerated)
                        {
                            Logger.Error("Invalid face definition detected while reading obj file: Face is degenerated");
                        }
                        else if (FixIndex(face.V0) && FixIndex(face.V1) && FixIndex(face.V2))
                        {
                            newFaces.Add(face);
                        }
                    }
                    faces.Faces = newFaces;
                }
            }
            /// <summary>
            /// The sign of the position index picks the branch for all three fields. Negative
            /// values count back from the end, so -1 with 5 vertices gives 4; positive values are
            /// 1-based, so 3 gives 2. FixIndex decrements in place, so a second ResolveIndices call
            /// would shift every index again.
            /// </summary>
            private bool FixIndex(Index index)
            {
                if (index.V < 0)
                {
                    index.V = Vertices.Count + index.V;
                    index.N = Normals.Count + index.N;
                    index.T = TexCoords.Count + index.T;
                }
                else
                {
                    index.V--;
                    index.N--;
                    index.T--;
                }
                // Only the upper bound is checked here; a negative result passes and makes Resolve
                // skip the face when its list lookup throws.
                if (index.V >= Vertices.Count)
                {
                    Logger.Error("Invalid face definition detected while reading obj file: Vertex index out of bounds.");
                    return false;
                }
                if (HasNormals && index.N >= Normals.Count)
                {
                    Logger.Error("Invalid face definition detected while reading obj file: Normal index out of bounds.");
                    return false;
                }
                if (HasTexCoords && index.T >= TexCoords.Count)
                {

                    Logger.Error("Invalid face definition detected while reading obj file: Normal index out of bounds.");
                    return false;
                }
                return true;
            }

            /// <summary>
            /// These lists are filled in file order, which is why a face's 1-based index minus one
            /// addresses them after FixIndex.
            /// </summary>
            public List<Vector3> Vertices = new List<Vector3>();
            public List<Vector3> Normals = new List<Vector3>();
            public List<Vector2> TexCoords = new List<Vector2>();
            public List<FaceGroup> FaceGroups = new List<FaceGroup>();

            /// <summary>
            /// This is null when no library was loaded or when it could not be found.
            /// </summary>
            public List<Material> Materials;

            /// <summary>
            /// Set by face lines that carry the attribute, and cleared by ResolveIndices when the
            /// matching list is empty.
            /// </summary>
            public bool HasNormals;
            public bool HasTexCoords;
        }         
    }
}
