using System;

namespace calnera.browser.runtime
{
    /// <summary>
    /// Names the feature a plug-in class belongs to. The feature is given as a number, as a value
    /// of one of the feature enums, or as an id with a name, a vendor or description and the
    /// extension point it serves. A class may carry several. The host creates the plug-ins in the
    /// order of their feature number: plug-ins without a number first.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed partial class PluginFeatureAttribute : Attribute
    {
        public PluginFeatureAttribute(int feature)
        {
            Feature = feature;
        }

        public PluginFeatureAttribute(object feature)
        {
            Feature = feature;
        }

        public PluginFeatureAttribute(string id, string name, string vendor, string extensionPoint)
        {
            Id = id;
            Name = name;
            Vendor = vendor;
            ExtensionPoint = extensionPoint;
        }

        public PluginFeatureAttribute(string id, string name, string description, string version, object feature)
        {
            Id = id;
            Name = name;
            Description = description;
            Version = version;
            Feature = feature;
        }

        /// <summary>The feature as written: an int or an enum value; null for the id forms.</summary>
        public object Feature { get; }

        public string Id { get; }
        public string Name { get; }
        public string Vendor { get; }
        public string Description { get; }
        public string Version { get; set; }
        public string ExtensionPoint { get; }

        /// <summary>
        /// The feature number: the int given, or the number of the enum value; null where the
        /// attribute names no feature number.
        /// </summary>
        public int? FeatureNumber
        {
            get
            {
                if (Feature is int i) return i;
                if (Feature is Enum e) return Convert.ToInt32(e);
                return null;
            }
        }
    }

    // The feature names the plug-ins write in their attributes.

    public static class PluginFeature
    {
        public const PluginFeatureType Pipelines = PluginFeatureType.Pipelines;
        public const PluginFeatureType Tracking = PluginFeatureType.Tracking;
        public const PluginFeatureType LabelImageEditor = PluginFeatureType.LabelImageEditor;
    }

    public enum PluginFeatureType
    {
        Actions,
        ActionProvider,
        AnalysisUIExtension,
        cDLOperations,
        Pipelines,
        Tracking,
        LabelImageEditor,
    }

    [Flags]
    public enum PluginFeatures
    {
        ACTION = 1 << 0,
        MENU_BUILDER = 1 << 1,
        PREFERENCE_PAGE = 1 << 2,
        VIEW_PANEL = 1 << 3,
        COMPONENT_DATA_SUPPORT = 1 << 4,
        Image = 1 << 5,
        APP_IMAGE = 1 << 6,
        APP_ANALYSIS = 1 << 7,
        Analysis = 1 << 8,
        BatchAnalysis = 1 << 9,
        Tracking = 1 << 10,
        Tracing = 1 << 11,
    }

    public enum PluginFeatureTypeID
    {
        ComponentEvaluation,
    }

    public enum PluginFeaturePriority
    {
        Plugin,
    }

    public enum EPluginFeature
    {
        VIEWER,
        Menu,
        Action,
    }

    public enum Features
    {
        ObjectStore,
    }

    public enum FeatureAttribute
    {
        IA_BROWSER_FEATURE,
    }

    public static class PluginRuntimeKeywords
    {
        public const string AnalysisUIExtension = "AnalysisUIExtension";
    }
}
