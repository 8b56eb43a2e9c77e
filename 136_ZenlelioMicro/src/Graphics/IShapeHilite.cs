/*
 * Highlights keyed by shapes ID and shape ID, each with a mode and optional arguments; removal
 * returns a bool.
 */
using global::System;

namespace Zenlelio.Micro.Graphics
{
	public interface IShapeHilite
	{
		void AddHilite(int shapesID, int shapeID, HiLiteMode hiliteMode);

		void AddHilite(int shapesID, int shapeID, HiLiteMode hiliteMode, object arguments);

		Tuple<HiLiteMode, object> GetHilite(int shapesId, int shapeId);

		bool RemoveHilite(int shapesId, int shapeId);

		void ClearHilite();

		void SetModified();
	}
}
