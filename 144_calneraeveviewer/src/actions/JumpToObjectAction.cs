/*
 * Moves the camera to a stored object named by a JumpToObject request. It looks the object up in
 * the document's object store, centres and zooms on its bounds, switches to its first time point
 * if the current tick is outside its range, optionally selects it, and raises a camera change.
 * Object id 0, or a missing view model, scope, store or object, ends the action with no changes.
 */
using calnera.browser;
using calnera.browser.actions;
using calnera.eve.model;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.types;
using System;
using System.Linq;
using System.Windows.Controls;

namespace calnera.eveviewer.actions;

class JumpToObjectAction : UIContributionInfo
{
	public JumpToObjectAction()
	{
		id = "eveviewer.actions.JumpToObject";
		label = "Jump to Object";
	}

	public override void Run(ViewerContext viewerContext, object userData)
	{
		JumpToObject settings = userData as JumpToObject;
		if (viewerContext == null || settings == null || settings.ObjectId == 0) return;

		// set zoom
		EveViewerModel viewModel = viewerContext.getStackViewModel() as EveViewerModel;
		if (viewModel == null) return;

		var scope = viewModel.getScope();
		if (scope == null) return;
		
		// The store depends on the analysis setting, and the commands are disposed before the
		// object is used.
		var factory = DocumentObjectStore.GetStore(viewModel.getDocument(), viewModel.ObjectSettings.UseAnalysis);
		if (factory == null) return;

		StorageObject item = null;
		using (var commands = factory.CreateCommands())
		{
			item = commands.GetObject(settings.ObjectId);
			if (item == null) return;
		}

		var objectBounds = GetBoundsForZoom(viewModel, item);
		var center = viewModel.EveCore.CameraUtilities.GetCenterOfBounds(viewModel.CurrentVolumeInstance, objectBounds);
		viewModel.EveCore.CameraUtilities.CenterOnPoint(center);
		viewModel.EveCore.CameraUtilities.ZoomToFit(viewModel.CurrentVolumeInstance, objectBounds, center);
		// The tick moves to T1 clamped to 0..SizeT-1: a T1 of -1 gives 0, and a T1 of 120 with 100
		// time points gives 99. Other viewers are told of the frame change.
		if (viewModel.getTick() < item.Bounds.T1 || viewModel.getTick() > item.Bounds.T2)
		{
			var tick = Math.Max(item.Bounds.T1, 0);
			tick = Math.Min(tick, scope.Bounds.SizeT - 1);
			viewModel.setTick((uint)tick);
			viewerContext.fireFrameChanged((uint)tick);
		}

		if (settings.SelectObject)
			viewModel.getViewSelection().Set(settings.ObjectId);

		viewModel.InternalModel.RaiseModelChanges(EveModelChanges.Camera);
	}
	
	/// <summary>
	/// Bounds are moved into clipping-local coordinates by subtracting the clipping origin. A
	/// single-voxel object, with equal minimum and maximum on every axis, is widened by one on each
	/// side: a point at 10,10,10 with origin 0 becomes the box 9..11, which gives the zoom a
	/// non-zero extent.
	/// </summary>
	private SharpDX.BoundingBox GetBoundsForZoom(EveViewerModel viewModel, StorageObject storageObject)
	{
		var clipping = viewModel.ClippingRegion;
		var offset = new SharpDX.Vector3(clipping.X, clipping.Y, clipping.Z);

		SharpDX.BoundingBox bounds;
		if (storageObject.Bounds.X1 == storageObject.Bounds.X2
			&& storageObject.Bounds.Y1 == storageObject.Bounds.Y2
			&& storageObject.Bounds.Z1 == storageObject.Bounds.Z2)
		{
			bounds = new SharpDX.BoundingBox(
				new SharpDX.Vector3(
					storageObject.Bounds.X1 - offset.X - 1,
					storageObject.Bounds.Y1 - offset.Y - 1,
					storageObject.Bounds.Z1 - offset.Z - 1),
				new SharpDX.Vector3(
					storageObject.Bounds.X2 - offset.X + 1,
					storageObject.Bounds.Y2 - offset.Y + 1,
					storageObject.Bounds.Z2 - offset.Z + 1));
		}
		else
		{
			bounds = new SharpDX.BoundingBox(
				new SharpDX.Vector3(
					storageObject.Bounds.X1 - offset.X,
					storageObject.Bounds.Y1 - offset.Y,
					storageObject.Bounds.Z1 - offset.Z),
				new SharpDX.Vector3(
					storageObject.Bounds.X2 - offset.X,
					storageObject.Bounds.Y2 - offset.Y,
					storageObject.Bounds.Z2 - offset.Z));
		}
		return bounds;
	}
}
