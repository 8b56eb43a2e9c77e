/*
 * Carries startup data: a settable start flag, enabled and disabled plugin names, and settings
 * text.
 */
namespace calnera.vision.launcher;

public class StartupEventArgs : System.EventArgs
{
    public bool CanStart { get; set; }
    public string[] EnabledPlugins { get; set; }
    public string[] DisabledPlugins { get; set; }
    public string Settings { get; set; }
}
