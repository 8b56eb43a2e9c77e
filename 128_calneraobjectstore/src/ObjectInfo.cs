using calnera.objectstore.geometry;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore
{
	/// <summary>
	/// A utility class to pass all necessary information to store or update an object.
	/// </summary>
	/// <remarks>
	/// This type is used internally to transfer parameters to and from various methods, including events.
	/// The user should in general use the <see cref="StorageObject"/> class
	/// </remarks>
	public class ObjectInfo
	{
		/// <summary>
		/// The object's id. Set to zero when inserting an new object.
		/// </summary>
		public long Id;

		/// <summary>
		/// The numerical type id of the object. This value must be set before inserting a new object.</summary>
		public byte TypeId;
		
		/// <summary>
		/// The color of the object in the database. Colors are stored as RGB integers.
		/// </summary>
		/// <remarks>
		/// The default is transparent, i,e., <c>0</c>.
		/// </remarks>
		public int Color;
		
		/// <summary>
		/// The scope of the object. The scope defines the object group the object is associated with.
		/// </summary>
		public long Scope;
		
		/// <summary>
		/// The surface object's mesh.
		/// </summary>
		public Mesh Mesh;
		
		/// <summary>
		/// The object's list of geometries.
		/// </summary>
		public IEnumerable<Geometry> Geometries;
		
		/// <summary>
		/// The object's track layout.
		/// </summary>
		public TrackLayout TrackLayout;
		
		/// <summary>
		/// The object's child objects.
		/// </summary>
		public IEnumerable<ObjectInfo> Children;
		
		/// <summary>
		/// The object's bounds.
		/// </summary>
		public ObjectBounds Bounds;

		/// <summary>
		/// The object's name.
		/// </summary>
		public string Name;

		// Converts this instance into a storage type with the same object.
		public StorageObject ToStorageObject()
		{
			// The concrete type is chosen from TypeId, so the casts below apply only when the
			// created object has that type.
			var result = StorageObjectFactory.Create(TypeId);
			result.Id = Id;
			result.Name = this.Name;
			result.Color = this.Color;
			result.Bounds = this.Bounds;
			result.InternalScopeId = this.Scope;
			if (this.Geometries != null)
			{
				// The geometry sequence is copied into a new list, which also enumerates it only
				// once.
				result.Geometries = this.Geometries.ToList();
			}
			if (this.Children != null)
			{
				var ps = result as ParentObject;
				// Children are converted recursively and then materialized. For a non-parent type
				// the list is still built, but it is not assigned.
				var cs = this.Children.Select(info => info.ToStorageObject());
				ps?.Children = cs.ToList();
			}
			if (this.TrackLayout != null)
			{
				var ps = result as TrackObject;
				// The layout instance is assigned by reference, not copied.
				ps?.Layout = this.TrackLayout;
			}
			if (this.Mesh != null)
			{
				var ss = result as SurfaceObject;
				ss?.Mesh = this.Mesh;
			}
			return result;
		}
	}
}
