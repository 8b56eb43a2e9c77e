/*
 * Paints and erases figure regions on the current plane with a circular brush, and falls back to
 * the selection behavior of its base class while Shift is held. A stroke begins on mouse down.
 * Mode, the last brush position and the accumulated stroke mask are set there. Each mouse move
 * then sweeps the brush from the last position to the new one and adds or erases that region.
 * Mouse up resets the stroke, simplifies the edited figure and reports plane changes. The brush
 * figure lives on the feedback layer and is rebuilt whenever that layer changes. Model property
 * changes keep its radius, color and visibility in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using calnera.browser.drawing;
using calnera.browser.util;
using calnera.objectstore.figures;
using calnera.objectstore.regionmask;
using calnera.objectstoreui.preferences;

// using static calnera.objectstore.geometry.FigureObjectsExtensions; // a class this code base lacks; nothing of it is used
using static calnera.objectstore.regionmask.RegionMaskOperations;

namespace calnera.objectstoreui.tools {
    internal class DrawToolBrush : DrawToolSelect {

        /// <summary>
        /// Largest movement in each axis, in pixels, between right-button down and up that still
        /// counts as a click that opens the context menu.
        /// </summary>
        static int MouseMoveEpsilon = 2;//pixels

        /// <summary>
        /// None means no stroke is in progress. Add and Remove are set for the duration of a
        /// stroke.
        /// </summary>
        protected enum BrushMode { None, Add, Remove }
        private BrushMode m_mode;
        /// <summary>
        /// Mode used for a left-button stroke. The eraser subclass sets it to Remove.
        /// </summary>
        protected BrushMode m_defaultMode = BrushMode.Add;

        private DrawToolBrushFigure m_brushFigure;
        private Point m_lastBrushPos;
        private Point m_lastMouseDownPos;
        /// <summary>
        /// Union of every brush mask since mouse down, or null outside a stroke. Touch handling and
        /// hole prevention work on this whole-stroke mask.
        /// </summary>
        private RegionMask m_brushstrokeMask;

        /// <summary>
        /// Records whether the current stroke erased anything, so that a right-button drag that
        /// erased does not also open the context menu on release.
        /// </summary>
        private bool m_didErase;
        /// <summary>
        /// Set when the context menu closes, so the click that dismissed it is not also taken as a
        /// brush stroke.
        /// </summary>
        private bool m_contextMenuShownRecently;

        /// <summary>
        /// Set after a wheel resize with the brush-size modifier held, so the key events for that
        /// modifier are not passed to the base handlers.
        /// </summary>
        private bool m_brushModifierKeyConsumed;

        public DrawToolBrush(DrawToolModel model) : base(model) {}

        protected override void OnSelectModeChanged(bool selectModeEnabled) {
            // Hides the brush while select mode (Shift) is active.
            m_model.BrushVisible = !selectModeEnabled;
            base.OnSelectModeChanged(selectModeEnabled);
        }

        protected void SetBrushFigureVisibility(bool visible) {
            if (m_brushFigure == null) return;
            m_brushFigure.Visible = visible;
            m_feedbackLayer?.update();
        }

        protected override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            base.OnModelPropertyChanged(sender, e);
            switch (e.PropertyName) {
                case nameof(DrawToolModel.BrushRadius):
                    if (m_brushFigure != null)
                        m_brushFigure.Radius = m_model.BrushRadius;
                    // If the brush is hidden, this shows it instead of only redrawing, so a size
                    // change is always visible.
                    if (m_model.BrushVisible && m_feedbackLayer != null) {
                        m_feedbackLayer.update();
                    } else {
                        m_model.BrushVisible = true;
                    }
                    break;
                case nameof(DrawToolModel.BrushVisible):
                    SetBrushFigureVisibility(m_model.BrushVisible);
                    break;
                // Changing the set of edited objects brings the brush back into view.
                case nameof(DrawToolModel.EditObjectIds): m_model.BrushVisible = true; break;
                case nameof(DrawToolModel.ContextMenuShown):
                    // The brush is hidden while the menu is open. The flag becomes true only when
                    // the menu closes, so the next mouse down is swallowed.
                    m_contextMenuShownRecently = !m_model.ContextMenuShown;
                    m_model.BrushVisible = !m_model.ContextMenuShown;
                    break;
                case nameof(DrawToolModel.ActiveSimpleDrawClass):
                    if (m_brushFigure != null) {
                        // The brush takes the color of the active class, or its default color when
                        // no class is active.
                        if (m_model.ActiveSimpleDrawClass != null)
                            m_brushFigure.BrushBaseColor = GetClassStyleColor(m_model.ActiveSimpleDrawClass);
                        else
                            m_brushFigure.ResetBrushBaseColor();
                    }
                    break;
            }
        }
        protected override void OnFeedbackLayerChanged(Layer oldLayer, Layer newLayer) {
            base.OnFeedbackLayerChanged(oldLayer, newLayer);

            // The brush figure belongs to one layer, so it is removed from the old layer and
            // recreated on the new one with the current radius. The stroke position and the
            // modifier flag are reset with it.
            if (oldLayer != null) {
                if (m_brushFigure != null)
                    oldLayer.remove(m_brushFigure);
                oldLayer.update();
            }
            m_brushFigure = null;
            m_lastBrushPos = Point.Empty;
            m_brushModifierKeyConsumed = false;
            if (newLayer != null) {
                m_brushFigure = new DrawToolBrushFigure(ObjectToolsFigureStyle.BrushDefaultColor, ObjectToolsFigureStyle.EraserColor) {
                    Radius = m_model.BrushRadius,
                    EraserStyle = m_defaultMode == BrushMode.Remove,
                };
                newLayer.add(m_brushFigure);
                newLayer.update();
            }
        }

        protected BrushMode Mode {
            get => m_mode;
            set {
                m_mode = value;
                if (m_brushFigure != null)
                    m_brushFigure.EraserStyle = m_mode == BrushMode.Remove || (m_mode == BrushMode.None && m_defaultMode == BrushMode.Remove);
            }
        }

        protected override void OnKeyDown(object sender,KeyEventArgs e)
        {
            SelectModeEnabled = ShiftKeyPressed;
            // While the brush-size modifier is held after a wheel resize, its key events stop
            // here.
            if (m_brushModifierKeyConsumed && BrushSizeModifierPressed) {
                return;
            }
            base.OnKeyDown(sender, e);
        }

        protected override void OnKeyUp(object sender, KeyEventArgs e) {
            SelectModeEnabled = ShiftKeyPressed;
            if (m_brushModifierKeyConsumed) {
                if (BrushSizeModifierPressed) 
                    return;
                // Releasing the modifier itself clears the flag and still skips the base handler,
                // because that key press was used for resizing.
                if (e.KeyCode == ModifierKeys.BrushSize) {
                    m_brushModifierKeyConsumed = false;
                    return;
                }
            }
            base.OnKeyUp(sender, e);
        }

        protected override void OnMouseDown(object sender, MouseEventArgs e) {
            // Swallows the click that closed the context menu.
            if (m_contextMenuShownRecently) {
                m_contextMenuShownRecently = false;
                return;
            }
            // The middle button only hides the brush until it is released.
            if (e.Button == MouseButtons.Middle) {
                m_model.BrushVisible = false;
                return;
            }

            SelectModeEnabled = ShiftKeyPressed;
            m_lastMouseDownPos = e.Location;
            if (SelectModeEnabled) {
                base.OnMouseDown(sender, e);
                return;
            }

            // A stroke already in progress ignores a second button press.
            if (Mode != BrushMode.None)
                return;

            if(m_brushFigure == null)
                return;

            // Starts the stroke. The brush mask in stack coordinates is used to find the figure
            // under the brush and also seeds the accumulated stroke mask.
            m_lastBrushPos = e.Location;
            var mask = m_brushFigure.GetRegionMask(Transformation);
            var fig = FindFigure(mask);
            m_brushstrokeMask = Copy(mask);
            // A right press over empty space keeps the current edit figure. A left press always
            // replaces it, possibly with null.
            if (e.Button == MouseButtons.Left || fig != null) {
                EditFigure = fig;
            }

            if (e.Button == MouseButtons.Left)
                Mode = m_defaultMode;
            else if (e.Button == MouseButtons.Right)
                Mode = BrushMode.Remove;

            if (Mode == BrushMode.Add) {

                // Without Merge handling or auto-merge, every add stroke starts a new figure.
                if (m_model.ContactHandling != DrawToolContactHandling.Merge && !m_model.AutoMergeIfStrokeStartsFromInside)
                    EditFigure = null;
                
                // Touch handling keeps a snapshot of the plane so that each move can restore the
                // plane and reapply the whole stroke.
                if (m_model.ContactHandling == DrawToolContactHandling.Touch)
                    CreatePlaneFiguresSnapshot();

                AddToEditFigure(ConsiderContactHandling(mask));

            } else if (Mode == BrushMode.Remove) {
                // Only the left button erases on press. A right press waits for a move, so a right
                // click without dragging can open the context menu instead.
                if (e.Button == MouseButtons.Left) {
                    if (EditFigure != null) {
                        // If the brush covers the edit figure's whole bounds, the figure is
                        // deleted outright and no clipping is done.
                        if (m_brushFigure.Bounds.Contains(EditFigure.Bounds)) {
                            RemoveEditFigure();
                            m_feedbackLayer?.update();
                            return;
                        }
                    }
                
                    m_didErase = DoErase(mask);
                }
            }

            m_feedbackLayer?.update();

        }

        protected override void OnMouseUp(object sender, MouseEventArgs e) {
            // Ends the stroke before anything else, so no later move paints or erases.
            Mode = BrushMode.None;
            if (e.Button == MouseButtons.Middle) {
                m_model.BrushVisible = true;
                return;
            }

            if (SelectModeEnabled) {
                base.OnMouseUp(sender, e);
                return;
            }

            // An empty position means no stroke was started, for example when no brush figure
            // existed.
            if (m_lastBrushPos.IsEmpty) return;

            // A single right click that moved at most MouseMoveEpsilon pixels in each axis and
            // erased nothing opens the context menu. For example, a press at (100,100) and a
            // release at (102,99) qualifies.
            if (e.Button == MouseButtons.Right && e.Clicks==1) {
                int dx = e.Location.X - m_lastMouseDownPos.X;
                int dy = e.Location.Y - m_lastMouseDownPos.Y;
                if (!m_didErase && Math.Abs(dx) <= MouseMoveEpsilon && Math.Abs(dy) <= MouseMoveEpsilon) {
                    m_model.BrushVisible = false;
                    FireActionTrigger_ContextMenu(e.Location);
                    return;
                }
            }
            
            // Clears the per-stroke state: the erase flag, the Touch snapshot and the stroke mask.
            m_didErase = false;
            ClearPlaneFiguresSnapshot();
            m_brushstrokeMask = null;
            if (EditFigure != null) {
                // Simplifies the plane figures within the edited figure's bounds, and redraws only
                // if something changed.
                if (SimplifyPlaneFigures(m_model.EditFigure.Bounds)) {
                    m_feedbackLayer?.update();
                }
            }

            if( m_model.IsPlaneDirty ) {
                FireActionTrigger_PlaneFigureUpdated();
            }
        }

        protected override void OnMouseMove(object sender, MouseEventArgs e) {

            SelectModeEnabled = ShiftKeyPressed;
            m_contextMenuShownRecently = false;

            // The brush follows the cursor even between strokes. Painting happens only while Mode
            // is not None.
            if (SelectModeEnabled) {
                base.OnMouseMove(sender, e);
                return;
            }

            if (m_brushFigure == null) return;

            m_brushFigure.Center = e.Location;
            m_feedbackLayer?.update();
            var mask = m_brushFigure.GetRegionMask(Transformation);
            if (Mode != BrushMode.None) {

                var dx = e.Location.X - m_lastBrushPos.X;
                var dy = e.Location.Y - m_lastBrushPos.Y;
                var mag = Math.Sqrt(dx * dx + dy * dy);
                // Moves of at least one radius are bridged by a rectangle of width 2r from the
                // last position to the current one. For example, from (0,0) to (10,0) with r=4:
                // the tangent is 1 and the normal is 1, giving the corners (0,4), (10,4), (10,-4),
                // (0,-4). Shorter moves rely on overlapping circles, because the last position is
                // updated on every move.
                if (mag >= m_model.BrushRadius) {
                    var r = m_model.BrushRadius;
                    var tangentX = dx / mag;
                    var tangentY = -dy / mag;

                    var normalY = tangentX;

                    var pol = new List<calnera.objectstore.geometry.Point2D> {
                    new calnera.objectstore.geometry.Point2D(m_lastBrushPos.X + tangentY*r,m_lastBrushPos.Y+normalY*r),
                    new calnera.objectstore.geometry.Point2D(e.Location.X + tangentY*r,e.Location.Y+normalY*r),
                    new calnera.objectstore.geometry.Point2D(e.Location.X - tangentY*r,e.Location.Y-normalY*r),
                    new calnera.objectstore.geometry.Point2D(m_lastBrushPos.X - tangentY*r,m_lastBrushPos.Y-normalY*r),
                };

                    var poly = new calnera.objectstore.geometry.Polygon {
                        Contour = calnera.objectstore.figures.Transform.ToStack(pol, Transformation).ToList(),
                        Holes = new List<List<calnera.objectstore.geometry.Point2D>>()
                    };
                    var polMask = new calnera.objectstore.regionmask.PolygonRegionMaskBuilder().GetRegionMask(poly);
                    mask = Union(polMask, mask);
                    // If the circle and rectangle masks still fall apart into more than one
                    // component, a line mask between the two positions joins them.
                    if (RegionMaskOperations.ExtractConnectedComponents(mask, ObjectPreferences.DrawToolUseFullConnectivity).Length > 1) {
                        mask = Union(LineRegionMaskBuilder.GetRegionMask(
                            (calnera.objectstore.geometry.Point2D)Transformation.ToStack(m_lastBrushPos),
                            (calnera.objectstore.geometry.Point2D)Transformation.ToStack(e.Location)
                        ), mask);
                    }
                }

                if (m_brushstrokeMask != null) {
                    m_brushstrokeMask = Union(mask, m_brushstrokeMask);
                    // In Touch mode, the plane is restored from the snapshot inside the bounding
                    // rectangle of the whole stroke so far, and the whole stroke mask is applied
                    // again.
                    if (m_model.ContactHandling == DrawToolContactHandling.Touch) {
                        var newBounds = m_brushstrokeMask.Bounds;
                        var toRemove = Rectangle.FromLTRB(newBounds.X1, newBounds.Y1, newBounds.X2, newBounds.Y2);
                        RestorePlaneFiguresFromSnapshot(toRemove);
                        mask = Copy(m_brushstrokeMask);
                    }

                    // With PreventHoles, the mask becomes the whole stroke with its enclosed gaps
                    // filled, not just the latest segment.
                    if (m_model.PreventHoles) {
                        mask = FillInclusions(m_brushstrokeMask);
                    }
                }

                // For merge-capable handling, a stroke that started on empty space keeps looking
                // for a figure to merge into on every move until it finds one.
                if (EditFigure == null) {
                    // DrawToolContactHandling.Merge needs ability to find merge target
                    if (m_model.ContactHandling == DrawToolContactHandling.Merge || m_model.AutoMergeIfStrokeStartsFromInside)
                        EditFigure = FindFigure(mask);
                }

                m_lastBrushPos = e.Location;
            }

            switch (Mode) {
                case BrushMode.Add:
                    AddToEditFigure(ConsiderContactHandling(mask));
                    break;

                case BrushMode.Remove:
                    var didErase = false;
                    didErase |= DoErase(mask);
                    // Accumulates across moves so that OnMouseUp knows whether the stroke erased
                    // anything.
                    m_didErase |= didErase;
                    break;
            }
        }

        protected override void OnMouseWheel(object sender, MouseEventArgs e) {
            if (BrushSizeModifierPressed) {
                // The radius changes by 10% of its value, but by at least 1 pixel, in the
                // direction of the wheel. For example, 25 becomes 27 (2.5 truncated to 2), and 5
                // becomes 6.
                m_model.BrushRadius = m_model.BrushRadius + (int)(Math.Max(1, m_model.BrushRadius * 0.1) * Math.Sign(e.Delta));
                m_brushModifierKeyConsumed = true;
            }
            base.OnMouseWheel(sender, e);
        }

        protected override void OnMouseLeave(object sender, EventArgs e) {
            m_model.BrushVisible = false;
            // Resets the mode so that returning to the view does not continue painting without a
            // new press.
            Mode = BrushMode.None;
            base.OnMouseLeave(sender, e);
        }

        protected override void OnMouseEnter(object sender, EventArgs e) {
            m_model.BrushVisible = true;
            base.OnMouseEnter(sender, e);
        }

        private bool BrushSizeModifierPressed => ModifierKeys.IsKeyPressed(ModifierKeys.BrushSize);

        /// <summary>
        /// Clips each figure touching the mask and updates those for which clipping returned a
        /// mask. The result is true if any figure touched the mask, even if none was updated.
        /// </summary>
        private bool DoErase(RegionMask mask) {
            var affectedFigures = FindTouchingFigures(mask);
            foreach (var affectedFigure in affectedFigures) {
                var clippedMask = ClipWithMask(affectedFigure, mask);
                if (clippedMask != null) {
                    UpdateFigure(affectedFigure, clippedMask);
                }
            }

            return affectedFigures.Count > 0;
        }
    }
}
