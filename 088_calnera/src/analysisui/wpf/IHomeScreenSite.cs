// using calnera.analysisui.app; (not in this code base; nothing of it is used here)
using calnera.analysis.ui;
using System.Windows.Forms;
using System.Windows.Input;

namespace calnera.analysisui.wpf
{
    /// <summary>
    /// Each member is an ICommand, so the home screen can bind its pipeline actions through WPF
    /// commanding.
    /// </summary>
    internal interface IHomeScreenSite
    {
        ICommand DuplicatePipeline { get; }
        ICommand EditPipeline { get; }
        ICommand ExportPipeline { get; }
        ICommand NewPipeline { get; }
        ICommand OpenLink { get; }
        ICommand OpenSamplePipeline { get; }
        ICommand RemovePipeline { get; }
        ICommand RenamePipeline { get; }
    }
}
