using calnera.machinelearning.core.oc;
using System;
using Vision.Wpf.Controls;

namespace calnera.browser.objectclassification.model
{
    /// <summary>
    /// Wraps a bundle for display. Name and Id read through to the bundle, so a rename is shown
    /// only after UpdateName is called.
    /// </summary>
    public class FeatureSetBundleViewModel : PropertyChangedModel
    {
        private FeatureSetBundle bundle;
        public string Name => bundle.Name;
        public Guid Id => bundle.Id;

        public FeatureSetBundle Bundle => bundle;

        public FeatureSetBundleViewModel(FeatureSetBundle bundle)
        {
            this.bundle = bundle;
        }

        /// <summary>
        /// Used when the bundle name was changed by the editor window or training was loaded from older data
        /// </summary>
        public void UpdateName()
        {
            OnPropertyChanged("Name");
        }
    }
}
