/*
 * A static facade over one preferences node identified by Pref_Qualifier. Each property reads its
 * key with a default value and writes the key back on set. The node is looked up on first use and
 * cached. Most setters raise the static PropertyChanged with the stored key string, not the C#
 * property name. Some setters skip the write and the event when the value is unchanged, others
 * always write and notify, and SuppressPipelineWarningDialog, ShowExperimentalOperations and
 * ShowExperimentalOperationSettings never notify. Init writes the current or default values back
 * for a fixed subset.
 */
using calnera.browser;
using calnera.browser.preferences;
using calnera.objectstore.styles;
using System.ComponentModel;

namespace calnera.analysisui.preferences
{
    public static class AnalysisUIPreferences
    {
        /// <summary>
        /// These strings are both the stored keys and the names passed to PropertyChanged. Changing
        /// one makes existing stored values unreadable under the new key.
        /// </summary>
        const string Pref_OpenAnalysisProperties = "OpenAnalysisProperties";
        const string Pref_OpenTrackEditor = "OpenTrackEditor";
        const string Pref_OpenAggregationWindow = "OpenAggregationWindow";
        const string Pref_ShowCompactOperations = "ShowCompactOperations";
        const string Pref_ShowOperationConnections = "ShowOperationConnections";
        const string Pref_UseAlternateConnectionLayout = "UseAlternateConnectionLayout";
        const string Pref_ShowAllConnections = "ShowAllConnections";

        const string Pref_ShowMissingVoxelStorageWarning = "ShowMissingVoxelStorageWarning";
        const string Pref_ShowMissingSegmentStorageWarning  = "ShowMissingSegmentStorageWarning";

        /// <summary>
        /// Public, unlike the other keys, so code outside this class can match it against
        /// PropertyChanged names.
        /// </summary>
        public const string Pref_ExtendedChannelSelection = "ExtendedChannelSelection";
        const string Pref_ShowObjectInputColorIcon = "ShowObjectInputColorIcon";
        const string Pref_ShowDeprecatedOperations = "ShowDeprecatedOperations";
        const string Pref_ShowExperimentalOperations = "ShowExperimentalOperations";

        const string Pref_ShowPreviewDetails = "ShowPreviewDetails";
        const string Pref_UseAlternatePreviewIntensityColoring = "UseAlternatePreviewIntensityColoring";
        const string Pref_DisablePreviewOnVoxelOutputChange = "DisablePreviewOnVoxelOutputChange";
        const string Pref_MaximumPreviewDataInMillionPixels = "MaximumPreviewDataInMillionPixels";
        const string Pref_PreviewOpacity = "PreviewOpacity";
        const string Pref_PreviewDisplayStyle = "PreviewDisplayStyle";
        const string Pref_PreviewZProjection = "PreviewZProjection";
        /// <summary>
        /// The stored key and the event name here are this string, not nameof(PreviewAccuracy).
        /// Subscribers must compare against this constant.
        /// </summary>
        const string Pref_PreviewAccuracy = "PreviewAccurary";
        const string Pref_PreviewShowFiltered = "PreviewShowFiltered";
        const string Pref_PreviewObjectLimit = "PreviewObjectLimit";
        const string Pref_DataAggregationDecimalPlaces = "DataAggregationDecimalPlaces";
        const string Pref_ShowCompatibilityBehavior = "ShowCompatibilityBehavior";

        /// <summary>
        /// The same qualifier string is hard-coded in HomeScreenPreferences, which reads a child
        /// node of it.
        /// </summary>
        internal const string Pref_Qualifier = "com.calnera.browser.module.AnalysisUI";
        static IPreferencesNode m_preferenceNode = null;

        // Raised when a value is changed
        public static event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Each self-assignment reads the value, falling back to the default, and writes it back so
        /// it becomes stored explicitly. Unguarded setters also raise PropertyChanged here.
        /// ShowObjectInputColorIcon has an equality guard, so its self-assignment never differs and
        /// writes nothing.
        /// </summary>
        public static void Init()
        {
            ShowPreviewDetails = ShowPreviewDetails;
            UseAlternatePreviewIntensityColoring = UseAlternatePreviewIntensityColoring;
            DisablePreviewOnVoxelOutputChange = DisablePreviewOnVoxelOutputChange;
            ShowObjectInputColorIcon = ShowObjectInputColorIcon;

            MaximumPreviewDataInMillionPixels = MaximumPreviewDataInMillionPixels;
            PreviewShowFiltered = PreviewShowFiltered;
            PreviewObjectLimit = PreviewObjectLimit;

            DataAggregationDecimalPlaces = DataAggregationDecimalPlaces;

            ShowExperimentalOperationSettings = ShowExperimentalOperationSettings;
            ShowExperimentalOperations = ShowExperimentalOperations;
            ShowCompatibilityBehavior = ShowCompatibilityBehavior;
        }

