/*
 * Dialog for choosing which feature sets make up a bundle. It preselects the bundle's current sets
 * and, on OK, rewrites the bundle in place from the selection.
 */
using calnera.machinelearning.core.oc;
using calnera.browser.objectclassification.model;
using System;
using System.Windows;
using System.Windows.Controls;

namespace calnera.browser.objectclassification.ui
{
    /// <summary>
    /// Interaktionslogik für bundleeditordialog.xaml
    /// </summary>
    public partial class BundleEditorDialog : Window
    {
        private BundleEditorDialogViewModel ViewModel => DataContext as BundleEditorDialogViewModel;

        public BundleEditorDialog(BundleEditorDialogViewModel vm)
        {
            DataContext = vm;

            // The featureSets list exists only after InitializeComponent, so the preselection has
            // to follow this call.
            InitializeComponent();

            foreach (FeatureSet fs in vm.Bundle.FeatureSets)
            {
                this.featureSets.SelectedItems.Add(fs);
            }
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            FeatureSetBundle editedBundle = ViewModel.Bundle;
            editedBundle.FeatureSets.Clear();
            // Builds the name from the selection; for example, sets A and B give "Combo-Set
            // [A+B+]", which is trimmed to "Combo-Set [A+B]", and with nothing selected the name
            // is "Combo-Set []".
            editedBundle.Name = "Combo-Set [";
            foreach (FeatureSet fs in this.featureSets.SelectedItems)
            {
                editedBundle.Name += (fs.Name + "+");
                editedBundle.FeatureSets.Add(fs);
            }
            editedBundle.Name += "]";
            editedBundle.Name = editedBundle.Name.Replace("+]", "]");
            DialogResult = true;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnFeatureSetListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting a set named "Custom" switches the list to single selection, and any other
            // addition switches it back to multiple selection.
            if (e.AddedItems.Count > 0 && (e.AddedItems[0] as FeatureSet).Name == "Custom") //custom contains currently all absolute Values and there can only be one
            {
                featureSets.SelectionMode = SelectionMode.Single;
                return;
            }
            else
            {
                featureSets.SelectionMode = SelectionMode.Multiple;
            }
        }
    }
}
