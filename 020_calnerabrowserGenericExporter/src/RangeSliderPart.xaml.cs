/*
 * Code-behind for a user control that exposes an integer range (Minimum, Maximum, LowerValue,
 * UpperValue) as dependency properties and flags values outside the bounds on its two text boxes.
 * Every change callback funnels into ValidateTextBox, which runs a RangeRule against the current
 * bounds. It then marks or clears a validation error on the matching box's Text binding and
 * updates the read-only HasErrors flag. A change of bounds rechecks both boxes, while a value
 * change rechecks only its own box. Pressing Return in a box pushes its text to the binding source
 * at once.
 */
using System.Windows;
using System.Windows.Controls;

namespace calnera.browser.GenericExporter
{
    /// <summary>
    /// Interaction logic for RangeSliderPart.xaml.
    /// </summary>
    public partial class RangeSliderPart : UserControl
    {
        public RangeSliderPart()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(RangeSliderPart), new FrameworkPropertyMetadata(null));

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// Changing Minimum revalidates both boxes through MinimumChanged, since new bounds can
        /// move an unchanged value into or out of range.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(int), typeof(RangeSliderPart), new FrameworkPropertyMetadata(0, MinimumChanged));

        public int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary>
        /// Defaults to 100, matching UpperValue's default, so the initial range of 0 to 100 spans
        /// the full bounds.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(int), typeof(RangeSliderPart), new FrameworkPropertyMetadata(100, MaximumChanged));

        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Binds two-way by default, so a XAML binding writes user edits back to its source without
        /// Mode=TwoWay; each change rechecks only the lower box.
        /// </summary>
        public static readonly DependencyProperty LowerValueProperty =
            DependencyProperty.Register("LowerValue", typeof(int), typeof(RangeSliderPart),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, LowerChanged));

        public int LowerValue
        {
            get { return (int)GetValue(LowerValueProperty); }
            set { SetValue(LowerValueProperty, value); }
        }

        /// <summary>
        /// Same two-way default as LowerValue; each change rechecks only the upper box.
        /// </summary>
        public static readonly DependencyProperty UpperValueProperty =
            DependencyProperty.Register("UpperValue", typeof(int), typeof(RangeSliderPart),
            new FrameworkPropertyMetadata(100, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, UpperChanged));

        public int UpperValue
        {
            get { return (int)GetValue(UpperValueProperty); }
            set { SetValue(UpperValueProperty, value); }
        }

        /// <summary>
        /// TickFrequency, IsSnapToTickEnabled and ShowTextBoxes have no change callbacks here and
        /// take no part in validation.
        /// </summary>
        public static readonly DependencyProperty TickFrequencyProperty =
            DependencyProperty.Register("TickFrequency", typeof(double), typeof(RangeSliderPart), new PropertyMetadata(1.0));

        public double TickFrequency
        {
            get { return (double)GetValue(TickFrequencyProperty); }
            set { SetValue(TickFrequencyProperty, value); }
        }

        public static readonly DependencyProperty IsSnapToTickEnabledProperty =
            DependencyProperty.Register("IsSnapToTickEnabled", typeof(bool), typeof(RangeSliderPart), new PropertyMetadata(false));

        public bool IsSnapToTickEnabled
        {
            get { return (bool)GetValue(IsSnapToTickEnabledProperty); }
            set { SetValue(IsSnapToTickEnabledProperty, value); }
        }

        public static readonly DependencyProperty ShowTextBoxesProperty =
            DependencyProperty.Register("ShowTextBoxes", typeof(bool), typeof(RangeSliderPart), new PropertyMetadata(true));

        public bool ShowTextBoxes
        {
            get { return (bool)GetValue(ShowTextBoxesProperty); }
            set { SetValue(ShowTextBoxesProperty, value); }
        }

        /// <summary>
        /// Registered read-only: only code holding this key, this class or a subclass, can set
        /// HasErrors, while outside code can read or bind the public HasErrorsProperty.
        /// </summary>
        private static readonly DependencyPropertyKey HasErrorsPropertyKey =
            DependencyProperty.RegisterReadOnly("HasErrors", typeof(bool), typeof(RangeSliderPart), new PropertyMetadata(false));

        public static readonly DependencyProperty HasErrorsProperty = HasErrorsPropertyKey.DependencyProperty;

        public bool HasErrors
        {
            get { return (bool)GetValue(HasErrorsProperty); }
            protected set { SetValue(HasErrorsPropertyKey, value); }
        }

        /// <summary>
        /// The cast matches because this callback is registered for RangeSliderPart as owner; the
        /// same holds for the other three callbacks.
        /// </summary>
        private static void MinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RangeSliderPart rangeSliderPart = d as RangeSliderPart;
            rangeSliderPart.ValidateTextBox(rangeSliderPart.LowerValueTb, rangeSliderPart.LowerValue);
            rangeSliderPart.ValidateTextBox(rangeSliderPart.UpperValueTb, rangeSliderPart.UpperValue);
        }

        /// <summary>
        /// Worked case: with UpperValue 80, lowering Maximum from 100 to 50 reruns both checks with
        /// Max 50, so the upper box can be marked invalid even though UpperValue never changed.
        /// </summary>
        private static void MaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RangeSliderPart rangeSliderPart = d as RangeSliderPart;
            rangeSliderPart.ValidateTextBox(rangeSliderPart.LowerValueTb, rangeSliderPart.LowerValue);
            rangeSliderPart.ValidateTextBox(rangeSliderPart.UpperValueTb, rangeSliderPart.UpperValue);
        }

        /// <summary>
        /// A value change rechecks only its own box against the current Minimum and Maximum;
        /// nothing here compares LowerValue with UpperValue.
        /// </summary>
        private static void LowerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RangeSliderPart rangeSliderPart = d as RangeSliderPart;
            rangeSliderPart.ValidateTextBox(rangeSliderPart.LowerValueTb, rangeSliderPart.LowerValue);
        }

        private static void UpperChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RangeSliderPart rangeSliderPart = d as RangeSliderPart;
            rangeSliderPart.ValidateTextBox(rangeSliderPart.UpperValueTb, rangeSliderPart.UpperValue);
        }

        /// <summary>
        /// Builds a fresh RangeRule from the current bounds on every call, so it always checks
        /// against the latest Minimum and Maximum; the rule's Validate result decides between
        /// marking and clearing the box.
        /// </summary>
        private void ValidateTextBox(TextBox tb, int value)
        {
            RangeRule val = new RangeRule();
            val.Min = Minimum;
            val.Max = Maximum;
            System.Windows.Controls.ValidationResult val2 = val.Validate((object)value, System.Globalization.CultureInfo.InvariantCulture);
            if (!val2.IsValid)
            {
                // A null box skips marking, which leaves HasErrors as it was.
                if (tb != null)
                {
                    // HasErrors is one flag shared by both boxes. A failing box always sets it, and
                    // a passing box only clears it when the other box is not marked either.
                    HasErrors = true;
                    // The error is tied to the rule and to the box's Text binding expression, and
                    // its content is the rule's message; Validation then reports it for that box.
                    System.Windows.Controls.ValidationError val3 = new System.Windows.Controls.ValidationError((System.Windows.Controls.ValidationRule)(object)val, (object)tb.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty));
                    val3.ErrorContent = (object)(string)val2.ErrorContent;
                    System.Windows.Controls.Validation.MarkInvalid((System.Windows.Data.BindingExpressionBase)tb.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty), val3);
                }
            }
            else
            {
                // Clearing must come before the recompute below, or this box's stale error would
                // keep HasErrors true.
                System.Windows.Controls.Validation.ClearInvalid((System.Windows.Data.BindingExpressionBase)tb.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty));
                HasErrors = System.Windows.Controls.Validation.GetHasError(LowerValueTb) || System.Windows.Controls.Validation.GetHasError(UpperValueTb);
            }
        }

        private void HandleKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Return commits the typed text immediately instead of waiting for the binding's own
            // update trigger; the sender must be a TextBox, or the cast throws.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                System.Windows.DependencyProperty textBoxTextProperty = System.Windows.Controls.TextBox.TextProperty;
                System.Windows.Data.BindingExpression expression = System.Windows.Data.BindingOperations.GetBindingExpression((System.Windows.DependencyObject)(System.Windows.Controls.TextBox)sender, textBoxTextProperty);
                if (expression != null)
                {
                    ((System.Windows.Data.BindingExpressionBase)expression).UpdateSource();
                }
                // Marking the key handled stops the Return from routing further, and this happens
                // even when the box has no binding.
                e.Handled = true;
            }
        }
    }

}
