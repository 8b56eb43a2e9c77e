/*
 * Shows a hint popup from a toggle button in its template, exposing the popup's placement,
 * offsets, size and open state as dependency properties for the template to bind. OnApplyTemplate
 * wires the optional parts PART_CloseBtn, PART_HintPopup and PART_HintButton so that closing the
 * popup, by its close button or otherwise, sets IsPopupOpen back to false and unchecks the toggle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Vision.Wpf.Controls;

public class HintButton : ContentControl
{
    public static readonly DependencyProperty PopupHorizontalOffsetProperty =
        DependencyProperty.Register("PopupHorizontalOffset", typeof(double), typeof(HintButton), new PropertyMetadata((double)0.0));
    public static readonly DependencyProperty PopupVerticalOffsetProperty =
        DependencyProperty.Register("PopupVerticalOffset", typeof(double), typeof(HintButton), new PropertyMetadata((double)0.0));
    public static readonly DependencyProperty PopupPlacementProperty =
        DependencyProperty.Register("PopupPlacement", typeof(System.Windows.Controls.Primitives.PlacementMode), typeof(HintButton), new PropertyMetadata(System.Windows.Controls.Primitives.PlacementMode.Bottom));
    /// <summary>
    /// Binds two-way by default so a template binding can write the popup's open state back to this
    /// property.
    /// </summary>
    public static readonly DependencyProperty IsPopupOpenProperty =
        DependencyProperty.Register("IsPopupOpen", typeof(bool), typeof(HintButton), new FrameworkPropertyMetadata((bool)false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
    /// <summary>
    /// NaN, the default, leaves the popup width to automatic sizing; PopupHeight below works the
    /// same way.
    /// </summary>
    public static readonly DependencyProperty PopupWidthProperty =
        DependencyProperty.Register("PopupWidth", typeof(double), typeof(HintButton), new PropertyMetadata(double.NaN));
    public static readonly DependencyProperty PopupHeightProperty =
        DependencyProperty.Register("PopupHeight", typeof(double), typeof(HintButton), new PropertyMetadata(double.NaN));

    public double PopupHorizontalOffset
    {
        get { return (double)GetValue(PopupHorizontalOffsetProperty); }
        set { SetValue(PopupHorizontalOffsetProperty, value); }
    }

    public double PopupVerticalOffset
    {
        get { return (double)GetValue(PopupVerticalOffsetProperty); }
        set { SetValue(PopupVerticalOffsetProperty, value); }
    }

    public System.Windows.Controls.Primitives.PlacementMode PopupPlacement
    {
        get { return (System.Windows.Controls.Primitives.PlacementMode)GetValue(PopupPlacementProperty); }
        set { SetValue(PopupPlacementProperty, value); }
    }

    public bool IsPopupOpen
    {
        get { return (bool)GetValue(IsPopupOpenProperty); }
        set { SetValue(IsPopupOpenProperty, value); }
    }

    public double PopupWidth
    {
        get { return (double)GetValue(PopupWidthProperty); }
        set { SetValue(PopupWidthProperty, value); }
    }

    public double PopupHeight
    {
        get { return (double)GetValue(PopupHeightProperty); }
        set { SetValue(PopupHeightProperty, value); }
    }

    static HintButton()
    {
        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(HintButton), new FrameworkPropertyMetadata(typeof(HintButton)));
    }

    /// <summary>
    /// Parts are looked up on each template application and each one is optional; a missing part
    /// only leaves out its own wiring.
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        var button = this.GetTemplateChild("PART_CloseBtn") as Button;
        if (button is not null)
        {
            button.Click += (s, e) =>
            {
                this.IsPopupOpen = false;

            };
        }

        var popup = this.GetTemplateChild("PART_HintPopup") as System.Windows.Controls.Primitives.Popup;
        if (popup is not null)
        {
            // The popup handlers are attached only when both the popup and the toggle part exist.
            var toggler = this.GetTemplateChild("PART_HintButton") as System.Windows.Controls.Primitives.ToggleButton;
            if (toggler is not null)
            {
                popup.PreviewMouseDown += Popup_PreviewMouseDown;
                popup.Closed += (s, e) =>
                {
                    // When the popup closes while the pointer is over the toggle, IsChecked is
                    // left for the toggle's own click to change; otherwise it is cleared here so
                    // toggle and popup agree.
                    if (!toggler.IsMouseOver)
                    {
                        toggler.IsChecked = false;
                    }
                    this.IsPopupOpen = false;
                };
            }
        }
    }

    /// <summary>
    /// Lets the press through while any element holds mouse capture; with no capture, the press is
    /// marked handled at the popup so its content does not receive it.
    /// </summary>
    private void Popup_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is Popup popup && Mouse.Captured is not null)
        {
            return;
        }
        e.Handled = true;
    }

}
