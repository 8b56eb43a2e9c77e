using SharpDX;
using System;
using System.Collections.Generic;
using System.IO;





namespace calnera.objectstore.meshing
{
    /// <summary>
    /// This is the new super efficient triangular meshes. They utilize multiple facegroups to easily seperate object parts inside a mesh without splitting or joining
    /// Changes to a mesh will not be saved unless <see cref="Dataset.UpdatedMesh"/> is called. For new mesh use <see cref="SetMesh"/> or <see cref="AddMesh"/>
    /// Meshes can be created with <see cref="FromSpan"/>, <see cref="MeshFactory"/> or 
    /// a Mesh belongs to a <see cref="Dataset"/>.
    /// </summary>
    public class TriangleMesh
    {
        private const int NORMAL_BIT = 1;
        private const int TEXCOORD_BIT = 2;



        /// <summary>
        /// Backing store with spare capacity; only the first vertexCount entries are live. Normals
        /// and texcoords, when present, are kept at the same length so one index addresses all
        /// three.
        /// </summary>
        private Vector3[] vertices;
        private Vector3[] normals;

        private Vector2[] texcoords;

        /// <summary>
        /// Number of live vertices, always at most vertices.Length. Add methods write at this index
        /// and then increment it.
        /// </summary>
        private int vertexCount;

        /// <summary>
        /// Bit set of optional per-vertex channels (NORMAL_BIT, TEXCOORD_BIT). The normals and
        /// texcoords arrays are only allocated once their bit is set.
        /// </summary>
        private int flags;

        private List<Facet> faces;

        private List<FacetGroup> faceGroups;

        private List<Material> materials;

        /// <summary>
        /// Gets/sets the mesh metadata.
        /// </summary>
        public Dictionary<string, object> Metadata { get; set; }

        /// <summary>
        /// Gets/sets the mesh origin/LR position (<seealso cref="Dataset.Origin"/> is the mesh BB center).
        /// </summary>
        public Vector3 OriginalPosition { get; set; }

        /// <summary>
        /// Gets/sets the mesh transform.
        /// </summary>
        public Transformation Transform { get; set; }

        /// <summary>
        ///  How many vertices are stored in the mesh.
        /// </summary>
        public int VertexCount { get { return vertexCount; } }

        /// <summary>
        ///  How many Facets are stored in the mesh.
        /// </summary>
        public int FaceCount { get { return faces.Count; } }

        /// <summary>
        ///  How many FacetGroups are stored in the mesh.
        /// </summary>
        public int FaceGroupCount { get { return faceGroups.Count; } }

        /// <summary>
        ///  How many Materials are stored in the mesh.
        /// </summary>
        public int MaterialCount { get { return materials.Count; } }

        /// <summary>
        /// Whether this mesh contains normals
        /// </summary>
        public Boolean HasNormals { get { return (flags & NORMAL_BIT) == NORMAL_BIT; } }


        /// <summary>
        /// Whether this mesh contains texture coordinates
        /// </summary>
        public Boolean HasTexCoords { get { return (flags & TEXCOORD_BIT) == TEXCOORD_BIT; } }


        /// <summary>
        /// Gets the mesh vertices in float[] format (x1,y1,z1,x2,y2,z2, ...)
        /// </summary>
        public float[] Vertices
        {
            // Walks only the live vertices up to vertexCount, ignoring unused trailing slots. With
            // capacity 256 and 10 vertices it has 30 floats.
            get
            {
                var array = new float[vertexCount * 3];

                for (var i = 0; i < vertexCount; i++)
                {
                    array[i * 3] = vertices[i].X;
                    array[i * 3 + 1] = vertices[i].Y;
                    array[i * 3 + 2] = vertices[i].Z;
                }

                return array;
            }
        }

        /// <summary>
        /// Gets the mesh normals in float[] format (x1,y1,z1,x2,y2,z2, ...)
        /// </summary>
        public float[] Normals
        {
            // Throws when HasNormals is false, because normals is then unallocated. Like Vertices,
            // it covers vertexCount rather than the full capacity.
            get
            {
                var array = new float[vertexCount * 3];

                for (var i = 0; i < vertexCount; i++)
                {
                    array[i * 3] = normals[i].X;
                    array[i * 3 + 1] = normals[i].Y;
                    array[i * 3 + 2] = normals[i].Z;
                }

                return array;
            }
        }

