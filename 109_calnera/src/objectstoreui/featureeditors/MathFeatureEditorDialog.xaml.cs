/*
 * Code-behind for the formula editor window. Buttons and menu items carry their formula syntax in
 * Tag and insert it into the formula text box, either at the caret or wrapped around the selected
 * text. Two buttons open context menus in code. A per-parameter button opens a feature picker
 * limited to members whose value type suits that parameter, and stores the choice in the bound
 * dialog model.
 */
using calnera.browser;
using calnera.objectstore.features;
using calnera.objectstoreui.features;
using BrowserControls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace calnera.objectstoreui.featureeditors
{
    public partial class MathFeatureEditorDialog
    {
        public MathFeatureEditorDialog()
        {
            this.InitializeComponent();
        }

        private void PresetsButton_Click(object sender, RoutedEventArgs e)
        {
            // The menu is opened in code on a left click, so an explicit placement target is
            // needed to position it at the button.
            PresetsButton.ContextMenu.PlacementTarget = (UIElement)PresetsButton;
            PresetsButton.ContextMenu.IsOpen = true;
        }

        private void AddToFormulaFunction(bool isOperator, string syntax, string[] parameters)
        {
            if (isOperator)
            {
                // With a selection, the operator goes in at SelectionStart without replacing the
                // selected text. For example, in "AB" with "B" selected, "+" gives "A+B". The
                // caret is set after the operator because assigning Text resets it.
                var cursorPos = FormulaTextBox.SelectionLength == 0 ? FormulaTextBox.CaretIndex : FormulaTextBox.SelectionStart;
                FormulaTextBox.Text = FormulaTextBox.Text.Insert(cursorPos, syntax);
                FormulaTextBox.SelectionLength = 0;
                FormulaTextBox.CaretIndex = cursorPos + syntax.Length;
            }
            else
            {
                if (FormulaTextBox.SelectionLength == 0)
                {
                    // Without a selection, a full call with placeholder arguments is inserted;
                    // syntax "f" with A and Power gives "f(A, Power)", and the caret lands after
                    // the closing parenthesis.
                    var function = syntax + "(" + string.Join(", ", parameters) + ")";
                    var cursorPos = FormulaTextBox.CaretIndex;
                    FormulaTextBox.Text = FormulaTextBox.Text.Insert(cursorPos, function);
                    FormulaTextBox.CaretIndex = cursorPos + function.Length;
                }
                else
                {
                    // The selected text becomes the first argument and the remaining placeholders
                    // follow; selecting "x" with syntax "f" and A and Power gives "f(x, Power)".
                    var leftOverParameters = parameters.Length > 1 ? ", " + string.Join(", ", parameters.Skip(1)) : "";
                    FormulaTextBox.SelectedText = $"{syntax}({FormulaTextBox.SelectedText}{leftOverParameters})";
                    FormulaTextBox.SelectionLength = 0;
                }
            }
        }

        private void FormulaButton_Click(object sender, RoutedEventArgs e)
        {
            // Clicks from elements whose Tag is not a string are ignored; the A and B placeholders
            // are unused on the operator path.
            if (sender is FrameworkElement fe && fe.Tag is string parm)
                AddToFormulaFunction(true, parm, new[] { "A", "B" });
        }

        private void FormulaFunctionButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement fe && fe.Tag is string parm)
                AddToFormulaFunction(false, parm, new[] { "A" });
        }

        private void FormulaFunctionPowButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement fe && fe.Tag is string parm)
                AddToFormulaFunction(false, parm, new[] { "A", "Power" });
        }

        private void FormulaContextButton_Click(object sender, RoutedEventArgs e)
        {
            FormulaContextButton.ContextMenu.PlacementTarget = (UIElement)FormulaContextButton;
            FormulaContextButton.ContextMenu.IsOpen = true;
        }

        private void FormulaFunctionMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Menu entries carry a FormulaMenu that decides between operator and function; entries
            // with empty syntax insert nothing.
            if (sender is FrameworkElement fe && fe.Tag is MathFeatureEditorDialogModel.FormulaMenu parm)
            {
                if (!string.IsNullOrEmpty(parm.Syntax))
                    AddToFormulaFunction(parm.IsOperator, parm.Syntax, parm.Parameters);
            }                
        }

        private void ConfigureParameterFeatureButton_Click(object sender, RoutedEventArgs e)
        {            
            // Each parameter's button carries its parameter model in Tag, which ties the chosen
            // feature to that parameter.
            if ((sender as Button)?.Tag is MathFeatureParameterModel parameter)
            {
                if (DataContext is MathFeatureEditorDialogModel dialogModel)
                {
                    var dialog = new SingleFeatureSelectionDialog();
                    dialog.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                    // The filter gets a descriptor and a member index and keeps only members whose
                    // value type the parameter's type accepts.
                    dialog.FeatureTreeView.Initialize(null, (descr, index) =>
                    {
                        // filter out all features that are not compatible
                        //  to the format specified in the parameter
                        return parameter.Type.IsCompatible(descr.GetValueType(index));
                    }
                    );
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        var feature = dialog.FeatureTreeView.GetSelectedItem();
                        // The picked item is cast to FeatureMemberItem and handed to the model,
                        // which owns the binding.
                        dialogModel.SetFeature(parameter, (FeatureMemberItem)feature);
                    }
                }
            }
        }

        private void Button_OkClick(object sender, RoutedEventArgs e)
        {
            // A true DialogResult is what MathFeatureEditor checks before it reads the model.
            this.DialogResult = true;
            this.Close();
        }

        private void Help_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ContextHelpProvider.ShowHelp(5005);
        }
    }
}
