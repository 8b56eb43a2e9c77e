using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace calnera.browser.drawing
{
    /// <summary>
    /// The layers of a viewer, painted over what its control shows: the preview layer first, the
    /// feedback layer (tools' feedback) on top. A layer's repaint invalidates that area of the
    /// control; the control's paint draws the layers after the control's own painting.
    /// </summary>
    public class LayeredPane
    {
        private readonly Control m_control;
        private readonly List<Layer> m_layers = new List<Layer>();
        private readonly Layer m_previewLayer = new Layer();
        private readonly Layer m_feedbackLayer = new Layer();

        public LayeredPane(Control control)
        {
            m_control = control;
            addLayer(m_previewLayer);
            addLayer(m_feedbackLayer);
            if (m_control != null)
                m_control.Paint += onPaint;
        }

        public Control getControl()
        {
            return m_control;
        }

        public Layer getPreviewLayer()
        {
            return m_previewLayer;
        }

        public Layer getFeedbackLayer()
        {
            return m_feedbackLayer;
        }

        public Layer[] getLayers()
        {
            lock (m_layers)
            {
                return m_layers.ToArray();
            }
        }

        /// <summary>Adds a layer on top of the others.</summary>
        public void addLayer(Layer layer)
        {
            lock (m_layers)
            {
                if (m_layers.Contains(layer))
                    return;
                m_layers.Add(layer);
            }
            layer.Repaint += onLayerRepaint;
            layer.invalidateAll();
            layer.update();
        }

        public void removeLayer(Layer layer)
        {
            bool removed;
            lock (m_layers)
            {
                removed = m_layers.Remove(layer);
            }
            if (removed)
            {
                layer.Repaint -= onLayerRepaint;
                repaint(Rectangle.Empty);
            }
        }

        /// <summary>Paints the layers, bottom first.</summary>
        public void paint(Graphics graphics, Rectangle clipRectangle)
        {
            foreach (Layer layer in getLayers())
                layer.paint(graphics, clipRectangle);
        }

        /// <summary>Stops painting onto the control.</summary>
        public void dispose()
        {
            if (m_control != null)
                m_control.Paint -= onPaint;
            foreach (Layer layer in getLayers())
                layer.Repaint -= onLayerRepaint;
        }

        private void onPaint(object sender, PaintEventArgs e)
        {
            paint(e.Graphics, e.ClipRectangle);
        }

        private void onLayerRepaint(object sender, RepaintEventArgs e)
        {
            repaint(e.Region);
        }

        /// <summary>Invalidates the area of the control (all of it for an empty area), from any thread.</summary>
        private void repaint(Rectangle region)
        {
            Control control = m_control;
            if (control == null || control.IsDisposed)
                return;
            Action invalidate = () =>
            {
                if (control.IsDisposed)
                    return;
                if (region.IsEmpty)
                    control.Invalidate();
                else
                    control.Invalidate(region);
            };
            if (control.InvokeRequired)
            {
                if (control.IsHandleCreated)
                    control.BeginInvoke(invalidate);
            }
            else
            {
                invalidate();
            }
        }
    }
}
