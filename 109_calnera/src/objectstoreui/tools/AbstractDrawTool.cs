/*
 * Base class for mouse tools that edit the region masks of objects on one plane of a stack viewer.
 * The figures of the working plane are built from the model's geometries and kept in two places at
 * once: the model's PlaneFigures list and the feedback layer. Adding, updating or removing a
 * Normal figure marks its origin object dirty on the working plane, and
 * UpdateGeometriesFromPlaneFigures later writes those dirty objects back as geometries. Model
 * property changes and viewer context changes drive a cycle of writing back, discarding and
 * reloading, while contact handling decides how a new mask combines with figures it touches.
 * Tooltip notifications and the tool cursor are handled here too.
 */
using calnera.browser;
using calnera.browser.drawing;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.figures;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.objectstore.styles;
using calnera.objectstoreui.preferences;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using static calnera.objectstore.regionmask.RegionMaskOperations;

namespace calnera.objectstoreui.tools
{
    abstract class AbstractDrawTool : AbstractMouseTool, IViewerContextListener
    {
        /// <summary>
        /// Shared draw state: plane figures, edit figure, dirty object ids, geometries and
        /// settings. Most methods below read or change it, and its PropertyChanged event feeds
        /// OnModelPropertyChanged.
        /// </summary>
        protected DrawToolModel m_model;
        private ToolTip m_notificationToolTip;
        private int m_lastNotificationX;
        private int m_lastNotificationY;
        private string m_lastNotificationText;
        /// <summary>
        /// Holds a shallow copy of the PlaneFigures list, so a restore brings back list membership
        /// but not changes made to the figure objects themselves.
        /// </summary>
        private ICollection<DrawToolFigure> m_planeFiguresSnapshot;
        /// <summary>
        /// Clears m_lastNotificationText on a timer so that a notification with the same text and
        /// position can be shown again later.
        /// </summary>
        private System.Threading.Timer m_notificationReTriggerTimer;
        private Cursor m_toolCursor;
        /// <summary>
        /// Origin id and mask bounds of the edit figure, saved before a viewport or pixel size
        /// reload and used afterwards to select the matching reloaded figure again.
        /// </summary>
        private (long objectId, Bounds2D bounds)? m_selectedFigureKeyBeforeReload;

        #region --- Events ---

        /// <summary>
        /// Kind of request raised through ActionTriggerEvent; the payload type depends on it.
        /// </summary>
        public enum ActionTrigger
        {
            ContextMenu,
            HandleShortcuts,
            PlaneFigureUpdated
        }

        public delegate void CursorChangedEventHandler(AbstractDrawTool sender, CursorChangedEventArgs e);
        /// <summary>
        /// The args payload is a Point for ContextMenu, the KeyEventArgs for HandleShortcuts, and
        /// null for PlaneFigureUpdated.
        /// </summary>
        public delegate void ActionTriggerEventHandler(AbstractDrawTool sender, ActionTrigger trigger, object args);

        public event CursorChangedEventHandler CursorChanged;
        public event ActionTriggerEventHandler ActionTriggerEvent;

        protected void OnCursorChanged(Cursor cursor) => CursorChanged?.Invoke(this, new CursorChangedEventArgs(cursor));
        protected void FireActionTrigger_ContextMenu(Point location) => ActionTriggerEvent?.Invoke(this, ActionTrigger.ContextMenu, location);
        protected void FireActionTrigger_HandleShortcuts(KeyEventArgs e) => ActionTriggerEvent?.Invoke(this, ActionTrigger.HandleShortcuts, e);

        protected void FireActionTrigger_PlaneFigureUpdated()
        {
            ActionTriggerEvent?.Invoke(this, ActionTrigger.PlaneFigureUpdated, null);
        }

        #endregion

        #region --- Constructor ---

        public AbstractDrawTool(DrawToolModel model)
        {
            m_model = model;
        }

        #endregion

        #region --- Overrides ---

        #region ViewerContextChanged

        /// <inheritdoc />
        protected override void OnViewerContextChanged(ViewerContext oldViewerContext, ViewerContext newViewerContext)
        {
            // The handler is removed before it is added so that repeated context changes never
            // leave it subscribed twice, and it stays detached while there is no context.
            base.OnViewerContextChanged(oldViewerContext, newViewerContext);

            m_model.PropertyChanged -= OnModelPropertyChanged;
            if (newViewerContext != null)
                m_model.PropertyChanged += OnModelPropertyChanged;

            UpdateToolCursor();
        }

