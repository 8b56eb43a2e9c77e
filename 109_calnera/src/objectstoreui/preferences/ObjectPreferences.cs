/*
 * Holds the object store plugin's stored preferences as static properties over one root
 * preferences node. The static constructor opens the node and seeds defaults before any property
 * is read; each property reads its key with a fallback and, where it has a setter, writes straight
 * back to the node. Enum values are kept as integers, while the SAM model and whole-plane settings
 * are kept as strings so the marker "auto" can sit beside a concrete value.
 */
using calnera.browser.preferences;
using calnera.deeplearning.sam;
using calnera.objectstoreui.tools;
using System;

namespace calnera.objectstoreui.preferences
{
    class ObjectPreferences
    {
        /// <summary>
        /// Root node shared by every property, assigned once in the static constructor.
        /// </summary>
        private static IPreferencesNode s_node;

        /// <summary>
        /// These strings are the stored key names; changing one leaves values saved under the old
        /// name unread.
        /// </summary>
        private const string Key_FixedDecimals = "fixed_decimals";

        private const string Key_Dialog_OpenExcel = "dialog_openexcel";

        private const string Key_ParallelFeatureCalculations = "parallel_feature_calculations";

        private const string Key_CustomSelectionColor = "custom_selection_color";

        #region SAM

            private const string Key_SAM_Model = "sam_model";
            /// <summary>
            /// Stored under Key_SAM_Model in place of an enum name; SamModelAuto tests for it and
            /// it is the seeded default.
            /// </summary>
            private const string Value_SAMModelAutomatic = "auto";
            public const SamModelType SamModelDefault = SamModelType.Balanced;

            private const string Key_SAM_LivePreview = "sam_live_preview";
            public const bool SamLivePreviewDefault = true;

            private const string Key_SAM_PreviewContactHandling = "sam_preview_contacthandling";
            public const bool SamPreviewContactHandlingDefault = true;

            private const string Key_SAM_PostProcessing = "sam_postprocessing";
            public const SamPostprocessing SamPostprocessingDefault = SamPostprocessing.LargestOnly;

            private const string Key_SAM_EncodingDelay = "sam_encodingdelay";
            public const int SamEncodingDelayDefault = 500;

            private const string Key_SAM_ResultMinPercentage = "sam_result_minpercentage";
            public const double SamResultMinPercentageDefault = 0.2;

            private const string Key_SAM_ResultMaxPercentage = "sam_result_maxpercentage";
            public const double SamResultMaxPercentageDefault = 0.9;

            private const string Key_SAM_WorkOnWholePlane = "sam_wholeplane";
            /// <summary>
            /// Stored under the whole-plane key in place of bool text such as "False".
            /// </summary>
            private const string Value_SAMWorkOnWholePlaneAutomatic = "auto";
            public const bool SamWorkOnWholePlaneDefault = false;

        #endregion

        #region Draw Tools

            private const string Key_DrawTool_ContactHandling = "drawtool_contacthandling";
            public const DrawToolContactHandling DrawToolContactHandlingDefault = DrawToolContactHandling.Merge;

            private const string Key_DrawTool_UseFullConnectivity = "drawtool_fullconnectivity";
            public const bool DrawToolUseFullConnectivityDefault = false;

            private const string Key_DrawTool_AutoMergeIfStrokeStartsFromInside = "drawtool_automerge_if_stroke_starts_from_inside";
            public const bool DrawToolAutoMergeIfStrokeStartsFromInsideDefault = false;

        #endregion

