// Geometry of the EVE render engine stand-in (see EveCoreControl.cs): the geometric objects the viewer and the
// meshing hand to the engine keep their vertices, normals and faces, so what is put in can be read back; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Threading;
using calnera.eve.Rendering.Geometry;
using SharpDX;

namespace calnera.eve.Rendering.Geometry
{
    public struct Vertex
    {
        public float X;
        public float Y;
        public float Z;

        public Vertex(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static explicit operator Vector3(Vertex v) => new Vector3(v.X, v.Y, v.Z);
    }

    public struct Normal
    {
        public float X;
        public float Y;
        public float Z;

        public Normal(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static explicit operator Vector3(Normal n) => new Vector3(n.X, n.Y, n.Z);
    }

    /// <summary>A triangle: vertex indices and normal indices (the same as the vertex indices for per-vertex normals).</summary>
    public interface IFace
    {
        int V0 { get; }
        int V1 { get; }
        int V2 { get; }
        int N0 { get; }
        int N1 { get; }
        int N2 { get; }
    }

    /// <summary>A triangle with its own normal indices.</summary>
    public struct Face : IFace
    {
        public Face(int v0, int v1, int v2, int n0, int n1, int n2)
        {
            V0 = v0;
            V1 = v1;
            V2 = v2;
            N0 = n0;
            N1 = n1;
            N2 = n2;
        }

        public int V0 { get; }
        public int V1 { get; }
        public int V2 { get; }
        public int N0 { get; }
        public int N1 { get; }
        public int N2 { get; }
    }

    public struct FaceLightweight : IFace
    {
        public FaceLightweight(int v0, int v1, int v2)
        {
            V0 = v0;
            V1 = v1;
            V2 = v2;
        }

        public int V0 { get; }
        public int V1 { get; }
        public int V2 { get; }
        public int N0 => V0;
        public int N1 => V1;
        public int N2 => V2;
    }
}

namespace calnera.eve
{
    /// <summary>Vertices, normals and triangles of one shape, as handed to the engine.</summary>
    public class GeometricObject
    {
        private readonly List<Vertex> m_vertices = new List<Vertex>();
        private readonly List<Normal> m_normals = new List<Normal>();
        private readonly List<IFace> m_faces = new List<IFace>();

        public GeometricObject()
        {
        }

        /// <summary>Takes packed arrays: x, y, z per vertex and normal; three vertex indices per face.</summary>
        public GeometricObject(float[] vertices, float[] normals, int[] faces)
        {
            for (int i = 0; i + 2 < vertices.Length; i += 3)
                m_vertices.Add(new Vertex(vertices[i], vertices[i + 1], vertices[i + 2]));
            if (normals != null)
                for (int i = 0; i + 2 < normals.Length; i += 3)
                    m_normals.Add(new Normal(normals[i], normals[i + 1], normals[i + 2]));
            for (int i = 0; i + 2 < faces.Length; i += 3)
                m_faces.Add(new FaceLightweight(faces[i], faces[i + 1], faces[i + 2]));
            GeometryType = GeometryType.TriangleMesh;
        }

        public GeometryType GeometryType { get; set; }

        public IList<Vertex> _Vertices => m_vertices;

        public IList<Normal> _Normals => m_normals;

        public IList<IFace> _Faces => m_faces;

        public int FaceCount => m_faces.Count;

        public void addVertex(Vertex v) => m_vertices.Add(v);

        public void addNormal(Normal n) => m_normals.Add(n);

        public void AddFace(IFace f) => m_faces.Add(f);

        /// <summary>Per-vertex normals as the normalised sum of the adjacent faces' normals.</summary>
        public void GenerateNormalsFromVertices()
        {
            var sums = new Vector3[m_vertices.Count];
            foreach (var f in m_faces)
            {
                var a = (Vector3)m_vertices[f.V0];
                var n = Vector3.Cross((Vector3)m_vertices[f.V1] - a, (Vector3)m_vertices[f.V2] - a);
                sums[f.V0] += n;
                sums[f.V1] += n;
                sums[f.V2] += n;
            }
            m_normals.Clear();
            foreach (var s in sums)
            {
                var n = s;
                if (n.LengthSquared() > 0) n.Normalize();
                m_normals.Add(new Normal(n.X, n.Y, n.Z));
            }
        }
    }

    /// <summary>One placement of a geometric object in the scene: position, transform, colour and visibility.</summary>
    public partial class GeometryInstance
    {
        private static int s_nextId;

        public GeometryInstance(GeometricObject geometry, UsageHint usageHint)
        {
            GeometryReference = geometry;
            UsageHint = usageHint;
            InstanceId = Interlocked.Increment(ref s_nextId);
            Scaling = Vector3.One;
        }

        public GeometricObject GeometryReference { get; }

        public UsageHint UsageHint { get; set; }

        public int InstanceId { get; }

        public bool Visible { get; set; }

        public bool SupportDrop { get; set; }

        public Color3 SurfaceColor { get; set; }

        public Vector3 Position { get; set; }

        public Vector3 Translation { get; set; }

        public Vector3 Scaling { get; set; }

        /// <summary>Euler angles (x, y, z) in radians.</summary>
        public Vector3 Rotation { get; set; }
    }
}

namespace calnera.eve.support
{
    /// <summary>Matrix helpers of the engine's support library; they take the matrix as column vectors (m * p).</summary>
    public static class QuaternionEx
    {
        public static Vector3 TransformVector(Quaternion rotation, Vector3 vector) => Vector3.Transform(vector, rotation);
    }

    public static class MatrixEx
    {
        /// <summary>The point with translation and homogeneous divide.</summary>
        public static Vector3 TransformPoint(this Matrix m, Vector3 p) => Vector3.TransformCoordinate(p, Matrix.Transpose(m));

        /// <summary>The direction without translation.</summary>
        public static Vector3 TransformVector(this Matrix m, Vector3 v) => Vector3.TransformNormal(v, Matrix.Transpose(m));
    }

    /// <summary>Component-wise vector helpers of the engine's support library.</summary>
    public static class VectorEx
    {
        public static Vector3 ScaleVector(this Vector3 v, Vector3 s) => new Vector3(v.X * s.X, v.Y * s.Y, v.Z * s.Z);

        public static Vector3 OneOver(this Vector3 v) => new Vector3(1f / v.X, 1f / v.Y, 1f / v.Z);

        public static float Max(Vector3 v) => Math.Max(v.X, Math.Max(v.Y, v.Z));

        public static float ProductParts(this Vector3 v) => v.X * v.Y * v.Z;

        /// <summary>Angle in radians between two vectors.</summary>
        public static float Angle(Vector3 a, Vector3 b)
        {
            var d = Vector3.Dot(Vector3.Normalize(a), Vector3.Normalize(b));
            return (float)Math.Acos(Math.Max(-1f, Math.Min(1f, d)));
        }

        public static bool SameHemisphere(Vector3 a, Vector3 b) => Vector3.Dot(a, b) >= 0;
    }
}