        protected virtual void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(m_model.EditFigure):
                    // We don´t like the freehand GraphicsPath
                    if (m_model.EditFigure != null && m_model.EditFigure.Type != FigureType.Normal)
                    {
                        // The new Normal figure is created before the old one is removed. By then
                        // EditFigure already points at the new figure, so RemoveFigure does not
                        // clear the selection. Setting EditFigure inside CreateEditFigure comes
                        // back to this case, but the new figure is Normal, so the swap does not
                        // repeat.
                        var toSwap = m_model.EditFigure;
                        CreateEditFigure(toSwap.RegionMask);
                        RemoveFigure(toSwap);
                    }
                    m_feedbackLayer?.update();
                    break;
                case nameof(m_model.PreventHoles):
                    // Switching PreventHoles off changes nothing here. Switching it on runs the
                    // update hook, then fills holes of dirty figures that lie within the edit
                    // figure's bounds.
                    if (m_model.PreventHoles)
                    {
                        UpdatePlaneFigures(m_model.WorkingPlane);
                        if (EditFigure != null)
                            FillPlaneFigures(m_model.WorkingPlane, m_model.EditFigure.Bounds);
                    }
                    break;
                case nameof(m_model.WorkingFrame):
                case nameof(m_model.WorkingPlane):
                    LoadPlaneFigures(m_model.WorkingPlane);
                    break;
                case nameof(m_model.Mode):
                    // Save and reload on mode change to make sure we got the right settings
                    if (m_model.IsPlaneDirty)
                        UpdateGeometriesFromPlaneFigures(m_model.WorkingPlane);
                    DiscardAllPlaneFigures();
                    LoadPlaneFigures(m_model.WorkingPlane);
                    break;
            }
        }

        /// <summary>
        /// Moves the plane figures from the old layer to the new one so the model list and the
        /// layer stay in step. With a new layer it also takes the working plane, frame and scope
        /// from the stack view, using plane 0, frame 0 and a null scope when no stack view is
        /// available.
        /// </summary>
        protected override void OnFeedbackLayerChanged(calnera.browser.drawing.Layer oldLayer, calnera.browser.drawing.Layer newLayer)
        {
            if (oldLayer != null)
            {
                if (m_model.PlaneFigures.Count > 0)
                    foreach (var plfig in m_model.PlaneFigures)
                        oldLayer.remove(plfig);
                oldLayer.update();
            }

            if (newLayer != null)
            {
                foreach (var plfig in m_model.PlaneFigures)
                    newLayer.add(plfig);
                newLayer.update();

                var stackView = ViewerContext?.getStackViewModel();
                m_model.WorkingPlane = (int)(stackView?.getPlane() ?? 0);
                m_model.WorkingFrame = (int)(stackView?.getTick() ?? 0);
                m_model.WorkingScopeId = stackView?.getScope()?.Id;
            }
        }

        protected override void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (ViewerContext == null)
                return;

            // Delete first discards an unsaved edit. Only when the model is not dirty, and only in
            // the 2D stack viewer, does it run the action that deletes the stored objects. In both
            // cases the key is marked handled before the base class sees it.
            if (e.KeyCode == Keys.Delete)
            {
                if (m_model.IsDirty)
                    RemoveEditFigure();
                else if (ViewerContext.getViewerFactoryId() == "stackviewmodule.viewer.2D")
                    BrowserUI.ActionManager.runActionWithLogging("objectstoreui.actions.DeleteObjects", ViewerContext, null, "shortcut");

                e.Handled = true;
            }

            base.OnKeyDown(sender, e);
        }

        protected override void OnKeyUp(object sender, KeyEventArgs e)
        {
            // Every released key is passed on to listeners, which decide which shortcuts apply.
            FireActionTrigger_HandleShortcuts(e);

            base.OnKeyUp(sender, e);
        }
        #endregion

        #endregion

        #region --- Basic stuff ---

        /// <summary>
        /// Identifies <see cref="DrawToolFigure"/>, which is touched by given location.
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        protected DrawToolFigure FindFigure(Point location)
        {
            // A 1×1 rectangle at the point is tested, and the first hit in PlaneFigures order is
            // returned, not the smallest one. Hidden figures count too.
            return FindFigure(new Rectangle(location.X, location.Y, 1, 1));
        }

        /// <summary>
        /// Identifies <see cref="DrawToolFigure"/>, which is touched by given rectangle.
        /// </summary>
        /// <param name="bounds"></param>
        /// <returns></returns>
        protected DrawToolFigure FindFigure(Rectangle bounds)
        {
            // Returns the first hit in list order, or null when nothing intersects.
            foreach (var figure in m_model.PlaneFigures)
                if (figure.intersects(bounds))
                    return figure;
            return null;
        }

        /// <summary>
        /// Identifies <see cref="DrawToolFigure"/>, which is touched by given mask.
        /// </summary>
        /// <param name="mask"></param>
        /// <returns>The visible figure with the smallest area, which intersects given mask.</returns>
        protected DrawToolFigure FindFigure(RegionMask mask)
        {
            // Only visible figures count here. When several overlap, the smallest bounding-box
            // area wins, so a small figure inside a larger one can still be picked.
            if (mask == null || mask.IsEmpty)
                return null;

            var figures = new List<DrawToolFigure>();
            foreach (var figure in m_model.PlaneFigures)
                if (figure.Visible && figure.intersects(mask))
                    figures.Add(figure);

            if (figures.Count == 0)
                return null;

            // Example: a 10×10 figure (area 100) sorts before a 5×30 figure (area 150). List.Sort
            // is not stable, so figures with equal area can come back in any order.
            figures.Sort((a, b) =>
            {
                var aArea = a.Bounds.Width * a.Bounds.Height;
                var bArea = b.Bounds.Width * b.Bounds.Height;
                return aArea.CompareTo(bArea);
            });

            return figures[0];
        }

        /// <summary>
        /// Identifies <see cref="DrawToolFigure"/>, which is touched by given mask.
        /// </summary>
        /// <param name="mask"></param>
        /// <returns>Figures, which intersects given mask.</returns>
        protected ICollection<DrawToolFigure> FindTouchingFigures(RegionMask mask)
        {
            // Unlike FindFigure(RegionMask), visibility is not checked. A null or empty mask
            // yields an empty list, never null.
            var figures = new List<DrawToolFigure>(m_model.PlaneFigures.Count);

            if (mask == null || mask.IsEmpty)
                return figures;

            foreach (var figure in m_model.PlaneFigures)
                if (figure.intersects(mask))
                    figures.Add(figure);

            return figures;
        }

        /// <summary>
        /// Creates a new drawboard figure geometry from given region mask.
        /// </summary>
        /// <param name="mask"></param>
        /// <returns></returns>
        protected DrawToolFigure CreateFigureFromMask(RegionMask mask, FigureType figureType = FigureType.Normal)
        {
            // NewObjectId marks the figure as belonging to a new object. The figure is not yet in
            // the list or the layer; AddFigure puts it there.
            var figure = new DrawToolFigure(mask)
            {
                Type = figureType,
                Transform = Transformation,
                Origin = DrawToolModel.NewObjectId
            };

            // With an active class the figure is drawn in that class's color; otherwise it keeps
            // the default style of DrawToolFigure.
            if (m_model.ActiveSimpleDrawClass != null)
                figure.FigureStyle = new ObjectToolsFigureStyle(GetClassStyleColor(m_model.ActiveSimpleDrawClass));

            return figure;
        }

        /// <summary>
        /// Adds a new drawboard figure.
        /// </summary>
        /// <param name="newFigure"></param>
        protected void AddFigure(DrawToolFigure newFigure)
        {
            if (newFigure != null)
            {
                // Adds the figure to both the model list and the feedback layer, then marks its
                // origin dirty if it is Normal. A null figure is ignored.
                m_model.PlaneFigures.Add(newFigure);
                m_feedbackLayer.add(newFigure);
                OnFigureModified(newFigure);
            }
        }

        internal void PasteFigure(DrawToolFigure templateFigure)
        {
            if (templateFigure == null)
                return;

            // Pending edits are written to geometries first, so the pasted copy starts from a
            // saved plane.
            PrepareFinishEditing();

            DrawToolFigure newFigure = new DrawToolFigure(templateFigure)
                {
                    Transform = Transformation,
                    Origin = DrawToolModel.NewObjectId
                };

            // Each pass compares the copy's bounds with every figure. The loop ends when no figure
            // has exactly the same bounds, or when a non-Normal duplicate was removed, or when
            // translating left the bounds unchanged.
            bool hadOverlap = false;
            // offset the pasted figure to prevent planes with multiple identical rois ("prevent overlapping" feature)
            do
            {
                hadOverlap = false;

                foreach (var figure in m_model.PlaneFigures)
                {
                    if (figure.RegionMask.Bounds.Equals(newFigure.RegionMask.Bounds))
                    {
                        // shift away from overlapping figures with normal type
                        if (figure.Type == FigureType.Normal)
                        {
                            // The offset is 15 view pixels. When zoomed in it is rounded up to a
                            // whole number of image pixels: at zoom 4, ceil(15/4)=4, giving 16; at
                            // zoom 2.5, ceil(6)=6, giving 15.
                            var destinationDistanceX = 15;
                            var destinationDistanceY = 15;

                            if (Transformation.ZoomX > 1 || Transformation.ZoomY > 1)
                            {
                                destinationDistanceX = (int)(Math.Max(1, Math.Ceiling((double)destinationDistanceX / Transformation.ZoomX)) * Transformation.ZoomX);
                                destinationDistanceY = (int)(Math.Max(1, Math.Ceiling((double)destinationDistanceY / Transformation.ZoomY)) * Transformation.ZoomY);
                            }

                            newFigure.translate(destinationDistanceX, destinationDistanceY);

                            // After a real shift the bounds differ, so another pass runs and
                            // checks the new position against every figure again.
                            hadOverlap = !figure.RegionMask.Bounds.Equals(newFigure.RegionMask.Bounds);
                        }
                        else
                            RemoveFigure(figure);
                        // The break is needed because RemoveFigure may have changed the list being
                        // enumerated, and to restart the check after a shift.
                        break;
                    }
                }
            } while (hadOverlap);

            AddFigure(newFigure);

            // The pasted figure becomes the selection, and an idle tool switches to Create so the
            // paste is treated as a creation.
            EditFigure = newFigure;

            if (m_model.Function == FunctionStyle.None)
                m_model.Function = FunctionStyle.Create;

            FireActionTrigger_PlaneFigureUpdated();
        }

        /// <summary>
        /// Removes a range FROM draw board.
        /// </summary>
        /// <param name="figures"></param>
        protected void RemoveFigures(IEnumerable<DrawToolFigure> figures)
        {
            // Callers pass arrays or copies, because RemoveFigure removes from
            // m_model.PlaneFigures and the input must not be that live list.
            if (figures is null || !figures.Any())
                return;

            foreach (var figure in figures)
                RemoveFigure(figure);
        }

        /// <summary>
        /// Removes a figure FROM draw board.
        /// </summary>
        /// <param name="figure"></param>
        protected void RemoveFigure(DrawToolFigure figure)
        {
            if (figure == null)
                return;

            // Works without a feedback layer. Marking the origin dirty afterwards makes a later
            // write-back drop or replace that object's geometry on this plane.
            m_model.PlaneFigures.Remove(figure);
            m_feedbackLayer?.remove(figure);
            OnFigureModified(figure);

            if (EditFigure == figure)
                EditFigure = null;
        }

        protected void OnFigureModified(DrawToolFigure figure)
        {
            // Only Normal figures mark their object dirty, keyed by origin id and working plane.
            // Other figure types are left out of the dirty set and are never written back. The
            // layer is redrawn either way.
            if (figure != null && figure.Type == FigureType.Normal)
                m_model.MarkAsDirty(figure.Origin, m_model.WorkingPlane);

            m_feedbackLayer?.update();
        }
        #endregion

        #region --- Edit Figure ---
        /// <summary>
        /// Figure that is in edit
        /// </summary>
        public DrawToolFigure EditFigure
        {
            // Proxies the model's edit figure, so setting it raises the model's EditFigure change
            // and runs OnModelPropertyChanged. Without a model, get returns null and set does
            // nothing.
            get {  return m_model?.EditFigure; }
            set 
            {
                if (m_model == null)
                    return;
                m_model.EditFigure = value; 
            } 
        }

        /// <summary>
        /// Creates a new <see cref="EditFigure"/> from the given mask and sets the function to <see cref="FunctionStyle.Create"/> if it was <see cref="FunctionStyle.None"/>.
        /// </summary>
        /// <param name="mask"></param>
        protected void CreateEditFigure(RegionMask mask)
        {
            // A null or empty mask creates nothing and leaves the current selection and function
            // unchanged.
            if (mask == null || mask.IsEmpty)
                return;

            // The selection is set before the figure is added, so the figure's first dirty mark
            // and redraw happen while it is already selected.
            EditFigure = CreateFigureFromMask(mask);
            AddFigure(EditFigure);

            if (m_model.Function == FunctionStyle.None)
                m_model.Function = FunctionStyle.Create;
        }

        /// <summary>
        /// Updates a figures geometry and calls <see cref="OnFigureModified"/>.
        /// </summary>
        /// <param name="figure"></param>
        /// <param name="newMask"></param>
        protected void UpdateFigure(DrawToolFigure figure, RegionMask newMask)
        {
            if (figure == null)
                return;

            // An emptied mask deletes the figure instead of keeping an empty one, and clears the
            // selection if it was the edit figure.
            if (newMask is null || newMask.IsEmpty)
            {
                RemoveFigure(figure);
                return;
            }

            // Equal masks return early, so the object is not marked dirty and no redraw happens.
            if (RegionMaskOperations.AreEqual(figure.RegionMask, newMask))
                return;

            figure.RegionMask = newMask;
            OnFigureModified(figure);
        }

        /// <summary>
        /// Removes current <see cref="EditFigure"/>.
        /// </summary>
        protected void RemoveEditFigure()
        {
            if (EditFigure is null)
                return;

            RemoveFigure(EditFigure);
        }
        #endregion

        #region --- Plane figures management ---
        /// <summary>
        /// Makes a snapshot of the currently loaded plane figures.
        /// </summary>
        /// <remarks>see <see cref="RestorePlaneFiguresFromSnapshot"/>.</remarks>
        /// <remarks>see <see cref="CreatePlaneFiguresSnapshot"/>.</remarks>
        protected void CreatePlaneFiguresSnapshot()
        {
            // Only the list is copied; the figures are the same objects that stay in PlaneFigures.
            m_planeFiguresSnapshot = m_model.PlaneFigures != null
                ? new List<DrawToolFigure>(m_model.PlaneFigures)
                : null;
        }

        /// <summary>
        /// Clears the current snapshot
        /// </summary>
        /// <remarks>see <see cref="RestorePlaneFiguresFromSnapshot"/>.</remarks>
        /// <remarks>see <see cref="CreatePlaneFiguresSnapshot"/>.</remarks>
        protected void ClearPlaneFiguresSnapshot()
        {
            m_planeFiguresSnapshot = null;
        }

        /// <summary>
        /// Returns true, if the current snapshot is not empty.
        /// </summary>
        /// <remarks>see <see cref="RestorePlaneFiguresFromSnapshot"/>.</remarks>
        /// <remarks>see <see cref="CreatePlaneFiguresSnapshot"/>.</remarks>
        /// <returns></returns>
        protected bool HasPlaneFiguresSnapshot()
        {
            return m_planeFiguresSnapshot != null;
        }

        /// <summary>
        /// Restores currently loaded plane figures from snapshot, see <see cref="RestorePlaneFiguresFromSnapshot"/>.
        /// <remarks>might be useful if operations outside of browser draw event loop have destroyed current configuration</remarks>
        /// </summary>
        /// <remarks>see <see cref="RestorePlaneFiguresFromSnapshot"/>.</remarks>
        /// <remarks>see <see cref="CreatePlaneFiguresSnapshot"/>.</remarks>
        /// <param name="region">if set, only restore if touching this region,
        /// will also only attempt to update those areas</param>
        protected void RestorePlaneFiguresFromSnapshot(Rectangle? region = null)
        {
            if (m_planeFiguresSnapshot == null)
                return;

            // Iterates over a copy because figures are removed from the list inside the loop. The
            // edit figure is never removed or re-added, and no figure is marked dirty. The
            // snapshot is kept after the restore.
            foreach (var figure in m_model.PlaneFigures.ToArray())
            {
                if (!region.HasValue || figure.intersects(region.Value))
                {
                    if (EditFigure != figure)
                    {
                        m_feedbackLayer?.remove(figure);
                        m_model.PlaneFigures.Remove(figure);
                    }
                }
            }

            // The same region test is used on removal and re-adding, so figures outside the region
            // stay as they are. Example: with a region set, only the listed figures that intersect
            // it are swapped for the snapshot figures that intersect it.
            foreach (var figure in m_planeFiguresSnapshot)
            {
                if (!region.HasValue || figure.intersects(region.Value))
                {
                    if (EditFigure != figure)
                    {
                        m_model.PlaneFigures.Add(figure);
                        m_feedbackLayer.add(figure);
                    }
                }
            }
        }
        #endregion

        #region --- Draw tool contact ---
        /// <summary>
        /// Merges planeFigures (and deletes EditFigure) or clips planeFigures (and changes EditFigure to new mask).
        /// </summary>
        /// <param name="mask"></param>
        /// <returns></returns>
        protected RegionMask ConsiderContactHandling(RegionMask mask)
        {
            // Overlap lets the new mask cover existing figures, so it comes back unchanged and no
            // figure is touched.
            if (m_model.ContactHandling == DrawToolContactHandling.Overlap)
                return mask;

            // The Where runs once on the incoming mask, because ToArray evaluates it before the
            // loop. Figures reached only through a mask grown by merging are not added. The array
            // copy also allows RemoveFigure during the loop, and ordering by origin fixes the
            // processing order.
            foreach (var figure in m_model.PlaneFigures.Where(f => f.Type == FigureType.Normal && f.intersects(mask)).OrderBy(f => f.Origin).ToArray())
                if (figure != EditFigure)
                    switch (m_model.ContactHandling)
                    {
                        case DrawToolContactHandling.Merge:
                            // Merge absorbs each touched figure into the returned mask and deletes
                            // it, so the caller's mask becomes a single figure.
                            mask = MergeWithMask(figure, mask);
                            RemoveFigure(figure);
                            break;
                        case DrawToolContactHandling.Touch:
                            // Touch trims the new mask so it stops at existing figures, which stay
                            // unchanged.
                            mask = Difference(mask, figure.RegionMask);
                            break;
                        case DrawToolContactHandling.Cutout:
                            // Cutout keeps the new mask whole and carves it out of each touched
                            // figure. A figure emptied this way is removed, and one split apart
                            // may produce new figures through ClipWithMask.
                            UpdateFigure(figure, ClipWithMask(figure, mask));
                            break;
                    }

            return mask;
        }

        /// <summary>
        /// Adds the given mask to <see cref="EditFigure"/> if touching (if not touching calls <see cref="CreateEditFigure(RegionMask)"/>).
        /// </summary>
        /// <param name="mask"></param>
        protected void AddToEditFigure(RegionMask mask)
        {
            if (mask is null || mask.IsEmpty)
                return;

            // A touching mask grows the edit figure. A separate mask starts a new edit figure, and
            // the old one stays on the plane without being selected.
            if (EditFigure != null && EditFigure.intersects(mask))
                UpdateFigure(EditFigure, MergeWithMask(EditFigure, mask));
            else
                CreateEditFigure(mask);
        }

        /// <summary>
        /// Merges given figure and mask.
        /// </summary>
        /// <param name="figure"></param>
        /// <param name="mask"></param>
        /// <returns></returns>
        protected RegionMask MergeWithMask(DrawToolFigure figure, RegionMask mask)
        {
            if (figure == null)
                return null;

            if (mask is null || mask.IsEmpty)
                return figure.RegionMask;

            // A mask that does not touch the figure is ignored, so the result is the figure's own
            // mask and not a union of two separate regions.
            if (!figure.intersects(mask))
                return figure.RegionMask;

            return Union(figure.RegionMask, mask);
        }

        /// <summary>
        /// Clips given mask with other given figures mask.
        /// </summary>
        /// <param name="mask"></param>
        /// <param name="figure"></param>
        /// <returns></returns>
        protected RegionMask ClipWithMask(DrawToolFigure figure, RegionMask mask)
        {
            if (figure == null)
                return null;

            if (mask == null || mask.IsEmpty)
                return figure.RegionMask;

            // An empty difference is returned as it is, and UpdateFigure then deletes the figure.
            var clippedMask = Difference(figure.RegionMask, mask);

            if (clippedMask.IsEmpty)
                return clippedMask;

            // Connectivity follows the user preference, so diagonal contact may or may not keep
            // pieces together.
            var splittedMasks = ExtractConnectedComponents(clippedMask, ObjectPreferences.DrawToolUseFullConnectivity);
            if (splittedMasks != null && splittedMasks.Count() < 2)
                return clippedMask;

            // The first component stays with the figure. Each other component becomes a new figure
            // with a new object id, unless it fits within the cutting mask's bounds in both
            // directions. Example: with a 20×20 cut, a 15×18 fragment is dropped and a 25×5
            // fragment is kept.
            if (splittedMasks.Length > 1)
            {
                // split situation
                for (int i = 1; i < splittedMasks.Length; i++)
                {
                    var splittedMask = splittedMasks[i];
                    // dismiss small split fragments
                    if (splittedMask.Bounds.SizeX <= mask.Bounds.SizeX &&
                        splittedMask.Bounds.SizeY <= mask.Bounds.SizeY)
                        continue;

                    AddFigure(CreateFigureFromMask(splittedMask));
                }
            }
            return splittedMasks[0];
        }

        #endregion

        #region --- Tool Functions ---

        protected virtual void TranslateEditFigure(int deltaX, int deltaY)
        {
            if (EditFigure == null)
                return;

            // A zero move returns early, so the figure is not marked dirty.
            if (deltaX == 0 && deltaY == 0)
                return;

            EditFigure.translate(deltaX, deltaY);
            OnFigureModified(EditFigure);
            FireActionTrigger_PlaneFigureUpdated();
        }

        internal virtual void ClearPlane(int plane)
        {
            // Only the working plane has loaded figures, so any other plane number does nothing
            // here. The array copy keeps the enumeration valid while RemoveFigure changes the
            // list.
            if (plane == m_model.WorkingPlane)
            {
                RemoveFigures(m_model.PlaneFigures.ToArray());
                FireActionTrigger_PlaneFigureUpdated();
            }
        }

        internal virtual void DeleteSelectedFigure()
        {
            RemoveEditFigure();
        }

        internal virtual bool IsShapeSelected()
        {
            // Checks the model directly; a null edit figure means nothing is selected.
            return m_model.EditFigure != null;
        }
        #endregion

        #region --- Simplify Plane Figures ---

        /// <summary>
        /// Simplifies all <see cref="m_model.DirtyObjectIds"/>` overlapping or touching plane figures of <see cref="FigureType.Normal"/> to minimize the region.
        /// </summary>
        /// <returns></returns>
        protected bool SimplifyPlaneFigures()
        {
            // An empty rectangle means no area filter, so all dirty Normal figures are considered.
            return SimplifyPlaneFigures(Rectangle.Empty);
        }

        /// <summary>
        /// Simplifies all <see cref="m_model.DirtyObjectIds"/>` overlapping or touching plane figures of <see cref="FigureType.Normal"/> to minimize the region.
        /// </summary>
        /// <param name="area"></param>
        /// <returns></returns>
        protected bool SimplifyPlaneFigures(Rectangle area)
        {
            return SimplifyPlaneFigures(area, m_model.DirtyObjectIds);
        }

        /// <summary>
        /// Simplifies <paramref name="filteredByObjectIds">specified</paramref> or all overlapping or touching plane figures of <see cref="FigureType.Normal"/> to minimize the region.
        /// </summary>
        /// <param name="area"></param>
        /// <param name="filteredByObjectIds"></param>
        /// <returns></returns>
        protected bool SimplifyPlaneFigures(Rectangle area, IEnumerable<long> filteredByObjectIds = null)
        {
            // Returns true only when figures were replaced or updated. False means an empty plane
            // or nothing to simplify.
            if (!(m_model.PlaneFigures?.Count > 0))
                return false;

            bool resultMergedMask = false;
            // A null or empty id set means every Normal figure, not none.
            var filteredPlaneFigureEnum = (filteredByObjectIds == null || !filteredByObjectIds.Any())
                ? m_model.PlaneFigures.Where(f => f.Type == FigureType.Normal)
                : m_model.PlaneFigures.Where(f => f.Type == FigureType.Normal && filteredByObjectIds.Contains(f.Origin));

            // An empty area disables the spatial filter. The Y ordering fixes which figure
            // receives which result mask when counts match and the update is done by index.
            var filteredPlaneFigures = (area.IsEmpty
                                            ? filteredPlaneFigureEnum
                                            : filteredPlaneFigureEnum.Where(f => f.intersects(area))
                                        ).OrderBy(f => f.Bounds.Y).ToArray();

            IEnumerable<RegionMask> masks = filteredPlaneFigures.Select(f => f.RegionMask);
            int oldCount = masks.Count();

            if (m_model.ContactHandling == DrawToolContactHandling.Merge)
                masks = new List<RegionMask>() { Union(masks) };

            if (m_model.PreventHoles)
            {
                masks = masks.Select(m => FillInclusions(m));
                // Filling holes can change masks without changing their count, so this alone
                // forces the update pass.
                resultMergedMask = true;
            }

            // Every mask is split into connected pieces. Example: three Merge-mode figures whose
            // union forms two islands give two masks, so the result is flagged.
            masks = masks.SelectMany(m => ExtractConnectedComponents(m, ObjectPreferences.DrawToolUseFullConnectivity));
            var result = masks.ToArray();
            resultMergedMask |= result.Length != oldCount;

            if (resultMergedMask)
            {
                // When the count changes, all selected figures are replaced by new figures with
                // new object ids. When it stays the same, each figure receives the mask at its
                // index, and UpdateFigure skips masks that did not change.
                if (filteredPlaneFigures.Length != result.Length)
                {
                    RemoveFigures(filteredPlaneFigures);
                    foreach (var mask in result)
                        AddFigure(CreateFigureFromMask(mask));
                }
                else
                {
                    for (int i = 0; i < oldCount; i++)
                    {
                        var figure = filteredPlaneFigures[i];

                        UpdateFigure(figure, result[i]);
                    }
                }
            }

            return resultMergedMask;
        }
        #endregion

        #region --- Legacy (bin object selection) stuff ---
        /// <summary>
        /// Looks up stored object outlines in the object layer instead of plane figures. It keeps
        /// segment figures under the point, prefers the ones in the view selection, and returns the
        /// smallest by bounding-box area. It returns null without a stack view or object layer.
        /// </summary>
        protected ObjectFigure FindObjectFigure(Point location)
        {
            var stackView = ViewerContext?.getStackViewModel();
            var objectLayer = GetObjectLayer(ViewerContext);
            if (stackView == null || objectLayer == null)
                return null;

            var document = ViewerContext.getDocument();
            var objectSettings = stackView.ObjectSettings;

            List<ObjectFigure> objectFigures;

            // The store is opened only for the segment check and disposed right after, before the
            // selection is read.
            using (var objectStore = DocumentObjectStore.GetStore(document, objectSettings.UseAnalysis).CreateStore())
            {
                var locationFilter = new FilterByLocation { Location = location };
                var segmentFilter = new FilterBySegmentType { ObjectStore = objectStore };
                objectFigures = objectLayer.FindAll(f => segmentFilter.IsSegment(f) && locationFilter.IsInside(f));
            }
            var selectedObjects = stackView.getViewSelection();

            var selectedFigures = objectFigures.FindAll(c => selectedObjects.Contains(c.ObjectId));

            var resultList = selectedFigures.Count > 0 ? selectedFigures : objectFigures;
            resultList.Sort((a, b) =>
            {
                var aArea = a.Bounds.Width * a.Bounds.Height;
                var bArea = b.Bounds.Width * b.Bounds.Height;
                return aArea.CompareTo(bArea);
            });

            return resultList.FirstOrDefault();
        }

        protected void StartEditObject(long objectId)
        {
            var stackView = ViewerContext?.getStackViewModel();
            if (stackView == null)
                return;

            // finish a running edit process
            if (m_model.Function != FunctionStyle.None)
                EditFinished();

            m_model.EditObjectId = objectId;
        }
        #endregion

        #region --- Implementation of IViewerContextListener ---

        /// <summary>
        /// Runs before the context changes, while the stack view still shows the old state. The
        /// plane stored for Frame, Scope or Document is therefore read from the current stack view.
        /// </summary>
        public override void OnViewerContextModifying(ViewerContextChange change)
        {
            var stackView = ViewerContext?.getStackViewModel();

            switch (change)
            {
                case ViewerContextChange.DocumentClosing:
                    // Try save own changes
                    EditFinished();
                    break;
                case ViewerContextChange.Frame:
                case ViewerContextChange.Scope:
                case ViewerContextChange.Document:
                    // Try save own changes
                    EditFinished();
                    m_model.WorkingPlane = (int)(stackView?.getPlane() ?? 0);
                    break;
                case ViewerContextChange.ViewPort:
                case ViewerContextChange.PixelSize:
                    // A viewport or pixel size change rebuilds figures with a new transform, so
                    // the selection is recorded by origin and mask bounds, the only keys that
                    // survive the reload.
                    m_selectedFigureKeyBeforeReload = EditFigure == null
                        ? (ValueTuple<long, Bounds2D>?)null
                        : (EditFigure.Origin, EditFigure.RegionMask.Bounds);

                    // Try save own changes
                    UpdatePlaneFigures(m_model.WorkingPlane);
                    if (m_model.IsPlaneDirty)
                        UpdateGeometriesFromPlaneFigures(m_model.WorkingPlane);
                    DiscardAllPlaneFigures();
                    break;
                case ViewerContextChange.Plane:

                    UpdatePlaneFigures(m_model.WorkingPlane);
                    if (m_model.IsPlaneDirty)
                        UpdateGeometriesFromPlaneFigures(m_model.WorkingPlane);
                    DiscardAllPlaneFigures();
                    break;
            }
            // Plane figures are not updated yet (LoadPlaneFigures will trigger after plane/frame change or when instance is enabled)
        }


        public override void OnViewerContextModified(ViewerContextChange change)
        {
            var stackView = ViewerContext?.getStackViewModel();

            switch (change)
            {
                case ViewerContextChange.PixelSize:
                case ViewerContextChange.ViewPort:
                    // Reloads the figures that were discarded in OnViewerContextModifying for the
                    // same change, then selects the figure matching the key saved there.
                    LoadPlaneFigures(m_model.WorkingPlane);
                    RestoreSelectionAfterReload();
                    break;

                case ViewerContextChange.Document:
                case ViewerContextChange.Plane:
                case ViewerContextChange.Frame:
                case ViewerContextChange.Scope:
                    // WorkingScopeId is set before plane and frame, so any reload triggered by
                    // those property changes already sees the new scope.
                    m_model.WorkingScopeId = stackView?.getScope()?.Id;
                    m_model.WorkingPlane = (int)(stackView?.getPlane() ?? 0);
                    m_model.WorkingFrame = (int)(stackView?.getTick() ?? 0);
                    break;
            }

            m_feedbackLayer?.update();
        }

        #endregion

        #region --- Tool cursor ---

        public Cursor ToolCursor
        {
            // The setter raises CursorChanged on every assignment, even when the cursor is the
            // same.
            get => m_toolCursor;
            set {
                m_toolCursor = value;
                OnCursorChanged(m_toolCursor);
            }
        }

        protected virtual void SetDefaultToolCursor()
        {
            ToolCursor = null;
        }

        protected void SetToolCursor(Cursor newCursor)
            => ToolCursor = newCursor;


        /// <summary>
        /// Called on each viewer context change; subclasses override it to choose a cursor from
        /// their state, and by default it resets to null.
        /// </summary>
        protected virtual void UpdateToolCursor()
        {
            SetDefaultToolCursor();
        }

        #endregion

        #region --- Public Operations ---
        public static Color GetClassStyleColor(calnera.browser.IDrawObjectsClass objClass)
        {
            // Only a static color counts. A class whose style has no such color is drawn in the
            // default brush color.
            var style = ObjectStyle.SafeFromJson(objClass.Style.Style);
            // NOT QuickStyleMode: When no color is set, create or edit slow or perhaps never completed at all
            if (style.HasProperty("c") && style.Color.Kind == StyleColorKind.Static)
                return Color.FromArgb(style.Color.ARGB);

            return ObjectToolsFigureStyle.BrushDefaultColor;
        }

        /// <summary>
        /// Updates tool.
        /// </summary>
        public void Update()
        {
            // The discard comes first, so the reload starts from an empty list and layer. Nothing
            // is written back here, so unsaved figure edits are dropped.
            DiscardAllPlaneFigures();
            EditFigure = null;
            LoadPlaneFigures(m_model.WorkingPlane);
            m_feedbackLayer?.update();
        }
        #endregion

        #region --- Private methods ---

        protected virtual void DiscardAllPlaneFigures()
        {
            // Without a feedback layer the list is kept, because only the layer can remove the
            // figures it draws. No figure is marked dirty, so dirty edits must be written back
            // before this runs.
            if (m_model.PlaneFigures.Count == 0)
                return;

            if (m_feedbackLayer == null)
                return;

            m_feedbackLayer.removeRange(m_model.PlaneFigures);
            m_model.PlaneFigures.Clear();
            m_model.EditFigure = null;
        }

        /// <summary>
        /// Returns true when at least one figure of the type was removed. Removed Normal figures
        /// mark their objects dirty.
        /// </summary>
        protected virtual bool RemovePlaneFigures(FigureType type)
        {
            if (!(m_model.PlaneFigures?.Count > 0))
                return false;

            if (m_feedbackLayer == null)
                return false;

            var figuresToRemove = new List<DrawToolFigure>();
            figuresToRemove.AddRange(m_model.PlaneFigures.Where(f => f.Type == type));
            RemoveFigures(figuresToRemove);

            return figuresToRemove.Count > 0;
        }

        /// <summary>
        /// The key is used once and cleared, so a later reload that had no saved selection does not
        /// select an old figure.
        /// </summary>
        private void RestoreSelectionAfterReload()
        {
            var key = m_selectedFigureKeyBeforeReload;
            m_selectedFigureKeyBeforeReload = null;
            if (key == null)
                return;

            // A figure must match both the origin id and the exact mask bounds. When the geometry
            // produces different bounds after the reload, nothing is selected.
            var figure = m_model.PlaneFigures.FirstOrDefault(f => f.Origin == key.Value.objectId && Equals(f.RegionMask.Bounds, key.Value.bounds));
            if (figure != null)
                EditFigure = figure;
        }

        /// <summary>
        /// Requires a feedback layer; without one the model keeps its current figures.
        /// </summary>
        protected virtual void LoadPlaneFigures(int plane)
        {
            if (m_feedbackLayer == null)
                return;

            // The flags come from model settings: interpolation unless prevented, the third flag
            // only outside SAM mode and with no active class, and holes unless PreventHoles is
            // set.
            var result = m_model.Geometries.CreatePlaneFigures(plane,
                                                                !m_model.PreventInterpolation,
                                                                m_model.Mode != DrawToolMode.SAM && m_model.ActiveSimpleDrawClass == null,
                                                                !m_model.PreventHoles);

            // One style object is shared by every loaded figure.
            var fStyle = m_model.ActiveSimpleDrawClass != null
                       ? new ObjectToolsFigureStyle(GetClassStyleColor(m_model.ActiveSimpleDrawClass))
                       : ObjectToolsFigureStyle.Current;

            foreach (var figure in result)
            {
                figure.Transform = Transformation;
                figure.FigureStyle = fStyle;
                m_feedbackLayer.add(figure);
            }

            // The model takes the new figure list only after every figure is in the layer with its
            // transform and style.
            m_model.InitializePlaneFigures(result.ToList());
        }

        /// <summary>
        /// Hook run before each write-back; the base class does nothing here.
        /// </summary>
        protected virtual void UpdatePlaneFigures(int plane)
        {
        }

        protected virtual void UpdateGeometriesFromPlaneFigures(int plane)
        {
            // Writes only dirty objects. Example: dirty object 7 with two Normal figures gets its
            // geometries on this plane replaced by two RegionMaskGeometry entries, while a dirty
            // id with no figures left has its geometries on this plane removed.
            var dirtyObjectIds = m_model.DirtyObjectIds;
            if (dirtyObjectIds.Any())
            {
                // Non-Normal figures are left out, so they are never saved as geometry.
                var figuresInLayerByHisObjectId = m_model.PlaneFigures.Where(f => f.Type == FigureType.Normal).GroupBy(f => f.Origin).ToDictionary(g => g.Key, g => g.ToList());
                foreach (var objectId in dirtyObjectIds)
                {
                    if (!figuresInLayerByHisObjectId.ContainsKey(objectId))
                    {
                        // figures has been deleted;
                        m_model.Geometries.RemoveGeometriesForObject(objectId, plane);
                    }
                    else
                    {
                        var figures = figuresInLayerByHisObjectId[objectId];
                        var newGeometries = figures.Select(figure => new RegionMaskGeometry(figure.RegionMask, plane));
                        m_model.Geometries.ReplaceGeometriesForObject(objectId, plane, newGeometries);
                    }
                }
            }
        }

        protected virtual void FillPlaneFigures(int plane, Rectangle area, bool forDirtyObjectsOnly = true)
        {
            // Groups Normal figures by origin, limited to the area when one is given. By default
            // clean objects are skipped, so only edited objects get their holes filled.
            var figuresInLayerByHisObjectId = m_model.PlaneFigures.Where(f => f.Type == FigureType.Normal && (area.IsEmpty || f.intersects(area)))
                                                                  .GroupBy(f => f.Origin).ToDictionary(g => g.Key, g => g.ToList());
            foreach (var (objectId, inputFigures) in figuresInLayerByHisObjectId)
            {
                if (forDirtyObjectsOnly && !m_model.IsObjectDirty(objectId))
                    continue;

                foreach (var inputFigure in inputFigures)
                {
                    // region mask inclusions and figures, as union
                    var inclusions = inputFigure.RegionMask.GetInclusions();
                    if (inclusions.Any())
                    {
                        // Joining the figure's inclusions with its mask fills the holes, and
                        // UpdateFigure marks the object dirty.
                        var resultMask = RegionMaskOperations.Union(inclusions.Append(inputFigure.RegionMask));
                        UpdateFigure(inputFigure, resultMask);
                    }
                }
            }
        }

        public virtual void PrepareFinishEditing()
        {
            // Runs the update hook and, if the plane is dirty, saves dirty objects and hands the
            // current figure list back to the model's initialization. The figures stay loaded.
            UpdatePlaneFigures(m_model.WorkingPlane);
            if (m_model.IsPlaneDirty)
            {
                UpdateGeometriesFromPlaneFigures(m_model.WorkingPlane);
                m_model.InitializePlaneFigures(m_model.PlaneFigures);
            }
        }

        public virtual void EditFinished()
        {
            // Nothing here writes figures back to geometries; PrepareFinishEditing does that.
            // Geometries and edit ids are dropped, and the figure list is reset to null.
            DiscardAllPlaneFigures();

            m_model.EditFigure = null;
            m_model.InitializePlaneFigures(null);
            m_model.Geometries = null;
            m_model.EditObjectIds = null;

            m_feedbackLayer?.update();
        }

        #endregion

        #region --- Helper functions ---
        protected Control GetMouseControl()
        {
            // Returns null when no viewer is registered for the current context.
            var viewer = BrowserUI.ViewerManager.getViewer(ViewerContext);

            if (viewer is null)
                return null;

            return viewer.getMouseControl();
        }

        /// <summary>
        /// Show tooltip message in middle of mouse control position.
        /// </summary>
        /// <param name="text"></param>
        protected void ShowNotification(string text, int x, int y)
        {
            // Runs through BrowserUI.RunAsync so the tooltip and its state change from one place.
            // Empty text does nothing, and a repeat of the last text at the same position is
            // skipped.
            BrowserUI.RunAsync(() =>
            {
                if (string.IsNullOrEmpty(text))
                    return;

                if (m_lastNotificationX == x
                 && m_lastNotificationY == y
                 && text.Equals(m_lastNotificationText))
                    return;

                m_notificationReTriggerTimer?.Dispose();
                // The timer clears the last text after 5 seconds and then every 4 seconds, so a
                // repeated notification is shown again after that delay.
                m_notificationReTriggerTimer = new System.Threading.Timer((state) => m_lastNotificationText = null);

                m_notificationReTriggerTimer.Change(5000, 4000);

                // Without a mouse control nothing is shown or stored, so the next call with the
                // same text is not treated as a repeat.
                var control = GetMouseControl();

                if (control is null)
                    return;

                if (m_notificationToolTip is null)
                    m_notificationToolTip = new ToolTip();

                m_lastNotificationText = text;
                m_lastNotificationX = x;
                m_lastNotificationY = y;

                // hack: int line breaking, trigger tooltip auto sizing (see https://stackoverflow.com/questions/23608504/winforms-messes-up-on-one-line-tooltips)
                var innerText = new Regex("(.{54}\\s)", RegexOptions.None).Replace(text, "$1\n");

                // The tooltip stays visible for 10 seconds unless HideNotification hides it
                // earlier.
                m_notificationToolTip.Show(innerText, control, x, y, 10000);
            });
        }

        protected void HideNotification()
        {
            BrowserUI.RunAsync(() =>
            {
                // Stops the re-trigger timer and forgets the last text, so the next
                // ShowNotification shows even the same message again.
                if (m_notificationReTriggerTimer != null)
                {
                    m_notificationReTriggerTimer.Dispose();
                    m_notificationReTriggerTimer = null;
                }

                m_lastNotificationText = null;

                if (m_notificationToolTip is null)
                    return;

                var control = GetMouseControl();
                if (control != null)
                {
                    m_notificationToolTip.Hide(control);
                }

                // RemoveAll runs even when no control is found, clearing any tips the tooltip
                // still holds.
                m_notificationToolTip.RemoveAll();
            });
        }

        /// <summary>
        /// Reads the current keyboard state through Control.ModifierKeys, not the modifiers of the
        /// event being handled.
        /// </summary>
        protected bool ShiftKeyPressed => (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
        protected bool AltKeyPressed => (Control.ModifierKeys & Keys.Alt) == Keys.Alt;
        #endregion
    }
}
