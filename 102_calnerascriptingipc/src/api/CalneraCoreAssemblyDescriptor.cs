/*
 * Supplies the scripting layer with descriptor data for this assembly. That data is a resource
 * location for embedded Python files, a table pairing .NET geometry types with Python data class
 * names, an empty object white list and no known abstract types. Each mapping also renames the
 * type's properties to lowercase Python fields. Every property is expression-bodied, so each read
 * produces its value anew; the Mappings array in particular is rebuilt on every access.
 */
using System;
using System.Drawing;
using TeltaTec.Scripting;

namespace calnera.scripting.ipc.api
{
	/// <summary>
	/// Both scope attributes are applied, so the descriptor is marked for the FullAPI and the
	/// OperationAPI scopes alike.
	/// </summary>
	[ScriptingTypeScope(ScriptingTypeScope.FullAPI)]
	[ScriptingTypeScope(ScriptingTypeScope.OperationAPI)]
	internal class CalneraCoreAssemblyDescriptor : IScriptingAssemblyDescriptor
	{
		/// <summary>
		/// The value is the same string as this file's namespace.
		/// </summary>
		public string LocationOfEmbeddedPyFiles => "calnera.scripting.ipc.api";

		/// <summary>
		/// Each entry pairs a .NET type with a Python class name, followed by tuples of (.NET
		/// property name, Python field name). Because nameof ties the left side to the real
		/// property, renaming a property keeps it in step, while the Python names are plain strings
		/// that must be edited by hand.
		/// </summary>
		public MappedDotNetTypeToPythonDataClass[] Mappings => new[] {
			new MappedDotNetTypeToPythonDataClass(typeof(Rectangle), "calnera_core.Bounds2D",
				Tuple.Create(nameof(Rectangle.X), "x"),
				Tuple.Create(nameof(Rectangle.Y), "y"),
				Tuple.Create(nameof(Rectangle.Width), "width"),
				Tuple.Create(nameof(Rectangle.Height), "height")
			),
			new MappedDotNetTypeToPythonDataClass(typeof(TeltaTec.Scripting.Bounds3D), "calnera_core.Bounds3D",
				Tuple.Create(nameof(Bounds3D.X1), "x1"),
				Tuple.Create(nameof(Bounds3D.X2), "x2"),
				Tuple.Create(nameof(Bounds3D.Y1), "y1"),
				Tuple.Create(nameof(Bounds3D.Y2), "y2"),
				Tuple.Create(nameof(Bounds3D.Z1), "z1"),
				Tuple.Create(nameof(Bounds3D.Z2), "z2")
			),
			new MappedDotNetTypeToPythonDataClass(typeof(TeltaTec.Scripting.Bounds4D), "calnera_core.Bounds4D",
				Tuple.Create(nameof(Bounds4D.X1), "x1"),
				Tuple.Create(nameof(Bounds4D.X2), "x2"),
				Tuple.Create(nameof(Bounds4D.Y1), "y1"),
				Tuple.Create(nameof(Bounds4D.Y2), "y2"),
				Tuple.Create(nameof(Bounds4D.T1), "t1"),
				Tuple.Create(nameof(Bounds4D.T2), "t2"),
				Tuple.Create(nameof(Bounds4D.Z1), "z1"),
				Tuple.Create(nameof(Bounds4D.Z2), "z2")
			),
			new MappedDotNetTypeToPythonDataClass(typeof(Size), "calnera_core.Size2D",
				Tuple.Create(nameof(Size.Width), "width"),
				Tuple.Create(nameof(Size.Height), "height")
			),
			new MappedDotNetTypeToPythonDataClass(typeof(Point), "calnera_core.Point2D",
				Tuple.Create(nameof(Point.X), "x"),
				Tuple.Create(nameof(Point.Y), "y")
			),
			new MappedDotNetTypeToPythonDataClass(typeof(PointF), "calnera_core.PointF2D",
				Tuple.Create(nameof(PointF.X), "x"),
				Tuple.Create(nameof(PointF.Y), "y")
			),
			new MappedDotNetTypeToPythonDataClass(typeof(TeltaTec.Scripting.Point3D), "calnera_core.Point3D",
				Tuple.Create(nameof(TeltaTec.Scripting.Point3D.X), "x"),
				Tuple.Create(nameof(TeltaTec.Scripting.Point3D.Y), "y"),
				Tuple.Create(nameof(TeltaTec.Scripting.Point3D.Z), "z")
			),
			new MappedDotNetTypeToPythonDataClass(typeof(objectstore.geometry.Point3DF), "calnera_core.Point3DF",
				Tuple.Create(nameof(objectstore.geometry.Point3DF.X), "x"),
				Tuple.Create(nameof(objectstore.geometry.Point3DF.Y), "y"),
				Tuple.Create(nameof(objectstore.geometry.Point3DF.Z), "z")
			)
		};

		/// <summary>
		/// Returns the shared cached empty array rather than null, so enumerating it yields nothing
		/// without a null check.
		/// </summary>
		public ScriptingTypeWhiteListEntry[] ObjectWhiteList => Array.Empty<ScriptingTypeWhiteListEntry>();

		/// <summary>
		/// Null here, unlike the empty white list just above.
		/// </summary>
		public Type[] KnownAbstractTypes => null;
	}
}
