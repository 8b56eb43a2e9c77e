/*
 * Runs the high-resolution export with no dialog and no menu placement. By default it produces a
 * 1920x1080 image whose data resolution is the share of the scope that fits in GPU memory.
 * Settings that give a percentage but no per-axis size are turned into sizes before the base run.
 * The bitmap is saved to the settings' file name, or shown in a result window when the name is
 * empty.
 */
using calnera.browser;
using calnera.eve.data;
using calnera.eveviewer.highres;
using calnera.eveviewer.Properties;
using System;
using System.Drawing;
using System.Linq;

namespace calnera.eveviewer.actions;

class HighResolutionImageHeadlessAction : AbstractHighResolutionAction
{
	/// <summary>
	/// Kept from Run so that OnJobFinished knows where to save.
	/// </summary>
	private string filename;
	public HighResolutionImageHeadlessAction()
	{
		id = "eveviewer.highresimage.headless";

		label = "Create Full HD HR - Image";

		image = null;

		toolbarPath = null;
		menubarPath = null;
	}

	public override void Run(ViewerContext viewerContext, object data)
	{
		var settings = data as HighResExportSettings;
		if (settings == null)
		{
			settings = new HighResExportSettings()
			{
				ImageSize = new Size(1920, 1080),
				DataResolution = CalculateFittingSize(viewerContext, true),
				Filename = string.Empty,
				UiScaling = 1
			};
		}
		filename = settings.Filename;

		var dataRes = settings.DataResolution;
		var scope = viewerContext.getStackViewModel().getScope();
		// A zero on any axis means the size is given only as a percentage; each scope axis is then
		// scaled by the cube root of that fraction, so the voxel count shrinks by the fraction. A
		// zero percentage throws.
		if (dataRes.X == 0 || dataRes.Y == 0 || dataRes.Z == 0)
		{
			if (dataRes.Percent == 0)
				throw new Exception("No valid data resolution for export.");

			var scopeSize = new SharpDX.Vector3(scope.Bounds.SizeX, scope.Bounds.SizeY, scope.Bounds.SizeZ);
			var size = scopeSize.X * scopeSize.Y * scopeSize.Z;
			var factor = Math.Pow(size * (dataRes.Percent / 100) / size, 1.0 / 3.0);

			settings.DataResolution = new HighResDataSize(dataRes.MemoryLimit, dataRes.Percent / 100, (int)(scopeSize.X * factor), (int)(scopeSize.Y * factor), (int)(scopeSize.Z * factor));
		}

		base.Run(viewerContext, settings);
	}

	/// <summary>
	/// The percentage is GPU memory in bytes (or the voxel cache maximum when limitToGpu is false)
	/// over the scope's voxel count, capped at 100, with the axes left at zero for Run to fill. For
	/// example, 4 GB of video memory and an 8192x1024x1024 scope (8 G voxels) give 50 percent. A
	/// missing view model yields 100 percent.
	/// </summary>
	private HighResDataSize CalculateFittingSize(ViewerContext viewerContext, bool limitToGpu = true)
	{
		var eveViewModel = viewerContext.getStackViewModel() as EveViewerModel;
		if (eveViewModel == null)
			return new HighResDataSize(0, 100, 0, 0, 0);

		var scope = eveViewModel.getScope();
		var scopeSize = new SharpDX.Vector3(
			scope.Bounds.SizeX,
			scope.Bounds.SizeY,
			scope.Bounds.SizeZ);

		var gpuSize = eveViewModel.InternalModel.RenderSettings.DataSettings.MaxVideoMemoryBytes;
		var cpuSize = GlobalVoxelCache.Instance.GetMaxCacheSize();

		var dataSize = (long)scopeSize.X * (long)scopeSize.Y * (long)scopeSize.Z;
		double percent;
		if (limitToGpu)
			percent = Math.Min(100, (double)gpuSize / dataSize * 100);
		else
			percent = Math.Min(100, (double)cpuSize / dataSize * 100);

		return new HighResDataSize(0, percent,
								   0, 0, 0);
	}

	/// <summary>
	/// The bitmap is disposed when the method ends, so the result window gets a copy; the job
	/// result is not checked, and only a null bitmap stops the method.
	/// </summary>
	protected override void OnJobFinished(EveViewerModel viewmodel, HighResJob job)
	{
		scalebar.ResetZoomBehaviour();
		using (Bitmap image = job.ReleaseBitmap())
		{
			if (image == null) return;

			if (string.IsNullOrEmpty(filename))
			{
				HighResolutionResult result = new HighResolutionResult();
				result.SetRenderResult(viewmodel?.getDocument(), job.Settings.DataResolution, new Bitmap(image));
				BrowserUI.WindowManager.openWindow(result);
			}
			else 
				image.Save(filename);
		}
	}
}
