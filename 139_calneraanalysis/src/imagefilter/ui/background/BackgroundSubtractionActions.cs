// using calnera.analysis.accessories.BatchProcessing; // a namespace this code base lacks; nothing of it is used
// using calnera.analysis.accessories.BatchProcessing.Operations; // a namespace this code base lacks; nothing of it is used
using calnera.analysis.binaryImageToImage.operations;
// using calnera.ImageAbstraction.file; // a namespace this code base lacks; nothing of it is used
// using calnera.Properties; // a namespace this code base lacks; nothing of it is used
using Microsoft.Win32;
// using ObjectStore; // a namespace this code base lacks; nothing of it is used
using calnera.browser;
using calnera.ImageAbstraction;
// using calnera.ImageAbstraction.imageProcessing; // a namespace this code base lacks; nothing of it is used
// using calnera.Units; // a namespace this code base lacks; nothing of it is used
// using calnera.Units.DisplayUnits; // a namespace this code base lacks; nothing of it is used
using BrowserControls;
using BrowserControls.Dialogs;
using System.Windows.Forms;
// using calnera.analysis.extensionpoints; // a namespace this code base lacks; nothing of it is used
using calnera.analysis.imagefilter.ui.background;
// using calnera.analysis.ui.generic.run; // a namespace this code base lacks; nothing of it is used
// using calnera.analysis.ui.generic.run.protocol; // a namespace this code base lacks; nothing of it is used
// using calnera.analysis.ui.generic.binarmanipulations; // a namespace this code base lacks; nothing of it is used
// using calnera.Common; // a namespace this code base lacks; nothing of it is used
using calnera.browser.jobs;
// using calnera.browser.jobs.visions; // a namespace this code base lacks; nothing of it is used
// using visl.Common; // a namespace this code base lacks; nothing of it is used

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
