/*
 * Attaches itself as a thumb's tooltip and follows the thumb while it is dragged. It opens when a
 * drag starts and records the thumb's screen Y. On each drag step it moves its VerticalOffset by
 * the distance the thumb has moved on screen. It closes and resets the offset when the drag
 * completes.
 */
namespace Vision.Wpf.Controls {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    public class ChannelBarThumbTooltip : ToolTip {
        private readonly Thumb m_parentThumb;
        private double m_startDragPosition;
        /// <summary>
        /// The constructor assigns this object to parentThumb.ToolTip, so the caller does not need
        /// to keep the reference.
        /// </summary>
        public ChannelBarThumbTooltip(Thumb parentThumb) {
            m_parentThumb = parentThumb;
            m_parentThumb.ToolTip = this;

            m_parentThumb.MouseEnter         += ParentMouseEnter;
            m_parentThumb.DragStarted        += ParentDragStarted;
            m_parentThumb.DragDelta          += M_parentThumb_DragDelta;
            m_parentThumb.DragCompleted      += M_parentThumb_DragCompleted;
        }

        private void M_parentThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            IsOpen = false;
            VerticalOffset = 0;
        }

        private void M_parentThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // The offset is rounded to whole units. For example, a start of 300 and a current Y of
            // 342.6 give an offset of 43.
            VerticalOffset = Math.Round(m_parentThumb.PointToScreen(new Point(0, 0)).Y - 
                m_startDragPosition);
        }

        /// <summary>
        /// Resets the offset so that a hover tooltip opens at its normal position and not at the
        /// offset left from a drag.
        /// </summary>
        private void ParentMouseEnter(object sender, MouseEventArgs e) {
            VerticalOffset = 0d;
        }

        private void ParentDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e) {
            IsOpen = true;
            
            m_startDragPosition = m_parentThumb.PointToScreen(new Point(0, 0)).Y;
        }
    }
}
