using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace calnera.analysisui.multiRunPanel;

/// <summary>
/// A popup that opens instead of the target's tooltip and stays open while the mouse is over the
/// target or the popup itself.
/// </summary>
public class PopupWithTimer : Popup
{
    static PopupWithTimer()
    {
        // Hooking the PlacementTarget change lets the tooltip-opening handler be moved from the
        // old target to the new one.
        PlacementTargetProperty.OverrideMetadata(typeof(PopupWithTimer), new FrameworkPropertyMetadata(null,
        new PropertyChangedCallback(OnPlacementTargetChanged)));
    }

    private static void OnPlacementTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((PopupWithTimer)d).OnPlacementTargetChanged(e.NewValue);
    }

    private readonly DispatcherTimer mouseLeaveTimer;

    public PopupWithTimer()
    {
        //Create Timer
        mouseLeaveTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 100),
                   DispatcherPriority.Background, OnTimerElapsed, Dispatcher);
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);

        //Stop Timer
        mouseLeaveTimer.Stop();
    }

    //Ignore left button down inside popup
    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        e.Handled = true;
    }

    private FrameworkElement placementTarget;
    private void OnPlacementTargetChanged(object newValue)
    {
        //Remove MouseOver Handler
        if (placementTarget != null)
            ToolTipService.RemoveToolTipOpeningHandler(placementTarget, OpenPopup);

        //Add MouseOver Handler
        placementTarget = newValue as FrameworkElement;
        if (placementTarget != null)
        {
            ToolTipService.AddToolTipOpeningHandler(placementTarget, OpenPopup);
        }
        //Clear handler
        else
            placementTarget = null;
    }


    private void OpenPopup(object sender, ToolTipEventArgs e)
    {
        // Marking the tooltip event handled stops the normal tooltip from showing; this popup is
        // shown in its place.
        e.Handled = true;

        //Open Popup
        this.StaysOpen = false;

        // we want to be a tooltip and close on mouse leave for the target element
        // but we also want to be visible when the mouse actually goes inside the popup
        // in this case we want the popup stays open until the mouse goes also out of it.

        this.IsOpen = true;

        //Start MouseLeaveTimer
        mouseLeaveTimer.Start();
    }

    private int counter = 0;
    /// <summary>
    /// Ticks every 100 ms; the popup closes after six straight ticks with the mouse outside, about
    /// 600 ms.
    /// </summary>
    private void OnTimerElapsed(object sender, EventArgs e)
    {
        //Restart counting while mouse is inside popup or target
        if (MouseInTargetOrPopup())
            this.counter = 0;

        //Close Popup after several ticks outside popup and target
        if (++this.counter > 5)
        {
            this.IsOpen = false;
            this.counter = 0;
        }
    }

    private bool MouseInTargetOrPopup()
    {
        //Check Target
        if (placementTarget ==  null)
        {
            return false;
        }
        Point mousePosition = Mouse.GetPosition(placementTarget);
        // The target is hit-tested by bounds in its own coordinates, so this still works when
        // child elements or the popup take the mouse.
        bool mouseOverTarget = mousePosition.X >= 0 && mousePosition.Y >= 0 && mousePosition.X <= placementTarget.ActualWidth && mousePosition.Y <= placementTarget.ActualHeight;

        //Check Popup    
        bool mouseOverPopup = Child.IsMouseOver;

        //Check Target or Popup
        return mouseOverTarget || mouseOverPopup;

    }
}