        /// <summary>
        /// Every property goes through this getter, so the preferences service is queried on the
        /// first access of any of them and reused after that.
        /// </summary>
        static IPreferencesNode Node
        {
            get
            {
                if (m_preferenceNode == null)
                {
                    m_preferenceNode = Browser.PreferencesService.getPreferencesRootNode(Pref_Qualifier);
                }

                return m_preferenceNode;
            }
        }


        /// <summary>
        /// Gets or sets a flag whether to show the pipeline warning dialog
        /// </summary>
        public static bool SuppressPipelineWarningDialog
        {
            // Uses a literal key rather than a constant. The setter writes on every assignment and
            // raises no event.
            get { return Node.getBoolean("SuppressPipelineWarningDialog", false); }
            set { Node.setBoolean("SuppressPipelineWarningDialog", value); }
        }


        /// <summary>
        /// Gets or sets a flag whether specific channels can be selected for analysis
        /// </summary>
        public static bool ExtendedChannelSelection
        {
            get
            {
                return Node.getBoolean(Pref_ExtendedChannelSelection, false);
            }
            set
            {
                // The guard compares against the getter, meaning the stored value or the default.
                // Setting false on a store without this key writes nothing and raises nothing.
                if (ExtendedChannelSelection != value)
                {
                    Node.setBoolean(Pref_ExtendedChannelSelection, value);
                    OnPropertyChanged(Pref_ExtendedChannelSelection);
                }
            }
        }

        /// <summary>
        /// Gets or sets a flag whether to show the color of the input channel in front of input objects
        /// </summary>
        public static bool ShowObjectInputColorIcon
        {
            get
            {
                return Node.getBoolean(Pref_ShowObjectInputColorIcon, false);
            }
            set
            {
                if (ShowObjectInputColorIcon != value)
                {
                    Node.setBoolean(Pref_ShowObjectInputColorIcon, value);
                    OnPropertyChanged(Pref_ShowObjectInputColorIcon);
                }
            }
        }

        /// <summary>
        /// Gets or sets a flag whether to open analysis objects or to just show the dialog to add available projects.
        /// </summary>
        public static bool OpenAnalysisProperties
        {
            get
            {
                // Defaults to true, so a missing key reads as true.
                return Node.getBoolean(Pref_OpenAnalysisProperties, true);
            }
            set
            {
                if (OpenAnalysisProperties != value)
                {
                    Node.setBoolean(Pref_OpenAnalysisProperties, value);
                    OnPropertyChanged(Pref_OpenAnalysisProperties);
                }
            }
        }

        public static bool OpenAggregationWindow
        {
            get
            {
                return Node.getBoolean(Pref_OpenAggregationWindow, true);
            }
            set
            {
                if (OpenAggregationWindow != value)
                {
                    Node.setBoolean(Pref_OpenAggregationWindow, value);
                    OnPropertyChanged(Pref_OpenAggregationWindow);
                }
            }
        }

        public static bool OpenTrackEditor
        {
            get
            {
                // Defaults to false, unlike OpenAnalysisProperties and OpenAggregationWindow.
                return Node.getBoolean(Pref_OpenTrackEditor, false);
            }
            set
            {
                if (OpenTrackEditor != value)
                {
                    Node.setBoolean(Pref_OpenTrackEditor, value);
                    OnPropertyChanged(Pref_OpenTrackEditor);
                }
            }
        }

        /// <summary>
        /// Flag whether operation connections should be shown
        /// </summary>
        public static bool ShowOperationConnections
        {
            get
            {
                // Defaults to true; UseAlternateConnectionLayout and ShowAllConnections below
                // default to false.
                return Node.getBoolean(Pref_ShowOperationConnections, true);
            }
            set
            {
                if (ShowOperationConnections != value)
                {
                    Node.setBoolean(Pref_ShowOperationConnections, value);
                    OnPropertyChanged(Pref_ShowOperationConnections);
                }

            }
        }
        public static bool UseAlternateConnectionLayout
        {
            get
            {
                return Node.getBoolean(Pref_UseAlternateConnectionLayout, false);
            }
            set
            {
                if (UseAlternateConnectionLayout != value)
                {
                    Node.setBoolean(Pref_UseAlternateConnectionLayout, value);
                    OnPropertyChanged(Pref_UseAlternateConnectionLayout);
                }
            }
        }
        public static bool ShowAllConnections
        {
            get
            {
                return Node.getBoolean(Pref_ShowAllConnections, false);
            }
            set
            {
                if (ShowAllConnections != value)
                {
                    Node.setBoolean(Pref_ShowAllConnections, value);
                    OnPropertyChanged(Pref_ShowAllConnections);
                }
            }
        }

