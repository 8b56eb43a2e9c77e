/*
 * Wraps the viewer's camera model and a clipping-plane model as script-visible types, with each
 * scripting member reading or writing one property of the wrapped object directly. Camera vectors
 * cross the boundary as Point3DF values, copied component by component to or from SharpDX Vector3,
 * and clipping-plane enums cross as plain integers. Neither wrapper keeps any state beyond the
 * reference it was built with, so every change made through it lands on the shared model at once.
 */
using calnera.eveviewer.model;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;

using TeltaTec.Scripting;

namespace calnera.eveviewer.scripting
{
	[ScriptingType("calnera_4d.Camera")]
	[ScriptingDoc("This class represents the 4D viewer camera.")]
	public class PyCamera
	{
		/// <summary>
		/// Public field holding the wrapped camera; every method dereferences it, so a PyCamera
		/// made through the private constructor, which leaves it null, cannot be used until this
		/// field is assigned.
		/// </summary>
		public calnera.eveviewer.model.Camera Camera;

		private PyCamera(){}

		public PyCamera(calnera.eveviewer.model.Camera camera)
		{
			this.Camera = camera;
		}

		[ScriptingDoc("Gets the current position of the camera.\r\n\r\n:return: The current position of the camera.")]
		public Point3DF get_position()
		{
			// A fresh Point3DF is built on each call, so editing the returned point leaves the
			// camera unchanged; only set_position moves it.
			return new Point3DF()
			{
				X = this.Camera.Position.X,
				Y = this.Camera.Position.Y,
				Z = this.Camera.Position.Z
			};
		}

		[ScriptingDoc("Sets the current position of the camera.\r\n\r\n:param position: The new position of the camera.")]
		public void set_position(Point3DF position)
		{
			// Only the position is written here; look-at target, up vector and field of view are
			// left to their own setters.
			this.Camera.Position = new SharpDX.Vector3(position.X, position.Y, position.Z);
		}

		[ScriptingDoc("Gets the position, the camera currently looks at.\r\n\r\n:return: The current position, the camera looks at.")]
		public Point3DF get_look_at()
		{
			return new Point3DF()
			{
				X = this.Camera.LookAt.X,
				Y = this.Camera.LookAt.Y,
				Z = this.Camera.LookAt.Z
			};
		}

		[ScriptingDoc("Sets the position the camera looks at.\r\n\r\n:param look_at_position: The new position, the camera looks at.")]
		public void set_look_at(Point3DF look_at_position)
		{
			// Writes the target alone, so a script that moves both position and target has to call
			// both setters.
			this.Camera.LookAt = new SharpDX.Vector3(look_at_position.X, look_at_position.Y, look_at_position.Z);
		}

		[ScriptingDoc("Gets the up vector of the camera.\r\n\r\n:return: The camera's current up vector.")]
		public Point3DF get_up_vector()
		{
			return new Point3DF()
			{
				X = this.Camera.Up.X,
				Y = this.Camera.Up.Y,
				Z = this.Camera.Up.Z
			};
		}

		[ScriptingDoc("Sets the up vector of the camera.\r\n\r\n:param up_vector: The camera's new up vector.")]
		public void set_up_vector(Point3DF up_vector)
		{
			// The vector is passed through as given, with no normalization and no check against
			// the viewing direction in this wrapper.
			this.Camera.Up = new SharpDX.Vector3(up_vector.X, up_vector.Y, up_vector.Z);
		}

		[ScriptingDoc("Gets the camera's field of view.\r\n\r\n:return: The current field of view in degrees.")]
		public float get_fov()
		{
			return this.Camera.FOV;
		}

		[ScriptingDoc("Sets the camera's field of view.\r\n\r\n:param degrees: The new field of view in degrees.")]
		public void set_fov(float degrees)
		{
			// No range check or unit conversion is done here; the degrees value is stored as is.
			this.Camera.FOV = degrees;
		}
	}

	[ScriptingType("calnera_4d.ClippingPlane")]
	[ScriptingDoc("Represens a clipping plane.")]
	public class PyClippingPlane
	{
		/// <summary>
		/// The only state this wrapper holds; every property below forwards straight to it, so two
		/// PyClippingPlane objects built on the same model see each other's changes.
		/// </summary>
		private calnera.eveviewer.Model.ClippingPlaneModel clippingPlane;

		public PyClippingPlane(calnera.eveviewer.Model.ClippingPlaneModel clippingPlane)
		{
			this.clippingPlane = clippingPlane;
		}

		public calnera.eveviewer.Model.ClippingPlaneModel ClippingPlane
		{
			// Marked ScriptingIgnore, unlike the documented members; it gives C# callers the
			// wrapped model.
			[ScriptingIgnore]
			get { return this.clippingPlane; }
		}

		/// <summary>
		/// Display modes are plain integers so scripts need no enum type; display_mode casts them
		/// straight to and from SliceRenderMode, so these values have to match that enum's numbers.
		/// </summary>
		[ScriptingDoc("Invisible display mode")]
		public static readonly int INVISIBLE = 0;

		[ScriptingDoc("Textured opaque display mode")]
		public static readonly int TEXTURED_OPAQUE = 1;

		[ScriptingDoc("Binary opaque display mode")]
		public static readonly int BINARY_OPAQUE = 2;

		[ScriptingDoc("Textured transparent display mode")]
		public static readonly int TEXTURED_TRANSPARENT = 3;

		[ScriptingDoc("Colored transparent display mode")]
		public static readonly int COLORED_TRANSPARENT = 4;

