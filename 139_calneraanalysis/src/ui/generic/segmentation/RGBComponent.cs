/*
 * Declares an enum naming the three colour channels of an RGB image.
 */
using System.Windows.Forms;
using BrowserControls;
using BrowserControls.Dialogs;
using calnera.analysis.ui.generic.segmentation;
using calnera.analysis.ui.generic;

namespace calnera.analysis.ui.generic.segmentation
{
    enum RGBComponent { Red, Green, Blue };
}
