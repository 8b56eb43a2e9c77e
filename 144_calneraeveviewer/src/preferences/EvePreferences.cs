/*
 * Persists the viewer's settings in one preferences node and exposes each one as a static
 * property. Getters read with a default and setters write back, and numeric and enum values are
 * clamped to fixed ranges on both read and write. The node is fetched on first access, and its
 * change notification is forwarded to the static Changed event. InitGlobalVoxelCache turns the
 * cache and preloading percentages and the detected or overridden video memory into limits for the
 * global voxel cache. Save flushes the same named preferences store.
 */
using System;
using System.Drawing;
using System.Linq;
using calnera.browser.preferences;
using calnera.CamView.CamViewExtensions;
using calnera.eve;
using calnera.eveviewer.viewer;
using calnera.eve.data;
using calnera.eve.Rendering.Interfacing;
using imagecore.license;
using calnera.ImageAbstraction;
using RenderMode = calnera.eve.RenderMode;

namespace calnera.eveviewer.preferences {
	internal static class EvePreferences {
		/// <summary>
		/// Cached root node, filled only by the Node property, which subscribes node_Changed at the
		/// moment it fills it.
		/// </summary>
		private static IPreferencesNode m_node;

		/// <summary>
		/// These strings are the names stored in the node, and several differ from their property
		/// names. Changing a string makes values saved under the old name unreachable, so the
		/// property falls back to its default.
		/// </summary>
		private const String Key_CacheSize = "CacheSize";
		private const String Key_PreloadingRatio = "PreloadingRatio";
		private const String Key_SampleRate = "SampleRate";
		private const String Key_SampleResolution = "SampleResolution";
		private const String Key_DataQuality = "DataQuality";
		private const String Key_CustomDataQuality = "CustomDataQuality";
		private const String Key_DataInterpolation = "DataInterpolation";
		private const String Key_OrientationCrossPosition = "OrientationCrossPosition";
		private const String Key_BrandingImageShow = "BrandingImageShow";
		private const String Key_BrandingImagePath = "BrandingImagePath";
		private const String Key_BackgroundColor = "BackgroundColor";
		private const String Key_BackgroundGradient = "BackgroundGradient";
		private const String Key_MeasureboxOutline = "MeasureboxOutline";
		private const String Key_MeasureboxGrid = "MeasureboxGrid";
		private const String Key_MeasureboxScale = "MeasureboxScale";
		private const String Key_MeasureboxText = "MeasureboxText";
		private const String Key_ClipVolumeDataS1 = "ClipVolumeDataS1";
		private const String Key_ClipVolumeDataS2 = "ClipVolumeDataS2";
		private const String Key_ClipVolumeDataS3 = "ClipVolumeDataS3";
		private const String Key_ClipSegmentsS1 = "ClipSegmentsS1";
		private const String Key_ClipSegmentsS2 = "ClipSegmentsS2";
		private const String Key_ClipSegmentsS3 = "ClipSegmentsS3";
		private const String Key_CentroidSize = "Annotations_CentroidSize";
		private const String Key_RenderInterpolated = "RenderInterpolated";
		private const String Key_Cache16Bit = "Cache16Bit";
		private const String Key_GpuCachingStrat = "GPU_CachingStrat";
		private const String Key_UsePreviewForMovieplayer = "UsePreviewForMovieplayer";
		private const String Key_WaitForObjectsOnStoryboardPlayback = "WaitForObjectsOnStoryboardPlayback";
		private const String Key_UseOfflineSupersampling = "UseOfflineSupersampling";
		private const String Key_OfflineSupersamplingFactor = "OfflineSupersamplingFactor";
		private const String Key_OfflineSupersamplingBicubic = "OfflineSupersamplingBicubic";
		private const String Key_SmartResolutionSSE = "SmartResolutionSSE";
		private const String Key_UseSplineInterpolation = "UseSplineInterpolation";
		private const String Key_Rendermode = "Rendermode";
		private const String Key_SyncClippinToCurrentPlane = "SyncClippinToCurrentPlane";
		private const String Key_UseInterleavedSampling = "UseInterleavedSampling";
		private const String Key_EnableNoiseReduction = "EnableNoiseReduction";
		private const String Key_MaxAccumulationCount = "MaxAccumulationCount";
		private const String Key_CustomVideoMemory = "CustomVideoMemory";
		private const String Key_InputMapping = "InputMapping";
		private const String Key_TrackGradient = "TrackGradient";
		private const String Key_HideSegmentSwitchWarning = "HideSegmentSwitchWarning";
		private const String Key_HideSegmentSwitchWarningMagicWand = "HideSegmentSwitchWarningMagicWand";
		private const String Key_UseDynLod = "EnableDynLoD";
		private const string Key_LodBias = "LodBias";
		private const String Key_OnlineSamplingQuality = "OnlineSamplingQuality";
		private const String Key_SuspendLoadRequestsDuringMove = "SuspendLoadRequestsDuringMove";
		private const String Key_LastStartupGpu = "LastStartupGpu";
		private const String Key_ShowCorIndicator = "ShowCorIndicator";
		private const String Key_RotationUpdatesCor = "RotationUpdatesCor";
		private const String Key_ObjectsPreload = "ObjectsPreload";
		private const String Key_MeshMemoryLimitFactor = "MeshMemoryLimitFactor";
		private const String Key_LevelsOfTranslucency = "LevelsOfTranslucency";
		private const String Key_MinLevelsOfTranslucencyOffline = "MinLevelsOfTranslucencyOffline";
		private const String Key_ClipGeometryOnVolumeBounds = "ClipGeoOnVolBounds";
		private const String Key_HaloOnSelection = "HaloOnSelection";
		private const string Key_HighResolutionDryRun = "HighResolutionDryRun";
		private const string Key_RenderStatisticsEnabled = "RenderStatisticsEnabled";
		private const String Key_FPSCounter = "FPSCounter";
		private const String Key_PerformaceProfiling = "PPSettings";
		private const String Key_VideoMemoryAdjustmentFactor = "VideoMemoryAdjustmentFactor";
		private const String Key_ShowStereoTab = "ShowStereoTab";

