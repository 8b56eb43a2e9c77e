/*
 * Static typed accessors over the "ObjectStore.UI.Traces" preferences node. The static constructor
 * fetches the node and seeds most keys, so they exist in the store with either the user's value or
 * a default. Each getter passes the same default as its fallback, so a key that was never written
 * reads as that default. KeepAddModeAfterConnect, SimplificationThresholdInPixels and
 * SimplifyPixelSizeAware are not seeded and rely only on their getters' fallbacks until they are
 * first set.
 */
using System;

using calnera.browser;
using calnera.browser.preferences;

namespace calnera.objectstoreui.traces.preferences
{
	class TracePreferences
	{
		/// <summary>
		/// Assigned in the static constructor, which runs before any property body here can use it.
		/// </summary>
		static IPreferencesNode PreferenceNode;

		public static bool ShowAllSemanticTypes
		{
			get => PreferenceNode.getBoolean("ShowAllSemanticTypes", ShowAllSemanticTypesDefault);
			set => PreferenceNode.setBoolean("ShowAllSemanticTypes", value);
		}

		public static bool ShowPointsOfSelectedTrace
		{
			get => PreferenceNode.getBoolean("ShowPointsOfSelectedTrace", ShowPointsOfSelectedTraceDefault);
			set => PreferenceNode.setBoolean("ShowPointsOfSelectedTrace", value);
		}

		public static bool ShowRegionMarkerForNewPointLocation
		{
			get => PreferenceNode.getBoolean("ShowRegionMarkerForNewPointLocation", ShowRegionMarkerForNewPointLocationDefault);
			set => PreferenceNode.setBoolean("ShowRegionMarkerForNewPointLocation", value);
		}

		public static bool KeepAddModeAfterConnect
		{
			get => PreferenceNode.getBoolean("KeepAddModeAfterConnect", KeepAddModeAfterConnectDefault);
			set => PreferenceNode.setBoolean("KeepAddModeAfterConnect", value);
		}

		public static bool StickyPointByRadius
		{
			// The false fallback must match the literal seeded in the static constructor, since
			// this key has no named default constant.
			get => PreferenceNode.getBoolean("StickyPointByRadius", false);
			set => PreferenceNode.setBoolean("StickyPointByRadius", value);
		}

		public static bool ColorSelectionByPointType
		{
			get => PreferenceNode.getBoolean("ColorSelectionByPointType", ColorSelectionByPointTypeDefault);
			set => PreferenceNode.setBoolean("ColorSelectionByPointType", value);
		}

		public static bool ShowCategoryLabelsInToolbar
		{
			get => PreferenceNode.getBoolean("ShowCategoryLabelsInToolbar", true);
			set => PreferenceNode.setBoolean("ShowCategoryLabelsInToolbar", value);
		}

		public static bool ShowCategoryHeaderInContextMenu
		{
			get => PreferenceNode.getBoolean("ShowCategoryHeaderInContextMenu", false);
			set => PreferenceNode.setBoolean("ShowCategoryHeaderInContextMenu", value);
		}

		public static bool AdjustPlaneToSelectedPoint
		{
			get => PreferenceNode.getBoolean("AdjustPlaneToSelectedPoint", true);
			set => PreferenceNode.setBoolean("AdjustPlaneToSelectedPoint", value);
		}

		/// <summary>
		/// The setter clamps only at zero, so -1.5 is stored as 0.0 while any positive value is
		/// kept. The getter returns the stored value unclamped, with 0.5 when it is unset.
		/// </summary>
		public static double SimplificationThresholdInPixels
		{
			get => PreferenceNode.getDouble("SimplificationThresholdInPixels", 0.5);
			set
			{
				value = Math.Max(0.0, value);
				PreferenceNode.setDouble("SimplificationThresholdInPixels", value);
			}
		}

		public static float TraceToolDefaultZProjection
		{
			// Clamping happens on read, not on write: a stored 1.4 reads as 1.0 and -0.3 reads as
			// 0.0, while the 0.2 fallback passes through unchanged.
			get => Math.Max(0.0f, Math.Min(1.0f, PreferenceNode.getFloat("TraceToolDefaultZProjection", 0.2f)));
			set => PreferenceNode.setFloat("TraceToolDefaultZProjection", value);
		}

		public static bool SimplifyPixelSizeAware
		{
			get => PreferenceNode.getBoolean("SimplifyPixelSizeAware", true);
			set => PreferenceNode.setBoolean("SimplifyPixelSizeAware", value);
		}

		public static bool DrawToolUseVesselness
		{
			get => PreferenceNode.getBoolean("DrawToolUseVesselness", DrawToolUseVesselnessDefault);
			set => PreferenceNode.setBoolean("DrawToolUseVesselness", value);
		}

		/// <summary>
		/// Seeding writes every listed key back, so later reads of those keys come from the store
		/// rather than from the fallbacks.
		/// </summary>
		static TracePreferences()
		{
			PreferenceNode = Browser.PreferencesService.getPreferencesRootNode("ObjectStore.UI.Traces");

			SetDefault("ShowAllSemanticTypes", ShowAllSemanticTypesDefault);
			SetDefault("ShowPointsOfSelectedTrace", ShowPointsOfSelectedTraceDefault);
			SetDefault("ShowRegionMarkerForNewPointLocation", ShowRegionMarkerForNewPointLocationDefault);
			SetDefault("ColorSelectionByPointType", ColorSelectionByPointTypeDefault);
			SetDefault("StickyPointByRadius", false);
			SetDefault("ShowCategoryLabelsInToolbar", true);
			SetDefault("ShowCategoryHeaderInContextMenu", false);
			SetDefault("AdjustPlaneToSelectedPoint", true);
			SetDefault("TraceToolDefaultZProjection", 0.2f);
			// This seeds the same DrawToolUseVesselnessDefault that the getter falls back to.
			SetDefault("DrawToolUseVesselness", DrawToolUseVesselnessDefault);
		}

		#region Default Preferences
		/// <summary>
		/// These constants are shared by the getters and the seeding calls, so both always agree on
		/// the default for those keys.
		/// </summary>
		public const bool ShowAllSemanticTypesDefault = false;
		public const bool ShowPointsOfSelectedTraceDefault = true;
		public const bool ShowRegionMarkerForNewPointLocationDefault = false;
		public const bool KeepAddModeAfterConnectDefault = false;
		public const bool ColorSelectionByPointTypeDefault = true;
		public const bool DrawToolUseVesselnessDefault = true;

		/// <summary>
		/// Each overload reads the key with its default and writes the result back: an existing
		/// user value is written unchanged, and a missing key receives the default.
		/// </summary>
		static void SetDefault(string key, int defaultValue)
		{
			PreferenceNode.setInt32(key, PreferenceNode.getInt32(key, defaultValue));
		}

		static void SetDefault(string key, bool defaultValue)
		{
			PreferenceNode.setBoolean(key, PreferenceNode.getBoolean(key, defaultValue));
		}

		static void SetDefault(string key, float defaultValue)
		{
			PreferenceNode.setFloat(key, PreferenceNode.getFloat(key, defaultValue));
		}

		#endregion
	}
}