        /////////////////////////////////////////////////////////////////////

        public static bool ShowMissingVoxelStorageWarning
        {
            get
            {
                // Both missing-storage warnings default to true, so they show until turned off.
                return Node.getBoolean(Pref_ShowMissingVoxelStorageWarning, true);
            }
            set
            {
                if (ShowMissingVoxelStorageWarning != value)
                {
                    Node.setBoolean(Pref_ShowMissingVoxelStorageWarning, value);
                    OnPropertyChanged(Pref_ShowMissingVoxelStorageWarning);
                }
            }
        }
        public static bool ShowMissingSegmentStorageWarning
        {
            get
            {
                return Node.getBoolean(Pref_ShowMissingSegmentStorageWarning, true);
            }
            set
            {
                if (ShowMissingSegmentStorageWarning != value)
                {
                    Node.setBoolean(Pref_ShowMissingSegmentStorageWarning, value);
                    OnPropertyChanged(Pref_ShowMissingSegmentStorageWarning);
                }
            }
        }


        /// <summary>
        /// Defines whether to display deprecated operations
        /// </summary>
        internal static bool ShowDeprecatedOperations
        {
            get
            {
                return Node.getBoolean(Pref_ShowDeprecatedOperations, false);
            }
            set
            {
                if (ShowDeprecatedOperations != value)
                {
                    Node.setBoolean(Pref_ShowDeprecatedOperations, value);
                    OnPropertyChanged(Pref_ShowDeprecatedOperations);
                }

            }
        }

        /// <summary>
        /// Gets or sets a flag whether to show operations marked as experimental.
        /// </summary>
        /// <remarks>
        /// This flag is not exposed in the preferences yet.
        /// </remarks>
        internal static bool ShowExperimentalOperations
        {
            get
            {
                return Node.getBoolean(Pref_ShowExperimentalOperations, false);
            }
            set
            {
                // There is no equality guard and no event, so subscribers are not told about
                // changes to this flag.
                Node.setBoolean(Pref_ShowExperimentalOperations, value);
            }
        }


        internal static bool ShowCompactOperations
        {
            get
            {
                // AnalysisPreferencesModel presents the inverse of this flag as ShowCagetories.
                return Node.getBoolean(Pref_ShowCompactOperations, false);
            }
            set
            {
                if (ShowCompactOperations != value)
                {
                    Node.setBoolean(Pref_ShowCompactOperations, value);
                    OnPropertyChanged(Pref_ShowCompactOperations);
                }

            }
        }

        /// <summary>
        /// Gets or sets a list of operation category names which are currently expanded in the operation palette
        /// </summary>
        internal static string[] ExpandedOperationCategories
        {
            get
            {
                // A missing key yields an empty array, not null. The setter writes and notifies on
                // every assignment, even with equal contents.
                return Node.getStringArray("ExpandedOperationCategories", new string[] {});
            }
            set
            {
                Node.setStringArray("ExpandedOperationCategories", value);
                OnPropertyChanged("ExpandedOperationCategories");
            }
        }

        /// <summary>
        /// Specifies whether preview details are currently shown
        /// </summary>
        public static bool ShowPreviewDetails
        {
            get
            {
                // From here on the setters have no equality guard. Every assignment writes and
                // raises PropertyChanged, including the self-assignments in Init.
                return Node.getBoolean(Pref_ShowPreviewDetails, false);
            }
            set
            {
                Node.setBoolean(Pref_ShowPreviewDetails, value);
                OnPropertyChanged(Pref_ShowPreviewDetails);
            }
        }

        /// <summary>
        /// Gets or sets a flag whether preview update 
        /// should be disabled on changes in the voxel output
        /// </summary>
        public static bool DisablePreviewOnVoxelOutputChange
        {
            get
            {
                return Node.getBoolean(Pref_DisablePreviewOnVoxelOutputChange, false);
            }
            set
            {
                Node.setBoolean(Pref_DisablePreviewOnVoxelOutputChange, value);
                OnPropertyChanged(Pref_DisablePreviewOnVoxelOutputChange);
            }    
        }


        /// <summary>
        /// Specifies whether preview should use an alternate intensity coloring instead of the default coloring
        /// </summary>
        public static bool UseAlternatePreviewIntensityColoring
        {
            get
            {
                return Node.getBoolean(Pref_UseAlternatePreviewIntensityColoring, false);
            }
            set
            {
                Node.setBoolean(Pref_UseAlternatePreviewIntensityColoring, value);
                OnPropertyChanged(Pref_UseAlternatePreviewIntensityColoring);
            }
        }


