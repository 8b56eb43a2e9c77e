/*
 * Provides the shared behaviour of the mouse tools that edit tracks in a stack viewer. This covers
 * wiring the tool in and out of a viewer, drawing 2D preview figures on the feedback layer, and
 * keeping the shared TrackToolModel in step with document and object changes. Activate sets the
 * viewer context and toggles Active, which runs OnDeactivating before the state changes and
 * OnActivated after it. Activation subscribes to the model's property changes and, when the stack
 * view model is IToolAware and returns a 3D adapter, routes that adapter's mouse events to the
 * same handlers; deactivation undoes each step. Preview figures live both in the model's
 * PreviewFigures list and on the feedback layer, and UpdatePreview rebuilds them from the selected
 * spot. While a BlockEvents scope is open, OnObjectChanged ignores notifications, so the tool's
 * own commands do not trigger a reload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using calnera.browser;
using calnera.browser.actions;
using calnera.browser.commands;
using calnera.browser.drawing;
using calnera.browser.interop;
using calnera.objecttrackeditor.commands;
using calnera.trackeditor;

namespace calnera.objecttrackeditor.tools
{
    /// <summary>
    /// Sets the tool's BlockEvents flag for the life of a using scope and clears it on Dispose. The
    /// previous value is not restored, so when scopes are nested the inner Dispose already clears
    /// the flag.
    /// </summary>
    internal class BlockEvents : IDisposable
    {
        private readonly AbstractTrackEditTool m_tool;

        public BlockEvents(AbstractTrackEditTool tool)
        {
            m_tool = tool;
            m_tool.BlockEvents = true;
        }

        public void Dispose()
        {
            m_tool.BlockEvents = false;
        }
    }

    internal abstract class AbstractTrackEditTool : ContextAwareMouseTool
    {
        /// <summary>
        /// Shared state between this tool and the editor UI: spots, the selected spot and track,
        /// the center settings and the preview figure list.
        /// </summary>
        protected readonly TrackToolModel m_model;

        internal bool BlockEvents { get; set; }

        protected AbstractTrackEditTool(TrackToolModel model)
        {
            m_model = model;
        }

        private bool m_isActive = false;

        /// <summary>
        /// The setter acts only on a real change. OnDeactivating runs while the flag is still true,
        /// and OnActivated runs after it has been set.
        /// </summary>
        internal bool Active
        {
            get { return m_isActive; }
            set
            {
                if (m_isActive != value)
                {
                    if (m_isActive)
                    {
                        OnDeactivating();
                    }
                    m_isActive = value;
                    if (m_isActive)
                    {
                        OnActivated();
                    }
                }
            }
        }

        internal void Activate(ViewerContext context)
        {
            // When the context changes, the tool is deactivated first, so handlers and the 3D
            // adapter bound to the old context are released. Activating again with the same
            // context leaves Active true and does nothing.
            if (context != ViewerContext)
            {
                Active = false;
            }
            SetViewerContext(context);
            // A null context leaves the tool inactive; any deactivation has already run against
            // the previous context.
            Active = ViewerContext != null;
        }

        /// <summary>
        /// Subscribes to the model and draws the preview. It then asks the stack view model for a
        /// 3D adapter, if the model implements IToolAware.
        /// </summary>
        protected virtual void OnActivated()
        {
            m_model.PropertyChanged += OnModelPropertyChanged;
            UpdatePreview();
            // The ?. guards only a null context; any non-null context is cast directly to
            // StackViewModelEventHandler.
            StackViewModel stackViewModel = ((StackViewModelEventHandler)base.ViewerContext)?.getStackViewModel();
            if (stackViewModel == null)
            {
                return;
            }
            IToolAware toolAware = stackViewModel as IToolAware;
            if (toolAware != null)
            {
                this.m_toolAdapter3d = toolAware.ActivateTool(this.m_model.ToolInstance) as IToolAdapter3d;
            }
            // 3D mode is on exactly when ActivateTool returned an IToolAdapter3d; any other result
            // leaves the tool in 2D mode.
            Is3DMode = m_toolAdapter3d != null;
            if (Is3DMode)
            {
                this.m_toolAdapter3d.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
                this.m_toolAdapter3d.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
                this.m_toolAdapter3d.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
                this.m_toolAdapter3d.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.OnMouseWheel);
            }
        }

        /// <summary>
        /// Adapter returned by the stack view model for this tool instance; its mouse events feed
        /// the same handlers as the 2D view.
        /// </summary>
        protected IToolAdapter3d m_toolAdapter3d;
        public bool Is3DMode;

        /// <summary>
        /// Undoes OnActivated. Unsubscribing with fresh delegate instances works because delegate
        /// removal matches on target and method.
        /// </summary>
        protected virtual void OnDeactivating()
        {
            if (Is3DMode)
            {
                this.m_toolAdapter3d.MouseMove -=  new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
                this.m_toolAdapter3d.MouseDown -=  new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
                this.m_toolAdapter3d.MouseUp -=  new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
                this.m_toolAdapter3d.MouseWheel -=  new System.Windows.Forms.MouseEventHandler(this.OnMouseWheel);
            }
            StackViewModel stackViewModel = ((StackViewModelEventHandler)base.ViewerContext)?.getStackViewModel();
            if (stackViewModel != null)
            {
                IToolAware toolAware = stackViewModel as IToolAware;
                if (toolAware != null)
                {
                    toolAware.DeactivateTool(this.m_model.ToolInstance);
                }
            }
            Is3DMode = false;
            m_toolAdapter3d = null;
            // Leaves ViewerContext null after deactivation; Activate sets it again before
            // reactivating.
            SetViewerContext(null);
            m_model.PropertyChanged -= OnModelPropertyChanged;
            ClearPreview();
        }

        /// <summary>
        /// A document change cancels the model's in-progress edit and revalidates the center
        /// channel against the new scope.
        /// </summary>
        public override void OnDocumentChanged(DocumentChangedEventArgs args)
        {
            base.OnDocumentChanged(args);
            UpdateScope();
        }

        public override void OnScopeChanged(ScopeEventArgs args)
        {
            base.OnScopeChanged(args);
            UpdateScope();
        }

        public override void OnStructureChanged(DocumentStructureChangedEventArgs args)
        {
            base.OnStructureChanged(args);
            // A structure change only revalidates the channel, and does so asynchronously through
            // BrowserUI.RunAsync; no pending edit is cancelled.
            BrowserUI.RunAsync(UpdateChannel);
        }

        private void UpdateScope()
        {
            m_model.Cancel();
            UpdateChannel();
        }

        /// <summary>
        /// Only CenterOfIntensity depends on a channel. With no scope or zero channels it falls
        /// back to CenterOfGeometry on channel 0. A channel past the end is clamped to the last
        /// one: with CenterChannel 4 and SizeC 3 it becomes 2.
        /// </summary>
        private void UpdateChannel()
        {
            if (m_model.CenterType == calnera.objectstore.TrackCenterType.CenterOfIntensity)
            {
                StackViewModel scope = ((StackViewModelEventHandler)base.ViewerContext)?.getStackViewModel();
                if (scope == null || scope.getScope() == null || scope.getScope().Bounds.SizeC == 0)
                {
                    m_model.SetCenterCalculation(calnera.objectstore.TrackCenterType.CenterOfGeometry, 0);
                    return;
                }
                if (m_model.CenterChannel >= scope.getScope().Bounds.SizeC)
                {
                    m_model.SetCenterCalculation(calnera.objectstore.TrackCenterType.CenterOfIntensity, scope.getScope().Bounds.SizeC - 1);
                }
            }
        }

        /// <summary>
        /// Turns model edits into document commands. They run under BlockEvents, so the resulting
        /// object-change notification does not reload the track.
        /// </summary>
        protected virtual void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(m_model.SelectedSpot):
                    OnSpotSelected(m_model.SelectedSpot);
                    break;
                case nameof(m_model.NewTrackName):
                    // With no selected track, a new name is kept only in the model.
                    if (m_model.SelectedTrack != null)
                        using (new BlockEvents(this))
                        {
                            calnera.objectstore.commands.RenameObjectsCommand renameCommand = new calnera.objectstore.commands.RenameObjectsCommand(Document)
                                { ObjectName = m_model.NewTrackName };
                            renameCommand.SetObjectId(m_model.SelectedTrack.Id);
                            Browser.ExecuteCommand(renameCommand);
                        }

                    break;
                case nameof(m_model.CenterType):
                    if (m_model.SelectedTrack != null)
                    {
                        // Commits only when the model differs from the track. OnObjectChanged sets
                        // the model from the track's own values, so this check keeps a reload from
                        // committing a redundant update.
                        if (m_model.SelectedTrack.CenterType != m_model.CenterType ||
                            m_model.SelectedTrack.CenterChannel != m_model.CenterChannel)
                        {
                            using (new BlockEvents(this))
                            {
                                // The operation uses the current stack view model and the filter
                                // tags, so the updated track keeps the primary and Manual tags.
                                var editOperation = new TrackEditOperation(
                                    ((StackViewModelEventHandler)base.ViewerContext)?.getStackViewModel(), getFilterTags());
                                editOperation.UpdateCenterPositions(m_model.SelectedTrack, m_model.CenterType,
                                    m_model.CenterChannel);
                                editOperation.CommitOperation("Updating center positions");
                                // Redrawn here because BlockEvents suppresses the OnObjectChanged
                                // path that would otherwise refresh the preview.
                                UpdatePreview();
                            }
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Moves the current preview figures from the old feedback layer to the new one, so they
        /// stay visible. The model's list itself is left unchanged.
        /// </summary>
        protected override void OnFeedbackLayerChanged(Layer oldLayer, Layer newLayer)
        {
            base.OnFeedbackLayerChanged(oldLayer, newLayer);
            if (oldLayer != null)
            {
                if (m_model.PreviewFigures.Count > 0)
                {
                    foreach (var figure in m_model.PreviewFigures)
                    {
                        oldLayer.remove(figure);
                    }
                }
                oldLayer.update();
            }

            if (newLayer != null)
            {
                foreach (var figure in m_model.PreviewFigures)
                {
                    newLayer.add(figure);
                }
                newLayer.update();
            }
        }

        protected SpotFigure CreateSpotFigure(Point center)
        {
            return new SpotFigure()
            {
                Center = center,
            };
        }

        /// <summary>
        /// Returns null when the object has no geometry on the plane; AddPreviewFigure ignores null
        /// figures.
        /// </summary>
        protected SpotGeometryFigure CreateObjectPlaneFigure(long objectId, int plane)
        {
            var geometry = LoadGeometryFromObject(objectId, plane);
            if (geometry == null || geometry.Length == 0)
            {
                return null;
            }

            return CreateGeometryBasedSpotFigure(geometry, false);
        }

        /// <summary>
        /// Builds one GraphicsPath from every contour, transformed to view coordinates. Contours
        /// with fewer than three points are skipped. The bounds are the union of the contour
        /// bounds; holes are added as extra subpaths only when withHoles is true and never widen
        /// the bounds. If no contour qualifies, the bounds stay Rectangle.Empty.
        /// </summary>
        protected SpotGeometryFigure CreateGeometryBasedSpotFigure(
            calnera.objectstore.geometry.Geometry[] geometry, bool withHoles)
        {
            GraphicsPath path = new GraphicsPath();
            var rect = Rectangle.Empty;
            // True when either zoom factor exceeds 1; the same flag goes to AsPolygons.
            var needsZoom = ZoomX > 1 || ZoomY > 1;
            foreach (var geom in geometry)
            {
                var polygons = calnera.objectstore.regionmask.PolygonConvertable.AsPolygons(geom, needsZoom);

                foreach (var polygon in polygons)
                {
                    // A null Contour makes the lifted comparison false, so such polygons are
                    // skipped.
                    if (polygon.Contour?.Count() > 2)
                    {
                        ICollection<calnera.objectstore.geometry.Point2D> transformed =
                            TransformPointsToView(polygon.Contour);
                        path.AddPolygon(transformed
                            .Select(p => new PointF((float)p.X, (float)p.Y)).ToArray());
                        var boundingRect = CalulateBounds(transformed);
                        // Rectangle.Empty marks "no bounds yet"; the first contour's bounds
                        // replace it.
                        if (rect.IsEmpty)
                        {
                            rect = boundingRect;
                        }
                        else
                        {
                            rect = Rectangle.Union(rect, boundingRect);
                        }

                        if (withHoles)
                        {
                            if (polygon.Holes != null)
                            {
                                foreach (var hole in polygon.Holes)
                                {
                                    if (hole.Count() > 2)
                                    {
                                        transformed = TransformPointsToView(hole);
                                        path.AddPolygon(transformed
                                            .Select(p => new PointF((float)p.X, (float)p.Y)).ToArray());
                                    }
                                }
                            }
                        }
                    }
                }
            }

            var sg = new SpotGeometryFigure(path, rect);
            sg.SetAlpha(SpotPreviewAlpha);

            return sg;
        }

        /// <summary>
        /// Returns the primary object settings' tags plus the Manual tag, with duplicates removed.
        /// Unlike the other helpers, it needs a non-null context and stack view model.
        /// </summary>
        protected string[] getFilterTags()
        {
            var tagnames = new List<string>();
            if (((StackViewModelEventHandler)base.ViewerContext).getStackViewModel().ObjectSettings.Primary?.Tags != null)
            {
                tagnames.AddRange(((StackViewModelEventHandler)base.ViewerContext).getStackViewModel().ObjectSettings.Primary.Tags);
            }

            tagnames.Add(calnera.objectstore.KnownObjectTags.Manual);

            return tagnames.Distinct().ToArray();
        }

        /// <summary>
        /// Scales opacity to 0–255 with truncation: 0.5 gives 127.
        /// </summary>
        protected int SpotPreviewAlpha => (int)(SpotPreviewOpacity * 255);

        /// <summary>
        /// With a view model and a default 2D opacity o below 1, the result is o − ((e^o − 1)/(e −
        /// 1))/2. For o = 0.5 this is 0.5 − 0.189 ≈ 0.311. In every other case it is 0.5.
        /// </summary>
        protected float SpotPreviewOpacity
        {
            get
            {
                if (((StackViewModelEventHandler)base.ViewerContext)?.getStackViewModel() != null)
                {
                    var opacity = calnera.objectstore.styles.ObjectStyleDefaults.Opacity2D;
                    if (opacity < 1.0)
                    {
                        var add = (Math.Exp(opacity) - 1) / (Math.E - 1);
                        return (float)(opacity - (add / 2.0));
                    }
                }

                return 0.5f;
            }
        }

        /// <summary>
        /// Computes min/max corners; width and height are the plain coordinate differences. For
        /// points (2,3) and (5,7) the result is Rectangle(2,3,3,4). Callers pass only contours with
        /// more than two points, so the sentinel values are always replaced.
        /// </summary>
        private static Rectangle CalulateBounds(ICollection<calnera.objectstore.geometry.Point2D> points)
        {
            int left = int.MaxValue, top = int.MaxValue, right = int.MinValue, bottom = int.MinValue;
            foreach (var point in points)
            {
                if (point.X < left)
                    left = point.X;
                if (point.X > right)
                    right = point.X;
                if (point.Y < top)
                    top = point.Y;
                if (point.Y > bottom)
                    bottom = point.Y;
            }

            return new Rectangle(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Reads one object's geometry for a single plane, which is passed as both ends of the
        /// range. Returns null without a view model or document. UseAnalysis selects which store is
        /// read.
        /// </summary>
        protected calnera.objectstore.geometry.Geometry[] LoadGeometryFromObject(long objectId, int plane)
        {
            var stackViewModel = ((StackViewModelEventHandler)base.ViewerContext)?.getStackViewModel();
            if (stackViewModel == null)
            {
                return null;
            }

            var document = ((ViewModel)stackViewModel).getDocument();
            if (document == null)
            {
                return null;
            }
            var objectSettings = stackViewModel.ObjectSettings;
            using (var commands = calnera.objectstore.commands.DocumentObjectStore
                       .GetStore(document, objectSettings.UseAnalysis).CreateCommands())
            {
                return commands.GetGeometry(objectId, plane, plane).ToArray();
            }
        }

        /// <summary>
        /// Loads only the bounds part of one object; returns null when there is no view model or
        /// the object is not found.
        /// </summary>
        protected calnera.objectstore.ObjectBounds LoadObjectBounds(long objectId)
        {
            var stackViewModel = ((StackViewModelEventHandler)base.ViewerContext)?.getStackViewModel();
            if (stackViewModel == null)
            {
                return null;
            }

            var document = ((ViewModel)stackViewModel).getDocument();
            var objectSettings = stackViewModel.ObjectSettings;
            using (var store = calnera.objectstore.commands.DocumentObjectStore
                       .GetStore(document, objectSettings.UseAnalysis).CreateStore())
            {
                var selection = new calnera.objectstore.Selection();
                selection.SetId(objectId);
                selection.SetParts(calnera.objectstore.ObjectParts.Bounds_bf);
                var info = calnera.objectstore.ObjectStoreHelper.LoadObjects(store, selection).FirstOrDefault();
                if (info == null)
                {
                    return null;
                }

                return info.Bounds;
            }
        }

        /// <summary>
        /// Without a feedback layer the figure is dropped rather than listed, which keeps the model
        /// list and the layer in step.
        /// </summary>
        protected void AddPreviewFigure(Shape figure)
        {
            if (figure == null)
            {
                return;
            }

            if (m_feedbackLayer == null)
            {
                return;
            }

            m_model.PreviewFigures.Add(figure);
            m_feedbackLayer.add(figure);
        }

        /// <summary>
        /// Removes the listed figures from the layer and empties the list. OnPreviewCleared runs on
        /// every call, even when nothing was shown.
        /// </summary>
        protected void ClearPreview()
        {
            if (m_model.PreviewFigures.Count > 0)
            {
                if (m_feedbackLayer != null)
                {
                    foreach (var figure in m_model.PreviewFigures)
                    {
                        m_feedbackLayer.remove(figure);
                    }

                    m_feedbackLayer.update();
                }

                m_model.PreviewFigures.Clear();
            }

            OnPreviewCleared();
        }

        protected virtual void OnPreviewCleared()
        {
        }

        protected override void UpdateTransform()
        {
            base.UpdateTransform();
            UpdatePreview();
        }

        /// <summary>
        /// Rebuilds the preview from scratch; subclasses override this to add their own figures.
        /// </summary>
        protected virtual void UpdatePreview()
        {
            ClearPreview();
            AddSpotPreview2D(m_model.SelectedSpot);
            if (m_feedbackLayer != null)
            {
                m_feedbackLayer.update();
            }
        }

        /// <summary>
        /// Draws the spot's object outline on the current plane, except in Marker mode, plus a
        /// marker at the spot center. Center coordinates are truncated to integers.
        /// </summary>
        protected void AddSpotPreview2D(Spot spot)
        {
            if (m_feedbackLayer == null)
            {
                return;
            }

            if (spot == null)
            {
                return;
            }

            var stackViewModel = ((StackViewModelEventHandler)base.ViewerContext)?.getStackViewModel();
            if (stackViewModel == null)
            {
                return;
            }

            if (m_model.SpotMode != SpotMode.Marker)
            {
                AddPreviewFigure(CreateObjectPlaneFigure(spot.Id, (int)stackViewModel.getPlane()));
            }

            var needsZoom = ZoomX > 1 || ZoomY > 1;
            var center = spot.CenterPoint;
            var centerTransformed = TransformPointToView(new Point((int)center.X, (int)center.Y), needsZoom);
            AddPreviewFigure(CreateSpotFigure(centerTransformed));
        }

        /// <summary>
        /// Modified: reloads the selected track if its id is listed. Removed: drops matching spots
        /// from the model, clears the selected track if it was removed, and reloads it if it
        /// survived but lost spots. The preview is redrawn after any of these changes.
        /// </summary>
        public override void OnObjectChanged(ObjectEventArgs args)
        {
            if (BlockEvents)
            {
                return;
            }
            var needsUpdate = false;
            bool checkSelectedTrack = false;
            if (args.Change == ObjectChangeType.Modified)
            {
                needsUpdate = m_model.SelectedTrack != null && args.ObjectIds.Contains(m_model.SelectedTrack.Id);
            }
            else if (args.Change == ObjectChangeType.Removed)
            {
                // Materialized before RemoveSpot changes the Spots collection being enumerated.
                var removedSpots = m_model.Spots.Where(s => args.ObjectIds.Contains(s.Id)).ToArray();
                foreach (var removedSpot in removedSpots)
                {
                    m_model.RemoveSpot(removedSpot);
                }

                checkSelectedTrack = removedSpots.Any();
                if (m_model.SelectedTrack != null && args.ObjectIds.Contains(m_model.SelectedTrack.Id))
                {
                    m_model.SelectedTrack = null;
                    checkSelectedTrack = true;
                }

                if (m_model.SelectedTrack != null && removedSpots.Any())
                {
                    needsUpdate = true;
                }
            }

            if (needsUpdate)
            {
                // Reloads tags and geometry for the selected track and refills the model. Without
                // a stack view model the selection is dropped instead.
                var stackViewModel = ((StackViewModelEventHandler)base.ViewerContext)?.getStackViewModel();
                if (stackViewModel != null)
                {
                    var document = ((ViewModel)stackViewModel).getDocument();
                    var objectSettings = stackViewModel.ObjectSettings;
                    calnera.objectstore.ObjectInfo track;
                    using (var store = calnera.objectstore.commands.DocumentObjectStore
                               .GetStore(document, objectSettings.UseAnalysis).CreateStore())
                    {
                        var selection = new calnera.objectstore.Selection();
                        selection.SetId(m_model.SelectedTrack.Id);
                        selection.SetParts((calnera.objectstore.ObjectParts.Tags |
                                            calnera.objectstore.ObjectParts.Geometry_bf));
                        track = calnera.objectstore.ObjectStoreHelper.LoadTracks(store, selection, false)
                            .FirstOrDefault();
                    }
                    trackeditormodel.ObjectTrackEditorModel.FillTrackModel(m_model.SelectedTrack, track);
                    // Brings the model's center settings back to the reloaded track's values.
                    m_model.SetCenterCalculation(m_model.SelectedTrack.CenterType,
                        m_model.SelectedTrack.CenterChannel);
                }
                else
                {
                    m_model.SelectedTrack = null;
                }
                checkSelectedTrack = true;
            }

            if (checkSelectedTrack)
            {
                UpdatePreview();
            }
        }

        #region helpers

        protected bool ShiftKeyPressed => (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
        protected bool AltKeyPressed => (Control.ModifierKeys & Keys.Alt) == Keys.Alt;

        /// <summary>
        /// An id of 0 means nothing was hit. A hit object is returned only if it is one of the
        /// model's spots.
        /// </summary>
        protected Spot FindSpotAt(Point location)
        {
            var objectId = FindObjectAt(location);
            if (objectId == 0)
            {
                return null;
            }

            return m_model.Spots.Where(s => objectId == s.Id).FirstOrDefault();
        }

        /// <summary>
        /// Returns the first figure on the object layer whose ObjectBounds contains the location; 0
        /// when there is no layer or no hit.
        /// </summary>
        protected long FindObjectAt(Point location)
        {
            var objectLayer = GetObjectLayer(ViewerContext);
            if (objectLayer == null)
            {
                return 0;
            }

            var figure = objectLayer
                .FindFirst((f) => f.ObjectBounds.Contains(location));
            if (figure == null)
            {
                return 0;
            }

            return figure.ObjectId;
        }

        #endregion

        /// <summary>
        /// Discards the preview and all spots in the model.
        /// </summary>
        internal virtual void Cancel()
        {
            ClearPreview();
            m_model.ClearSpots();
        }

        /// <summary>
        /// Jumps to the spot's plane and selects it without zooming or centering; a null spot is
        /// ignored.
        /// </summary>
        internal void SelectSpot(Spot spot)
        {
            if (spot != null)
            {
                var jump = new JumpToObject()
                {
                    ObjectId = spot.Id,
                    SelectObject = true,
                    ForceCenterPlane = true,
                    AutoZoom = false,
                    CenterInView = false
                };
                JumpToObject.Run(ViewerContext, jump, "trackEditor");
            }
        }

        protected override void OnViewSelectionChanged(ViewSelection viewSelection, ViewSelectionEventArgs args)
        {
            // Runs on the UI thread. The first model spot in the view selection becomes the
            // selected spot; a selection with no model spot leaves the model's selection as it is.
            BrowserUI.RunUI(() =>
            {
                var selectedSpot = m_model.Spots.FirstOrDefault(s => viewSelection.Contains(s.Id));
                if (selectedSpot != null)
                {
                    m_model.Select(selectedSpot);
                }
            });
        }

        /// <summary>
        /// Hook for subclasses; the base only redraws the preview.
        /// </summary>
        protected virtual void OnSpotSelected(Spot selectedSpot)
        {
            UpdatePreview();
        }
    }
}
