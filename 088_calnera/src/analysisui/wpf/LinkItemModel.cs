/*
 * Pairs a display name with a target string for a guide link.
 */
namespace calnera.analysisui.wpf
{
    internal class LinkItemModel
    {
        public string Name { get; set; }
        public string Target { get; set; }
    }
}
