namespace calnera.analysis.ui
{
    /// <summary>
    /// A view model of an operation editor that hands out its parts (preview, tools) by type.
    /// </summary>
    public interface IViewModelBase
    {
        T GetAdapter<T>() where T : class;
    }
}
