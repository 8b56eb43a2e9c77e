using System.Drawing;

namespace calnera.objectstore.figures
{
	internal partial class DrawingObjectFigure
	{
		/// <summary>
		/// A figure that draws its own parts (a track) and has no shapes of its own.
		/// </summary>
		internal DrawingObjectFigure(long objectId) :
			this(objectId, null, Rectangle.Empty)
		{
		}

		/// <summary>
		/// Whether the figure's object was loaded as a primary object of the view or as a secondary one.
		/// </summary>
		public ObjectLoadingOrigin LoadingOrigin { get; set; }
	}
}
