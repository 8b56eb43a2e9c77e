// The texts of the segmentation editors' properties (calnera.analysis.ui.generic.Resources), as
// the view models name them. The texts themselves are not in this code base: the lookups go to
// Properties/Resources.resx, which holds only the dialog images, so each name returns null.
namespace calnera.analysis.ui.generic
{
    internal static class Resources
    {
        internal static global::System.Resources.ResourceManager res => calnera.analysis.ui.Properties.Resources.ResourceManager;

        private static string Get(string name) => res.GetString(name);

        internal static string p_Channel_Name => Get(nameof(p_Channel_Name));
        internal static string p_Channel_Desc => Get(nameof(p_Channel_Desc));
        internal static string p_AdvancedMerging_Name => Get(nameof(p_AdvancedMerging_Name));
        internal static string p_AdvancedMerging_Desc => Get(nameof(p_AdvancedMerging_Desc));
        internal static string p_ObjectMembraneThreshold_Name => Get(nameof(p_ObjectMembraneThreshold_Name));
        internal static string p_ObjectMembraneThreshold_Desc => Get(nameof(p_ObjectMembraneThreshold_Desc));
        internal static string p_SplitSensitivity_Name => Get(nameof(p_SplitSensitivity_Name));
        internal static string p_SplitSensitivity_Desc => Get(nameof(p_SplitSensitivity_Desc));
        internal static string p_ObjectMaximumObjectSize_Name => Get(nameof(p_ObjectMaximumObjectSize_Name));
        internal static string p_ObjectMaximumObjectSize_Desc => Get(nameof(p_ObjectMaximumObjectSize_Desc));
    }
}
