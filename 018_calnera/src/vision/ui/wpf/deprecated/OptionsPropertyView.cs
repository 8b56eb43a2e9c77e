/*
 * A WinForms row control shows an options property model as an optional name label beside a
 * drop-down list and keeps both in step. Model changes arrive through HandlePropertyChanged, which
 * refreshes only the part matching the property name and then re-evaluates whether the list is
 * enabled. A user's pick flows back through the SelectedIndexChanged handler into the model's
 * selected option. The handler does nothing while m_updatingUI is set, so refreshes made from the
 * model don't echo back into it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calnera.analysis.utils;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.Properties;

namespace calnera.vision.ui.wpf.deprecated;

public partial class OptionsPropertyView<T> : PropertyView
{
    private OptionsPropertyModel<T>? OptionsProperty => Property as OptionsPropertyModel<T>;

    /// <summary>
    /// A hidden label reports zero width, so a row without a name claims no label column space.
    /// </summary>
    public override int MinimumLabelWidth => m_propertyLabel.Visible ? IncreaseMinimumLabelWidth(m_propertyLabel.PreferredWidth) : 0;
    public override int LabelWidth
    {
        get => IncreaseMinimumLabelWidth(m_propertyLabel.MinimumSize.Width);
        // The getter reverses this conversion, so the width round-trips through the label's
        // minimum size; a height of 0 leaves the height unconstrained.
        set => m_propertyLabel.MinimumSize = new(DecreaseMinimumLabelWidth(value), 0);
    }

    protected override CheckBox ActiveStatusCheckBox => m_activeStateCheckBox;
    protected override CheckBox ToolCheckBox => m_toolCheckBoxButton;

    public OptionsPropertyView(OptionsPropertyModel<T> property) : base(property)
    {
        InitializeComponent();
    }

    private void m_propertyContent_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (m_updatingUI) return;
        if (!m_propertyContent.Focused) m_propertyContent.Focus();

        try
        {
            // Held true only for the model write, and reset in finally even if the setter throws.
            m_updatingProperty = true;
            // A null selection, or an item that is not an OptionItem<T>, is passed on as null.
            OptionsProperty!.SelectedTypedOption = m_propertyContent.SelectedItem as OptionItem<T>;
        }
        finally
        {
            m_updatingProperty = false;
        }
    }

    protected override void PerformInitialization()
    {
        base.PerformInitialization();
        UpdateName();
        // The list must be filled before the selection is applied, since SelectedItem can only
        // pick an item the list holds.
        UpdateAvailableOptions();
        UpdateSelectedOption();
        UpdateTooltip();
        m_propertyContent.Enabled = ContentEnabled;
    }

    protected override void HandlePropertyChanged(PropertyChangedEventArgs e)
    {
        base.HandlePropertyChanged(e);
        switch (e.PropertyName)
        {
            case "Name": UpdateName(); break;
            case "AvailableTypedOptions": UpdateAvailableOptions(); break;
            case "SelectedTypedOption": UpdateSelectedOption(); break;
            case "Description": UpdateTooltip(); break;
        }
        // Runs after every change notification, including names the switch ignores.
        m_propertyContent.Enabled = ContentEnabled;
    }

    private void UpdateName()
    {
        if (string.IsNullOrEmpty(Property.Name))
        {
            m_propertyLabel.Visible = false;
        }
        else
        {
            m_propertyLabel.Visible = true;
            m_propertyLabel.Text = PrepareTextForLabel(Property.Name);
        }
    }

    private void UpdateAvailableOptions()
    {
        m_propertyContent.Items.Clear();
        m_propertyContent.Items.AddRange(OptionsProperty!.AvailableTypedOptions);
        UpdateSelectedOption(); // reselect since clearing unselected
        SetComboBoxDropDownWidth(m_propertyContent);
    }

    private void UpdateSelectedOption()
    {
        m_propertyContent.SelectedItem = OptionsProperty!.SelectedTypedOption;
    }

    private void UpdateTooltip()
    {
        SetToolTip(m_propertyLabel, Property.Description);
        SetToolTip(m_propertyContent, Property.Description);
    }

    protected override void HandleErrorsChangedCore(object? sender, DataErrorsChangedEventArgs e)
    {
        base.HandleErrorsChangedCore(sender, e);
        // Errors are shown only through the back color, and ResetBackColor restores the default
        // once they clear.
        if (Property.HasErrors) m_propertyContent.BackColor = BrowserControls.InfoPanel.ErrorBorderColor;
        else m_propertyContent.ResetBackColor();
    }

    public static void SetComboBoxDropDownWidth(ComboBox comboBox)
    {
        // Prepend(1) keeps Max from throwing when the list is empty; the width is then 1, the smallest DropDownWidth accepts.
        int width = comboBox.Items.OfType<object>().Select(obj => TextRenderer.MeasureText(comboBox.GetItemText(obj), comboBox.Font).Width).Prepend(1).Max();
        // The width is capped at the primary screen's working area: items measuring 80 and 1500
        // pixels on a screen 1280 wide give 1280.
        comboBox.DropDownWidth = Math.Min(Screen.PrimaryScreen!.WorkingArea.Width, width);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null)) components.Dispose();
        base.Dispose(disposing);
    }
}