		/// <summary>
		/// Read-only; the ident enum is cast to its integer value.
		/// </summary>
		public int id
		{
			[ScriptingDoc("Gets the identification for this clipping plane.\r\n\r\n:return: The identification for this clipping plane. This can be 0 for XY, 1 for XZ, and 2 for YZ")]
			get { return (int)this.clippingPlane.Ident; }
		}

		/// <summary>
		/// Position, yaw and pitch are forwarded as raw floats with no range or unit handling in
		/// this wrapper.
		/// </summary>
		public float position
		{
			[ScriptingDoc("Gets the position of this clipping plane.\r\n\r\n:return: This clipping plane's position")]
			get { return this.clippingPlane.Position; }
			[ScriptingDoc("Sets the position of this clipping plane.\r\n\r\n:param value: This clipping plane's new position")]
			set { this.clippingPlane.Position = value; }
		}

		public float yaw
		{
			[ScriptingDoc("Gets the yaw of this clipping plane.\r\n\r\n:return: This clipping plane's yaw")]
			get { return this.clippingPlane.Yaw; }
			[ScriptingDoc("Sets the yaw of this clipping plane.\r\n\r\n:param value: This clipping plane's new yaw")]
			set { this.clippingPlane.Yaw = value; }
		}

		public float pitch
		{
			[ScriptingDoc("Gets the pitch of this clipping plane.\r\n\r\n:return: This clipping plane's pitch")]
			get { return this.clippingPlane.Pitch; }
			[ScriptingDoc("Sets the pitch of this clipping plane.\r\n\r\n:param value: This clipping plane's new pitch")]
			set { this.clippingPlane.Pitch = value; }
		}

		public bool enabled
		{
			[ScriptingDoc("Returns a value indicating whether this clipping plane is currently visible.\r\n\r\n:return: True if the clipping plane is currently visible, False otherwise")]
			get { return this.clippingPlane.IsEnabled; }
			[ScriptingDoc("Sets this clipping plane's visibility.\r\n\r\n:param value: True if the clipping plane is currently visible, False otherwise")]
			set { this.clippingPlane.IsEnabled = value; }
		}

		public int display_mode
		{
		[ScriptingDoc("Returns the display mode currently used by this clipping plane.\r\n\r\n:return: The currently used display mode. See statics in this class for more information")]
			get
			{
				// The cast returns the enum's underlying number, so a mode whose value is 3 reads
				// back as TEXTURED_TRANSPARENT.
				return (int)this.clippingPlane.RenderMode; 
			}
			[ScriptingDoc("Sets the display mode to be used by this clipping plane.\r\n\r\n:param value: The new display mode. See statics in this class for more information")]
			set
			{
				// The cast accepts any int; only 0 through 4 correspond to the statics above.
				this.clippingPlane.RenderMode = (SliceRenderMode)value; 
			}
		}

		public bool outline_visibility
		{
			[ScriptingDoc("Returns whether this clipping plane's outline is currently visible.\r\n\r\n:return: True if the outline is currently visible, False otherwise")]
			get { return this.clippingPlane.IsOutlineVisible; }
			[ScriptingDoc("Sets whether this clipping plane's outline is currently visible.\r\n\r\n:param value: True if the outline is currently visible, False otherwise")]
			set { this.clippingPlane.IsOutlineVisible = value; }
		}

		/// <summary>
		/// clip_front and clip_back are separate flags, so both sides, either side or neither side
		/// of the plane can be clipped.
		/// </summary>
		public bool clip_front
		{
			[ScriptingDoc("Returns whether this clipping plane is clipping the image data in front of it.\r\n\r\n:return: True if this clipping plane is clipping the image data in front of it, False otherwise")]
			get { return this.clippingPlane.IsFrontClipped; }
			[ScriptingDoc("Sets whether this clipping plane is clipping the image data in front of it.\r\n\r\n:param value: True if this clipping plane is clipping the image data in front of it, False otherwise")]
			set { this.clippingPlane.IsFrontClipped = value; }
		}

		public bool clip_back
		{
			[ScriptingDoc("Returns whether this clipping plane is clipping the image data behind it.\r\n\r\n:return: True if this clipping plane is clipping the image data behind it, False otherwise")]
			get { return this.clippingPlane.IsBackClipped; }
			[ScriptingDoc("Sets whether this clipping plane is clipping the image data behind it.\r\n\r\n:param value: True if this clipping plane is clipping the image data behind it, False otherwise")]
			set { this.clippingPlane.IsBackClipped = value; }
		}

		/// <summary>
		/// clip_volumedata and clip_segments choose what the plane clips, volume data and objects
		/// respectively, independently of which side is clipped.
		/// </summary>
		public bool clip_volumedata
		{
			[ScriptingDoc("Returns whether this clipping plane is clipping volume data.\r\n\r\n:return: True if the current clipping plane is also clipping volume data, False otherwise")]
			get { return this.clippingPlane.IsClippingData; }
			[ScriptingDoc("Sets whether this clipping plane is clipping volume data.\r\n\r\n:param value: True if the current clipping plane is also clipping volume data, False otherwise")]
			set { this.clippingPlane.IsClippingData = value; }
		}

		public bool clip_segments
		{
			[ScriptingDoc("Returns whether this clipping plane is clipping objects.\r\n\r\n:return: True if the current clipping plane is also clipping object data, False otherwise")]
			get { return this.clippingPlane.IsClippingObjects; }
			[ScriptingDoc("Sets whether this clipping plane is clipping objects.\r\n\r\n:param value: True if the current clipping plane is also clipping object data, False otherwise")]
			set { this.clippingPlane.IsClippingObjects = value; }
		}
	}
}
