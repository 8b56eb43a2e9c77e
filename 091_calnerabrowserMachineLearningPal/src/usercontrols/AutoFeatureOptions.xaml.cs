using System.Windows;
using System.Windows.Controls;
// using calnera.uiCS; // a namespace this code base lacks; nothing of it is used
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
// using calnera.viewmodel; // a namespace this code base lacks; nothing of it is used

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
