namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// The view model behind a generic operation editor (<see cref="GenericControl"/>).
    /// </summary>
    public interface IGenericViewModel : IViewModelBase, IDisposableViewModel
    {
    }
}