		public const String BrandingImage_Default = "<default>";
		/// <summary>
		/// 256 MiB, the low end of the range that CacheSizeRatio scales across in
		/// InitGlobalVoxelCache.
		/// </summary>
		public const ulong MinCacheSize = 256 * 1024 * 1024;
		public const int MinCustomDataQuality = 16;
		/// <summary>
		/// Upper clamp for CustomDataQuality, 32768.
		/// </summary>
		public const int MaxCustomDataQuality = 32 * 1024;
		/// <summary>
		/// 128 GiB cap on CustomVideoMemory. Its lower bound of -1 is the value GetGpuCacheSize
		/// treats as no override.
		/// </summary>
		public const long MaxCustomVideoMemory = 128L * 1024L * 1024L * 1024L;

		/// <summary>
		/// Reads each listed property and assigns it back, so its value, stored or default, is
		/// written explicitly into the node. For clamped properties such as CustomVideoMemory and
		/// MeshMemoryLimitFactor, the clamped result is what gets stored. The first read also opens
		/// Node and hooks its change handler.
		/// </summary>
		static EvePreferences() {
			ObjectsPreload = ObjectsPreload;
			MeshMemoryLimitFactor = MeshMemoryLimitFactor;
			MinLevelsOfTranslucencyOffline = MinLevelsOfTranslucencyOffline;
			SmartResolutionSSE = SmartResolutionSSE;
			ShowStereoTab = ShowStereoTab;
			PerformaceProfiling = PerformaceProfiling;
			FPSCounter = FPSCounter;
			UseSplineInterpolation = UseSplineInterpolation;
			CustomVideoMemory = CustomVideoMemory;
		}

		/// <summary>
		/// Light, Data and View return the Current instances of the other preference classes;
		/// nothing is cached here.
		/// </summary>
		public static LightPreferences Light {
			get {
				return LightPreferences.Current;
			}
		}
		public static DataPreferences Data {
			get {
				return DataPreferences.Current;
			}
		}
		public static ViewPreferences View { 
			get {
				return ViewPreferences.Current;
			}
		}
		/// <summary>
		/// Null when nothing has been stored.
		/// </summary>
		public static String TrackGradient {
			get {
				return Node.getString(Key_TrackGradient, null);
			}
			set {
				Node.setString(Key_TrackGradient, value);
			}
		}