        /// <summary>
        /// Runs once, before any member is first used. Each SetDefault reads the key with the
        /// default as fallback and writes the result back, so stored values survive and only
        /// missing keys get the default. Dialog_OpenExcel, ShowExperimentalFeatures and
        /// ShowComparisonBarchart are not seeded and rely on their getters' fallback of false.
        /// </summary>
        static ObjectPreferences()
        {
            s_node = Browser.PreferencesService.getPreferencesRootNode("calnera.vision4d.plugin.objectstoreui");

            SetDefault(Key_FixedDecimals, 3);
            SetDefault(Key_ParallelFeatureCalculations, 4);
            SetDefault(Key_CustomSelectionColor, string.Empty);

            #region SAM

                SetDefault(Key_SAM_Model, Value_SAMModelAutomatic);
                SetDefault(Key_SAM_LivePreview, SamLivePreviewDefault);
                SetDefault(Key_SAM_PreviewContactHandling, SamPreviewContactHandlingDefault);
                // Enum defaults go through the int overload, matching how their properties store
                // them.
                SetDefault(Key_SAM_PostProcessing, (int)SamPostprocessingDefault);
                SetDefault(Key_SAM_EncodingDelay, SamEncodingDelayDefault);
                SetDefault(Key_SAM_ResultMinPercentage, SamResultMinPercentageDefault);
                SetDefault(Key_SAM_ResultMaxPercentage, SamResultMaxPercentageDefault);
                // bool.ToString gives "False", so a fresh node holds "False" rather than the
                // marker for this key.
                SetDefault(Key_SAM_WorkOnWholePlane, SamWorkOnWholePlaneDefault.ToString());

            #endregion

            #region Draw Tools

                SetDefault(Key_DrawTool_ContactHandling, (int)DrawToolContactHandlingDefault);
                SetDefault(Key_DrawTool_UseFullConnectivity, DrawToolUseFullConnectivityDefault);
                SetDefault(Key_DrawTool_AutoMergeIfStrokeStartsFromInside, DrawToolAutoMergeIfStrokeStartsFromInsideDefault);

            #endregion

            SetDefault("ShowDeveloperFeatures", false);
        }

        /// <summary>
        /// Read-only here; the fallback 3 repeats the seeded default.
        /// </summary>
        public static int FixedDecimals { get { return s_node.getInt32(Key_FixedDecimals, 3); } }

        public static int ParallelFeatureCalculations
        {
            get { return s_node.getInt32(Key_ParallelFeatureCalculations, 4); }
            set { s_node.setInt32(Key_ParallelFeatureCalculations, value); }
        }

        public static string CustomSelectionColor { get { return s_node.getString(Key_CustomSelectionColor, string.Empty); } }

        public static bool Dialog_OpenExcel
        {
            get { return s_node.getBoolean(Key_Dialog_OpenExcel, false); }
            set { s_node.setBoolean(Key_Dialog_OpenExcel, value); }
        }

        public static bool ShowDeveloperFeatures
        {
            get { return s_node.getBoolean("ShowDeveloperFeatures", false); }
            set { s_node.setBoolean("ShowDeveloperFeatures", value); }
        }

        #region SAM

            /// <summary>
            /// True when the stored string is the marker, or the key is absent since the fallback
            /// is the marker itself. Setting false writes "Balanced", leaving automatic mode.
            /// </summary>
            public static bool SamModelAuto
            {
                get { return Value_SAMModelAutomatic.Equals(s_node.getString(Key_SAM_Model, Value_SAMModelAutomatic)); }
                set { s_node.setString(Key_SAM_Model, value ? Value_SAMModelAutomatic : SamModelType.Balanced.ToString()); }
            }
            /// <summary>
            /// The marker or any text Enum.TryParse rejects resolves to Balanced, so both "auto"
            /// and "Balanced" read as Balanced. Setting a value writes its enum name, which also
            /// makes SamModelAuto false.
            /// </summary>
            public static SamModelType SamModel
            {
                get
                {
                    string model = s_node.getString(Key_SAM_Model, Value_SAMModelAutomatic);
                    if (Value_SAMModelAutomatic.Equals(model) || !Enum.TryParse(model, out SamModelType selected_model))
                        selected_model = SamModelType.Balanced;
                    return selected_model;
                }
                set { s_node.setString(Key_SAM_Model, value.ToString()); }
            }

            public static bool SamLivePreview
            {
                get { return s_node.getBoolean(Key_SAM_LivePreview, SamLivePreviewDefault); }
                set { s_node.setBoolean(Key_SAM_LivePreview, value); }
            }

            public static bool SamPreviewContactHandling
            {
                get { return s_node.getBoolean(Key_SAM_PreviewContactHandling, SamPreviewContactHandlingDefault); }
                set { s_node.setBoolean(Key_SAM_PreviewContactHandling, value); }
            }

            /// <summary>
            /// Stored as the enum's underlying integer and cast back on read.
            /// </summary>
            public static SamPostprocessing SamPostProcessing
            {
                get { return (SamPostprocessing)s_node.getInt32(Key_SAM_PostProcessing, (int)SamPostprocessingDefault); }
                set { s_node.setInt32(Key_SAM_PostProcessing, (int)value); }
            }

            public static int SamEncodingDelay
            {
                get { return s_node.getInt32(Key_SAM_EncodingDelay, SamEncodingDelayDefault); }
                set { s_node.setInt32(Key_SAM_EncodingDelay, value); }
            }

