/*
 * Hosts interactive tools on a double-buffered control and routes input and painting to them.
 * Tools are kept sorted by ascending priority. Each tool gets a back-reference to the canvas when
 * added and loses it when removed. A tool can claim exclusive focus through RequestFocus; mouse
 * and key events then go only to that tool until it calls ClearFocus or is removed. Without a
 * focus holder, every active tool receives each event in priority order. Tools report the cursor
 * they want through the event object, and the canvas applies it after dispatch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Security.Policy;
using System.Windows.Forms;

namespace calnera.curvecontrol
{
    [DesignerCategory("Generic")]
    public class Canvas : Control
    {
        /// <summary>
        /// Tools paired with their priority, kept in ascending priority order by AddTool, so a
        /// lower number is dispatched and painted earlier.
        /// </summary>
        private List<PriorityItem<ToolBase>> m_items = new List<PriorityItem<ToolBase>>();
        /// <summary>
        /// The tool holding exclusive input, or null when events are broadcast to all active tools.
        /// </summary>
        private ToolBase m_focus;
        

        public Canvas()
        {
            // Double buffering with all painting done in WM_PAINT avoids flicker when tools redraw
            // often, and ResizeRedraw repaints the whole surface on every size change.
            SetStyle(
                ControlStyles.DoubleBuffer |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.StandardClick |
                ControlStyles.ResizeRedraw |
                ControlStyles.UserPaint, true);
        }

        public void AddTool(ToolBase controller, int priority)
        {
            m_items.Add(new PriorityItem<ToolBase>(priority, controller));
            // Re-sorting after each add keeps dispatch order by priority; List.Sort is not stable,
            // so tools with equal priority have no guaranteed relative order.
            m_items.Sort((a, b) => a.Priority - b.Priority);
            controller.Canvas = this;
        }

        public void RemoveTool(ToolBase controller)
        {
            // Only the first matching entry is removed; if the tool is not registered nothing
            // changes, not even its Canvas reference.
            int i = m_items.FindIndex(x => x.Item == controller);
            if (i >= 0)
            {
                controller.Canvas = null;
                m_items.RemoveAt(i);
                // A removed tool must not keep focus, or all input would keep going to a tool the
                // canvas no longer lists.
                if (m_focus == controller)
                {
                    m_focus = null;
                }
            }
        }

        public void RemoveAllTools()
        {
            for (int i = 0; i < m_items.Count; i++)
            {
                m_items[i].Item.Canvas = null;
            }
            m_items.Clear();
            m_focus = null;
        }

        /// <summary>
        /// Grants focus only if nobody holds it. Returns true when the caller holds focus
        /// afterwards, including when it already did, and false for null or when another tool holds
        /// it.
        /// </summary>
        internal bool RequestFocus(ToolBase controller)
        {
            if (controller == null) return false;
            if (m_focus == null)
            {
                m_focus = controller;
            }
            return m_focus == controller;
        }

        internal void ClearFocus(ToolBase controller)
        {
            // Only the holder can release focus, so a call from any other tool is ignored.
            if (m_focus == controller)
            {
                m_focus = null;
            }
        }

        internal IEnumerable<ToolBase> ActiveTools
        {
            get
            {
                // Evaluated lazily on each enumeration, so a tool that toggles Active is picked up
                // by the next event without being registered again.
                return m_items.Where(x => x.Item.Active).Select(x => x.Item);
            }
        }

        protected override void OnMouseDown(MouseEventArgs _e)
        {
            // Taking keyboard focus on a click lets the later OnKeyDown and OnKeyUp calls reach
            // the tools.
            Focus();
            CursorMouseEvent e = new CursorMouseEvent(this, _e);
            if (m_focus != null)
            {
                m_focus.handleMouseDown(this, e);
            }
            else
            {
                foreach (ToolBase tool in ActiveTools)
                {
                    tool.handleMouseDown(this, e);
                }
            }
            // A null cursor means no tool asked for one, so the default arrow is restored; the
            // same rule follows each mouse and key dispatch below.
            Cursor = e.Cursor == null ? Cursors.Default : e.Cursor;
        }

        protected override void OnMouseMove(MouseEventArgs _e)
        {
            CursorMouseEvent e = new CursorMouseEvent(this, _e);
            if (m_focus != null)
            {
                m_focus.handleMouseMove(this, e);
            }
            else
            {
                foreach (ToolBase tool in ActiveTools)
                {
                    tool.handleMouseMove(this, e);
                }
            }
            Cursor = e.Cursor == null ? Cursors.Default : e.Cursor;

            // Calling the base after the tools raises the public MouseMove event for outside
            // subscribers once the tools have seen the move.
            base.OnMouseMove(_e);
        }

        protected override void OnMouseUp(MouseEventArgs _e)
        {
            CursorMouseEvent e = new CursorMouseEvent(this, _e);
            if (m_focus != null)
            {
                m_focus.handleMouseUp(this, e);
            }
            else
            {
                foreach (ToolBase tool in ActiveTools)
                {
                    tool.handleMouseUp(this, e);
                }
            }
            Cursor = e.Cursor == null ? Cursors.Default : e.Cursor;
        }

        protected override void OnKeyDown(KeyEventArgs _e)
        {
            CursorKeyEvent e = new CursorKeyEvent(_e);
            if (m_focus != null)
            {
                m_focus.handleKeyDown(this, e);
            }
            else
            {
                foreach (ToolBase tool in ActiveTools)
                {
                    tool.handleKeyDown(this, e);
                }
            }
            Cursor = e.Cursor == null ? Cursors.Default : e.Cursor;
        }

        protected override void OnKeyUp(KeyEventArgs _e)
        {
            CursorKeyEvent e = new CursorKeyEvent(_e);
            if (m_focus != null)
            {
                m_focus.handleKeyUp(this, e);
            }
            else
            {
                foreach (ToolBase tool in ActiveTools)
                {
                    tool.handleKeyUp(this, e);
                }
            }
            Cursor = e.Cursor == null ? Cursors.Default : e.Cursor;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            // Here the base runs first, so MouseLeave subscribers see the event before the tools
            // do; no cursor is applied after this dispatch.
            base.OnMouseLeave(e);
            if (m_focus != null)
            {
                m_focus.handleMouseLeave(this, e);
            }
            else
            {
                foreach (ToolBase tool in ActiveTools)
                {
                    tool.handleMouseLeave(this, e);
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The base raises the Paint event first, so whatever its subscribers draw lies
            // underneath. The tools then paint on top in ascending priority, all active ones
            // regardless of focus.
            base.OnPaint(e);
            foreach (ToolBase tool in ActiveTools)
            {
                tool.Paint(e);
            }
        }

        /// <summary>
        /// Draws the message in dark red on a black bar across the top, writing straight to the
        /// screen with CreateGraphics rather than through OnPaint, so a later repaint can cover it.
        /// The bar starts one pixel above and left of (8,8) and spans the width minus 16; on a 379
        /// pixel wide control it runs from x 7 to 370. Any exception while drawing is swallowed.
        /// </summary>
        internal void PrintError(String error)
        {
            BrowserUI.RunAsync(() =>
            {
                try
                {
                    using (Graphics graphics = this.CreateGraphics())
                    {
                        Point location = new Point(8, 8);
                        System.Drawing.Size size = TextRenderer.MeasureText(graphics, error, this.Font);
                        graphics.FillRectangle(Brushes.Black, location.X - 1, location.Y - 1, Width - location.X * 2,
                            size.Height + 2);
                        TextRenderer.DrawText(graphics, error, this.Font, location, Color.DarkRed);
                    }
                }
                catch
                {
                }
            });
        }
    }
}
