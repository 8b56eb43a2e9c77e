/*
 * Lets the mouse wheel move a focused Slider. With snapping to ticks enabled and a Ticks
 * collection, each wheel event moves to the neighbouring tick; otherwise it moves by LargeChange.
 * IsDirectionReversed flips the direction so the wheel follows the slider's visual orientation.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Xaml.Behaviors;

namespace Vision.Wpf.Controls
{
    [SuppressMessage("Style", "IDE1006:Benennungsstile", Justification = "<Pending>")]
    public class SliderMouseWheelBehavior : Behavior<Slider>
    {
        Slider Slider => AssociatedObject;

        protected override void OnAttached()
        {
            base.OnAttached();
            Slider.PreviewMouseWheel += Slider_PreviewMouseWheel;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
           Slider.PreviewMouseWheel -= Slider_PreviewMouseWheel;
        }

        private void Slider_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // An unfocused slider ignores the wheel and leaves the event unhandled, so scrolling
            // over it still reaches parents such as a ScrollViewer.
            if (Slider.IsFocused)
            {
                // Sign reduces any delta, such as 120 or -240, to 1 or -1, so each wheel event
                // moves one step.
                var direction = Math.Sign(e.Delta);
                var invertDeltaIfNeeded = Slider.IsDirectionReversed ? -1 : 1;
                var tickCollection = Slider.Ticks;
                if (tickCollection.Count > 0 && Slider.IsSnapToTickEnabled)
                {
                    // IndexOf needs an exact match; a Value lying between ticks gives -1, and then
                    // nothing changes and the event stays unhandled.
                    var currentTick = tickCollection.IndexOf(Slider.Value);
                    if (currentTick > -1)
                    {
                        var newTick = currentTick + direction*invertDeltaIfNeeded;
                        // With ticks [0, 5, 10] and Value 10, one step up gives index 3, clamped
                        // back to 2, so the value stays at 10.
                        newTick = Math.Clamp(newTick, 0, tickCollection.Count - 1);
                        Slider.Value = tickCollection[newTick];
                        e.Handled = true;
                    }
                }
                else
                {
                    // RangeBase coerces Value into Minimum..Maximum, so steps past either end stop
                    // at the limit.
                    Slider.Value += Slider.LargeChange *direction *invertDeltaIfNeeded;
                    e.Handled = true;
                }
            }
        }
    }
}
