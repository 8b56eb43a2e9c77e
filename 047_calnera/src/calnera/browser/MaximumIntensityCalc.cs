/*
 * Checks whether a scope already holds maximum-intensity projection metadata for a given frame and
 * plane, and removes that metadata. The check also requires the frame's bounds and the stored
 * projection range to match the requested ones. Both public methods run the same guards first: the
 * scope must exist, the frame must be below SizeT, and the plane must be below that frame's Z
 * size. Only then do they reach the document metadata through MetadataJsonUtil.
 */
using calnera.ImageAbstraction;
using calnera.browser.image;
using System.Drawing;

namespace calnera.browser
{
	class MaximumIntensityCalc
	{
		public static bool ContainsMaximumIntensityData(
			ScopeDescriptor scope,
			uint frame, uint plane,
			Rectangle desiredBounds,
			PlaneRange desiredProjectionRange)
		{
			if (scope.Scope == null)
				return false;

			if (frame >= scope.Scope.Bounds.SizeT)
				return false;

			int maxPlanes = scope.Scope.GetSizeZ((int)frame);
			if (maxPlanes == 0)
				return false;

			if (maxPlanes <= (int)plane)
				return false;

			// A stored projection counts only while the frame rectangle is unchanged, so a frame
			// whose rectangle differs from desiredBounds yields false even if metadata exists.
			if (scope.Scope.GetFrameRectangle((int)frame) != desiredBounds)
				return false;

			const string imageTypeName = "MaximumIntensityProjection";

			PlaneRange desiredRange = MetadataJsonUtil.loadPlaneMetadataFromDocument<PlaneRange>(
				scope.Document, imageTypeName, scope.Scope, (int)plane, (int)frame);

			return desiredRange.Equals(desiredProjectionRange);
		}

		public static bool RemoveMaximumIntensityData(ScopeDescriptor scope, uint frame, uint plane)
		{
			if (scope.Scope == null)
				return false;

			if (frame >= scope.Scope.Bounds.SizeT)
				return false;

			int maxPlanes = scope.Scope.GetSizeZ((int)frame);
			if (maxPlanes == 0)
				return false;

			if (maxPlanes <= (int)plane)
				return false;

			const string imageTypeName = "MaximumIntensityProjection";

			return MetadataJsonUtil.removePlaneMetadata(imageTypeName, scope.Document, scope.Scope, (int)frame, (int)plane);
		}


		/// <summary>
		/// Folds the frame and plane range guards into a single expression.
		/// </summary>
		private static bool checkPlaneFrame(IImage5D scope, uint plane, uint frame)
		{
			return (frame < scope.Bounds.SizeT)
				&& (plane < scope.GetSizeZ((int)frame));
		}
	}
}
