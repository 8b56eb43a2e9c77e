/*
 * Opens help for a numeric help ID by passing a custom-scheme URI to the shell, which starts the
 * handler registered for that scheme.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Vision.Wpf.Controls;

public static class HelpProvider
{

    [DllImport("User32.dll")]
    static extern int AllowSetForegroundWindow(int processId);

    public static void Show(int helpID)
    {
        // Any failure to start it is swallowed, leaving the call without effect.
        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = $"zenlelio-help:/?f1={helpID}&c=4667240971&l=en",
                UseShellExecute = true
            });
        }
        catch { }
    }

} //HelpProvider CLS