            public static double SamResultMinPercentage
            {
                get { return s_node.getDouble(Key_SAM_ResultMinPercentage, SamResultMinPercentageDefault); }
                set { s_node.setDouble(Key_SAM_ResultMinPercentage, value); }
            }

            public static double SamResultMaxPercentage
            {
                get { return s_node.getDouble(Key_SAM_ResultMaxPercentage, SamResultMaxPercentageDefault); }
                set { s_node.setDouble(Key_SAM_ResultMaxPercentage, value); }
            }

            /// <summary>
            /// True only when the stored text is the marker; the seeded "False" reads false.
            /// Setting false writes "False".
            /// </summary>
            public static bool SamWorkOnWholePlaneAuto
            {
                get { return Value_SAMWorkOnWholePlaneAutomatic.Equals(s_node.getString(Key_SAM_WorkOnWholePlane, SamWorkOnWholePlaneDefault.ToString())); }
                set { s_node.setString(Key_SAM_WorkOnWholePlane, value ? Value_SAMWorkOnWholePlaneAutomatic : SamWorkOnWholePlaneDefault.ToString()); }
            }
            /// <summary>
            /// The marker or text bool.TryParse cannot read yields false, so "True" gives true and
            /// "auto" gives false. The setter writes "True" or "False", which clears automatic
            /// mode.
            /// </summary>
            public static bool SamWorkOnWholePlane
            {
                get
                {
                    string value = s_node.getString(Key_SAM_WorkOnWholePlane, SamWorkOnWholePlaneDefault.ToString());
                    if (Value_SAMWorkOnWholePlaneAutomatic.Equals(value) || !bool.TryParse(value, out bool WorkOnWholePlane))
                        WorkOnWholePlane = SamWorkOnWholePlaneDefault;
                    return WorkOnWholePlane;
                }
                set { s_node.setString(Key_SAM_WorkOnWholePlane, value.ToString()); }
            }

        #endregion

        #region Draw Tools

            /// <summary>
            /// Kept as an integer and cast back, like SamPostProcessing.
            /// </summary>
            public static DrawToolContactHandling DrawToolContactHandling
            {
                get { return (DrawToolContactHandling)s_node.getInt32(Key_DrawTool_ContactHandling, (int)DrawToolContactHandlingDefault); }
                set { s_node.setInt32(Key_DrawTool_ContactHandling, (int)value); }
            }

            public static bool DrawToolUseFullConnectivity
            {
                get { return s_node.getBoolean(Key_DrawTool_UseFullConnectivity, DrawToolUseFullConnectivityDefault); }
                set { s_node.setBoolean(Key_DrawTool_UseFullConnectivity, value); }
            }

            public static bool DrawToolAutoMergeIfStrokeStartsFromInside {
                get { return s_node.getBoolean(Key_DrawTool_AutoMergeIfStrokeStartsFromInside, DrawToolAutoMergeIfStrokeStartsFromInsideDefault); }
                set { s_node.setBoolean(Key_DrawTool_AutoMergeIfStrokeStartsFromInside, value); }
            }

        #endregion

        /// <summary>
        /// Not seeded by the static constructor; an absent key reads false.
        /// </summary>
        public static bool ShowExperimentalFeatures
        {
            get { return s_node.getBoolean("ShowExperimentalFeatures", false); }
            set { s_node.setBoolean("ShowExperimentalFeatures", value); }
        }

        public static bool ShowComparisonBarchart
        {
            get { return s_node.getBoolean("ShowComparisonBarchart", false); }
            set { s_node.setBoolean("ShowComparisonBarchart", value); }
        }

        /// <summary>
        /// The overload is chosen by the static type of defaultValue, which decides the typed
        /// getter and setter used for the key.
        /// </summary>
        private static void SetDefault(string key, int defaultValue)
        {
            s_node.setInt32(key, s_node.getInt32(key, defaultValue));
        }

        private static void SetDefault(string key, double defaultValue)
        {
            s_node.setDouble(key, s_node.getDouble(key, defaultValue));
        }

        private static void SetDefault(string key, bool defaultValue)
        {
            s_node.setBoolean(key, s_node.getBoolean(key, defaultValue));
        }

        private static void SetDefault(string key, string defaultValue)
        {
            s_node.setString(key, s_node.getString(key, defaultValue));
        }
    }
}