		public static bool ShowStereoTab {
			get {
				return Node.getBoolean(Key_ShowStereoTab, false);
			}
			set {
				Node.setBoolean(Key_ShowStereoTab, value);
			}
		}
		/// <summary>
		/// Percentage from 0 to 100, default 75. InitGlobalVoxelCache uses it to place the cache
		/// size between MinCacheSize and the cache's default maximum.
		/// </summary>
		public static int CacheSizeRatio {
			get { return GetInt32(Key_CacheSize, 75, 0, 100); }
			set {
				SetInt32(Key_CacheSize, value, 0, 100);
			}
		}

		/// <summary>
		/// Percentage from 0 to 100, default 25, handed to the voxel cache as QualityQuatatyRatio.
		/// </summary>
		public static int PreloadingRatio {
			get { return GetInt32(Key_PreloadingRatio, 25, 0, 100); }
			set {
				SetInt32(Key_PreloadingRatio, value, 0, 100);
			}
		}

		/// <summary>
		/// Enum properties store the int value, clamp it between the values of two named members
		/// and cast it back. A stored value above Bicubic, for example, reads as Bicubic.
		/// </summary>
		public static Interpolation DataInterpolation {
			get { return (Interpolation) GetInt32(Key_DataInterpolation, (int) Interpolation.Bilinear, (int) Interpolation.Bilinear, (int) Interpolation.Bicubic); }
			set {
				SetInt32(Key_DataInterpolation, (int) value, (int) Interpolation.Bilinear, (int) Interpolation.Bicubic);
			}
		}

		/// <summary>
		/// Default 512, clamped to 16..32768.
		/// </summary>
		public static int CustomDataQuality {
			get { return GetInt32(Key_CustomDataQuality, 512, MinCustomDataQuality, MaxCustomDataQuality); }
			set {
				SetInt32(Key_CustomDataQuality, value, MinCustomDataQuality, MaxCustomDataQuality);
			}
		}

		public static LodBias LodBias {
			get { return (LodBias)GetInt32(Key_LodBias, (int) LodBias.OneOverLod, (int) LodBias.Auto, (int) LodBias.OneOverLodChunk); }
			set {
				SetInt32(Key_LodBias, (int) value, (int) LodBias.Auto, (int) LodBias.OneOverLodChunk);
			}
		}

		public static calnera.eve.Rendering.Interfacing.SamplingQuality OnlineSamplingQuality {
			get { return (calnera.eve.Rendering.Interfacing.SamplingQuality)GetInt32(Key_OnlineSamplingQuality, (int) calnera.eve.Rendering.Interfacing.SamplingQuality.Nyquist, (int) calnera.eve.Rendering.Interfacing.SamplingQuality.NyquistND36, (int) calnera.eve.Rendering.Interfacing.SamplingQuality.LodBased); }
			set {
				SetInt32(Key_OnlineSamplingQuality, (int) value, (int) calnera.eve.Rendering.Interfacing.SamplingQuality.NyquistND36, (int) calnera.eve.Rendering.Interfacing.SamplingQuality.LodBased);
			}
		}

		public static DataQualitySetting DataQuality {
			get { return (DataQualitySetting)GetInt32(Key_DataQuality, (int) DataQualitySetting.Normal, (int) DataQualitySetting.Rough, (int) DataQualitySetting.ExtremelyHigh); }
			set {
				SetInt32(Key_DataQuality, (int) value, (int) DataQualitySetting.Rough, (int) DataQualitySetting.ExtremelyHigh);
			}
		}

		/// <summary>
		/// SampleRate and SampleResolution are both limited to 1..100, so zero can never be stored
		/// or read.
		/// </summary>
		public static int SampleRate {
			get { return GetInt32(Key_SampleRate, 100, 1, 100); }
			set {
				SetInt32(Key_SampleRate, value, 1, 100);
			}
		}

		public static int SampleResolution {
			get { return GetInt32(Key_SampleResolution, 25, 1, 100); }
			set {
				SetInt32(Key_SampleResolution, value, 1, 100);
			}
		}
		/// <summary>
		/// The default of -1 means no custom value; any other value replaces the detected video
		/// memory in GetGpuCacheSize. Values below -1 are stored as -1.
		/// </summary>
		public static long CustomVideoMemory {
			get { return GetInt64(Key_CustomVideoMemory, -1, -1, MaxCustomVideoMemory); }
			set {
				SetInt64(Key_CustomVideoMemory, value, -1, MaxCustomVideoMemory);
			}
		}

