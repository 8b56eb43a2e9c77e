/*
 * Declares the two calls a launcher implements: starting with startup arguments, and shutting
 * down.
 */
namespace calnera.vision.launcher;

public interface ILauncher
{
    void Startup(StartupEventArgs e);
    void Shutdown();
}
