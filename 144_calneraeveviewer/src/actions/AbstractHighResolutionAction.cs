/*
 * Renders the current view offline at a higher image or data resolution as a job, and leaves it to
 * each subclass to decide what happens to the finished bitmap through OnJobFinished. Run stops
 * live interaction and takes export settings from the caller or from a dialog. It then waits for
 * pending object loading, clones the live model into an offline model tuned for export, and
 * schedules a HighResJob built from that model, a bookmark, a legend and the scalebar field.
 * Storyboard warnings, the scalebar and the selection are taken off the live view around the copy
 * and put back afterwards, including on cancel. When GPU storage purging is enabled, online
 * rendering is suspended and data quality drops to Draft around the job, then both are restored.
 */
using calnera.browser;
using System;
using System.Linq;
using System.Windows.Forms;
using calnera.browser.jobs;
using calnera.eve;
using calnera.eve.data;
using calnera.eve.model;
using calnera.eveviewer.bookmarks;
using calnera.eveviewer.core;
using calnera.eveviewer.geometry;
using calnera.eveviewer.geometry.Objects.Strategies;
using calnera.eveviewer.highres;
using calnera.eveviewer.preferences;
using calnera.eveviewer.Services;
using calnera.eveviewer.tools;
using calnera.eveviewer.viewer;
using RenderMode = calnera.eve.RenderMode;

namespace calnera.eveviewer.actions;

abstract class AbstractHighResolutionAction : UIContributionInfo
{
    /// <summary>
    /// Created anew on every Run and handed to the job, so it holds the scalebar of the most recent
    /// run, which subclasses use in OnJobFinished.
    /// </summary>
    protected OfflineScalebar scalebar;

    /// <summary>
    /// Called right after the job is scheduled; the selection and the purged GPU settings are
    /// restored by Run only after this returns.
    /// </summary>
    protected abstract void OnJobFinished(EveViewerModel viewmodel, HighResJob job);