		public static bool SuspendLoadRequestsDuringMove {
			get { return Node.getBoolean(Key_SuspendLoadRequestsDuringMove, false); }
			set {
				Node.setBoolean(Key_SuspendLoadRequestsDuringMove, value);
			}
		}

		public static bool ClipGeometryOnVolumeBounds {
			get { return Node.getBoolean(Key_ClipGeometryOnVolumeBounds, false); }
			set {
				Node.setBoolean(Key_ClipGeometryOnVolumeBounds, value);
			}
		}

		public static bool ObjectsPreload {
			get { return Node.getBoolean(Key_ObjectsPreload, true); }
			set {
				Node.setBoolean(Key_ObjectsPreload, value);
			}
		}

		/// <summary>
		/// Negative values clamp to 0; the upper limit is only float.MaxValue.
		/// </summary>
		public static float MeshMemoryLimitFactor {
			get { return GetFloat(Key_MeshMemoryLimitFactor, 1.5f, 0.0f, float.MaxValue); }
			set {
				SetFloat(Key_MeshMemoryLimitFactor, value, 0.0f, float.MaxValue);
			}
		}

		public static bool ShowCorIndicator {
			get { return Node.getBoolean(Key_ShowCorIndicator, true); }
			set {
				Node.setBoolean(Key_ShowCorIndicator, value);
			}
		}

		public static bool RotationUpdatesCor {
			get { return Node.getBoolean(Key_RotationUpdatesCor, false); }
			set {
				Node.setBoolean(Key_RotationUpdatesCor, value);
			}
		}

		public static bool Cache16Bit {
			get { return Node.getBoolean(Key_Cache16Bit, true); }
			set {
				Node.setBoolean(Key_Cache16Bit, value);
			}
		}

		public static bool HideSegmentSwitchWarning {
			get { return Node.getBoolean(Key_HideSegmentSwitchWarning, false); }
			set {
				Node.setBoolean(Key_HideSegmentSwitchWarning, value);
			}
		}

		public static bool HideSegmentSwitchWarningMagicWand {
			get { return Node.getBoolean(Key_HideSegmentSwitchWarningMagicWand, false); }
			set {
				Node.setBoolean(Key_HideSegmentSwitchWarningMagicWand, value);
			}
		}

		/// <summary>
		/// Default 5, range 3..50.
		/// </summary>
		public static int MaxLevelsOfTranslucency {
			get { return GetInt32(Key_LevelsOfTranslucency, 5, 3, 50); }
			set {
				SetInt32(Key_LevelsOfTranslucency, value, 3, 50);
			}
		}

		/// <summary>
		/// The default is MinCustomDataQuality (16), which lies inside 3..50, so it is returned
		/// unchanged when the key is absent.
		/// </summary>
		public static int MinLevelsOfTranslucencyOffline {
			get {
				return GetInt32(Key_MinLevelsOfTranslucencyOffline, MinCustomDataQuality, 3, 50);
			}
			set {
				SetInt32(Key_MinLevelsOfTranslucencyOffline, value, 3, 50);
			}
		}

		/// <summary>
		/// The range starts at 0 rather than at a named member; the default is Mip.
		/// </summary>
		public static RenderMode Rendermode {
			get {
				return (RenderMode)GetInt32(Key_Rendermode, (Int32) RenderMode.Mip, 0, (Int32) RenderMode.Mida);
			}
			set {
				SetInt32(Key_Rendermode, (int)value, 0, (Int32)RenderMode.Mida);
			}
		}

		public static OrientationCrossPosition OrientationCrossPosition {
			get {
				return (OrientationCrossPosition)GetInt32(Key_OrientationCrossPosition, (int) OrientationCrossPosition.Corner, (int) OrientationCrossPosition.Corner, (int) OrientationCrossPosition.AtAxis);
			}
			set {
				SetInt32(Key_OrientationCrossPosition, (int) value, (int) OrientationCrossPosition.Corner, (int) OrientationCrossPosition.AtAxis);
			}
		}

