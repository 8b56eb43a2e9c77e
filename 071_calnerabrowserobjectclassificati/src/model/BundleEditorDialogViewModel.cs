/*
 * Holds the state for the bundle editor dialog: the bundle being edited and a bindable list of the
 * available feature sets. Neither property raises change notifications, so replacing either one
 * does not refresh bindings.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using calnera.machinelearning.core.oc;
using Vision.Wpf.Controls;

namespace calnera.browser.objectclassification.model
{
    public class BundleEditorDialogViewModel : PropertyChangedModel
    {
        private ObservableCollection<FeatureSet> featureSets;
        private FeatureSetBundle m_bundle;

        public FeatureSetBundle Bundle { get => m_bundle; set => m_bundle = value; }

        public ObservableCollection<FeatureSet> FeatureSets
        {
            get => featureSets;
            set => featureSets = value;
        }

        public BundleEditorDialogViewModel(FeatureSetBundle currentBundle, IEnumerable<FeatureSet> featureSets)
        {
            Bundle = currentBundle;
            // The incoming sequence is copied into a new collection, so adding or removing entries
            // in the dialog does not change the caller's collection.
            FeatureSets = new ObservableCollection<FeatureSet>(featureSets);
        }
       
    }
}
