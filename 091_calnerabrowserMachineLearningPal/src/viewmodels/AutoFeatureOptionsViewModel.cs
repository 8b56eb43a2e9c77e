/*
 * Holds the options for automatic feature selection, all seeded from MachineLearningPreferencens
 * when the object is constructed. The three editable settings raise PropertyChanged only when a
 * new value differs from the stored one. CanRunTraining is fixed by the constructor argument.
 * Result is a plain storage slot that other code fills and reads.
 */
using System.Linq.Expressions;
using analysisoperations.classifier;
using calnera.browser.MachineLearningPalette.usercontrols;
using Vision.Wpf.Controls;

namespace calnera.browser.MachineLearningPalette.viewmodels
{
    internal class AutoFeatureOptionsViewModel : PropertyChangedModel
    {
        private bool removeZeroInfluenceFeatures;
        private bool weighFeatures;
        /// <summary>
        /// The initializer of 10 is always overwritten by the constructor, so the stored preference
        /// value is what the UI sees first.
        /// </summary>
        private int numberOfFeatures = 10;
        private bool canRunTraining;

        private AutoFeatureOptionsResult result;

        public AutoFeatureOptionsViewModel(bool autoTrainingPossible)
        {
            weighFeatures = MachineLearningPreferencens.PreferenceOptimizeAutoFeaturesForSpeed;
            removeZeroInfluenceFeatures = MachineLearningPreferencens.PreferenceRemoveFeaturesWithNoInfluence;
            numberOfFeatures = MachineLearningPreferencens.PreferenceMaxAutoFeatures;
            canRunTraining = autoTrainingPossible;
        }

        public bool RemoveZeroInfluenceFeatures
        {
            get => removeZeroInfluenceFeatures;
            set
            {
                if (removeZeroInfluenceFeatures != value)
                {
                    removeZeroInfluenceFeatures = value;
                    OnPropertyChanged(nameof(RemoveZeroInfluenceFeatures));
                }
            }
        }

        public bool WeighFeatures
        {
            get => weighFeatures;
            set
            {
                if (weighFeatures != value)
                {
                    weighFeatures = value;
                    OnPropertyChanged(nameof(WeighFeatures));
                }
            }
        }

        public int FeatureNumber
        {
            get => numberOfFeatures;
            set
            {
                if (numberOfFeatures != value)
                {
                    numberOfFeatures = value;
                    OnPropertyChanged(nameof(FeatureNumber));
                }
            }
        }

        /// <summary>
        /// This property has no setter or notification because the value cannot change after
        /// construction.
        /// </summary>
        public bool CanRunTraining => canRunTraining;

        /// <summary>
        /// Assigning Result raises no PropertyChanged, so bindings on it do not refresh.
        /// </summary>
        internal AutoFeatureOptionsResult Result { get => result; set => result = value; }
    }
}
