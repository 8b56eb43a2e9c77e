// using calnera.objectstore.featurecalculation; (not in this code base; nothing of it is used here)
// using calnera.objectstore.view.UI; (not in this code base; nothing of it is used here)
// using calnera.shared.featurecalculation.workspace; (not in this code base; nothing of it is used here)
using System;
using System.Windows.Input;

namespace calnera.analysisui.aggregation
{
    public interface IAggregationWindowCommands
    {
        ICommand ExportToFileCommand { get; }
        ICommand ExportToHubCommand { get; }
        ICommand ConfigureFeaturesCommand { get; }
        ICommand EditGradientCommand { get; }
        ICommand JumpToImageCommand { get; }
        ICommand SelectColumnCommand { get; }
    }

    /// <summary>
    /// A single Invoke method, so code that needs a dispatcher can accept any implementation of it.
    /// </summary>
    public interface IDispatcher
    {
        void Invoke(Action action);
    }

    public enum WellPlateLevel
    {
        /// <summary>
        /// Well is zero, so an unset level is Well.
        /// </summary>
        Well,
        Field,
    }
}
