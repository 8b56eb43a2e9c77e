/*
 * Turns a text box holding a number into a spinner: while it is focused, the mouse wheel and the
 * Up and Down keys add or subtract StepSize. The result is clamped to the optional Minimum and
 * Maximum, written back as text, and pushed to the bound source at once. Parsing and formatting
 * use the culture of the box's Language.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Xaml.Behaviors;

namespace Vision.Wpf.Controls
{
    [SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "<Pending>")]
    public class TextBoxUpDownBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// Default step is 0.5; unset Maximum or Minimum leaves that side unbounded.
        /// </summary>
        public double StepSize { get; set; } = 0.5;
        TextBox TextBox => AssociatedObject;
        public double? Maximum { get; set; }
        public double? Minimum { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            TextBox.PreviewMouseWheel += TextBox_PreviewMouseWheel;
            TextBox.PreviewKeyDown += TextBox_PreviewKeyDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            TextBox.PreviewMouseWheel -= TextBox_PreviewMouseWheel;
            TextBox.PreviewKeyDown -= TextBox_PreviewKeyDown;
        }

        private void TextBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (TextBox.IsFocused)
            {
                // Only the sign of the delta matters, so each wheel event moves exactly one step.
                double delta = e.Delta > 0 ? StepSize : -StepSize;
                ChangeValue(delta);
                e.Handled = true;
            }
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (TextBox.IsFocused)
            {
                double delta = e.Key switch
                {
                    Key.Up => StepSize,
                    Key.Down => -StepSize,
                    _ => 0
                };
                // Other keys return without marking the event handled, so normal typing and caret
                // keys still work.
                if (delta == 0) return;
                ChangeValue(delta);
                e.Handled = true;
            }
        }

        private void ChangeValue(double invert)
        {
            // In an en-US Language, "1,234.5" parses as 1234.5; text that does not parse leaves
            // the box and the source unchanged.
            if (double.TryParse(TextBox.Text, NumberStyles.Float | NumberStyles.AllowThousands, TextBox.Language.GetSpecificCulture(), out var value))
            {
                var tmp = value + invert;
                // With Maximum 10, text "9.8" and a step of 0.5, 10.3 exceeds the limit, so the
                // box shows "10".
                if (Maximum is not null && tmp > Maximum)
                {
                    TextBox.Text = Maximum.Value.ToString(TextBox.Language.GetSpecificCulture());
                }
                else if (Minimum is not null && tmp < Minimum)
                {
                    TextBox.Text = Minimum.Value.ToString(TextBox.Language.GetSpecificCulture());
                }
                else
                    TextBox.Text = tmp.ToString(TextBox.Language.GetSpecificCulture());

                // Pushing explicitly updates the source at once, whatever UpdateSourceTrigger the
                // binding uses.
                TextBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }
        }
    }
}
