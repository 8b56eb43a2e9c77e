/*
 * Holds the editable state of a dialog with two feature names, for distances and for distance
 * statistics, and a flag for whether each is calculated. Each setter raises a change notification
 * only when the value actually changes. The name and calculate-flag setters then re-run
 * ValidateItems, which copies the inverse of the inherited HasErrors into AreItemsValid. The
 * constructor also keeps the two original names. ResetCommand takes a property name as its
 * parameter, is enabled only while that property differs from its original, and restores it.
 */
using Vision.Wpf.Controls;


namespace calnera.analysis.ui.generic.objects
{
    internal class EditFeaturesNameModel : DataErrorInfoModel
    {
        #region Fields

        private bool m_provideDistanceAsFeature;
        private bool m_areItemsValid;
        private string m_distancesFeatName;
        private string m_statisticsFeatName;
        private bool m_calculateMinDistanceFeat;
        private bool m_calculateStatisticsFeat;
        /// <summary>
        /// Baselines for ResetCommand: CanReset compares against them and Reset_Execute writes them
        /// back.
        /// </summary>
        string m_originalDistancesFeatName;
        string m_originalStatFeatName;

        #endregion

        #region Constructor

        /// <summary>
        /// The setters run before the originals are stored. Each assignment that differs from the
        /// field default (null or false) raises a notification and validates. A final ValidateItems
        /// then covers the case where no setter changed anything.
        /// </summary>
        public EditFeaturesNameModel(string distancesFeatureName, string statisticsFeatureName, bool saveMinDistance, bool saveStatistics,
            string originalFeatureName, string originalStatFeatureName)
        {
            Title = "Edit features";            
            DistancesFeatureName = distancesFeatureName;
            DistancesStatisticsFeatureName = statisticsFeatureName;
            CalculateMinDistance = saveMinDistance;
            CalculateStatistics = saveStatistics;
            // Both delegates receive the command parameter, which the view is expected to pass as
            // a property name string.
            this.ResetCommand = new RelayCommand(this.Reset_Execute, this.CanReset);
            m_originalDistancesFeatName = originalFeatureName;
            m_originalStatFeatName = originalStatFeatureName;
            ValidateItems();
        }

        /// <summary>
        /// The parameter must be the exact property name. For example, "DistancesFeatureName" with
        /// current "Dist2" and original "Dist" gives true. A non-string or any other name gives
        /// false, so the command stays disabled.
        /// </summary>
        bool CanReset(object parameter)
        {
            if (parameter is not string param) return false;
            switch (param)
            {
                case nameof(DistancesFeatureName):
                    return DistancesFeatureName != m_originalDistancesFeatName;
                case nameof(DistancesStatisticsFeatureName):
                    return DistancesStatisticsFeatureName != m_originalStatFeatName;
            }
            return false;
        }

        #endregion

        #region Properties

        public string Title { get; }

        public bool CalculateMinDistance
        {
            get => m_calculateMinDistanceFeat;
            set
            {
                if (m_calculateMinDistanceFeat != value)
                {
                    m_calculateMinDistanceFeat = value;
                    OnPropertyChanged(nameof(CalculateMinDistance));
                    ValidateItems();
                }
            }
        }

        public bool CalculateStatistics
        {
            get => m_calculateStatisticsFeat;
            set
            {
                if (m_calculateStatisticsFeat != value)
                {
                    m_calculateStatisticsFeat = value;
                    OnPropertyChanged(nameof(CalculateStatistics));
                    ValidateItems();
                }
            }
        }

        public RelayCommand ResetCommand { get; }

        public string DistancesFeatureName
        {
            get => m_distancesFeatName;
            set
            {
                if (m_distancesFeatName != value)
                {
                    m_distancesFeatName = value;
                    OnPropertyChanged(nameof(DistancesFeatureName));
                    ValidateItems();
                }
            }
        }

        public string DistancesStatisticsFeatureName
        {
            get => m_statisticsFeatName;
            set
            {
                if (m_statisticsFeatName != value)
                {
                    m_statisticsFeatName = value;
                    OnPropertyChanged(nameof(DistancesStatisticsFeatureName));
                    ValidateItems();
                }
            }
        }

        /// <summary>
        /// The setter is private, so only ValidateItems changes it, and it notifies only when the
        /// value flips.
        /// </summary>
        public bool AreItemsValid
        {
            get => m_areItemsValid;
            private set
            {
                if (m_areItemsValid != value)
                {
                    m_areItemsValid = value;
                    OnPropertyChanged(nameof(AreItemsValid));
                }
            }
        }

        public bool ShowDistanceFeature { get; }

        /// <summary>
        /// Raises a change notification only. Unlike the name and calculate setters, it does not
        /// re-run validation.
        /// </summary>
        public bool StoreDistanceFeature
        {
            get => m_provideDistanceAsFeature;
            set
            {
                if (m_provideDistanceAsFeature != value)
                {
                    m_provideDistanceAsFeature = value;
                    OnPropertyChanged(nameof(StoreDistanceFeature));
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Assigns through the public properties rather than the fields, so the view is notified
        /// and validation runs again. An unknown or non-string parameter does nothing.
        /// </summary>
        private void Reset_Execute(object parameter)
        {
            if (parameter is not string param) return;
            switch (param)
            {
                case nameof(DistancesFeatureName):
                    DistancesFeatureName = m_originalDistancesFeatName;
                    break;                
                case nameof(DistancesStatisticsFeatureName):
                    DistancesStatisticsFeatureName = m_originalStatFeatName;
                    break;
            }
        }

        /// <summary>
        /// Whatever the inherited HasErrors reports at the time of the call, AreItemsValid becomes
        /// its inverse. For example, HasErrors true gives AreItemsValid false.
        /// </summary>
        void ValidateItems()
        {
            if (HasErrors)
            {
                AreItemsValid = false;
                return;
            }
            AreItemsValid = true;
        }

        #endregion
    }
}
