/*
 * Shows each window as owned by the application's main window, through a replaceable singleton
 * whose `OpenWindow` can be overridden.
 */
using System.Windows;
namespace Vision.Wpf.Controls;

public class FloatingWindowManager
{
    public static FloatingWindowManager Instance { get; set; } = new FloatingWindowManager();

    public virtual void OpenWindow(Window window)
    {
        window.Owner = Application.Current.MainWindow;
        window.Show();
    }
}
