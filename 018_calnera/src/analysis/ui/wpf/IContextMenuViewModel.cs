namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// A view model that fills the operation's context menu itself: its settings control hands the
    /// menu calls on to it (ToolContextMenuPropertyOperationControl).
    /// </summary>
    public interface IContextMenuViewModel : IContextMenuSettingsControl
    {
    }
}