		public static bool BrandingImageShow {
			get { return Node.getBoolean(Key_BrandingImageShow, false); }
			set { Node.setBoolean(Key_BrandingImageShow, value); }
		}

		/// <summary>
		/// Returns BrandingImage_Default when no path was stored, so callers can tell the unset
		/// case from a real path.
		/// </summary>
		public static String BrandingImagePath {
			get { return Node.getString(Key_BrandingImagePath, BrandingImage_Default); }
			set { Node.setString(Key_BrandingImagePath, value); }
		}

		public static InputMapping InputMapping {
			get {
				return (InputMapping) GetInt32(Key_InputMapping, (int) InputMapping.Qwertz, (int) InputMapping.Qwertz, (int) InputMapping.Azerty);
			}
			set {
				SetInt32(Key_InputMapping, (int) value, (int) InputMapping.Qwertz, (int) InputMapping.Azerty);
			}
		}

		public static bool MeasureboxOutline {
			get { return Node.getBoolean(Key_MeasureboxOutline, true); }
			set {
				Node.setBoolean(Key_MeasureboxOutline, value);
			}
		}
		
		public static bool MeasureboxGrid {
			get { return Node.getBoolean(Key_MeasureboxGrid, true); }
			set {
				Node.setBoolean(Key_MeasureboxGrid, value);
			}
		}
		
		public static bool MeasureboxScale {
			get { return Node.getBoolean(Key_MeasureboxScale, true); }
			set {
				Node.setBoolean(Key_MeasureboxScale, value);
			}
		}
		
		public static bool MeasureboxText {
			get { return Node.getBoolean(Key_MeasureboxText, false); }
			set {
				Node.setBoolean(Key_MeasureboxText, value);
			}
		}

		/// <summary>
		/// Clamped to 0.01..2.0, default 1.0.
		/// </summary>
		public static float CentroidSize {
			get { return GetFloat(Key_CentroidSize, 1.0f, 0.01f, 2.0f); }
			set {
				SetFloat(Key_CentroidSize, value, 0.01f, 2.0f);
			}
		}

		/// <summary>
		/// Default UseablePhysical, range 0..FullPhysical.
		/// </summary>
		public static GpuCachingStrategy GpuCachingStrategy {
			get {
				return (GpuCachingStrategy) GetInt32(Key_GpuCachingStrat, (int) GpuCachingStrategy.UseablePhysical, 0, (int) GpuCachingStrategy.FullPhysical);
			}
			set {
				SetInt32(Key_GpuCachingStrat, (int) value, 0, (int) GpuCachingStrategy.FullPhysical);
			}
		}

		public static bool SyncClippingToCurrentPlane
		{
			get { return Node.getBoolean(Key_SyncClippinToCurrentPlane, false); }
			set { Node.setBoolean(Key_SyncClippinToCurrentPlane, value); }
		}	// SyncClipping

		public static bool OfflineSupersamplingBicubic
		{
			get { return Node.getBoolean(Key_OfflineSupersamplingBicubic, false); }
			set { Node.setBoolean(Key_OfflineSupersamplingBicubic, value); }
		}

		public static bool UseOfflineSupersampling {
			get { return Node.getBoolean(Key_UseOfflineSupersampling, true); }
			set {
				Node.setBoolean(Key_UseOfflineSupersampling, value);
			}
		}

		public static bool UsePreviewForMovieplayer {
			get { return Node.getBoolean(Key_UsePreviewForMovieplayer, false); }
			set {
				Node.setBoolean(Key_UsePreviewForMovieplayer, value);
			}
		}

		public static bool WaitForObjectsOnStoryboardPlayback {
			get { return Node.getBoolean(Key_WaitForObjectsOnStoryboardPlayback, true); }
			set {
				Node.setBoolean(Key_WaitForObjectsOnStoryboardPlayback, value);
			}
		}

		public static bool UseSplineInterpolation {
			get { return Node.getBoolean(Key_UseSplineInterpolation, false); }
			set {
				Node.setBoolean(Key_UseSplineInterpolation, value);
			}
		}

