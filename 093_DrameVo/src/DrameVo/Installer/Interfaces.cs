/*
 * Declares the text sink that receives install progress, and the enums used to classify install
 * events.
 */
namespace DrameVo.Installer
{
    public interface IProgressReporter
    {
        string Task { get; set; }
    }

    internal enum InstallEventObject
    {
        Error,
        Module,
        Fragment,
        Browser
    }

    internal enum InstallEventType
    {
        Error,
        Install,
        Uninstall
    }
}