        /// <summary>
        /// How many pixels do we want to calculate within the preview.
        /// </summary>
        public static int MaximumPreviewDataInMillionPixels
        {
            get
            {
                // Defaults to 500 when the key is absent.
                return Node.getInt32(Pref_MaximumPreviewDataInMillionPixels, 500);
            }
            set
            {
                Node.setInt32(Pref_MaximumPreviewDataInMillionPixels, value);
                OnPropertyChanged(Pref_MaximumPreviewDataInMillionPixels);
            }
        }

        /// <summary>
        /// Opacity used in preview
        /// </summary>
        public static float PreviewOpacity
        {
            get
            {
                // Defaults to 1.0f.
                return Node.getFloat(Pref_PreviewOpacity, 1.0f);
            }
            set
            {
                Node.setFloat(Pref_PreviewOpacity, value);
                OnPropertyChanged(Pref_PreviewOpacity);
            }
        }

        /// <summary>
        /// Specifies how objects are displayed in the preview
        /// </summary>
        public static ObjectVisualization PreviewDisplayStyle
        {
            get
            {
                // The enum is stored as its int value. A stored int that matches no member is cast
                // without error and yields an undefined ObjectVisualization value.
                return (ObjectVisualization)Node.getInt32(Pref_PreviewDisplayStyle, (int)ObjectVisualization.Filled);
            }
            set
            {
                Node.setInt32(Pref_PreviewDisplayStyle, (int)value);
                OnPropertyChanged(Pref_PreviewDisplayStyle);
            }
        }


        /// <summary>
        /// Specifies the z-projection of the preview region
        /// </summary>
        public static float PreviewZProjection
        {
            // Defaults to 0.2f.
            get { return Node.getFloat(Pref_PreviewZProjection, 0.2f); }
            set 
            {
                Node.setFloat(Pref_PreviewZProjection, value);
                OnPropertyChanged(Pref_PreviewZProjection);
            }
        }

        /// <summary>
        /// Specifies the accuracy of the preview calculations
        /// </summary>
        public static float PreviewAccuracy
        {
            // Defaults to 0.0f.
            get { return Node.getFloat(Pref_PreviewAccuracy, 0.0f); }
            set
            {
                Node.setFloat(Pref_PreviewAccuracy, value);
                OnPropertyChanged(Pref_PreviewAccuracy);
            }
        }

        /// <summary>
        /// Specifies if the preview should show filtered voxels
        /// </summary>
        public static bool PreviewShowFiltered
        {
            get { return Node.getBoolean(Pref_PreviewShowFiltered, true); }
            set
            {
                Node.setBoolean(Pref_PreviewShowFiltered, value);
                OnPropertyChanged(Pref_PreviewShowFiltered);
            }
        }

        /// <summary>
        /// The maximum number of objects in the preview
        /// </summary>
        public static int PreviewObjectLimit
        {
            // Defaults to 5000 when the key is absent.
            get { return Node.getInt32(Pref_PreviewObjectLimit, 5000); }
            set
            {
                Node.setInt32(Pref_PreviewObjectLimit, value);
                OnPropertyChanged(Pref_PreviewObjectLimit);
            }
        }

        /// <summary>
        /// The maximum numbers of decimal places shown by the data aggregation tool
        /// </summary>
        public static int DataAggregationDecimalPlaces
        {
            // Defaults to 2.
            get { return Node.getInt32(Pref_DataAggregationDecimalPlaces, 2); }
            set
            {
                Node.setInt32(Pref_DataAggregationDecimalPlaces, value);
                OnPropertyChanged(Pref_DataAggregationDecimalPlaces);
            }
        }

        /// <summary>
        /// Gets the string format used for data aggregation to display numerical values
        /// </summary>
        public static string DataAggregationStringFormat
        {
            get
            {
                // Builds a standard fixed-point format string from DataAggregationDecimalPlaces.
                // With the default of 2 the result is "F2", which formats 123.456 as "123.46".
                return "F" + DataAggregationDecimalPlaces.ToString();
            }
        }


        public static bool ShowExperimentalOperationSettings
        {
            // Uses a literal key, raises no event, and is included in Init.
            get { return Node.getBoolean("ShowExperimentalOperationSettings", false); }
            set { Node.setBoolean("ShowExperimentalOperationSettings", value); }
        }

        public static bool ShowCompatibilityBehavior
        {
            get
            {
                return Node.getBoolean(Pref_ShowCompatibilityBehavior, false);
            }
            set
            {
                Node.setBoolean(Pref_ShowCompatibilityBehavior, value);
                OnPropertyChanged(Pref_ShowCompatibilityBehavior);               
            }
        }

        private static void OnPropertyChanged(string propertyName)
        {
            // The null-conditional invoke makes this a no-op when nothing is subscribed.
            PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }
    }
}