		/// <summary>
		/// Unlike the clamped float properties, OfflineSupersamplingFactor and SmartResolutionSSE
		/// are read and written with no range limit.
		/// </summary>
		public static float OfflineSupersamplingFactor {
			get { return Node.getFloat(Key_OfflineSupersamplingFactor, 1.25f); }
			set {
				Node.setFloat(Key_OfflineSupersamplingFactor, value);
			}
		}

		public static float SmartResolutionSSE {
			get { return Node.getFloat(Key_SmartResolutionSSE, 0.5f); }
			set {
				Node.setFloat(Key_SmartResolutionSSE, value);
			}
		}

		public static bool HighResolutionDryRun
		{
			get { return Node.getBoolean(Key_HighResolutionDryRun, false); }
			set { Node.setBoolean(Key_HighResolutionDryRun, value); }
		}	// 	HighResolutionDryRun

		public static bool RenderStatisticsEnabled
		{
			get { return Node.getBoolean(Key_RenderStatisticsEnabled, false); }
			set
			{
				Node.setBoolean(Key_RenderStatisticsEnabled, value);
			}
		} // RenderStatisticsEnabled

		public static bool FPSCounter {
			get { return Node.getBoolean(Key_FPSCounter, false); }
			set {
				Node.setBoolean(Key_FPSCounter, value);
			}
		}

		/// <summary>
		/// Empty string when unset.
		/// </summary>
		public static String PerformaceProfiling {
			get { return Node.getString(Key_PerformaceProfiling, string.Empty); }
			set {
				Node.setString(Key_PerformaceProfiling, value);
			}
		}

		public static bool RenderInterpolated {
			get { return Node.getBoolean(Key_RenderInterpolated, true); }
			set {
				Node.setBoolean(Key_RenderInterpolated, value);
			}
		}

		/// <summary>
		/// Stored as a single ARGB int through ToArgb, so alpha is kept; the default is black.
		/// </summary>
		public static Color BackgroundColor {
			get {
				Int32 defaultValue = Color.Black.ToArgb();

				return Color.FromArgb(Node.getInt32(Key_BackgroundColor, defaultValue));
			}
			set {
				Node.setInt32(Key_BackgroundColor, value.ToArgb());
			}
		}

		public static bool BackgroundGradient {
			get { return Node.getBoolean(Key_BackgroundGradient, false); }
			set {
				Node.setBoolean(Key_BackgroundGradient, value);
			}
		}

		public static bool UseInterleavedSampling {
			get { return Node.getBoolean(Key_UseInterleavedSampling, true); }
			set {
				Node.setBoolean(Key_UseInterleavedSampling, value);
			}
		}

		public static bool EnableNoiseReduction {
			get { return Node.getBoolean(Key_EnableNoiseReduction, false); }
			set {
				Node.setBoolean(Key_EnableNoiseReduction, value);
			}
		}

		public static bool UseDynLod {
			get { return Node.getBoolean(Key_UseDynLod, false); }
			set {
				Node.setBoolean(Key_UseDynLod, value);
			}
		}

		/// <summary>
		/// Range 0..25, default 10.
		/// </summary>
		public static int MaxAccumulationCount {
			get { return GetInt32(Key_MaxAccumulationCount, 10, 0, 25); }
			set {
				SetInt32(Key_MaxAccumulationCount, value, 0, 25);
			}
		}

		/// <summary>
		/// Null until a value has been stored.
		/// </summary>
		public static String LastStartupGpu {
			get { return Node.getString(Key_LastStartupGpu, null); }
			set {
				Node.setString(Key_LastStartupGpu, value);
			}
		}

		public static bool ClipVolumeDataS1 {
			get { return Node.getBoolean(Key_ClipVolumeDataS1, true); }
			set {
				Node.setBoolean(Key_ClipVolumeDataS1, value);
			}
		}

		public static bool ClipVolumeDataS2 {
			get { return Node.getBoolean(Key_ClipVolumeDataS2, true); }
			set {
				Node.setBoolean(Key_ClipVolumeDataS2, value);
			}
		}

		public static bool ClipVolumeDataS3 {
			get { return Node.getBoolean(Key_ClipVolumeDataS3, true); }
			set {
				Node.setBoolean(Key_ClipVolumeDataS3, value);
			}
		}

		public static bool ClipSegmentsS1 {
			get { return Node.getBoolean(Key_ClipSegmentsS1, true); }
			set {
				Node.setBoolean(Key_ClipSegmentsS1, value);
			}
		}

