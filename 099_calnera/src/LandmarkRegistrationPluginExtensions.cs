/*
 * Holds one shared instance, which the plugin hands out as its extension object.
 */
using calnera.browser.runtime;


class LandmarkRegistrationPluginExtensions
{
    public static readonly LandmarkRegistrationPluginExtensions Instance = new LandmarkRegistrationPluginExtensions();
}
