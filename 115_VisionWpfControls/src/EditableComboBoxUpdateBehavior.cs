using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using static System.ComponentModel.DependencyPropertyDescriptor;

namespace Vision.Wpf.Controls
{
    /// <summary>
    /// Keeps text typed into an editable ComboBox from being lost when the selection changes, and
    /// pushes the Text binding on Enter or on losing focus.
    /// </summary>
    public class EditableComboBoxUpdateBehavior : Behavior<ComboBox>
    {
        private bool m_inSelectionChanged;
        private string? m_preservedText;
        private TextBox? m_editableTextBox;

        protected override void OnAttached()
        {
            AssociatedObject.KeyDown += HandleKeyDown;
            AssociatedObject.SelectionChanged += HandleSelectionChanged;
            AssociatedObject.LostKeyboardFocus += HandleLostKeyboardFocus;
            // The Loaded handler is removed in OnDetaching.
            AssociatedObject.Loaded += HandleComboBoxLoaded;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.KeyDown -= HandleKeyDown;
            AssociatedObject.SelectionChanged -= HandleSelectionChanged;
            AssociatedObject.LostKeyboardFocus -= HandleLostKeyboardFocus;
            AssociatedObject.Loaded -= HandleComboBoxLoaded;
            if (m_editableTextBox is not null)
                m_editableTextBox.TextChanged -= HandleTextBoxTextChanged;
        }

        // since ComboBox template is created runtime, we need to rely on Loaded event to make sure template is created
        private void HandleComboBoxLoaded(object sender, RoutedEventArgs e)
        {
            // A non-editable ComboBox has no edit box to watch.
            if (AssociatedObject.IsEditable is false)
                return;

            m_editableTextBox = AssociatedObject.Template.FindName("PART_EditableTextBox", AssociatedObject) as TextBox;

            if (m_editableTextBox is not null)
                m_editableTextBox.TextChanged += HandleTextBoxTextChanged;
        }

        private void HandleTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // Copies every edit into ComboBox.Text at once, so the binding always sees the typed
            // text.
            AssociatedObject.Text = m_editableTextBox.Text;
        }

        private void HandleSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // supress recursion errors
            if (m_inSelectionChanged)
                return;

            // NOTE: the check for m_inSelectionChanged may no be necessary since if the bound ViewModel's
            // SelectedItem property is a string, the recursion doesn't happen. Either way, better safe than sorry.
            if (AssociatedObject.SelectedItem is null)
            {
                // This is a hack to preserve changes made by the combo box's TextBox.
                DependencyPropertyDescriptor textProperty = FromProperty(ComboBox.TextProperty, typeof(ComboBox));
                textProperty.AddValueChanged(AssociatedObject, HandleTextChanged);
                // The flag is raised after the handler is added, so HandleTextChanged only acts on
                // a change that follows this point.
                m_inSelectionChanged = true;

                // Preserve TextBox changes
                m_preservedText = this.AssociatedObject.Text;
            }
        }

        private void HandleTextChanged(object sender, EventArgs e)
        {
            if (!m_inSelectionChanged)
                return;

            // The one-shot handler is removed before Text is written back, so that write does not
            // trigger it again. The finally block clears the flag even if the write throws.
            try
            {
                // Selection changed event handler
                DependencyPropertyDescriptor textProperty = FromProperty(ComboBox.TextProperty, typeof(ComboBox));
                textProperty.RemoveValueChanged(AssociatedObject, HandleTextChanged);

                // This will preserve changes made by the combo box's TextBox. That's it!
                if (m_preservedText is not null)
                    this.AssociatedObject.Text = m_preservedText;
            }
            finally
            {
                m_inSelectionChanged = false;
            }
        }

        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            // Explicitly call comboBox's BindingExpression set the text property if Enter is pressed.
            if (e.Key == Key.Enter)
            {
                AssociatedObject.GetBindingExpression(ComboBox.TextProperty)?.UpdateSource();
                e.Handled = true;
            }
        }

        private void HandleLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Explicitly call comboBox's BindingExpression set the text property if comboBox lost focus.
            this.AssociatedObject.GetBindingExpression(ComboBox.TextProperty)?.UpdateSource();
        }
    }
}
