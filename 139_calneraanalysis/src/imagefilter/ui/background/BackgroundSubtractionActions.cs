using calnera.analysis.accessories.BatchProcessing;
using calnera.analysis.accessories.BatchProcessing.Operations;
using calnera.analysis.binaryImageToImage.operations;
using calnera.ImageAbstraction.file;
using calnera.Properties;
using Microsoft.Win32;
using ObjectStore;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.imageProcessing;
using calnera.Units;
using calnera.Units.DisplayUnits;
using BrowserControls;
using BrowserControls.Dialogs;
using System.Windows.Forms;
using calnera.analysis.extensionpoints;
using calnera.analysis.imagefilter.ui.background;
using calnera.analysis.ui.generic.run;
using calnera.analysis.ui.generic.run.protocol;
using calnera.analysis.ui.generic.binarmanipulations;
using calnera.Common;
using calnera.browser.jobs;
using calnera.browser.jobs.visions;
using visl.Common;

namespace calnera.analysis.imagefilter.ui.background
{
    /// <summary>
    /// Undefined comes first, so it is the default value (0). The order differs from
    /// BackgroundSubtractionOutputMode, so converting between the two by numeric value would give
    /// the wrong member.
    /// </summary>
    public enum SaveAsOption { Undefined, NewChannels, NewFile, NewScope, ExistingScope, Inplace };

    /// <summary>
    /// Gives access to the preview, background, status and progress controls used to report preview
    /// state.
    /// </summary>
    internal interface IPreviewFeedback
    {
        PictureBox PreviewImage { get; }
        PictureBox BackgroundImage { get; }
        Label BackgroundLabel { get; }
        PictureBox StatusImage { get; }
        Label ProgressLabel { get; }
        ProgressBar ProgressBar { get; }
        ToolTip ToolTip { get; }
    }
}
