/*
 * Code-behind for a style editor bound to a DynamicColorModel. A button opens a feature picker
 * limited to numeric values and stores the matching feature from the model's site list. Pressing
 * Enter in a text box commits its binding at once.
 */
using calnera.browser;
using calnera.objectstoreui.features;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace calnera.objectstoreui.wpf.dialogs;

/// <summary>
/// UserControl to edit ColorByFeature styles
/// </summary>
public partial class ColorByFeatureEditor : UserControl
{
    public ColorByFeatureEditor()
    {
        InitializeComponent();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        // If the DataContext is any other type, the click does nothing.
        if (DataContext is DynamicColorModel colorByFeatures)
        {
            SingleFeatureSelectionDialog dialog = new SingleFeatureSelectionDialog();
            dialog.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            dialog.FeatureTreeView.Initialize(null, FeatureValueItem.IsNumericValue);
            if (BrowserUI.WindowManager.showDialog(dialog) == System.Windows.Forms.DialogResult.OK)
            {
                var reference = dialog.FeatureTreeView.GetSelection();
                // The match needs both the feature id and the value index; if nothing in the
                // site's list matches, Feature is set to null.
                colorByFeatures.Feature = colorByFeatures.Site.FeatureList.FirstOrDefault(x => x.Descriptor.Id == reference.FeatureId && x.ValueIndex == reference.ValueIndex);
            }
        }
    }

    private void TextBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            // Updating the source here lets Enter commit the typed text without waiting for the
            // binding's normal trigger; a text box with no Text binding is skipped.
            BindingExpression binding = BindingOperations.GetBindingExpression(sender as DependencyObject, TextBox.TextProperty);
            binding?.UpdateSource();
        }
    }
}
