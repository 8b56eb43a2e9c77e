/*
 * Names the bleach correction methods. Undefined is set to -1, so SimpleRatio and
 * ExponentialFitting take 0 and 1, and the enum's default value 0 is SimpleRatio.
 */
using calnera.ImageAbstraction;
using calnera.browser;
using calnera.data.transformation;
using calnera.datatransformation.bleachcorrection;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;
using calnera.data.transformation.resources;
using calnera.data.transformation.control;
using BrowserControls;

namespace calnera.datatransformationui.bleachcorrection
{
    enum BleachCorrectionMethod
    {
        Undefined = -1,
        SimpleRatio,
        ExponentialFitting
    }
}
