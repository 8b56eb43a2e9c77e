using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics
{
	/// <summary>
	/// This class implement the handle of graphic which can be operated on touch screen or overlay panel or any other similar control.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public class TouchHandle : Handle
	{
		/// <summary>
		/// Held by reference: the constructor stores the caller's list, so later edits to that list
		/// show up in this handle.
		/// </summary>
		private List<Path> pathList = new List<Path>();

		/// <summary>
		/// Initializes a new instance of the <see cref="TouchHandle"/> class.
		/// </summary>
		/// <param name="owner">The owner of the touch handle.</param>
		/// <param name="context">The context.</param>
		/// <param name="pathList">The path list of the touch handle.</param>
		/// <param name="cursor">The cursor.</param>
		public TouchHandle(GraphicElement owner, object context, List<Path> pathList, Cursor cursor)
			: base(owner, context, (Geometry)null, cursor)
		{
			// The base gets a null geometry; hit testing, bounds and rendering all come from the
			// Data of these paths.
			this.pathList = pathList;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TouchHandle"/> class.
		/// </summary>
		/// <param name="copy">The touch handle to copy.</param>
		protected TouchHandle(TouchHandle copy)
			: base(copy)
		{
			// A new list is made but the Path objects are shared, so the clone and the source
			// still point at the same Path instances.
			pathList = new List<Path>(copy.pathList);
		}

		/// <summary>
		/// Gets the path list of the touch handle.
		/// </summary>
		public List<Path> PathList
		{
			get
			{
				return pathList;
			}
		}

		/// <summary>
		/// Gets the bounds of the handle.
		/// </summary>
		public override Rect Bounds
		{
			get
			{
				if (PathList != null)
				{
					// Rect.Empty is the identity for Rect.Union, so paths without Data add
					// nothing, and an empty list gives Rect.Empty.
					Rect rect = Rect.Empty;
					foreach (Path path in PathList)
					{
						if (path.Data != null)
						{
							rect = Rect.Union(rect, path.Data.Bounds);
						}
					}

					return rect;
				}

				return Rect.Empty;
			}
		}

		/// <summary>
		/// Defines "inside" for hittest.
		/// </summary>
		/// <param name="hitPoint">The hit point</param>
		/// <returns>
		/// true if the hit point is within the handle; otherwise, false.
		/// </returns>
		public override bool FillContains(Point hitPoint)
		{
			if (PathList != null)
			{
				foreach (Path path in PathList)
				{
					// Like the other members, this skips paths whose Data is null.
					if (path.Data != null && path.Data.FillContains(hitPoint))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Creates a modifiable clone of this instance.
		/// </summary>
		/// <returns>
		/// The copy of the handle.
		/// </returns>
		public override object Clone()
		{
			return new TouchHandle(this);
		}

		/// <summary>
		/// Determines whether this handle geometry described by this instance intersects the specified rect.
		/// </summary>
		/// <param name="rect">The rect.</param>
		/// <returns>
		/// 	<c>true</c> if this instance intersects the specified rect; otherwise, <c>false</c>.
		/// </returns>
		public override bool IntersectsWith(RotatedRect rect)
		{
			if (pathList != null)
			{
				RectangleGeometry otherRect = rect.ToGeometry();

				foreach (Path eachPath in pathList)
				{
					Geometry thisRect = eachPath.Data;
					if (thisRect != null)
					{
						// Any overlap counts as a hit, not only full containment; the detail call
						// handles rotated rectangles exactly.
						IntersectionDetail detail = thisRect.FillContainsWithDetail(otherRect);

						// Not fastest solution but most reliable
						if (detail != IntersectionDetail.Empty)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Touch handle freeze itself.
		/// </summary>
		public override void Freeze()
		{
			if (pathList != null)
			{
				foreach (Path path in pathList)
				{
					if (path.Data != null)
					{
						path.Data.Freeze();
					}
				}
			}
		}

		/// <summary>
		/// Renders the handle to the DrawingContext given.
		/// </summary>
		/// <param name="drawingContext">DrawingContext</param>
		/// <param name="brush">Brush</param>
		/// <param name="pen">Pen</param>
		public override void Render(DrawingContext drawingContext, Brush brush, Pen pen)
		{
			// Each path is drawn with its own Fill and Stroke; the brush and pen arguments are
			// ignored.
			for (int index = 0; index < PathList.Count; index++)
			{
				var handlePen = new Pen(PathList[index].Stroke, PathList[index].StrokeThickness);
				// Frozen pens are cheaper for WPF to render.
				handlePen.Freeze();
				drawingContext.DrawGeometry(PathList[index].Fill, handlePen, PathList[index].Data);
			}
		}

		#region Protected Methods
		/// <summary>
		/// Transform core to transform the handle.
		/// </summary>
		/// <param name="transform">The transform to apply.</param>
		protected override void TransformChanged(System.Windows.Media.Transform transform)
		{
			if (transform != null)
			{
				if (pathList != null)
				{
					for (int index = 0; index < pathList.Count; index++)
					{
						// Frozen geometry cannot take a new Transform, so a modifiable copy is
						// made first. The transform replaces any previous one; it is not combined
						// with it.
						if (pathList[index].Data == null)
						{
							continue;
						}

						Geometry geometry = pathList[index].Data.CloneCurrentValue();
						geometry.Transform = transform;
						pathList[index].Data = geometry;
					}

					// Freezing happens in a second pass, only after every path has its new
					// geometry.
					for (int index = 0; index < pathList.Count; index++)
					{
						if (pathList[index].Data != null)
						{
							pathList[index].Data.Freeze();
						}
					}
				}
			}
		}
		#endregion
	}
}