    public override void Run(ViewerContext viewerContext, object data)
    {
        var viewmodel = viewerContext.getViewModel() as EveViewerModel;
        var uiService = viewmodel?.GetService<UIService>();
        if (viewmodel == null) return;
        if (viewmodel.getScope() == null) return;
        // An empty clipping region leaves nothing to render, so the action stops before touching
        // any state.
        if (viewmodel.ClippingRegion.IsEmpty) return;

        viewmodel.MoviePlayerRunning = false;

        // Ongoing momentum camera motion is stopped and its interactive operation closed before
        // the view state is captured.
        if (viewmodel.InternalModel.RenderSettings.MomentumModeActive)
        {
            viewmodel.InternalModel.RenderSettings.resetMomentum();
            viewmodel.InternalModel.EndInteractiveOperation();
        }

        viewmodel.EveCore.DisengageActiveInteractor(true);

        // Settings passed in by a caller skip the dialog; otherwise Cancel ends the action before
        // the warnings, scalebar or selection are touched.
        HighResExportSettings settings = data as HighResExportSettings;
        if (settings == null)
        {
            // The flag is true when the GPU memory setting, converted from bytes to MB, exceeds
            // 5000.
            using (HighResolutionDialog dlg = new HighResolutionDialog(viewmodel.InternalModel.RenderSettings.DataSettings.MaxVideoMemoryBytes / (1024 * 1024) > 5000))
            {
                InitDialog(viewmodel, dlg);
                if (BrowserUI.WindowManager.showDialog(dlg) == DialogResult.OK)
                    settings = dlg.GetSettings();
                else
                    return;
            }
        }
        // Both warnings and the scalebar are taken off the live view before the offline model is
        // created, and each later exit path puts them back.
        bool hasStoryboardPreviewWarning = viewmodel.ShowStoryboardPreviewWarning;
        bool hasStoryboardPreviewPausedWarning = viewmodel.ShowStoryboardPreviewPausedWarning;
        viewmodel.ShowStoryboardPreviewWarning = false;
        viewmodel.ShowStoryboardPreviewPausedWarning = false;
        viewmodel.RemoveScalebarFromView();

        var clipping = viewmodel.GetObjectClipping();
        var clippingRegion = viewmodel.ClippingRegion;
        viewmodel.ClippingRegion = clippingRegion; // re-apply cached bounds

        // Loading counts as pending if objects are shown and the current time point is unfinished,
        // or if the loading strategy reports activity; the wait dialog then blocks until loading
        // finishes or the user cancels.
        var isObjectLoading = viewmodel.ObjectHandler.ObjectSettings.Base.ShowObjects
            && !viewmodel.ObjectHandler.IsObjectLoadingCurrentTimepointFinished;
        var loadingStatus = viewmodel.ObjectHandler.Strategy.GetLoadingStatus();
        if (isObjectLoading || loadingStatus.IsLoading)
        {
            var waitDialog = new SurfaceExtractionWaitDialog(viewmodel.ObjectHandler, (int)viewmodel.getTick());
            waitDialog.Text = Browser.Product.GetApplicationName();
            BrowserUI.WindowManager.showDialog(waitDialog);
            if (waitDialog.DialogResult == DialogResult.Cancel)
            {
                viewmodel.AddScalebarToView();
                viewmodel.ShowStoryboardPreviewWarning = hasStoryboardPreviewWarning;
                viewmodel.ShowStoryboardPreviewPausedWarning = hasStoryboardPreviewPausedWarning;
                return;
            }
        }

        // The selection stays hidden from here until after OnJobFinished.
        viewmodel.HideSelection();
        OfflineEveModel offlineModel = viewmodel.InternalModel.CreateOfflineModel(remapLut: true);

        viewmodel.AddScalebarToView();
        viewmodel.ShowStoryboardPreviewWarning = hasStoryboardPreviewWarning;
        viewmodel.ShowStoryboardPreviewPausedWarning = hasStoryboardPreviewPausedWarning;
        // The offline model keeps the live translucency levels but never fewer than the offline
        // minimum preference, and does not cache 16-bit data.
        offlineModel.InternalModel.SceneGeometry.Settings.LevelsOfTranslucency = Math.Max(offlineModel.InternalModel.SceneGeometry.Settings.LevelsOfTranslucency, EvePreferences.MinLevelsOfTranslucencyOffline);
        offlineModel.InternalModel.RenderSettings.DataSettings.Cache16Bit = false;
        offlineModel.InternalModel.RenderSettings.UI.UIScaling = settings.UiScaling;
        // The requested data size is scaled toward the smart resolution for the output image,
        // using the largest of the per-axis ratios smart/original, capped at 1 so no axis grows,
        // and each axis is kept at least 1. For example, an original of 1000x1000x200 with a smart
        // resolution of 500x400x150 gives ratios 0.5, 0.4 and 0.75, so the factor is 0.75 and the
        // new size is 750x750x150. The settings are rewritten with this size, so the job and the
        // result report it.
        if (settings.DataResolution != null)
        {
            var imageSize = settings.ImageSize;
            var originalResolution = settings.DataResolution.ToBlockSize();
            var smartResolution = EveController.CalculateSmartResolution(imageSize, viewmodel.RenderCamera, viewmodel.InternalModel.VolumeSources[0], viewmodel.InternalModel.RenderSettings.GetVoxelScaling() * new SharpDX.Vector3(1, 1, viewmodel.InternalModel.RenderSettings.ZScaling), EvePreferences.SmartResolutionSSE);
            var factor = Math.Min(1, Math.Max((smartResolution.X / (float)originalResolution.X), Math.Max((smartResolution.Y / (float)originalResolution.Y), (smartResolution.Z / (float)originalResolution.Z))));
            var newSize = new BlockSize(
                Math.Max(1, (int)(originalResolution.X * factor)),
                Math.Max(1, (int)(originalResolution.Y * factor)),
                Math.Max(1, (int)(originalResolution.Z * factor)));
            offlineModel.InternalModel.RenderSettings.DataSettings.OfflineVolumeSize = newSize;
            settings.DataResolution = new HighResDataSize(settings.DataResolution.MemoryLimit, settings.DataResolution.Percent, newSize.X, newSize.Y, newSize.Z);
        }
        else
            offlineModel.InternalModel.RenderSettings.DataSettings.OfflineVolumeSize = BlockSize.Empty;
        offlineModel.InternalModel.RenderSettings.MaxAccumulationCount = 0;

        // The reader loads the current tick, the visible channels and the clipping captured above
        // into the offline model, and its channel mapping is copied into the job's core.
        SisDataReader sidatareader = new SisDataReader(offlineModel.InternalModel, false, -1);
        sidatareader.Interpolation = viewmodel.DataInterpolation;
        var visibleChannels = viewmodel.getVisibleChannels();
        sidatareader.SetData(viewmodel, viewmodel.getDocument(), viewmodel.getScope(), (int)viewmodel.getTick(), visibleChannels, false, clippingRegion, clipping);

        // The bookmark keeps only the visible channels, matching what the reader was given.
        var offlineBookmark = Bookmark.CreateBookmark(viewmodel);
        offlineBookmark.Channels = offlineBookmark.Channels
            .Where((ChannelProperties x) => x.Visible)
            .ToArray();
        // The offline model must exist first, because the block cache size is taken from its cache
        // info.
        settings.BlockCacheSize = AbstractHighResolutionAction.DetermineBLockCacheSize(viewmodel, offlineModel.InternalModel);
        viewmodel.RemoveLegendFromModel(offlineModel.InternalModel);
        EveLegend legend = new EveLegend(viewmodel, offlineModel.InternalModel);
        legend.UpdateLegend(viewmodel);
        // Built from the scope width in voxels and the pixel size, it copies the live visibility
        // and is fixed to the current screen-space pixel size.
        scalebar = new OfflineScalebar(viewmodel.getScope().Bounds.SizeX, viewmodel.getScope().PixelSize.X);

        scalebar.IsVisible = viewmodel.GetAdapter<RenderSettingsModel>().IsScalebarVisible;
        scalebar.SwitchToFixed(ScalebarHandler.CalculatePixelsizeScreenspace(viewmodel, viewmodel));
        
        HighResJob renderJob = new HighResJob();
        renderJob.Init(offlineBookmark, settings, scalebar);
        renderJob.InitEveCore(offlineModel.InternalModel, sidatareader.CopyChannelMapping());

        // The current quality and channel mapping are saved before purging so they can be
        // reapplied after the job.
        var dataQualitySetting = EvePreferences.DataQuality;
        var currentVisibleChannels = viewmodel.DataReader.CopyChannelMapping();
        if (PerformancePreferences.Current.PurgeGpuStorageOnOffline)
        {
            viewmodel.Controller.SuspendOnlineRendering();
            EvePreferences.DataQuality = DataQualitySetting.Draft;
            EvePreferences.RaisePreferencesChanged();
        }

        Browser.JobManager.schedule(renderJob, JobSchedulingFlags.Default);

        OnJobFinished(viewmodel, renderJob);

        viewmodel.DisplaySelection();

        // Restoring first sets every mapped channel and raises the preference change, then narrows
        // to the channels that were visible, and raises a volume-resolution change before online
        // rendering resumes.
        if (PerformancePreferences.Current.PurgeGpuStorageOnOffline)
        {
            EvePreferences.DataQuality = dataQualitySetting;
            viewmodel.setVisibleChannels(currentVisibleChannels.Select((mapping) => mapping.SisChannel).ToArray());
            EvePreferences.RaisePreferencesChanged();
            viewmodel.setVisibleChannels(currentVisibleChannels.Where((mapping) => mapping.Visible).Select((mapping) => mapping.SisChannel).ToArray());
            viewmodel.InternalModel.RaiseModelChanges(EveModelChanges.VolumeResolution);
            viewmodel.Controller.ResumeOnlineRendering(false);
        }
    }


