using System;
using System.Drawing;
using System.Linq;
using calnera.browser;
using calnera.eve;
using calnera.eve.support;
using calnera.eveviewer.Services;
using calnera.eveviewer.tools;
using SharpDX;
using Point = System.Drawing.Point;

namespace calnera.eveviewer;

/// <summary>
/// Coordinate transformer from/to image data coordinates of a specific image (data set) from/to viewer coordinates.
/// </summary>
internal class ViewerCoordinateTransformer : IViewerCoordinateTransformer
{
	/// <summary>Flag that determines if a faster algorithms has to be used to identify points in 3D volume rendering, in contrast to a more accurate algorithms.</summary>
	private static readonly bool FastMode = true;

	/// <summary>Reference to the underlying viewer model.</summary>
	private EveViewerModel m_viewerModel;

	/// <summary>Instance to calculate the position in stack coordinates.</summary>
	private StackLocationProvider m_locationProvider;

	private GeometryInstance marker;

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="model">The underlying viewer model.</param>
	public ViewerCoordinateTransformer(EveViewerModel model)
	{
		m_viewerModel = model;
		m_locationProvider = new StackLocationProvider(m_viewerModel);
	}

	/// <summary>
	/// Calculates the position of the image data coordinate corresponding to a viewer coordinate.
	/// </summary>
	/// <param name="viewerX">X coordinate in viewer space.</param>
	/// <param name="viewerY">Y coordinate in viewer space.</param>
	/// <param name="strategy">Search strategy to determine a position regarding the current view.</param>
	/// <returns>Null, If position could not been found, the image data coordinate otherwise.</returns>
	public ImageDataCoordinates? GetImageDataLocation(int viewerX, int viewerY, ImageDataLocationStrategy strategy)
	{
		// Screen point to voxel: pick a 3D render-space point under the pixel, convert it to stack
		// coordinates of the first volume source, then add the clipping-region origin.
		Vector3? vec;

		// FastMode is a readonly constant true, so GetFocusPoint is never reached.
		if (FastMode)
		{
			vec = m_locationProvider.GetFocusPointFast(new Point(viewerX, viewerY), strategy);
		}
		else
		{
			vec = m_locationProvider.GetFocusPoint(new Point(viewerX, viewerY), strategy);
		}

		if (!vec.HasValue)
		{
			return null;
		}

		// Only the first volume source sets the size; First throws when there are no sources.
		var data = m_viewerModel.InternalModel.VolumeSources.First();
		var props = data.VolumeProperties;
		var size = new Vector3(props.SizeX, props.SizeY, props.SizeZ);
		var stack = m_viewerModel.Controller.RenderToStack(vec.Value, size);

		// Stack coordinates are relative to the clipped region; adding its origin gives full-image
		// coordinates, e.g. region X 100 plus stack X 20 gives X 120.
		return new ImageDataCoordinates
		{
			X = m_viewerModel.ClippingRegion.X + stack.X,
			Y = m_viewerModel.ClippingRegion.Y + stack.Y,
			Z = m_viewerModel.ClippingRegion.Z + stack.Z,
			T = (int)m_viewerModel.getTick(),
			Image = m_viewerModel.getScope()
		};
	}

	/// <summary>
	/// Calculates the viewer position corresponding to an image data coordinate.
	/// </summary>
	/// <param name="dataCoordinates">Image data coordinate.</param>
	/// <returns>Null, if the position could not been calculated, otherwise the viewer position corresponding to the image data coordinate.</returns>
	public Point? GetViewerLocation(ImageDataCoordinates dataCoordinates)
	{
		var uiService = m_viewerModel.GetService<UIService>();
		if (uiService == null)
		{
			return null;
		}
		var clippingOffset = m_viewerModel.ClippingRegion;
		// Inverse of the offset above: the clipping origin is removed before the render transform.
		var stack = new Vector3((float)dataCoordinates.X - clippingOffset.X,
		                        (float)dataCoordinates.Y - clippingOffset.Y,
		                        (float)dataCoordinates.Z - clippingOffset.Z);
		var clientSize = uiService.GetClientSize();
		var focus = m_viewerModel.Controller.StackToRender(m_viewerModel.CurrentVolumeInstance, stack, false);
		// A point behind the camera would still project to the image plane (mirrored), and a
		// zero-sized client area would give meaningless pixels, so both return null.
		if (!VectorEx.SameHemisphere(Vector3.Normalize(focus - m_viewerModel.InternalModel.RenderSettings.Camera.Position),
		                             m_viewerModel.InternalModel.RenderSettings.Camera.ViewDirection) ||
		    clientSize.Width <= 0 || clientSize.Height <= 0)
		{
			return null;
		}
		var pt = m_viewerModel.InternalModel.RenderSettings.Camera.ProjectToImageplane(focus, m_viewerModel.InternalModel.RenderSettings);

		// The projection gives normalized coordinates with Y pointing up; Y is flipped for screen
		// space, e.g. pt.Y 0.25 at height 400 gives 300.
		return new Point((int)(pt.X * clientSize.Width), clientSize.Height - (int)(pt.Y * clientSize.Height));
	}
}
