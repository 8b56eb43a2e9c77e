/*
 * Holds the viewport and a priority-ordered list of drawable extensions. It paints a background,
 * an optional quarter grid and then each active extension. Assigning the viewport raises
 * ViewportChanged only on a change. Content changes reported by an extension are forwarded through
 * Changed with the model as sender. Adding an extension makes this model its Base and subscribes
 * to it, and removing it undoes both.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace calnera.curvecontrol
{
    /// <summary>
    /// The MultiCurve model contains a Viewport that defines the area over which to draw. 
    /// Multiple IModelExtensions define contents to draw using this Viewport.
    /// </summary>
    public class MultiCurveModel
    {
        private Viewport m_viewport;
        private List<PriorityItem<IModelExtension>> m_extensions = new List<PriorityItem<IModelExtension>>();

        public MultiCurveModel()
        {
            CanvasBackColor = Color.Black;
            ShowGrid = true;
        }

        public Viewport Viewport
        {
            get
            {
                return m_viewport;
            }
            set
            {
                // An equal viewport raises nothing, so a handler that writes back an unchanged
                // viewport does not start another round of updates.
                if (m_viewport != value )
                {
                    m_viewport = value;
                    if (ViewportChanged != null)
                        ViewportChanged(this, EventArgs.Empty);
                }
            }
        }

        public void Add(IModelExtension extension, int priority)
        {
            m_extensions.Add(new PriorityItem<IModelExtension>(priority, extension));
            // Ascending priority means lower numbers paint first and higher ones end up on top;
            // equal priorities have no guaranteed order because List.Sort is not stable.
            m_extensions.Sort((a, b) => a.Priority - b.Priority);
            // Adding the same extension twice creates two entries and two subscriptions, so its
            // changes are forwarded twice; each Remove call takes away one of each.
            extension.ModelChanged += OnExtensionModelChanged;
            extension.Base = this;
        }

        public event EventHandler<ModelChangedEventArgs>? Changed;

        private void OnExtensionModelChanged(object? sender, ModelChangedEventArgs e)
        {
            Changed?.Invoke(this, e);
        }

        public void Remove(IModelExtension extension)
        {
            int i = m_extensions.FindIndex(x => x.Item == extension); 
            if (i >= 0)
            {
                extension.Base = null;
                extension.ModelChanged -= OnExtensionModelChanged;
                m_extensions.RemoveAt(i);
            }
        }

        public void RemoveAll()
        {
            for (int i = 0; i < m_extensions.Count; i++)
            {
                m_extensions[i].Item.ModelChanged -= OnExtensionModelChanged;
                m_extensions[i].Item.Base = null;
            }
            m_extensions.Clear();
        }

        public event EventHandler ViewportChanged;
        public Color CanvasBackColor { get; set; }
        public bool ShowGrid { get; set; }

        public virtual void Paint(PaintEventArgs e)
        {            
            // The background covers ViewSize plus one pixel in each direction from the origin,
            // which matches the size of the control's padded clip.
            RectangleF clip = new System.Drawing.RectangleF(
                (0), (0), Viewport.ViewSize.Width + 1, Viewport.ViewSize.Height + 1);
            using SolidBrush brush = new SolidBrush(CanvasBackColor);
            e.Graphics.FillRectangle(brush, clip);
            if(ShowGrid)
            {
                using Pen pen = new Pen(Color.FromArgb(128, System.Drawing.Color.White));
                pen.DashStyle = DashStyle.Dot;
                e.Graphics.DrawLine(pen, (1.0f * clip.Width / 4), clip.Y, (1.0f * clip.Width / 4), clip.Height);
                e.Graphics.DrawLine(pen, (2.0f * clip.Width / 4), clip.Y, (2.0f * clip.Width / 4), clip.Height);
                e.Graphics.DrawLine(pen, (3.0f * clip.Width / 4), clip.Y, (3.0f * clip.Width / 4), clip.Height);
                e.Graphics.DrawLine(pen, clip.X, (1.0f * clip.Height / 4), clip.Width, (1.0f * clip.Height / 4));
                e.Graphics.DrawLine(pen, clip.X, (2.0f * clip.Height / 4), clip.Width, (2.0f * clip.Height / 4));
                e.Graphics.DrawLine(pen, clip.X, (3.0f * clip.Height / 4), clip.Width, (3.0f * clip.Height / 4));
            }
            // Extensions draw after the grid, so they cover it.
            PaintExtensions(e);
        }

        protected virtual void PaintExtensions(PaintEventArgs e)
        {
            foreach (PriorityItem<IModelExtension> item in m_extensions)
            {
                // Inactive extensions stay registered and subscribed but are skipped when
                // painting.
                if (item.Item.Active)
                {
                    item.Item.PaintExtension(e);
                }
            }
        }        
    }
}
