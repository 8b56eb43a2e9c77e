/*
 * Exposes viewer defaults, an optional plugin object, and a way to replace its DisplaySetting.
 */
namespace Zenlelio.Micro.Imaging.View {

public interface IPluggableViewer
{
    bool ProcessFullZStack { get; }
    bool Show3dPerDefault { get; }
    object? ViewerPlugin { get; }
    void OverwriteDisplaySetting(DisplaySetting newDisplaySetting);
}
}