        /// <summary>
        /// Gets the mesh faces in int[] format (v0,v1,v2,v0,v1,v2, ...)
        /// </summary>
        public int[] Faces
        {
            // Flattens the faces into three indices per triangle, in face order. Like Vertices,
            // this is sized by the live count and not by a capacity.
            get
            {
                var array = new int[faces.Count * 3];

                for (var i = 0; i < faces.Count; i++)
                {
                    array[i * 3] = faces[i].V0;
                    array[i * 3 + 1] = faces[i].V1;
                    array[i * 3 + 2] = faces[i].V2;
                }

                return array;
            }
        }


        /// <summary>
        /// Create a new mesh of default size. 
        /// Use this if you do not know the exact number of your mesh components e.g. vertices/facets.
        /// You can even use this for small meshes; but note that with higher number of vertices and facets
        /// you should use the faster constructor <see cref="Mesh(int, int)" />
        /// </summary>
        public TriangleMesh() : this(1024, 256)
        {
        }

        /// <summary>
        /// Create a new mesh of specific size.
        /// Added facets, nodes, facegroups and materials will dynamically grow.
        /// </summary>
        /// <param name="faceCount">initial number of facets expected</param>
        /// <param name="vertexCount">initial number of vertices expected</param>
        public TriangleMesh(int faceCount, int vertexCount)
        {
            // The second argument sizes the vertex buffer and the first only presets the face list
            // capacity. The parameterless constructor therefore reserves 256 vertices and 1024
            // faces.
            vertices = new Vector3[vertexCount];
            faces = new List<Facet>(faceCount);
            faceGroups = new List<FacetGroup>(8);
            materials = new List<Material>(8);
            Metadata = new Dictionary<string, object>();
            Transform = Transformation.Identity;

            // Optional channels start off. RequestNormals or RequestTexCoords must be called
            // before SetNormal or SetTexCoord, or those throw.
            flags = 0;  // texture coordinates and normals are not always needed by default.
            this.vertexCount = 0;
        }

        /// <summary>
        /// Gets the Facegroup at the specified index.
        /// </summary>
        /// <param name="i">index (0 ... <code> <see cref="Mesh.FaceGroupCount"/> </code>-1)</param>
        /// <returns>FacetGroup</returns>
        public FacetGroup GetFaceGroup(int i)
        {
            // With no groups defined, any index returns one synthesized group covering all faces
            // with material 0. That group is never stored, so FaceGroupCount stays 0.
            if (faceGroups.Count == 0)  // no facegroup was set create a fake one for download
            {
                return new FacetGroup { Name = "default", FaceCount = faces.Count, FaceIndex = 0, MaterialIndex = 0 };
            }
            return faceGroups[i];
        }

        /// <summary>
        /// Sets (overwrites) an existing Facegroup
        /// </summary>
        /// <param name="i">index (0 ... <code> <see cref="FaceGroupCount"/> </code>-1)</param>
        /// <param name="name">a descriptive name</param> 
        /// <param name="faceIndex">index of the first face in this group (0 ... <code> <see cref="FaceCount"/> </code>)</param>
        /// <param name="faceCount">number of total faces in this group (1 ... 255)</param>
        /// <param name="materialIndex">which material to use for this group(0,1,2 or 3)</param>
        public void SetFaceGroup(int i, string name, int faceIndex, int faceCount, int materialIndex)
        {
            faceGroups[i] = new FacetGroup { Name = name, FaceCount = faceCount, FaceIndex = faceIndex, MaterialIndex = materialIndex };
        }

        /// <summary>
        /// Sets (overwrites) an existing Facegroup
        /// </summary>
        /// <param name="i">index (0 ... <code> <see cref="FaceGroupCount"/> </code>-1)</param>
        /// <param name="faceGroup"> FacegGroup object</param> 
        public void SetFaceGroup(int i, FacetGroup faceGroup)
        {
            faceGroups[i] = faceGroup;
        }


        /// <summary>
        /// Gets Facet data at specified index
        /// </summary>
        /// <param name="i">index (0 ... <see cref="FaceCount"/>-1)</param>
        /// <returns>Facet</returns>
        public Facet GetFace(int i)
        {
            return faces[i];
        }


