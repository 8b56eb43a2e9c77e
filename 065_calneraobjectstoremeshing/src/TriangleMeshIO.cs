/*
 * Converts TriangleMesh objects to and from the byte blobs held in a Mesh model, with one blob
 * each for geometry, materials, metadata and transform. Each blob written here opens with a write
 * version and a minimum read version, both Int32. Readers treat write version 1 or 2 as a legacy
 * layout without the second header field, and return null or identity when the write version is
 * above the current constant. SerializeToModel and DeserializeFromModel run all four pieces
 * together, while the public per-piece methods can be called alone and their results joined on a
 * TriangleMesh. Legacy geometry is rescaled out of image-relative unit-cube space using the image
 * bounds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using calnera.ImageAbstraction;
using SharpDX;

namespace calnera.objectstore.meshing;

public static class TriangleMeshIO
{
    /// <summary>
    /// Flag bit in each material's attribute word marking that texture bytes follow; it shares the
    /// value 1 with DATA_NORMAL_BIT but lives in a separate flag field.
    /// </summary>
    public const Int32 MATERIAL_TEXTURE_BIT = 1;
    /// <summary>
    /// Bits of the geometry attribute word: normals are 1 and texture coordinates are 2, so a mesh
    /// with both writes 3.
    /// </summary>
    public const Int32 DATA_NORMAL_BIT = 1;
    public const Int32 DATA_TEXCOORD_BIT = 2;

    /// <summary>
    /// Each blob stores its write version followed by its minimum read version; a blob whose write
    /// version exceeds the matching constant here is not read.
    /// </summary>
    public const Int32 MeshDataReadVersion = 30_100;
    public const Int32 MeshDataWriteVersion = 30_100;
    public const Int32 MaterialReadVersion = 30_100;
    public const Int32 MaterialWriteVersion = 30_100;
    public const Int32 TransformReadVersion = 30_100;
    public const Int32 TransformWriteVersion = 30_100;

    /// <summary>
    /// Metadata read with a version at or below MetadataLegacyVersion loads as an empty dictionary;
    /// only versions above it, up to MetadataReadVersion, carry key/value pairs.
    /// </summary>
    public const Int32 MetadataLegacyVersion = 30_100;
    public const Int32 MetadataReadVersion = 40_300;
    public const Int32 MetadataWriteVersion = 40_300;

    //-------------------------------------------------------------------------

    public static Mesh? SerializeToModel(TriangleMesh? mesh)
    {
        if( mesh is null ) {
            return null;
        }

        // Data is always set; Materials is null when the mesh reports no material array, and
        // Metadata is null when the dictionary is null or empty, so an empty dictionary loads back
        // as null.
        return new Mesh {
            Data = SerializeDataToBytes(mesh),
            Materials = SerializeMaterialToBytes(mesh.MaterialsToArray()),
            Metadata = SerializeMetadataToBytes(mesh.Metadata),
            Transformation = SerializeTransformToBytes(mesh.Transform),
        };
    }

    /// <summary>
    /// A null model or unreadable Data gives null; the other three pieces are then applied
    /// independently, so a missing transform blob yields Transformation.Identity and missing
    /// material or metadata blobs pass null through.
    /// </summary>
    public static TriangleMesh? DeserializeFromModel(Mesh? model, IImage5D image, Vector3 legacyPosition)
    {
        if( model is null ) {
            return null;
        }
        // image and legacyPosition only matter when the geometry blob has legacy write version 1
        // or 2.
        var mesh = DeserializeDataFromBytes(model.Data, image, legacyPosition);
        if( mesh is null ) {
            return null;
        }
        mesh.SetMaterials(DeserializeMaterialFromBytes(model.Materials));
        mesh.Metadata = DeserializeMetadataFromBytes(model.Metadata);
        mesh.Transform = DeserializeTransformFromBytes(model.Transformation);
        return mesh;
    }

    // used by ObjectMeshing worker. while loading and unloading meshes, we use each method
    // independently. i.e. we load just the data and transform, just the materials etc.
    // and then assemble to the final mesh with the add methods of TriangleMesh.

    public static Byte[] SerializeDataToBytes(TriangleMesh mesh)
    {
        // Layout: write version, minimum read version, attribute flags, OriginalPosition as three
        // floats, then the vertex, face and face-group counts. These are followed by positions,
        // optional normals, optional texture coordinates, three indices per face, and for each
        // group its name, first face, face count and material index; DeserializeData reads exactly
        // this order.
        Byte[]? bytes = null;
        using( var ms = new MemoryStream() )
        using( var writer = new BinaryWriter(ms) ) {
            writer.Write(MeshDataWriteVersion); //write version
            writer.Write(MeshDataReadVersion); //minimum read version
            Int32 attsFlag = 0;
            if( mesh.HasNormals ) {
                attsFlag |= DATA_NORMAL_BIT;
            }
            if( mesh.HasTexCoords ) {
                attsFlag |= DATA_TEXCOORD_BIT;
            }
            writer.Write(attsFlag);
            // OriginalPosition is stored in this layout; the legacy layout has no such field, so
            // the legacy reader takes it as a parameter.
            writer.Write(mesh.OriginalPosition.X);
            writer.Write(mesh.OriginalPosition.Y);
            writer.Write(mesh.OriginalPosition.Z);
            writer.Write(mesh.VertexCount);
            writer.Write(mesh.FaceCount);
            writer.Write(mesh.FaceGroupCount);
            for( Int32 j = 0 ; j < mesh.VertexCount ; j++ ) {
                var pos = mesh.GetPosition(j);
                writer.Write(pos.X);
                writer.Write(pos.Y);
                writer.Write(pos.Z);
            }
            // Normals and texture coordinates are each written as a full per-vertex block only
            // when flagged, so 10 vertices with both flags add 10×3 plus 10×2 floats after the
            // 10×3 position floats.
            if( mesh.HasNormals ) {
                for( Int32 j = 0 ; j < mesh.VertexCount ; j++ ) {
                    var normal = mesh.GetNormal(j);
                    writer.Write(normal.X);
                    writer.Write(normal.Y);
                    writer.Write(normal.Z);
                }
            }
            if( mesh.HasTexCoords ) {
                for( Int32 j = 0 ; j < mesh.VertexCount ; j++ ) {
                    var tex = mesh.GetTexCoord(j);
                    writer.Write(tex.X);
                    writer.Write(tex.Y);
                }
            }
            for( Int32 j = 0 ; j < mesh.FaceCount ; j++ ) {
                var face = mesh.GetFace(j);
                writer.Write(face.V0);
                writer.Write(face.V1);
                writer.Write(face.V2);
            }
            for( Int32 j = 0 ; j < mesh.FaceGroupCount ; j++ ) {
                var grp = mesh.GetFaceGroup(j);
                // A null group name is stored as an empty string and therefore loads back as ""
                // rather than null; BinaryWriter prefixes each string with its length.
                if( grp.Name is not null ) {
                    writer.Write(grp.Name);
                } else {
                    writer.Write("");
                }
                writer.Write(grp.FaceIndex);
                writer.Write(grp.FaceCount);
                writer.Write(grp.MaterialIndex);
            }
            bytes = ms.ToArray();
        }
        return bytes;
    }

    public static Byte[] SerializeTransformToBytes(Transformation transformation)
    {
        Byte[]? bytes = null;
        using( var ms = new MemoryStream() )
        using( var writer = new BinaryWriter(ms) ) {
            // Transform blob: the two header ints, then Translate, Scale and EulerAngles as three
            // floats each, 44 bytes in all.
            writer.Write(TransformWriteVersion); //write version
            writer.Write(TransformReadVersion); //minimum read version
            writer.Write(transformation.Translate.X);
            writer.Write(transformation.Translate.Y);
            writer.Write(transformation.Translate.Z);
            writer.Write(transformation.Scale.X);
            writer.Write(transformation.Scale.Y);
            writer.Write(transformation.Scale.Z);
            writer.Write(transformation.EulerAngles.X);
            writer.Write(transformation.EulerAngles.Y);
            writer.Write(transformation.EulerAngles.Z);
            bytes = ms.ToArray();
        }
        return bytes;
    }

    private static Byte[]? SerializeMetadataToBytes(Dictionary<String, Object?>? pairs)
    {
        // Null or empty metadata produces no blob at all, so the model stores null and reading
        // gives back null, not an empty dictionary.
        if( pairs is null || pairs.Count == 0 ) {
            return null;
        }
        Byte[] bytes;
        using( var ms = new MemoryStream() )
        using( var writer = new BinaryWriter(ms) ) {
            writer.Write(MetadataWriteVersion); //write version
            writer.Write(MetadataReadVersion); //minimum read version
            writer.Write(pairs.Count); //number of pairs
            // Each pair is written as the key string, a type-tag string from MetadataType, then
            // the value in its binary form; Null writes the tag only.
            foreach( var (key, value) in pairs ) {
                writer.Write(key);

                // Only these types have their own tag; any other value type is written as its
                // invariant text under the String tag, so it loads back as a string.
                switch( value ) {
                    case Boolean b:
                        writer.Write(MetadataType.Bool.StringValue());
                        writer.Write(b);
                        break;
                    case Single s:
                        writer.Write(MetadataType.Float.StringValue());
                        writer.Write(s);
                        break;
                    case String s:
                        writer.Write(MetadataType.String.StringValue());
                        writer.Write(s);
                        break;
                    case Int32 i:
                        writer.Write(MetadataType.Int.StringValue());
                        writer.Write(i);
                        break;
                    case Int64 l:
                        writer.Write(MetadataType.Long.StringValue());
                        writer.Write(l);
                        break;
                    case null:
                        writer.Write(MetadataType.Null.StringValue());
                        break;
                    default:
                        // For example a Double 0.5 is not a Single, so it takes this branch and
                        // loads back as the string "0.5".
                        writer.Write(MetadataType.String.StringValue());
                        writer.Write(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                        break;
                }
            }
            bytes = ms.ToArray();
        }
        return bytes;
    }

    public static Byte[]? SerializeMaterialToBytes(Material[]? materials)
    {
        // Null materials give a null blob; an empty array still gives a blob holding the header
        // and a count of 0.
        if( materials is null ) {
            return null;
        }
        Byte[]? bytes = null;
        using( var ms = new MemoryStream(0) )
        using( var writer = new BinaryWriter(ms) ) {
            writer.Write(MaterialWriteVersion); //write version
            writer.Write(MaterialReadVersion); //minimum read version
            writer.Write(materials.Length);
            foreach( var mat in materials ) {
                Int32 attsFlag = 0;
                if( mat.TextureFile is not null ) {
                    attsFlag |= MATERIAL_TEXTURE_BIT;
                }
                writer.Write(attsFlag);
                // A null material name is stored as "" and loads back as an empty name.
                if( mat.Name is not null ) {
                    writer.Write(mat.Name);
                } else {
                    writer.Write("");
                }
                writer.Write(mat.AmbientColor.Red);
                writer.Write(mat.AmbientColor.Green);
                writer.Write(mat.AmbientColor.Blue);
                writer.Write(mat.DiffuseColor.Red);
                writer.Write(mat.DiffuseColor.Green);
                writer.Write(mat.DiffuseColor.Blue);
                writer.Write(mat.SpecularColor.Red);
                writer.Write(mat.SpecularColor.Green);
                writer.Write(mat.SpecularColor.Blue);
                writer.Write(mat.SpecularExponent);
                // Write(Byte[]) writes the raw bytes with no length, so the length is written
                // first and the reader uses it with ReadBytes.
                if( mat.TextureFile is not null ) {
                    writer.Write(mat.TextureFile.Length);
                    writer.Write(mat.TextureFile);
                }
            }
            bytes = ms.ToArray();
        }
        return bytes;
    }

    public static TriangleMesh? DeserializeDataFromBytes(byte[]? bytes, IImage5D image, Vector3 legacyPosition)
    {
        // Null bytes give null; a write version above MeshDataWriteVersion also ends in null.
        if( bytes is null ) {
            return null;
        }
        using( var ms = new MemoryStream(bytes) )
        using( var reader = new BinaryReader(ms) ) {
            var writeVersion = reader.ReadInt32();
            // Write version 1 or 2 marks the legacy layout, which has no minimum-read-version
            // field: the next int is already the attribute flags, so the reader goes straight to
            // the legacy path.
            if( writeVersion == 1 || writeVersion == 2 ) {
                /*** this data is in an old version. it should not be used in new pipelines | legacy code one does not live forever */
                return DeserializeData_Legacy(reader, image, legacyPosition);
            }

            if( writeVersion <= MeshDataWriteVersion ) {
                // For current data the second header int, the minimum read version, is what gets
                // forwarded; the reader is then positioned on the attribute flags as
                // DeserializeData expects.
                var readVersion = reader.ReadInt32();
                return DeserializeData(reader, readVersion);
            }
        }
        return null;
    }

    public static unsafe TriangleMesh? DeserializeDataFromSpan(ReadOnlySpan<Byte> bytes)
    {
        if( bytes == null ) {
            return null;
        }
        // The span stays pinned for the whole read so UnmanagedMemoryStream can address it; the
        // stream and reader are created, used and disposed inside the fixed block.
        fixed( Byte* pbytes = bytes ) {
            using var ms = new UnmanagedMemoryStream(pbytes, bytes.Length);
            using var reader = new BinaryReader(ms);
            var writeVersion = reader.ReadInt32();
            if( writeVersion <= MeshDataWriteVersion ) {
                // This overload has no image or legacy position, both of which the legacy reader
                // needs, so version 1 or 2 data throws ArgumentException here instead of being
                // read.
                if( writeVersion == 1 || writeVersion == 2 ) {
                    throw new ArgumentException("Unsupported Mesh format.");
                }
                var readVersion = reader.ReadInt32();
                return DeserializeData(reader, readVersion);
            }
        }
        return null;
    }

    public static Transformation DeserializeTransformFromBytes(byte[]? bytes)
    {
        // A null blob, or one with a write version above TransformWriteVersion, gives
        // Transformation.Identity rather than null, so a deserialized mesh always receives a
        // transform.
        if( bytes is null ) {
            return Transformation.Identity;
        }
        using( var ms = new MemoryStream(bytes) )
        using( var reader = new BinaryReader(ms) ) {
            var writeVersion = reader.ReadInt32();
            // Legacy transform blobs hold the same nine floats directly after the version;
            // DeserializeTransformation reads them the same way whatever version it is given.
            if( writeVersion == 1 || writeVersion == 2 ) {
                /*** this data is in an old version. it should not be used in new pipelines | legacy code one does not live forever */
                return DeserializeTransformation(reader, 2);
            }

            if( writeVersion <= TransformWriteVersion ) {
                var readVersion = reader.ReadInt32();
                return DeserializeTransformation(reader, readVersion);
            }
        }
        return Transformation.Identity;
    }

    public static Dictionary<String, Object?>? DeserializeMetadataFromBytes(byte[]? bytes)
    {
        if( bytes is null ) {
            return null;
        }
        using( var ms = new MemoryStream(bytes) )
        using( var reader = new BinaryReader(ms) ) {
            var writeVersion = reader.ReadInt32();
            // Legacy metadata always loads as an empty dictionary, because MetadataLegacyVersion
            // is passed and DeserializeMetadata reads no pairs for it.
            if( writeVersion == 1 || writeVersion == 2 ) {
                /*** this data is in an old version. it should not be used in new pipelines | legacy code one does not live forever */
                return DeserializeMetadata(reader, MetadataLegacyVersion);
            }

            // A blob from SerializeMetadataToBytes holds 40_300 in both header fields, so it
            // passes this check and 40_300 is forwarded, which makes DeserializeMetadata read the
            // pairs.
            if( writeVersion <= MetadataWriteVersion ) {
                var readVersion = reader.ReadInt32();
                return DeserializeMetadata(reader, readVersion);
            }
        }
        return null;
    }

    public static Material[]? DeserializeMaterialFromBytes(byte[]? bytes)
    {
        if( bytes is null ) {
            return null;
        }
        using( var ms = new MemoryStream(bytes) )
        using( var reader = new BinaryReader(ms) ) {
            var writeVersion = reader.ReadInt32();
            // Legacy material blobs have the material count straight after the version, followed
            // by the same per-material layout.
            if( writeVersion == 1 || writeVersion == 2 ) {
                /*** this data is in an old version. it should not be used in new pipelines | legacy code one does not live forever */
                return DeserializeMaterial(reader, 2);
            }

            if( writeVersion <= MaterialWriteVersion ) {
                var readVersion = reader.ReadInt32();
                return DeserializeMaterial(reader, readVersion);
            }
        }
        return null;
    }

    #region compression

    private static Byte[] CompressBytes(Byte[] bytes)
    {
        // The gzip stream is closed before ToArray so that its remaining data and footer reach ms;
        // reading ms earlier would give incomplete output.
        using var ms = new MemoryStream();
        using var gzs = new GZipStream(ms, CompressionMode.Compress);
        gzs.Write(bytes, 0, bytes.Length);
        gzs.Close();
        return ms.ToArray();
    }

    private static Byte[] DecompressBytes(Byte[] bytes)
    {
        // Inflates the whole gzip input into a new array; input that is not gzip data makes
        // GZipStream throw.
        using var ms = new MemoryStream(bytes);
        using var gzs = new GZipStream(ms, CompressionMode.Decompress);
        using var ms2 = new MemoryStream();
        gzs.CopyTo(ms2);
        return ms2.ToArray();
    }

    #endregion compression

    private static TriangleMesh DeserializeData_Legacy(BinaryReader reader, IImage5D image, Vector3 legacyPosition)
    {
        // Legacy geometry has the flags and three counts directly after the version, and then
        // vertices in a unit cube fitted to the image; each vertex is scaled per axis by
        // stackspaceTransform and then by the image size.
        var worldDims = image.Bounds;
        var worldScale = new Vector3(worldDims.SizeX, worldDims.SizeY, worldDims.SizeZ); // 343 337 128
        var stackspaceTransform = CalculateStackSpaceTransform(image);

        var attsFlag = reader.ReadInt32();
        var numVert = reader.ReadInt32(); //vertices x3 (x, y, z)
        var numTri = reader.ReadInt32(); //triangles x3 (A, B, C)
        var numFG = reader.ReadInt32(); //face groups x2 (start, count)
        var mesh = new TriangleMesh(numTri, numVert);
        // mesh originally calculated in img dimensions. therefore the mesh is now in the image boudning box wrapped in a unit cube
        Vector3 position = new Vector3(0);
        for( Int32 j = 0 ; j < numVert ; j++ ) {
            Vector3 vertex = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            vertex *= stackspaceTransform;
            position += vertex;

            // For example, bounds of 200×100×50 give stackspaceTransform (1,2,4); multiplied by
            // worldScale this is 200 on every axis, so legacy coordinates are scaled uniformly by
            // the largest image dimension.
            mesh.AddVertex(vertex * worldScale);
        }
        position /= numVert;

        // Legacy blobs hold no original position, so the caller-supplied value is used instead.
        mesh.OriginalPosition = legacyPosition;

        if( (attsFlag & DATA_NORMAL_BIT) == DATA_NORMAL_BIT ) {
            mesh.RequestNormals();
            for( Int32 j = 0 ; j < numVert ; j++ ) {
                Vector3 norm = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                mesh.SetNormal(j, norm);
            }
        }
        if( (attsFlag & DATA_TEXCOORD_BIT) == DATA_TEXCOORD_BIT ) {
            mesh.RequestTexCoords();
            for( Int32 j = 0 ; j < numVert ; j++ ) {
                Vector2 tex = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                mesh.SetTexCoord(j, tex);
            }
        }
        for( Int32 j = 0 ; j < numTri ; j++ ) {
            mesh.AddFace(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
        }
        for( Int32 j = 0 ; j < numFG ; j++ ) {
            var grp = new TriangleMesh.FacetGroup {
                Name = reader.ReadString(),
                FaceIndex = reader.ReadInt32(),
                FaceCount = reader.ReadInt32(),
                MaterialIndex = reader.ReadInt32(),
            };
            mesh.AddFaceGroup(grp);
        }

        return mesh;
    }

    private static Vector3 CalculateStackSpaceTransform(IImage5D image)
    {
        // Returns, per axis, the largest dimension divided by that axis size, e.g. (1,2,4) for
        // 200×100×50; the largest axis always gets 1.
        var worldDims = image.Bounds;
        var worldScale = new Vector3(worldDims.SizeX, worldDims.SizeY, worldDims.SizeZ); // 343 337 128
        var dimrange = Math.Max(worldScale.X, Math.Max(worldScale.Y, worldScale.Z));
        Vector3 v = new Vector3(worldScale.X / dimrange, worldScale.Y / dimrange, worldScale.Z / dimrange); // 0.89, 0.88, 0.33
        return 1f / v;
    }

    #region support code

    internal static TriangleMesh? DeserializeData(BinaryReader reader, Int32 writeVersion)
    {
        // The reader must already be past both header ints and sit on the attribute flags; the
        // layout is the one SerializeDataToBytes writes.
        var attsFlag = reader.ReadInt32();
        Vector3 position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        var numVert = reader.ReadInt32(); //vertices x3 (x, y, z)
        var numTri = reader.ReadInt32(); //triangles x3 (A, B, C)
        var numFG = reader.ReadInt32(); //face groups x2 (start, count)
        // Counts size the mesh up front, and OriginalPosition is restored directly because this
        // layout stores it.
        var mesh = new TriangleMesh(numTri, numVert);
        mesh.OriginalPosition = position;

        for( Int32 j = 0 ; j < numVert ; j++ ) {
            Vector3 vert = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            mesh.AddVertex(vert);
        }
        if( (attsFlag & DATA_NORMAL_BIT) == DATA_NORMAL_BIT ) {
            mesh.RequestNormals();
            for( Int32 j = 0 ; j < numVert ; j++ ) {
                Vector3 norm = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                mesh.SetNormal(j, norm);
            }
        }
        if( (attsFlag & DATA_TEXCOORD_BIT) == DATA_TEXCOORD_BIT ) {
            mesh.RequestTexCoords();
            for( Int32 j = 0 ; j < numVert ; j++ ) {
                Vector2 tex = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                mesh.SetTexCoord(j, tex);
            }
        }
        for( Int32 j = 0 ; j < numTri ; j++ ) {
            mesh.AddFace(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
        }
        for( Int32 j = 0 ; j < numFG ; j++ ) {
            var grp = new TriangleMesh.FacetGroup {
                Name = reader.ReadString(),
                FaceIndex = reader.ReadInt32(),
                FaceCount = reader.ReadInt32(),
                MaterialIndex = reader.ReadInt32(),
            };
            mesh.AddFaceGroup(grp);
        }
        return mesh;
    }

    private static Transformation DeserializeTransformation(BinaryReader reader, Int32 writeVersion)
    {
        // Object initializers and argument lists evaluate left to right, so the nine ReadSingle
        // calls consume Translate, Scale and EulerAngles in the order SerializeTransformToBytes
        // wrote them.
        Transformation trans = new Transformation() {
            Translate = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()),
            Scale = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()),
            EulerAngles = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()),
        };
        return trans;
    }

    private static Dictionary<String, Object?>? DeserializeMetadata(BinaryReader reader, Int32 writeVersion)
    {
        // Versions at or below MetadataLegacyVersion return an empty dictionary, and versions
        // above MetadataReadVersion do too, since neither case enters the pair loop.
        var pairs = new Dictionary<string, object?>();
        if( writeVersion <= MetadataLegacyVersion ) {
            return pairs;
        }

        if( writeVersion <= MetadataReadVersion ) {
            var pcount = reader.ReadInt32();
            for( Int32 i = 0 ; i < pcount ; i++ ) {
                var key = reader.ReadString();
                // The tag string selects how the value is read; an unrecognised tag throws
                // InvalidDataException, and a repeated key makes Dictionary.Add throw
                // ArgumentException.
                Object? value = reader.ReadString().ToMetadataType() switch {
                    MetadataType.String => reader.ReadString(),
                    MetadataType.Float => reader.ReadSingle(),
                    MetadataType.Null => null,
                    MetadataType.Int => reader.ReadInt32(),
                    MetadataType.Long => reader.ReadInt64(),
                    MetadataType.Bool => reader.ReadBoolean(),
                    _ => throw new InvalidDataException("Unknown metadata type"),
                };
                pairs.Add(key, value);
            }
        }

        return pairs;
    }

    private static Material[]? DeserializeMaterial(BinaryReader reader, Int32 writeVersion)
    {
        // Each material holds its flags, its name, ambient, diffuse and specular colours as three
        // floats each, and the specular exponent, followed by length-prefixed texture bytes only
        // when MATERIAL_TEXTURE_BIT is set.
        var count = reader.ReadInt32();
        var materials = new Material[count];
        for( var j = 0 ; j < count ; j++ ) {
            var attsFlag = reader.ReadInt32();
            var name = reader.ReadString();
            materials[j] = new Material(name);
            // Each Color3 is read as red, green, blue, matching the order SerializeMaterialToBytes
            // writes the channels.
            materials[j].AmbientColor =
                new Color3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            materials[j].DiffuseColor =
                new Color3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            materials[j].SpecularColor =
                new Color3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            materials[j].SpecularExponent = reader.ReadSingle();
            if( (attsFlag & MATERIAL_TEXTURE_BIT) == MATERIAL_TEXTURE_BIT ) {
                var texLen = reader.ReadInt32();
                materials[j].TextureFile = reader.ReadBytes(texLen);
            }
        }

        return materials;
    }

    #endregion support code
}
