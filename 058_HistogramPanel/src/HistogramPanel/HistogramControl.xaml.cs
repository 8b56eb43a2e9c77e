/*
 * Handles mouse input on the histogram's overlay canvas. Hovering keeps a tooltip next to the
 * pointer and passes hit-test results to the view model. A left-button drag draws a feedback
 * rectangle and, on release, zooms the view model's HistogramRange to the dragged horizontal span.
 * A right-button release steps back one zoom, or asks for the full range once there is nothing to
 * undo. The dragging and right-button flags keep the tooltip closed while either gesture is under
 * way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HistogramPanel.Properties;
using calnera.shareui.controls;

namespace HistogramPanel
{
   public partial class HistogramControl : UserControl
   {
      bool m_isDragging = false;
      bool m_isRightMouseDown = false;
      Point m_mouseDownPos;
      Point m_lastMousePos;
      readonly Cursor m_zoomInCursor;
      readonly Cursor m_zoomOutCursor;

      /// <summary>
      /// Holds the range each left-drag zoom replaced, newest on top, so that each right-button
      /// release can restore one of them.
      /// </summary>
      readonly Stack<HistogramIntensityRange> m_zoomStack = new Stack<HistogramIntensityRange>();

      public HistogramControl()
      {
         InitializeComponent();

         m_zoomInCursor = new Cursor(new MemoryStream(Properties.Resources.zoomInCursor));
         m_zoomOutCursor = new Cursor(new MemoryStream(Properties.Resources.zoomOutCursor));
         overlayCanvas.Cursor = Cursors.Cross;
      }

      private void Canvas_MouseEnter(object sender, MouseEventArgs e)
      {
         OpenToolTip();
      }

      private void Canvas_MouseLeave(object sender, MouseEventArgs e)
      {
         CloseToolTip();
      }

      private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
      {
         // The drag starts only if capture succeeds, because capture keeps the button-up event
         // coming even when the pointer has left the canvas.
         if (overlayCanvas.CaptureMouse())
         {
            m_mouseDownPos = e.GetPosition(overlayCanvas);
            m_lastMousePos = m_mouseDownPos;
            m_isDragging = true;
            UpdateRect();

            zoomInFeedback.Visibility = Visibility.Visible;
            overlayCanvas.Cursor = m_zoomInCursor;
         }

         CloseToolTip();
      }

      private void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
      {
         if (m_isDragging)
         {
            m_isDragging = false;
            zoomInFeedback.Visibility = Visibility.Collapsed;
            overlayCanvas.ReleaseMouseCapture();
            overlayCanvas.Cursor = Cursors.Cross;

            SetNewRange();
         }
      }

      private void Canvas_MouseMove(object sender, MouseEventArgs e)
      {
         var pos = Mouse.GetPosition(overlayCanvas);

         if (m_isDragging)
         {
            m_lastMousePos = pos;
            UpdateRect();
         }
         else
         {
            var viewModel = DataContext as HistogramViewModel;
            if (viewModel != null)
            {
               OpenToolTip();

               // These offsets are relative to the canvas, since OpenToolTip sets RelativePoint
               // placement on it.
               tooltip.VerticalOffset = pos.Y + 10d;
               tooltip.HorizontalOffset = pos.X;

               var hitTestResult = HistogramView.HistogramHitTest(pos);
               viewModel.HitTestResult = hitTestResult;
            }
         }
      }

      private void Canvas_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
      {
         if (!m_isDragging)
         {
            // A right press only shows the zoom-out cursor; the range is changed on release.
            m_isRightMouseDown = true;
            overlayCanvas.Cursor = m_zoomOutCursor;
         }

         CloseToolTip();
         e.Handled = true;
      }

      private void Canvas_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
      {
         // One release undoes one zoom level; with an empty stack it runs the view model's
         // UseFullRange command, if it has one.
         if (m_zoomStack.Count > 0)
         {
            var range = m_zoomStack.Pop();
            if (DataContext is HistogramViewModel viewModel)
            {
               viewModel.HistogramRange = range;
            }
         }
         else
         {
            ResetRange();
         }

         if (m_isRightMouseDown)
         {
            m_isRightMouseDown = false;
            overlayCanvas.Cursor = Cursors.Cross;
         }

         e.Handled = true;
      }

      private void OpenToolTip()
      {
         // The tooltip is not reopened during a drag or while the right button is held, even
         // though mouse moves and enters keep calling this.
         if (!tooltip.IsOpen && !m_isDragging && !m_isRightMouseDown)
         {
            tooltip.IsOpen = true;
            tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.RelativePoint;
            tooltip.PlacementTarget = overlayCanvas;
         }
      }

      private void CloseToolTip()
      {
         tooltip.IsOpen = false;
      }

      private void SetNewRange()
      {
         var viewModel = DataContext as HistogramViewModel;
         if (viewModel != null && viewModel.Histogram != null)
         {
            // This maps the clamped pixel span linearly onto the current range. For example, with
            // canvas width 200, Min 0, Max 1000 and Size 1000, a drag from x=50 to x=150 gives min
            // 0+1000*50/200=250 and max 1000-1000*50/200=750.
            double miny = Math.Max(Math.Min(m_lastMousePos.X, m_mouseDownPos.X), 0d);
            double maxy = Math.Min(Math.Max(m_lastMousePos.X, m_mouseDownPos.X), overlayCanvas.ActualWidth);
            var actualWidth = overlayCanvas.ActualWidth;
            var range = viewModel.HistogramRange;
            double min = range.Min + range.Size * (miny / actualWidth);
            double max = range.Max - range.Size * ((actualWidth - maxy) / actualWidth);
            // Rounding can shrink a narrow span to equal ends, which the check below then rejects.
            if (viewModel.UseRangeRounding)
            {
               min = Math.Round(min);
               max = Math.Round(max);
            }

            // A click without movement gives equal ends (250 and 250 with the numbers above), so
            // the range and the stack stay unchanged.
            if (max > min)
            {
               var newRange = new HistogramIntensityRange(min, max);
               // The old range is pushed before it is replaced, so a right-button release can
               // bring it back.
               m_zoomStack.Push(viewModel.HistogramRange);
               viewModel.HistogramRange = newRange;
            }
         }
      }

      private void ResetRange()
      {
         if (DataContext is HistogramViewModel viewModel)
         {
            viewModel.UseFullRange?.Execute(null);
         }
      }

      /// <summary>
      /// Stretches the feedback rectangle over the full canvas height between the press position
      /// and the current x, clamped to the canvas width.
      /// </summary>
      private void UpdateRect()
      {
         double maxWidth = overlayCanvas.ActualWidth;
         double left = Math.Clamp(Math.Min(m_lastMousePos.X, m_mouseDownPos.X), 0, maxWidth);
         double right = Math.Clamp(Math.Max(m_lastMousePos.X, m_mouseDownPos.X), 0, maxWidth);
         Canvas.SetLeft(zoomInFeedback, left);
         zoomInFeedback.Width = right - left;
         zoomInFeedback.Height = overlayCanvas.ActualHeight;
      }
   }
}