        /// <summary>
        /// Sets Facet data at specified index
        /// </summary>
        /// <param name="i">index (0 ... <code> <see cref="Mesh.FaceCount"/> </code>-1)</param>
        /// <param name="v0">current Vertex Number (0 ... <code> <see cref="Mesh.VertexCount"/> </code>-1)</param>
        /// <param name="v1">current Vertex Number (0 ... <code> <see cref="Mesh.VertexCount"/></code>-1)</param>
        /// <param name="v2">current Vertex Number (0 ... <code> <see cref="Mesh.VertexCount"/> </code>-1)</param>
        public void SetFace(int i, int v0, int v1, int v2)
        {
            SetFace(i, new Facet(v0, v1, v2));
        }

        /// <summary>
        /// Sets Facet data at specified index
        /// </summary>
        /// <param name="i">index (0 ... <code> <see cref="Mesh.FaceCount"/> </code>-1)</param>
        /// <param name="face">Facet with valid vertex indices</param>
        public void SetFace(int i, Facet face)
        {
            // Only replaces an existing entry. Degenerate facets are not filtered here, unlike
            // AddFace.
            faces[i] = face;
        }


        /// <summary>
        /// Gets vertex data at specified index
        /// </summary>
        /// <param name="i">index (0 ... <see cref="VertexCount"/>-1)</param>
        /// <returns></returns>
        public Vector3 GetPosition(int i)
        {
            return vertices[i];
        }

        /// <summary>
        /// Sets vertex position at specified index
        /// </summary>
        /// <param name="i">index (0 ... <code> <see cref="Mesh.VertexCount"/> </code>-1)</param>
        /// <param name="v">Position for this vertex</param>
        public void SetPosition(int i, Vector3 v)
        {
            // The index is checked against capacity, not vertexCount, so writing past the live
            // count does not raise an error.
            vertices[i] = v;
        }

        /// <summary>
        /// Gets normal data at specified index
        /// </summary>
        /// <param name="i">index (0 ... <see cref="VertexCount"/>)</param>
        /// <returns>Normal vector</returns>
        public Vector3 GetNormal(int i)
        {
            // A missing channel reads as zero instead of throwing. The setter below does throw in
            // the same situation.
            if (!HasNormals)
            {
                return Vector3.Zero;
            }

            return normals[i];
        }

        /// <summary>
        /// Sets normal data at specified index
        /// </summary>
        /// <param name="i">Index (0 ... <code> <see cref="Mesh.VertexCount"/> </code>-1)</param>
        /// <param name="v">Normal for this vertex</param>
        public void SetNormal(int i, Vector3 v)
        {
            if (!HasNormals)
            {
                throw new InvalidOperationException();
            }

            normals[i] = v;
        }

        /// <summary>
        /// Gets texture coordinates data at specified index
        /// </summary>
        /// <param name="i">index (0 ... <code> <see cref="Mesh.VertexCount"/> </code>)</param>
        /// <returns>Texture coordinates</returns>
        public Vector2 GetTexCoord(int i)
        {
            if (!HasTexCoords)
            {
                return Vector2.Zero;
            }

            return texcoords[i];
        }

        /// <summary>
        /// Sets texture coordinates at specified index
        /// </summary>
        /// <param name="i">Index (0 ... <code> <see cref="Mesh.VertexCount"/> </code>-1)</param>
        /// <param name="v">Texture coordinates for this vertex</param>
        public void SetTexCoord(int i, Vector2 v)
        {
            if (!HasTexCoords)
            {
                throw new InvalidOperationException();
            }

            texcoords[i] = v;
        }

        /// <summary>
        /// Gets material data at specified index
        /// </summary>
        /// <param name="i">index (0 ... <see cref="FaceGroupCount"/>)</param>
        /// <returns>Material</returns>
        public Material GetMaterial(int i)
        {
            return materials[i];
        }

        /// <summary>
        /// Sets material data at specified index
        /// </summary>
        /// <param name="i">Index (0 ... <code> <see cref="MaterialCount"/> </code>)</param>
        /// <param name="material">The material for the specified index</param>
        public void SetMaterial(int i, Material material)
        {
            materials[i] = material;
        }

        /// <summary>
        /// Requests normal, use when planned to add normals manually to avoid frequent reallocation 
        /// </summary>
        public void RequestNormals()
        {
            // Allocates at the current capacity, so existing vertices get zero normals. A second
            // call keeps the data already stored.
            if (!HasNormals)
            {
                flags |= NORMAL_BIT;
                normals = new Vector3[vertices.Length];
            }
        }