		public static bool ClipSegmentsS2 {
			get { return Node.getBoolean(Key_ClipSegmentsS2, true); }
			set {
				Node.setBoolean(Key_ClipSegmentsS2, value);
			}
		}

		public static bool ClipSegmentsS3 {
			get { return Node.getBoolean(Key_ClipSegmentsS3, true); }
			set {
				Node.setBoolean(Key_ClipSegmentsS3, value);
			}
		}

		/// <summary>
		/// Default 0.85, clamped to 0.1..1.0.
		/// </summary>
		public static double VideoMemoryAdjustmentFactor {
			get { return GetDouble(Key_VideoMemoryAdjustmentFactor, 0.85, 0.1, 1.0); }
			set {
				SetDouble(Key_VideoMemoryAdjustmentFactor, value, 0.1, 1.0);
			}
		}

		/// <summary>
		/// Raised with a null sender and empty args, both by direct calls to
		/// RaisePreferencesChanged and by every change the node reports.
		/// </summary>
		public static event EventHandler Changed;

		public static void RaisePreferencesChanged() {
			// The null check skips raising when nobody has subscribed.
			if (Changed != null) Changed(null, EventArgs.Empty);
		}

		/// <summary>
		/// Sizes the global voxel cache from the preferences, and pushes the limits to it only when
		/// they differ from what the cache reports.
		/// </summary>
		public static void InitGlobalVoxelCache() {
			var voxelCache = GlobalVoxelCache.Instance;

			var defaultCacheSize = GlobalVoxelCache.DefaultMaxCacheSize;
			// Linear interpolation by percentage. With MinCacheSize at 256 MiB, a default maximum
			// of 4096 MiB and a ratio of 75, the result is 256 + 3840*75/100 = 3136 MiB. A ratio
			// of 0 gives MinCacheSize and 100 gives the default maximum.
			var customCacheSize = MinCacheSize + (UInt64) ((Int64) (defaultCacheSize - MinCacheSize) * CacheSizeRatio) / 100;
			// Then reduced by the GPU share; AdjustMaxCacheSizeToGpu also enforces a 1 GiB floor,
			// which can lift the result above the interpolated size.
			customCacheSize = (ulong)AdjustMaxCacheSizeToGpu((long)customCacheSize);

			// The total keeps the computed size and the data limit is 80% of it, so 3136 MiB gives
			// about 2509 MiB.
			PerformancePreferences.Current.MaxCacheSizeTotal = (Int64)customCacheSize;
			PerformancePreferences.Current.MaxCacheSizeData = (Int64)((Single)customCacheSize * 0.8f);

			var freeMemory = GlobalVoxelCache.DefaultFreeMemory;
			var ratio = PreloadingRatio;

			var cacheInfo = voxelCache.GetVoxelCacheInfo(false);

			// Reconfiguring only when the data limit, free memory or ratio differs avoids a
			// suspend and resume on every call with unchanged settings.
			if (cacheInfo.MaxCacheSize != PerformancePreferences.Current.MaxCacheSizeData || cacheInfo.FreeMemory != (Int64) freeMemory || voxelCache.QualityQuatatyRatio != ratio) {
				// Suspend and Resume bracket both changes, so the memory limits and the ratio are
				// applied together while the cache is paused.
				voxelCache.Suspend();

				voxelCache.SetMemoryRestrictions((ulong) PerformancePreferences.Current.MaxCacheSizeData, freeMemory);
				voxelCache.QualityQuatatyRatio = ratio;

				voxelCache.Resume();
			}
		}

		/// <summary>
		/// Saves the store by the same name that Node opens; the property setters do not call this
		/// themselves.
		/// </summary>
		public static void Save() {
			Browser.PreferencesService.getPreferences("calnera.vision4d.plugin.eveviewer").save();
		}

