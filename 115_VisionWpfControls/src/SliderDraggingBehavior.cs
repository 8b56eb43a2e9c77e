/*
 * Publishes whether the user is dragging a Slider's thumb as the bindable IsDragging property.
 * Handlers for the Thumb drag-started and drag-completed routed events are attached to the slider
 * and set the flag to true and false, so a bound source sees true exactly between the start and
 * end of each drag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Microsoft.Xaml.Behaviors;

namespace Vision.Wpf.Controls
{
    public class SliderDraggingBehavior : Behavior<Slider>
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            // The thumb lives inside the slider's template; registering on the slider catches its
            // drag events as they bubble up.
            AssociatedObject.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(DragCompleted));
            AssociatedObject.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(DragStarted));
        }

        public bool IsDragging
        {
            get
            {
                return (bool)GetValue(IsDraggingProperty);
            }
            set
            {
                SetValue(IsDraggingProperty, value);
            }
        }

        /// <summary>
        /// BindsTwoWayByDefault makes a plain binding on IsDragging push changes to the source
        /// without Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty IsDraggingProperty =
            DependencyProperty.Register(
                "IsDragging",
                typeof(bool),
                typeof(SliderDraggingBehavior),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private void DragStarted(object sender, DragStartedEventArgs e)
        {
            IsDragging = true;
        }

        private void DragCompleted(object sender, DragCompletedEventArgs e)
        {
            IsDragging = false;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // A new delegate for the same instance and method compares equal, so this removes the
            // handler added in OnAttached.
            AssociatedObject.RemoveHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(DragCompleted));
            AssociatedObject.RemoveHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(DragStarted));
        }
    }
}