        /// <summary>
        /// Requests texture coordinates, use when planned to add texture coordinates manually to avoid frequent reallocation 
        /// </summary>
        public void RequestTexCoords()
        {
            if (!HasTexCoords)
            {
                flags |= TEXCOORD_BIT;
                texcoords = new Vector2[vertices.Length];
            }
        }

        /// <summary>
        /// Converts the vertex array into a real C# array of Vertex3 type.
        /// </summary>
        /// <returns>Vertex array</returns>
        public Vector3[] PositionsToArray()
        {
            // Copies only the live vertices, like the Vertices property.
            var array = new Vector3[vertexCount];
            Array.Copy(vertices, array, vertexCount);
            return array;
        }

        /// <summary>
        /// Converts the normal array into a real C# array of Vertex3 type.
        /// </summary>
        /// <returns>Normal array or NULL if HasNormals is false</returns>
        public Vector3[] NormalsToArray()
        {
            if (!HasNormals)
            {
                return null;
            }
            var array = new Vector3[vertexCount];
            Array.Copy(normals, array, vertexCount);
            return array;
        }

        /// <summary>
        /// Converts the texture coordinate array into a real C# array of Vector2 type.
        /// </summary>
        /// <returns>Texture coordinate array or NULL if HasTexCoords is false</returns>
        public Vector2[] TexCoordsToArray()
        {
            if (!HasTexCoords)
            {
                return null;
            }
            var array = new Vector2[vertexCount];
            Array.Copy(texcoords, array, vertexCount);
            return array;
        }

        /// <summary>
        /// Converts the material list into a real C# array of Materials type.
        /// </summary>
        /// <returns>Material array</returns>
        public Material[] MaterialsToArray()
        {
            return materials.ToArray();
        }

        /// <summary>
        /// Converts the facet list into a real C# array of Face type
        /// </summary>
        /// <returns>Facet array</returns>
        public Facet[] FacesToArray()
        {
            return faces.ToArray();
        }

        /// <summary>
        /// Converts the Facegroup list into a real C# array of FacetGroup type
        /// </summary>
        /// <returns>FacetGroup array</returns>
        public FacetGroup[] FaceGroupsToArray()
        {
            return faceGroups.ToArray();
        }

        /// <summary>
        /// Adds a new vertex
        /// If Mesh does not contain any normals/texture coordinates, then those values will default to 0.
        /// </summary>
        /// <param name="vertex">Vertex</param>
        public void AddVertex(Vector3 vertex)
        {
            // Grow before writing so that the slot at vertexCount always exists.
            CheckAndGrowVertexBuffers();

            // The normal and texcoord slots at this index keep whatever was already there. After
            // Reset that can be data from an earlier mesh.
            vertices[vertexCount] = vertex;

            vertexCount++;
        }

        /// <summary>
        /// Adds a new vertex and normal
        /// If Mesh does not contain any texture coordinates, then the added values will be 0.
        /// </summary>
        /// <param name="vertex">Vertex</param>
        /// <param name="normal">Normal</param>
        public void AddVertex(Vector3 vertex, Vector3 normal)
        {
            // Capture the index before AddVertex increments vertexCount. Normals are requested
            // first so that SetNormal has a channel to write to.
            var index = vertexCount;

            RequestNormals();
            AddVertex(vertex);
            SetNormal(index, normal);
        }

        /// <summary>
        /// Add a new vertex, normal an texture coordinate
        /// </summary>
        /// <param name="vertex">Vertex</param>
        /// <param name="normal">Normal</param>
        /// <param name="texCoord">Texture coordinates</param>
        public void AddVertex(Vector3 vertex, Vector3 normal, Vector2 texCoord)
        {
            var index = vertexCount;

            RequestNormals();
            RequestTexCoords();
            AddVertex(vertex);
            SetNormal(index, normal);
            SetTexCoord(index, texCoord);
        }

        /// <summary>
        /// Add a new facet, defined by three vertices
        /// </summary>
        /// <param name="v0">Default Vertex offset o</param>
        /// <param name="v1">Default Vertex offset 1</param>
        /// <param name="v2">Default Vertex offset 2</param>
        public void AddFace(int v0, int v1, int v2)
        {
            AddFace(new Facet(v0, v1, v2));
        }

        /// <summary>
        /// Add a new facet
        /// </summary>
        /// <param name="face">Facet with valid vertex indices</param>
        public void AddFace(Facet face)
        {
            // Triangles that repeat a vertex index are silently dropped. Face indices then shift
            // relative to what the caller counted, which affects FacetGroup.FaceIndex.
            if (face.IsDegenerated)
            {
                return;
            }

            faces.Add(face);
        }


