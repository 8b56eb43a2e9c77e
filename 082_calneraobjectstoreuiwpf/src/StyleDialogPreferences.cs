using calnera.browser.preferences;
using calnera.objectstore.features;
using Newtonsoft.Json;
using System;
using System.Windows;

namespace calnera.objectstoreui.wpf;

/// <summary>
/// Persists the style dialog's last-used settings under a "StyleDialog" child of the plugin's
/// preferences node, creating the node on first use.
/// </summary>
internal class StyleDialogPreferences
{
    static StyleDialogPreferences()
    {
        IPreferencesNode rootNode = Browser.PreferencesService.getPreferencesRootNode("calnera.vision4d.plugin.objectstoreui");
        // Reuses an existing child node so that settings survive between sessions instead of being
        // duplicated.
        s_node = rootNode.GetFirstChild(NODE_NAME) ?? rootNode.AddChild(NODE_NAME);
        // Writes the default on every start, so a stored z-index choice never carries over to a
        // new session.
        ShowZIndex = DefaultShowZIndex;
    }

    /// <summary>
    /// Indicates if visualization of render style should be shown in the style dialog
    /// </summary>
    public static bool ShowVisualization { get => s_node.getBoolean(SHOW_VISUALIZATION_KEY, true); set => s_node.setBoolean(SHOW_VISUALIZATION_KEY, value); }
    /// <summary>
    /// Indicates if z-index selection is shown in the style dialog
    /// </summary>
    public static bool ShowZIndex { get => s_node.getBoolean(SHOW_ZINDEX_KEY, DefaultShowZIndex); set => s_node.setBoolean(SHOW_ZINDEX_KEY, value); }
    /// <summary>
    /// Gets or sets the Guid of the most recent used gradient in the style dialog
    /// </summary>
    public static Guid Gradient
    {
        get
        {
            // A stored value that cannot be parsed as a Guid yields Guid.Empty rather than
            // throwing.
            string gradientId = s_node.getString(GRADIENT_KEY, "{6C0E7CAC-78E4-495B-9387-EBA6632777D4}");
            try
            {
                return new Guid(gradientId);
            }
            catch
            {
                return Guid.Empty;
            }
        }
        set => s_node.setString(GRADIENT_KEY, value.ToString());
    }

    /// <summary>
    /// Gets or sets the reference to the most recent used feature in the style dialog
    /// </summary>
    public static FeatureValueReference Feature
    {
        // Falls back to value index 1 of the volume feature when nothing has been stored yet.
        get => GetJson(FEATURE_KEY, new FeatureValueReference("calnera.analysis.features.volume", 1));
        set => SetJson(FEATURE_KEY, value);
    }

    /// <summary>
    /// Gets or sets the value range of the most recent used feature in the style dialog
    /// </summary>
    public static Tuple<double, double> FeatureRange
    {
        get
        {
            // Without a stored range the default is 0 to 1000.
            JFeatureRangeRange range = GetJson(FEATURE_RANGE_KEY,
                                               new JFeatureRangeRange() { Min = 0, Max = 1000 });
            return new Tuple<double, double>(range.Min, range.Max);
        }
        set
        {
            // Assigning null is ignored, so the last stored range is kept.
            if (value != null)
            {
                SetJson(FEATURE_RANGE_KEY,
                        new JFeatureRangeRange() { Min = value.Item1, Max = value.Item2 }
                        );
            }
        }
    }

    public static Point DialogPos
    {
        // A NaN position means no position has been stored yet.
        get => GetJson(DIALOG_POS_KEY, new Point(double.NaN, double.NaN));
        set => SetJson(DIALOG_POS_KEY, value);
    }

    #region private stuff
    private static IPreferencesNode s_node;
    private static bool DefaultShowZIndex = false;

    private const string NODE_NAME = "StyleDialog";

    private const string SHOW_VISUALIZATION_KEY = "ShowVisualization";
    private const string SHOW_ZINDEX_KEY = "ShowZIndex";
    private const string GRADIENT_KEY = "Gradient";
    private const string FEATURE_KEY = "Feature";
    private const string FEATURE_RANGE_KEY = "FeatureRange";
    private const string DIALOG_POS_KEY = "DialogPos";

    /// <summary>
    /// Plain struct used for JSON, so the range is stored as named Min and Max fields.
    /// </summary>
    private struct JFeatureRangeRange
    {
        public double Min { get; set; }
        public double Max { get; set; }
    }


    private static void SetJson<T>(string key, T value)
    {
        string serialized = JsonConvert.SerializeObject(value);
        s_node.setString(key, serialized);
    }

    /// <summary>
    /// A missing key or malformed JSON yields the default, so broken preferences never throw to
    /// callers.
    /// </summary>
    private static T GetJson<T>(string key, T defaultValue = default)
    {
        string serialized = s_node.getString(key, null);
        if (serialized == null)
        {
            return defaultValue;
        }
        try
        {
            return JsonConvert.DeserializeObject<T>(serialized);
        }
        catch
        {
            return defaultValue;
        }
    }
    #endregion
}
