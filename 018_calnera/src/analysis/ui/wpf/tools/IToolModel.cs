using System.ComponentModel;

using calnera.browser;

namespace calnera.analysis.ui.wpf.tools
{
    public interface IToolModel : INotifyPropertyChanged
    {
        /// <summary>
        ///     Determines if the current tool can be activated.
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        ///     Determines if this tool is active, i.e., interactions are passed on this tool.
        /// </summary>
        bool IsActive { get; set; }

        /// <summary>
        ///     Determines if the tool lives in the flat toolbox area, or the document toolbox
        /// </summary>
        bool UseFlatDesign { get; }

        /// <summary>
        /// Image and Description are read-only, so they cannot be set through this interface.
        /// </summary>
        string Image { get; }
        string Description { get; }
    }

    /// <summary>
    /// Tool that also needs the viewer context; it still reports changes through
    /// INotifyPropertyChanged from IToolModel.
    /// </summary>
    public interface IViewerContextAwareToolModel : IToolModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Settable so the context can be assigned after the tool is created.
        /// </summary>
        ViewerContext Context { get; set; }
    }
}