        /// <summary>
        /// Add a new FacetGroup
        /// </summary>
        /// <param name="faceGroup">FacetGroup to add</param>

        public void AddFaceGroup(FacetGroup faceGroup)
        {
            faceGroups.Add(faceGroup);
        }

        /// <summary>
        /// Add a new material
        /// </summary>
        /// <param name="material">The material to add</param>
        public void AddMaterial(Material material)
        {
            materials.Add(material);
        }

        /// <summary>
        /// Sets / Overwrites the complete material table. 
        /// </summary>
        /// <param name="materialArray">Material array</param>
        public void SetMaterials(Material[] materialArray)
        {
            materials.Clear();
            materials.AddRange(materialArray);
        }

        /// <summary>
        /// Clears all mesh data to zero
        /// </summary>
        public void Reset()
        {
            // The buffers and their capacity are kept, and the arrays are not zeroed. Clearing the
            // flags makes stale normals and texcoords unreachable until they are requested again.
            vertexCount = 0;
            flags = 0;

            faces.Clear();
            faceGroups.Clear();
            materials.Clear();
            Metadata = new Dictionary<string, object>();
            Transform = Transformation.Identity;
        }

        /// <summary>
        /// Doubles capacity whenever it is full: 0 becomes 2, 4 becomes 8. Each optional channel
        /// present is grown to the same size so that indices stay aligned.
        /// </summary>
        private void CheckAndGrowVertexBuffers()
        {
            // check if our current buffer is full, then resize
            var oldCapacity = vertices.Length;
            if (vertexCount == oldCapacity)
            {
                // Math.Max keeps a zero-capacity mesh from staying at zero.
                var newCapacity = Math.Max(2, oldCapacity * 2);
                var oldVertices = vertices;
                vertices = new Vector3[newCapacity];
                Array.Copy(oldVertices, vertices, oldCapacity);
                if (HasNormals)
                {
                    var oldNormals = normals;
                    normals = new Vector3[newCapacity];
                    Array.Copy(oldNormals, normals, oldCapacity);
                }
                if (HasTexCoords)
                {
                    var oldTexCoords = texcoords;
                    texcoords = new Vector2[newCapacity];
                    Array.Copy(oldTexCoords, texcoords, oldCapacity);
                }
            }
        }

        /// <summary>
        /// Computes normals smoothed over all vertices.
        /// </summary>
        public void ComputeNormals()
        {
            // Allocates normals if absent. Any normals already present are overwritten.
            RequestNormals();

            // Sum up the existing normals, start with 0.
            for (var i = 0; i < vertexCount; i++)
            {
                normals[i] = Vector3.Zero;
            }

            // The cross product is not normalized first, so larger triangles weigh more in each
            // vertex normal. Its direction follows the V0→V1→V2 winding.
            foreach (var face in faces)
            {
                var n0 = vertices[face.V1] - vertices[face.V0];
                var n1 = vertices[face.V2] - vertices[face.V0];
                var n = Vector3.Cross(n0, n1);
                normals[face.V0] += n;
                normals[face.V1] += n;
                normals[face.V2] += n;
            }

            for (var i = 0; i < vertexCount; i++)
            {
                // A vertex used by no face keeps a zero sum, and Normalize of zero is expected to
                // yield zero rather than a real direction.
                normals[i] = Vector3.Normalize(normals[i]);
            }
        }

