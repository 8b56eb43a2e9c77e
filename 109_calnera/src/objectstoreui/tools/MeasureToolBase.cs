/*
 * Shared engine for interactive measurement tools. Mouse and key events build a list of points in
 * stack coordinates, and a subclass turns those points into a figure on the feedback layer,
 * labelled with a measured value. A measurement moves through None, Started and Finished. Left
 * clicks start it and add points. Mouse moves either add points while dragging or move the
 * trailing point. A right click ends it, or mouse-up where that is enabled. The subclass creates
 * the figure whenever a feedback layer is set, so createFigure runs before updateFigure can use
 * any subclass field. Viewer changes either clear the measurement or redraw it in view
 * coordinates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using calnera.browser;
using calnera.browser.drawing;
using calnera.browser.util;
using calnera.objectstore;
using static calnera.browser.ViewerContext;
using calnera.ImageAbstraction;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using calnera.objectstore.geometry;
using System.Windows.Forms;
using calnera.objectstore.figures;
using calnera.objectstore.regionmask;

namespace calnera.objectstoreui.tools
{
    internal abstract class MeasureToolBase : AbstractMouseTool
    {
        /// <summary>
        /// None means there is no measurement, Started means points are still being collected, and
        /// Finished means the shape is complete and the next left click starts over.
        /// </summary>
        private enum MeasureState
        {
            None,
            Started,
            Finished
        }

        /// <summary>
        /// Points are kept in stack coordinates, aligned to pixel centers, so they stay valid when
        /// the view pans or zooms; subclasses map them back to view coordinates when drawing.
        /// </summary>
        private List<Point> m_points = new List<Point>();
        private MeasureState m_measureState = MeasureState.None;
        private MeasureToolModel m_model;

        private Figure m_figure;

        /// <summary>
        /// Zero means no limit; a positive value caps the list, with the newest point replacing the
        /// previous last one.
        /// </summary>
        protected int MaxPoints;
        /// <summary>
        /// When set, releasing the mouse ends the measurement once at least MaxPoints points are
        /// present.
        /// </summary>
        protected bool AutoFinishOnMouseUp = false;

        public Color DefaultOutlineColor = Color.FromArgb(255, 253, 216, 56);
        /// <summary>
        /// Alpha 70 of 255 leaves the fill mostly transparent, so the image under the shape stays
        /// visible.
        /// </summary>
        public Color DefaultFillColor = Color.FromArgb(70, 252, 240, 119);

        public MeasureToolBase(MeasureToolModel model)
        {
            m_model = model;
        }

        protected override void OnFeedbackLayerChanged(Layer oldLayer, Layer newLayer)
        {
            base.OnFeedbackLayerChanged(oldLayer, newLayer);
            // The old figure is taken off its layer, the layer is redrawn without it, and the
            // figure is disposed; then a fresh figure is created for the new layer, so a figure
            // belongs to one layer at a time.
            if (oldLayer != null && m_figure != null)
            {
                oldLayer.remove(m_figure);
                oldLayer.update();
                (m_figure as IDisposable)?.Dispose();
            }

            m_figure = null;

            if(newLayer != null)
            {
                m_figure = createFigure();

                newLayer.add(m_figure);
            }
        }

        protected override void OnViewerContextChanged(ViewerContext oldViewerContext, ViewerContext newViewerContext)
        {
            base.OnViewerContextChanged(oldViewerContext, newViewerContext);
            // Points collected under another viewer context do not apply here, so the measurement
            // is reset.
            clear();
        }

        protected List<Point> Points { get { return m_points; } }

        protected void addPoint(Point p)
        {
            // Trim example with MaxPoints 2: points [A, B] plus a new point C give a count of 3,
            // and RemoveRange(1, 1) drops B, leaving [A, C], so the start point stays fixed while
            // the end point moves.
            Points.Add(Transformation.ToStack(Transformation.AlignToPixelCenter(p)));
            if (MaxPoints != 0 && Points.Count > MaxPoints)
            {
                Points.RemoveRange(MaxPoints - 1, Points.Count - MaxPoints);
            }
        }

        protected void updateLastPoint(Point p)
        {
            if(Points.Count == 0)
            {
                return;
            }
            Points[Points.Count - 1] = Transformation.ToStack(Transformation.AlignToPixelCenter(p));
        }

        protected void removeLastPoint()
        {
            // Only the trailing point that follows the mouse is dropped, and never below two
            // points, so an ended shape keeps at least its first segment.
            if (Points.Count <= 2)
            {
                return;
            }
            Points.RemoveAt(Points.Count - 1);
        }

        abstract protected Figure createFigure();
        abstract protected void updateFigure();

        protected override void OnMouseDown(object sender, MouseEventArgs e)
        {
            if(m_figure != null)
            {
                if (e.Button == MouseButtons.Left && e.Clicks == 1)
                {
                    if (m_measureState == MeasureState.Finished)
                    {
                        // A left click after a finished measurement discards it and begins a new
                        // one at the click point.
                        m_points.Clear();
                    }
                    m_measureState = MeasureState.Started;

                    addPoint(e.Location);

                    updateFigure();

                    m_figure.Visible = true;
                }
                else if (e.Button == MouseButtons.Right && e.Clicks == 1)
                {
                    if (m_measureState == MeasureState.Started)
                    {
                        // A right click ends the measurement and drops the point that was trailing
                        // the cursor.
                        removeLastPoint();

                        updateFigure();

                        m_figure.Visible = true;

                        m_measureState = MeasureState.Finished;
                    }
                    else if (m_measureState == MeasureState.Finished)
                    {
                        // A right click on a finished measurement hides it; the state stays
                        // Finished, so the next left click also clears before starting.
                        m_points.Clear();
                        m_figure.Visible = false;
                    }
                }
                m_feedbackLayer?.update();
            }
        }

        protected override void OnMouseMove(object sender, MouseEventArgs e)
        {
            // While the left button is held, each move adds a point, drawing freehand; otherwise
            // the first move after a click adds a second point, and later moves drag it, giving a
            // rubber-band segment to the cursor.
            if (m_figure != null && m_measureState == MeasureState.Started)
            {
                //first point will follow mouse
                if(e.Button == MouseButtons.Left || Points.Count < 2)
                    addPoint(e.Location);
                else
                    updateLastPoint(e.Location);
                updateFigure();

                m_feedbackLayer?.update();
            }
        }

        protected override void OnMouseUp(object sender, MouseEventArgs e)
        {
            // With MaxPoints 2, pressing, dragging and releasing finishes at once; a plain click
            // leaves one point, so the shape finishes only when the next click is released.
            if (m_measureState == MeasureState.Started
                && AutoFinishOnMouseUp && Points.Count >= MaxPoints)
            {
                m_measureState = MeasureState.Finished;
            }
        }

        protected override void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Delete discards the current measurement and marks the key handled before the base
            // class sees it.
            if (e.KeyCode == Keys.Delete)
            {
                clear();
                e.Handled = true;
            }
            base.OnKeyDown(sender, e);
        }

        protected void clear()
        {
            m_measureState = MeasureState.None;
            m_points.Clear();

            if (m_figure != null)
            {
                m_figure.Visible = false;
                m_feedbackLayer?.update();
            }
        }

        public override void OnViewerContextModified(ViewerContextChange change)
        {
            switch (change)
            {
                // A new document or scope makes the stored stack points refer to different data,
                // so the measurement is dropped.
                case ViewerContextChange.Document:
                case ViewerContextChange.Scope:
                    clear();
                    break;
                case ViewerContextChange.ViewPort:
                // Viewport or pixel size changes leave the stack points valid but change their
                // view position and measured value, so the figure and its text are rebuilt.
                case ViewerContextChange.PixelSize:
                    if (m_figure != null)
                    {
                        updateFigure();
                        m_feedbackLayer?.update();
                    }
                    break;

                default:
                    break;
            }
        }
    }
}
