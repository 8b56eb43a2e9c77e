/*
 * Stacks the children of a VerticalFlowPanel top to bottom at full client width, honouring the
 * vertical scroll offset. Child 0 is a filler that gets the space below the last item, and child 1
 * is the insert mark. The mark is laid out only when InsertMarkIndex is at least 0, in which case
 * it is spliced in among the items. A first pass measures the total height to decide whether the
 * scroll bar takes width, and a second pass sets the bounds.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using System.Drawing;

namespace BrowserControls.VerticalFlowLayout
{
    internal class VerticalFlowPanelLayoutEngine : LayoutEngine
    {
        public static VerticalFlowPanelLayoutEngine Instance = new VerticalFlowPanelLayoutEngine();

        public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
        {
            VerticalFlowPanel layoutPanel = container as VerticalFlowPanel;
            // Any other container falls back to the default engine.
            if (layoutPanel == null) return base.Layout(container, layoutEventArgs);

            Size clientSize = layoutPanel.ClientSize;
            // The scroll bar width is added back so the measuring pass starts from the full width.
            if (layoutPanel.VerticalScroll.Visible) clientSize.Width += SystemInformation.VerticalScrollBarWidth;

            int childCount = layoutPanel.Controls.Count;

            Control[] anyChildren = new Control[childCount];
            layoutPanel.Controls.CopyTo(anyChildren, 0);

            // is there an empty item that should be used?
            Control emptyItem = childCount == 0 ? null : anyChildren[0];

            int first = 2;

            int insertMarkIndex = layoutPanel.InsertMarkIndex;
            // The mark index is clamped to the item count and the mark is spliced in. For example,
            // with filler, mark, A, B and C and an index of 1, the result is A, mark, B, C. The
            // filler is dropped from the array, so first becomes 0.
            if (insertMarkIndex > -1 && childCount > 2)
            {
                insertMarkIndex = Math.Min(childCount - 2, insertMarkIndex);
                Control[] children2 = new Control[(int)childCount - 1];

                Array.Copy(anyChildren, 2, children2, 0, insertMarkIndex);
                children2[insertMarkIndex] = anyChildren[1];
                Array.Copy(anyChildren, 2 + insertMarkIndex, children2, insertMarkIndex + 1, childCount - (2 + insertMarkIndex));

                anyChildren = children2;
                childCount = (int)anyChildren.Length;

                first = 0;
            }

            int pos = 0;
            Rectangle bounds = Rectangle.Empty;

            for (int i = first; i < childCount; i++)
            {
                Control control = anyChildren[i];
                if (!control.Visible) continue;
                bounds.Y = pos;
                if (control.AutoSize) bounds.Size = control.GetPreferredSize(clientSize);
                else bounds.Height = control.Height;

                pos = bounds.Bottom;
            }

            // When the items are taller than the client area, the scroll bar's width is removed
            // before the real layout.
            if (pos > clientSize.Height) clientSize.Width -= SystemInformation.VerticalScrollBarWidth;
            // Positions start above the top by the scroll offset.
            pos = -layoutPanel.VerticalScroll.Value;

            for (int i = first; i < childCount; i++)
            {
                Control control = anyChildren[i];
                if (!control.Visible) continue;
                bounds.X = 0;
                bounds.Y = pos;
                if (control.AutoSize)
                {
                    bounds.Size = control.GetPreferredSize(clientSize);
                    bounds.Width = clientSize.Width;
                }
                else
                {
                    bounds.Height = control.Height;
                    bounds.Width = clientSize.Width;
                }
                control.Bounds = bounds;

                pos = bounds.Bottom;
            }
            // The filler gets the rest of the visible height below the last item, or zero when
            // there is none.
            int fillHeight = Math.Max(0, clientSize.Height - (pos + layoutPanel.VerticalScroll.Value));
            if (childCount > 0) emptyItem.Bounds = new Rectangle(0, pos, clientSize.Width, fillHeight);

            return true;
        }
    }
}