		/// <summary>
		/// Adjust max cache size so that one half of the rendering dataset can be kept on the GPU
		/// </summary>
		private static long AdjustMaxCacheSizeToGpu(long currentCacheSize)
		{
			long gpuCacheSize = GetGpuCacheSize();
			// A cache of 8 GiB with 6 GiB of video memory gives max(4, 2) = 4 GiB, and with 2 GiB
			// it gives max(4, 6) = 6 GiB. Before the floor, the result therefore never drops below
			// half the input.
			long optCacheSize = Math.Max(currentCacheSize / 2, currentCacheSize - gpuCacheSize);
			// An input of 1.5 GiB yields 0.75 GiB on the line above and is raised here to 1 GiB.
			return Math.Max(1024L * 1024 * 1024, optCacheSize);  // minimum is still 1GB; only the opt.part can be reduced
		}

		private static long GetGpuCacheSize()
		{
			// Zero from PerformancePreferences triggers the driver query. A CustomVideoMemory
			// other than -1 then overrides whichever value was found, even when the query has
			// already run.
			long gpuMem = PerformancePreferences.Current.AvailableVideoMemory;
			if (gpuMem == 0)
			{
				gpuMem = QueryVideoMemoryLimit();
			}
			long customVideoMemory = CustomVideoMemory;
			if (customVideoMemory != -1)
			{
				gpuMem = customVideoMemory;
			}

			return gpuMem;
		}

		private static long QueryVideoMemoryLimit()
		{
			// Creates a license session key and a 100x100 form, passes both to the GPU info
			// collector and converts its result to available bytes. The using block disposes the
			// form once the value is obtained.
			var sessionKey = LicenseHelper.CreateSessionKey("evecore");

			using (var info = new System.Windows.Forms.Form { Width = 100, Height = 100 })
			{
				var videoMemIGpu = DataSettings.GetAvailableVideoRamBytes(
					GpuPropertiesCollector.CollectFullGpuInfo(sessionKey, info));

				return videoMemIGpu;
			}
		}

		/// <summary>
		/// Clamp helpers apply Min then Max, so a value above maxValue becomes maxValue and one
		/// below minValue becomes minValue; 150 with 0..100 gives 100. The getters clamp what they
		/// read without writing it back, and the setters store only the clamped value.
		/// </summary>
		private static Int64 GetInt64(string key, Int64 defaultValue, Int64 minValue, Int64 maxValue) {
			return Math.Max(Math.Min(Node.getInt64(key, defaultValue), maxValue), minValue);
		}

		private static void SetInt64(string key, Int64 value, Int64 minValue, Int64 maxValue) {
			Int64 actualValue = Math.Max(Math.Min(value, maxValue), minValue);

			Node.setInt64(key, actualValue);
		}

		private static Int32 GetInt32(string key, Int32 defaultValue, Int32 minValue, Int32 maxValue) {
			return Math.Max(Math.Min(Node.getInt32(key, defaultValue), maxValue), minValue);
		}

		private static void SetInt32(string key, Int32 value, Int32 minValue, Int32 maxValue) {
			Int32 actualValue = Math.Max(Math.Min(value, maxValue), minValue);

			Node.setInt32(key, actualValue);
		}

		private static Double GetDouble(string key, Double defaultValue, Double minValue, Double maxValue)
		{
			return Math.Max(Math.Min(Node.getDouble(key, defaultValue), maxValue), minValue);
		}

		private static void SetDouble(string key, Double value, Double minValue, Double maxValue)
		{
			Double actualValue = Math.Max(Math.Min(value, maxValue), minValue);

			Node.setDouble(key, actualValue);
		}

		private static Single GetFloat(string key, Single defaultValue, Single minValue, Single maxValue) {
			return Math.Max(Math.Min(Node.getFloat(key, defaultValue), maxValue), minValue);
		}

		private static void SetFloat(string key, Single value, Single minValue, Single maxValue) {
			Single actualValue = Math.Max(Math.Min(value, maxValue), minValue);

			Node.setFloat(key, actualValue);
		}

		/// <summary>
		/// Opened on first use; the null test keeps node_Changed subscribed only once.
		/// </summary>
		private static IPreferencesNode Node {
			get {
				if (m_node == null) {
					m_node = Browser.PreferencesService.getPreferencesRootNode("calnera.vision4d.plugin.eveviewer");
					m_node.Changed += node_Changed;
				}

				return m_node;
			}
		}

		/// <summary>
		/// Forwards every node change to the static Changed event.
		/// </summary>
		private static void node_Changed(object sender, PreferencesNodeChangedEventArgs e) {
			RaisePreferencesChanged();
		}
	}
}
