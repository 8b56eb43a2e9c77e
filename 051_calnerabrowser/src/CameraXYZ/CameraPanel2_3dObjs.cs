/*
 * Parses Wavefront OBJ text into a list of Obj meshes and builds a camera model from an OBJ
 * resource embedded in the assembly. LoadText reads the lines once. Each 'o ' line starts a new
 * Obj, and the vertices, normals and faces that follow fill it in. PolygonToTriangles splits each
 * face into a fan of Face triangles, whose FacePart corners are parsed from 'v/vt/vn' tokens.
 * Every triangle is stored twice: once as indices into the shared ParsedVertices, and once as
 * three fresh copies in RedundantVertices.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace calnera.browser.CameraXYZ
{
	public class Obj
    {
		public Point3DCollection ParsedVertices { get; private set; } = new Point3DCollection();

        /// <summary>
        /// One copy of every triangle corner, three per triangle, so no position is shared between
        /// triangles; RedundantTriangleIndices just counts 0, 1, 2, ... through it.
        /// </summary>
        public Point3DCollection RedundantVertices { get; private set; } = new Point3DCollection();

		public Vector3DCollection ParsedNormals { get; private set; } = new Vector3DCollection();

		public List<Face> ParsedFaces { get; private set; } = new List<Face>();

		/// <summary>
		/// Three indices per triangle into ParsedVertices, so triangles that meet share their
		/// corner positions.
		/// </summary>
		public Int32Collection ParsedTriangleIndices { get; private set; } = new Int32Collection();

        public Int32Collection RedundantTriangleIndices { get; private set; } = new Int32Collection();

		private Obj(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		/// <summary>
		/// Lines starting with '#' or 'mtllib' are skipped, and unknown line kinds fall through
		/// every branch. Vertex, normal and face lines go to the object opened by the last 'o '
		/// line, so an 'o ' line must come before them. Tokens must be separated by single spaces,
		/// because Split(' ') turns a double space into an empty token.
		/// </summary>
		public static List<Obj> LoadText(string[] lines)
		{
			CultureInfo invariantCulture = CultureInfo.InvariantCulture;
			List<Obj> list = new List<Obj>();
			Obj item = null;
			// Total vertices of all objects closed so far, because OBJ face indices count over the
			// whole file rather than per object.
			int vertexOffset = 0;
			foreach (string text in lines)
			{
				if (!text.StartsWith("#") && !text.StartsWith("mtllib"))
				{
					if (text.StartsWith("o "))
					{
						if (item != null)
						{
							// For example, after objects of 8 and 6 vertices, the offset is 14. A
							// third object's face corner written as 15 becomes zero-based 14 and
							// then maps to its own vertex 0.
							vertexOffset += item.ParsedVertices.Count;
							list.Add(item);
						}
						// The rest of the line is joined with underscores, so 'o Lens Cap' gives
						// the name 'Lens_Cap'.
						item = new Obj(string.Join("_", text.Split(' ').Skip(1).ToArray()));
					}
					else if (text.StartsWith("v "))
					{
						string[] sv = text.Split(' ');
						item.ParsedVertices.Add(new Point3D(double.Parse(sv[1], invariantCulture), double.Parse(sv[2], invariantCulture), double.Parse(sv[3], invariantCulture)));
					}
					else if (text.StartsWith("vn "))
					{
						string[] sn = text.Split(' ');
						item.ParsedNormals.Add(new Vector3D(double.Parse(sn[1], invariantCulture), double.Parse(sn[2], invariantCulture), double.Parse(sn[3], invariantCulture)));
					}
					else if (text.StartsWith("f "))
					{
						List<Face> list2 = PolygonToTriangles(text.Split(' ').Skip(1).ToArray());
						item.ParsedFaces.AddRange(list2);
                        // Starts one below the current count, so that the first corner added gets
                        // index Count. With 6 copies already stored, the next triangle gets 6, 7
                        // and 8.
                        int double_vertex_index = item.RedundantVertices.Count - 1;
						foreach (Face face in list2)
						{
							item.ParsedTriangleIndices.Add(face.FacePart1.Vertex - vertexOffset);
							item.ParsedTriangleIndices.Add(face.FacePart2.Vertex - vertexOffset);
							item.ParsedTriangleIndices.Add(face.FacePart3.Vertex - vertexOffset);
                            // Face indices are zero-based and count vertices across the whole file,
                            // so the vertices of earlier objects are subtracted to index this object's
                            // ParsedVertices; they must refer to vertices already read.
                            item.RedundantVertices.Add(item.ParsedVertices[face.FacePart1.Vertex - vertexOffset]);
                            item.RedundantTriangleIndices.Add(double_vertex_index + 1);
                            item.RedundantVertices.Add(item.ParsedVertices[face.FacePart2.Vertex - vertexOffset]);
                            item.RedundantTriangleIndices.Add(double_vertex_index + 2);
                            item.RedundantVertices.Add(item.ParsedVertices[face.FacePart3.Vertex - vertexOffset]);
                            item.RedundantTriangleIndices.Add(double_vertex_index + 3);
                            double_vertex_index += 3;
						}
					}
				}
			}
			// The last object is never closed by a following 'o ' line, so it is added here.
			list.Add(item);
			return list;
		}

		public static List<Obj> LoadFile(string path)
		{
			return Obj.LoadText(File.ReadAllLines(path));
		}

		private static int GetVertexIndex(string facePart)
		{
			return int.Parse(facePart.Split('/')[0], CultureInfo.InvariantCulture) - 1;
		}

		/// <summary>
		/// Makes a fan around the first corner, so n corners give n - 2 triangles. For example,
		/// corners a, b, c, d give (a, b, c) and (a, c, d). At least three corners are required.
		/// </summary>
		private static List<Face> PolygonToTriangles(string[] polygonParts)
		{
			List<Face> list = new List<Face>();
			Face item = new Face(new FacePart(polygonParts[0]), new FacePart(polygonParts[1]), new FacePart(polygonParts[2]));
			list.Add(item);
			for (int i = 3; i < polygonParts.Length; i++)
			{
				Face item2 = new Face(new FacePart(polygonParts[0]), new FacePart(polygonParts[i - 1]), new FacePart(polygonParts[i]));
				list.Add(item2);
			}
			return list;
		}
	}

	public class FacePart
	{
		public FacePart(int v, int vt, int vn)
		{
			Vertex = v;
			Texture = vt;
			Normal = vn;
		}

		/// <summary>
		/// Each one-based OBJ index is made zero-based. If a part fails to parse, the failure is
		/// written to the console, and that part and all later ones stay 0 while earlier ones keep
		/// their values. For example, '5//2' gives Vertex 4, Texture 0 and Normal 0.
		/// </summary>
		public FacePart(string description)
		{
			string[] array = description.Split('/');
			try
			{
				Vertex = int.Parse(array[0], CultureInfo.InvariantCulture) - 1;
				Texture = int.Parse(array[1], CultureInfo.InvariantCulture) - 1;
				Normal = int.Parse(array[2], CultureInfo.InvariantCulture) - 1;
			}
			catch (Exception)
			{
				Console.WriteLine("Could not parse FacePart " + description);
			}
		}

		public int Vertex { get; private set; }

		public int Texture { get; private set; }

		public int Normal { get; private set; }
	}

	public class Face
	{
		public Face(FacePart f1, FacePart f2, FacePart f3)
		{
			FacePart1 = f1;
			FacePart2 = f2;
			FacePart3 = f3;
		}

		public FacePart FacePart1 { get; private set; }

		public FacePart FacePart2 { get; private set; }

		public FacePart FacePart3 { get; private set; }
	}

	public class Camera : ObjModel
	{
		/// <summary>
		/// Single throws unless exactly one manifest resource name ends in 'Camera2.obj'.
		/// </summary>
		public Camera()
        {
			var _assembly = System.Reflection.Assembly.GetExecutingAssembly();
			string resourceName = _assembly.GetManifestResourceNames().Single(str => str.EndsWith("Camera2.obj"));
			List<string> lines = new();
			using (Stream stream = _assembly.GetManifestResourceStream(resourceName))
			using (StreamReader reader = new StreamReader(stream))
			{
				for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
				{
					lines.Add(line);
				}
			}

			var obj = Obj.LoadText(lines.ToArray());
            // Only the first object parsed from the resource is kept.
            objModel = obj.FirstOrDefault();
         
		}
    }
}