    /// <summary>
    /// Returns how many data blocks fit in the memory chosen by the GPU caching strategy, with all
    /// amounts in KB. A block is the offline volume's voxel count divided by 1024, times the
    /// channel count (at least 1). Video memory holds back the smaller of 10% or 300 MB. For
    /// example, 8 GB (8388608 KB) gives max(7549747, 8081408) = 8081408 KB, and the 300 MB rule
    /// applies above 3000 MB. The global cache maximum caps this, unless a custom video memory
    /// other than -1 replaces it entirely.
    /// </summary>
    internal static int DetermineBLockCacheSize(EveViewerModel eveViewModel, EveModel offlineRenderModel)
    {
        GlobalVoxelCacheInfo globalInfo = GlobalVoxelCache.Instance.GetVoxelCacheInfo(true);
        // Only the first cache client's info is used.
        VoxelCacheClientInfo info = offlineRenderModel.GetCacheInfo().First().Value;

        long totalphysical = (long)calnera.eve.support.Utilities.GetTotalPhysKB();
        long usedphysical = globalInfo.CurrentCacheSize / 1024;
        long blocksize = (info.VolumeSizeX * info.VolumeSizeY * info.VolumeSizeZ / 1024);
		blocksize *= Math.Max(1, info.ChannelCount);

        long freePhysical = (totalphysical - usedphysical);
        long fullPhysical = totalphysical;
        long videoMemory = eveViewModel.InternalModel.RenderSettings.DataSettings.MaxVideoMemoryBytes / 1024;
        // substract estimated memory usage for coarse images and miscellaneous (clipping etc.)
       
        long videoMemForData = (long)Math.Max(videoMemory * 0.9f, videoMemory - 300 * 1024l);

        // in case the gpu storage buffer is smaller than the maximum voxel cache size
        // we try to utilize the GPU usage at its fullest
        videoMemForData = Math.Min(globalInfo.MaxCacheSize / 1024, videoMemForData);

        // check if user set custom video memory to override calculation
        long customVideoMem = EvePreferences.CustomVideoMemory;
        if (customVideoMem != -1)
            videoMemForData = customVideoMem / 1024;

        // None, unknown strategies and any exception all yield 0; a zero block size, for example,
        // makes the long division throw.
        int result;
		try
		{
			switch (eveViewModel.PreferenceHandler.GpuCachingStrategy)
			{
				case GpuCachingStrategy.VideoMemory:
					result = (int)(videoMemForData / blocksize);
					break;
				case GpuCachingStrategy.UseablePhysical:
					result = (int)(freePhysical / blocksize);
					break;
				case GpuCachingStrategy.FullPhysical:
					result = (int)(fullPhysical / blocksize);
					break;
				case GpuCachingStrategy.None:
				default:
					result = 0;
					break;
			}
		}
		catch { 
			result = 0;
		}
        return result;
    }

    /// <summary>
    /// Passes the dialog the clipping size per axis, the channel count (0 in ISO-surface mode), the
    /// border and the memory limit, where a custom video memory other than -1 replaces the GPU
    /// setting.
    /// </summary>
    protected virtual void InitDialog(EveViewerModel viewmodel, HighResolutionDialog dialog)
    {
        ClippingRegion clipping = viewmodel.ClippingRegion;
        int[] voxelsPerPlane = new int[] { clipping.SizeX, clipping.SizeY, clipping.SizeZ };
        int visibleChannels = viewmodel.InternalModel.RenderSettings.RenderMode != RenderMode.ISO_Surface ? viewmodel.getVisibleChannels().Length : 0;
        long maxMemory = viewmodel.InternalModel.RenderSettings.DataSettings.MaxVideoMemoryBytes;
        long userMaxMemory = EvePreferences.CustomVideoMemory;
        if (userMaxMemory != -1)
            maxMemory = userMaxMemory;
        dialog.SetDateSize(voxelsPerPlane, visibleChannels, viewmodel.InternalModel.Border, maxMemory);
    }
}
