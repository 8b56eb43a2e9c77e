/*
 * Moves a viewer so that one stored object becomes visible. It looks the object up by id and
 * switches plane and time point when the current ones fall outside the object. In the 2D viewer it
 * also zooms and scrolls to centre the object when it is not already fully in view. Each change is
 * written to the stack view model and then announced through the matching viewer-context event,
 * and the object can also be made the view selection.
 */
using calnera.browser;
using calnera.browser.actions;
using System;
using System.Windows.Forms;

namespace calnera.objectstoreui.actions
{
    public class JumpToObjectAction : UIContributionInfo
    {
        public JumpToObjectAction()
        {
            id = "objectstoreui.actions.JumpToObject";
			label = "Jump to Object";
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            Jump(viewerContext, userData as JumpToObject);
        }

		private static void Jump(ViewerContext viewerContext, JumpToObject data)
		{
			if (viewerContext == null)
			{
				return;
			}
			// An object id of 0 is treated as no object.
			if (data == null || data.ObjectId == 0)
			{
				return;
			}
			StackViewModel svm = viewerContext.getStackViewModel();
			if (svm == null)
			{
				return;
			}
			var scope = svm.getScope();
			if (scope == null)
			{
				return;
			}

			var factory = objectstore.commands.DocumentObjectStore.GetStore(svm.getDocument(), svm.ObjectSettings.UseAnalysis);
			if (factory == null)
			{
				return;
			}
			objectstore.StorageObject obj = null;
			using (var cmds = factory.CreateCommands())
			{
				obj = cmds.GetObject(data.ObjectId);
			}
			if (obj == null)
			{
				return;
			}
			var bounds = obj.Bounds;
			// The target plane is the middle of the object's Z range, and Math.Round rounds halves
			// to even: Z1=2 and Z2=7 give 4.5, which becomes 4.
			int planeO = (int)Math.Round((bounds.Z1 + bounds.Z2) / 2.0);
			int frameO = bounds.T1;
			var objectRect = System.Drawing.Rectangle.FromLTRB(bounds.X1, bounds.Y1, bounds.X2, bounds.Y2);
			if (frameO < 0)
				frameO = 0;
			if (frameO > scope.Bounds.SizeT - 1)
				frameO = scope.Bounds.SizeT - 1;
			if (planeO < 0)
				planeO = 0;
			// The plane is clamped against the depth of the chosen frame, so the frame has to be
			// clamped first.
			if (planeO > scope.GetSizeZ(frameO) - 1)
				planeO = (int)(scope.GetSizeZ(frameO) - 1);

			var m_planeO = (int)svm.getPlane();

			if (m_planeO != planeO)
			{
				// The plane stays where it is while it still cuts through the object, unless the
				// caller forces the centre plane.
				if (data.ForceCenterPlane || m_planeO < bounds.Z1 || m_planeO > bounds.Z2)
				{
					svm.setPlane((uint)planeO);
					viewerContext.firePlaneChanged((uint)planeO);
				}
			}
			// The frame jumps to the object's first time point only when the current tick lies
			// outside T1 to T2.
			if ((uint)svm.getTick() < bounds.T1 || (uint)svm.getTick() > bounds.T2)
			{
				svm.setTick((uint)frameO);
				viewerContext.fireFrameChanged((uint)frameO);
			}

			var view = svm.getViewBounds();
			// Dividing by the zoom factors turns the view bounds into image coordinates, so they
			// can be compared with the object's rectangle.
			RectUtil.Zoom(ref view, 1.0 / svm.ZoomFactorX, 1.0 / svm.ZoomFactorY);
			if (viewerContext.getViewerFactoryId() == "stackviewmodule.viewer.2D" && !view.Contains(objectRect))
			{
				var viewRect = viewerContext.getViewerBounds();
				double zoomOffsetX, zoomOffsetY;
				// The object is fitted into 90 percent of the viewer, capped at the larger of the
				// current zoom and 1. For example, an 800x600 viewer and a 100x50 object give 7.2
				// and 10.8, so 7.2; with a current zoom of 2 the result is 2. A zero width or
				// height gives an infinite ratio, which Math.Min passes over.
				zoomOffsetX = viewRect.Width / (double)objectRect.Width * 0.9;
				zoomOffsetY = viewRect.Height / (double)objectRect.Height * 0.9;

				var zoomFactor = Math.Min(zoomOffsetX, zoomOffsetY);
				zoomFactor = Math.Min(zoomFactor, Math.Max(1.0, svm.getZoomFactor()));

				// A non-square zoom keeps its aspect ratio: the smaller axis gets zoomFactor and
				// the larger one is scaled up by the ratio of the two factors.
				if (svm.ZoomFactorX == svm.ZoomFactorY)
				{
					zoomOffsetX = zoomFactor;
					zoomOffsetY = zoomFactor;
				}
				else if (svm.ZoomFactorX < svm.ZoomFactorY)
				{
					zoomOffsetX = zoomFactor;
					zoomOffsetY = zoomFactor * (svm.ZoomFactorY / svm.ZoomFactorX);
				}
				else if (svm.ZoomFactorX > svm.ZoomFactorY)
				{
					zoomOffsetX = zoomFactor * (svm.ZoomFactorX / svm.ZoomFactorY);
					zoomOffsetY = zoomFactor;
				}

				// The object centre in zoomed pixels; the half sizes use integer division.
				var centerX = (objectRect.X + objectRect.Width / 2) * zoomOffsetX;
				var centerY = (objectRect.Y + objectRect.Height / 2) * zoomOffsetY;

				int viewOffsetX = (int)(centerX - viewRect.Width / 2);
				int viewOffsetY = (int)(centerY - viewRect.Height / 2);

				// Set new centered position
				svm.setZoomFactor(zoomFactor);
				// The maximum bounds are read after the new zoom is set, and the offset is stored
				// relative to their top-left corner.
				var oldBounds = svm.getViewBoundsMax();
				svm.setViewOffset(new System.Drawing.Point(viewOffsetX - oldBounds.Left, viewOffsetY - oldBounds.Top));
				viewerContext.fireViewPortChanged(new ViewPortChangedEventArgs(ViewPortChange.ZoomFactor));
			}

			if (data.SelectObject)
			{
				svm.getViewSelection().Set(data.ObjectId);
			}
		}
    }
}
