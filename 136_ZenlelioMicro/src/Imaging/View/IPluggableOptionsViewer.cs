/*
 * Lets callers ask a viewer to refresh which pluggable options show.
 */
namespace Zenlelio.Micro.Imaging.View {
    public interface IPluggableOptionsViewer
    {
        void UpdatePluggableOptionsVisibility();
    }
}
