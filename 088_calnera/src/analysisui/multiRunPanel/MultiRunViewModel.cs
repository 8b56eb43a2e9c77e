/*
 * Root view model of the multi-run UI. It holds the command site given at construction and a well
 * plate view model that starts out empty.
 */
using Vision.Wpf.Controls;

namespace calnera.analysisui.multiRunPanel
{
    /// <summary>
    /// Root element of the multirun UI
    /// </summary>
    internal class MultiRunViewModel : PropertyChangedModel
    {
        private WellPlateViewModel m_wellPlateVM;

        public MultiRunViewModel(IMultiRunCommandSite commandSite)
        {
            Site = commandSite;
            m_wellPlateVM = new WellPlateViewModel();
        }

        public WellPlateViewModel WellPlateVM
        {
            get => m_wellPlateVM;
            // Setting a new plate raises a change notification for WellPlateVM so that bound views
            // pick up the replacement.
            set
            {
                m_wellPlateVM = value;
                OnPropertyChanged(nameof(WellPlateVM));
            }
        }

        public IMultiRunCommandSite Site { get; init; }
    }

}
