/*
 * Bindable state for the trainer panel. It holds an optional site given at construction, a flag
 * for whether a new training may be added, and the current training view model. Both setters raise
 * PropertyChanged only when the stored value actually changes, so assigning the same value again
 * does not refresh bindings.
 */
namespace DeepLearningTrainer.views
{
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Resources;

    using Microsoft.Extensions.Logging;

    using calnera.objectstore;
    // using ObjectStore.Commands;
    // using ObjectStore.Features;
    // using ObjectStore.Styles;

    using calnera.cudaManagement;

    using calnera.browser;
    using calnera.browser.jobs;

    using Vision.Wpf.Controls;

    using Color = System.Drawing.Color;
    using Size  = System.Drawing.Size;

    internal class TrainerPanelModel : PropertyChangedModel
    {
        #region private variables

        private TrainerViewModel m_training;
        private bool             m_canAddNewTraining;

        #endregion

        #region Construction

        /// <summary>
        /// With this constructor, Site stays null.
        /// </summary>
        public TrainerPanelModel()
        {
        }

        public TrainerPanelModel(ITrainerViewModelSite site)
        {
            Site = site;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get-only, so Site is fixed by the constructor and cannot be replaced later.
        /// </summary>
        public ITrainerViewModelSite Site { get; }

        public bool CanAddNewTraining
        {
            get { return m_canAddNewTraining; }
            set
            {
                if (m_canAddNewTraining != value)
                {
                    m_canAddNewTraining = value;
                    OnPropertyChanged("CanAddNewTraining");
                }
            }
        }

        public TrainerViewModel Training
        {
            get { return m_training; }
            set
            {
                // This is a reference comparison. A distinct but equal view model still raises the
                // notification, while assigning null when the value is already null does not.
                if (!ReferenceEquals(m_training, value))
                {
                    m_training = value;
                    OnPropertyChanged("Training");
                }
            }
        }

        #endregion
    }
}
