/*
 * Pans a ScrollViewer by dragging with a configurable mouse button, middle by default. A press
 * records the pointer position and the scroll offsets, sets the panning cursor and captures the
 * mouse. Once the pointer moves past the system drag threshold, each move scrolls opposite to the
 * pointer's offset from the start. Releasing the button or losing capture ends the drag and
 * restores the cursor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace Vision.Wpf.Controls
{
    public class ScrollViewerPanningBehavior : Behavior<ScrollViewer>
    {
        public static readonly DependencyProperty MouseButtonProperty =
            DependencyProperty.Register(nameof(MouseButton), typeof(MouseButton), typeof(ScrollViewer), new PropertyMetadata(MouseButton.Middle));

        private ScrollViewer ScrollViewer => this.AssociatedObject;

        /// <summary>
        /// isDragging runs from the press to the release or capture loss. panningStarted latches
        /// once the threshold is passed, so small jitter after a press does not scroll.
        /// </summary>
        private bool isDragging;
        private bool panningStarted;
        private Point dragStartPosition;
        private Point scrollBarStartOffset;
        private Cursor? panningCursor;

        public MouseButton MouseButton
        {
            get => (MouseButton)GetValue(MouseButtonProperty);
            set => SetValue(MouseButtonProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            ScrollViewer.MouseDown += ScrollViewer_MouseDown;
            ScrollViewer.MouseMove += ScrollViewer_MouseMove;
            ScrollViewer.MouseUp += ScrollViewer_MouseUp;
            ScrollViewer.LostMouseCapture += ScrollViewer_LostMouseCapture;

            // Loads the cursor from an application resource. If that throws for any reason, the
            // standard ScrollAll cursor is used instead.
            try
            {
                //https://docs.microsoft.com/en-us/openspecs/dotnet_standards/ms-netod/c03622cd-ce36-43ee-9fe7-c797976454ae
                panningCursor = new Cursor(Application.GetResourceStream(new Uri("pack://application:,,,/Vision.Wpf.Theme;component/Cursors/hand_closed_cursor.cur")).Stream);
            }
            catch
            {
                panningCursor = Cursors.ScrollAll;
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            ScrollViewer.MouseDown -= ScrollViewer_MouseDown;
            ScrollViewer.MouseMove -= ScrollViewer_MouseMove;
            ScrollViewer.MouseUp -= ScrollViewer_MouseUp;
            ScrollViewer.LostMouseCapture -= ScrollViewer_LostMouseCapture;
        }

        private void ScrollViewer_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Presses of other buttons are left unhandled for the ScrollViewer.
            if (e.ChangedButton == MouseButton && e.ButtonState == MouseButtonState.Pressed)
            {
                isDragging = true;
                dragStartPosition = e.GetPosition(ScrollViewer);
                scrollBarStartOffset = new Point(ScrollViewer.HorizontalOffset, ScrollViewer.VerticalOffset);
                ScrollViewer.Cursor = panningCursor;
                ScrollViewer.CaptureMouse();
                e.Handled = true;
            }
        }

        private void ScrollViewer_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging && ScrollViewer.IsMouseCaptured)
            {
                // Measured from the drag start rather than the previous move, so each move sets an
                // absolute offset instead of adding increments.
                var dragVector = e.GetPosition(ScrollViewer) - dragStartPosition;

                if (Math.Abs(dragVector.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(dragVector.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // Stays true until release, so moving back inside the threshold keeps panning.
                    panningStarted = true;
                }

                if (panningStarted)
                {
                    // For example, a start offset of (100, 50) and a drag of (30, -10) scrolls to
                    // (70, 60), so the content follows the pointer.
                    var scrollBarOffset = scrollBarStartOffset - dragVector;

                    ScrollViewer.ScrollToHorizontalOffset(scrollBarOffset.X);
                    ScrollViewer.ScrollToVerticalOffset(scrollBarOffset.Y);

                    e.Handled = true;
                }
            }
        }

        private void ScrollViewer_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (isDragging && e.ChangedButton == MouseButton && e.ButtonState == MouseButtonState.Released)
            {
                isDragging = false;
                panningStarted = false;
                ScrollViewer.Cursor = null;
                e.Handled = true;
            }

            // Releasing capture raises LostMouseCapture, which does nothing here because
            // isDragging is already false.
            if (ScrollViewer.IsMouseCaptured)
            {
                ScrollViewer.ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        private void ScrollViewer_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // Handles capture lost in other ways, such as another element taking capture, by
            // ending the drag and resetting the cursor.
            if (isDragging)
            {
                isDragging = false;
                ScrollViewer.Cursor = null;
            }
        }
    }
}