        /// <summary>
        /// Estimates a mesh transform that has the maximum extent of maxSpaceDim.
        /// The mesh will be centered to the coordinate origin and returned scaled bounds indicate the minimum and maximum vertices after the scaling was applied.
        /// </summary>
        /// <param name="maxSpaceDim"> the max spatial dimension of the mesh</param>
        /// <param name="scaledBounds">the new bounds with the scale already applied</param>
        /// <returns> a transform that has the maximum extent of maxSpaceDim</returns>
        public Transformation EstimateTransform(float maxSpaceDim, out BoundingBox scaledBounds )
        {
            // Seeds the bounds and sum from vertex 0, so the mesh needs at least one vertex.
            // Vertex 0 is read even when VertexCount is 0.
            var bounds = new BoundingBox(vertices[0], vertices[0]);
            var scale = 1.0f;
            var center = vertices[0];

            for (var i = 1; i < VertexCount; i++)
            {
                bounds.Minimum = Vector3.Min(bounds.Minimum, vertices[i]);
                bounds.Maximum = Vector3.Max(bounds.Maximum, vertices[i]);

                center += vertices[i];
            }

            // Takes the mean of the vertices, not the centre of the box. With VertexCount 0 this
            // divides by zero.
            center /= VertexCount;

            var boundsDim = bounds.Maximum - bounds.Minimum;
            // The largest axis extent decides the scale. For example, extents (2, 4, 1) with
            // maxSpaceDim 1 give a scale of 0.25.
            var boundsMax = Math.Max(boundsDim.X, Math.Max(boundsDim.Y, boundsDim.Z));

            // Flat, empty or infinite extents keep a scale of 1. NaN also fails the comparison and
            // falls through here.
            if (boundsMax > 0 && !double.IsInfinity(boundsMax))
            {
                scale = maxSpaceDim / boundsMax;
                // scale bounds
                bounds.Minimum *= scale;
                bounds.Maximum *= scale;
                // scale center
                center *= scale;
            }

            // Subtracts the scaled mean, so the returned bounds are relative to the new origin.
            // Translate holds the positive mean, and how it is applied depends on Transformation.
            bounds.Minimum -= center;
            bounds.Maximum -= center;

            scaledBounds = bounds;

            // normalizes the space to a bounding box with the max length of maxSpaceDim and centers the mesh space
            return new Transformation
            {
                EulerAngles = Vector3.Zero,
                Scale = new Vector3(scale),
                Translate = center,
            };
        }


        /// <summary>
        /// Construct a mesh from a binary represenatation of a mesh.
        /// </summary>
        /// <param name="bytes">Bytes of the binary mesh.</param>
        /// <returns>a new instance if the bytes not null</returns>
        public static unsafe TriangleMesh FromSpan(ReadOnlySpan<byte> bytes)
        {
            if (null == bytes)
                return null;

            // Pins the span so the unmanaged stream can read its memory. The stream and pointer
            // are valid only inside this block.
            fixed (byte* ptr = &(bytes.GetPinnableReference()))
            {
                using (var stream = new UnmanagedMemoryStream(ptr, (long)bytes.Length))
                using (var br = new BinaryReader(stream))
                {
                    var version = br.ReadInt32();
                    // Only format numbers up to 30100 are read, and anything higher returns null
                    // instead of throwing.
                    if (version <= 30100)
                    {
                        // versions 1 and 2 expose a different data layout which is not supported
                        if (version == 1 || version == 2)
                        {
                            throw new ArgumentException("Unsupported Mesh format.");
                        }

                        // The size is read before handing over, so the deserializer starts right
                        // after the two header ints.
                        var arraySize = br.ReadInt32();

                        return TriangleMeshIO.DeserializeData(br, arraySize);
                    }

                    return null;
                }
            }
        }

        /// <summary>
        /// Facet - a structure holding three vertex indices for a triangle
        /// </summary>
        public struct Facet
        {
            /// <summary>
            /// Default Vertex offset 0.
            /// </summary>
            public int V0;
            /// <summary>
            /// Default Vertex offset 1.
            /// </summary>
            public int V1;
            /// <summary>
            /// Default Vertex offset 2.
            /// </summary>
            public int V2;

            /// <summary>
            /// Construct a new facet of three vertices.
            /// </summary>
            /// <param name="v0"></param>
            /// <param name="v1"></param>
            /// <param name="v2"></param>
            public Facet(int v0, int v1, int v2)
            { V0 = v0; V1 = v1; V2 = v2; }

            /// <summary>
            /// Returns whether two of the vertices are the same.
            /// </summary>
            public bool IsDegenerated
            {
                // Compares indices only. Distinct indices that point to coincident positions are
                // not caught.
                get { return ((V0 == V1) || (V1 == V2) || (V0 == V2)); }
            }
        }

        /// <summary>
        /// A FaceGroup maps a subset of faces to a material and a label. 
        /// </summary>
        public struct FacetGroup
        {
            /// <summary>
            /// group label
            /// </summary>
            public string Name;

            /// <summary>
            /// index of the first face
            /// </summary>
            public int FaceIndex;

            /// <summary>
            /// number of total faces in this group
            /// </summary>
            public int FaceCount;

            /// <summary>
            /// index of the material that is assigned to those faces
            /// </summary>
            public int MaterialIndex;
        }
    }
}
