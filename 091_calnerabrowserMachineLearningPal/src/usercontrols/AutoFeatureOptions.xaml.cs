using System.Windows;
using System.Windows.Controls;
using calnera.uiCS;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using calnera.viewmodel;

namespace calnera.browser.MachineLearningPalette.usercontrols
{
    /// <summary>
    /// Dialog outcomes; ApplyAndReRun also asks for the work to be run again.
    /// </summary>
    internal enum AutoFeatureOptionsResult
    {
        Cancel,
        Apply,
        ApplyAndReRun,
    }
}
