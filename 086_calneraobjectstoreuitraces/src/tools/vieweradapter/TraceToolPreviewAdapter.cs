/*
 * Wraps another preview adapter, forwarding most calls to it unchanged, and adds trace-editing
 * feedback: a polyline for the current point line, a marker per selected trace point and one
 * pointer marker, all kept in a single compound figure on the feedback layer. BeginEdit stores the
 * caller's rules plus the trace style rule, subscribes to viewport, 3D-position and pixel-size
 * events and attaches the compound figure; EndEdit removes those subscriptions, detaches and
 * clears the cached state. ShowTraceParts stores the selection and point line, which
 * RefreshFigures reads to rebuild every figure in viewer pixels whenever the view changes. The
 * selection array is shared with TraceToolStyleRule.
 */
using calnera.browser;
using calnera.browser.drawing;
using calnera.browser.preview;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.edit;
using calnera.objectstore.edit.trace;
using calnera.objectstore.styles;
using calnera.objectstoreui.traces.preferences;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace calnera.objectstoreui.traces.tools.vieweradapter
{
	public class TraceToolPreviewAdapter : IPreviewAdapter
	{
		#region members
		/// <summary>
		/// Point line currently drawn; ShowTraceParts compares against it to skip redundant
		/// redraws.
		/// </summary>
		private PointLineDescriptor m_pointLine;
		/// <summary>
		/// Same array instance is handed to m_tracePreviewRule; null means nothing selected.
		/// </summary>
		private TracePointReference[] m_selectionPoints;
		/// <summary>
		/// Single pointer marker, created lazily by InternalShowMarker; null means no marker.
		/// RefreshFigures re-adds it after clearing the compound figure.
		/// </summary>
		private PointMarkerFigure m_markerFigure;
		private IPreviewAdapter m_previewAdapter;
		/// <summary>
		/// True only while ShowTraceParts runs, so InternalShowMarker skips its own update because
		/// RefreshFigures updates the whole layer right after.
		/// </summary>
		private bool m_isRefreshHighlightFigures;
		/// <summary>
		/// Holds every feedback figure; added to the layer per edit session and emptied and
		/// refilled on each RefreshFigures.
		/// </summary>
		private CompoundFigure m_highlightCompoundFigure;
		private TraceToolStyleRule m_tracePreviewRule;
		private IEngineRule[] m_styleRules;
		private Document m_document;
		#endregion

		#region properties
		public string PreviewName { get; set; }
		public ViewerContext ViewerContext => m_previewAdapter.ViewerContext;
		public bool Is2D => m_previewAdapter.Is2D;
		public Layer FeedbackLayer => m_previewAdapter.FeedbackLayer;
		public bool HasObjects => m_previewAdapter.HasObjects;

		/// <summary>
		/// Scale factor for marker sizes and line widths; any unrecognised setting falls back to
		/// the thick value 2.
		/// </summary>
		private float LineWidthStyleMultiplier => ObjectStyleDefaults.TraceLineWidth switch
		{
			TraceLineWidth.Thick => 2f,
			TraceLineWidth.Medium => 1.5f,
			TraceLineWidth.Thin => 1f,
			_ => 2f
		};

		#endregion

		#region constructor
		public TraceToolPreviewAdapter(IPreviewAdapter previewAdapter)
		{
			m_previewAdapter = previewAdapter;
			// Cached so EndEdit unsubscribes from the same document it subscribed to; may be null,
			// which both methods check.
			m_document = previewAdapter.ViewerContext.getDocument();
			m_highlightCompoundFigure = new CompoundFigure(true);
			// The preference is read once here, so later changes do not alter this rule's style,
			// while ShowTraceParts reads the same preference each call.
			m_tracePreviewRule = new TraceToolStyleRule(new ObjectStyle() { TraceShowSupportingPoints = TracePreferences.ShowPointsOfSelectedTrace });
		}
		#endregion

		#region IPreviewAdapter implementation
		public void BeginEdit(IEnumerable<StorageObject> objects, params IEngineRule[] styleRules)
		{
			// Kept so ShowTraceParts can restart the wrapped engine with the same rule set, with
			// the trace rule always last.
			m_styleRules = styleRules.Append(m_tracePreviewRule).ToArray();
			m_previewAdapter.BeginEdit(objects, styleRules);
			// These handlers must be removed by EndEdit; calling BeginEdit twice without EndEdit
			// attaches each handler twice.
			ViewerContext.ViewPortChanged += ViewerContext_ViewPortChanged;
			ViewerContext.Position3DChanged += ViewerContext_OnPosition3DChanged;
			if (m_document != null)
				m_document.PixelSizeChanged += Document_OnPixelSizeChanged;
			// Attaching also runs an initial RefreshFigures.
			AttachToFeedbackLayer();
		}

		public void EndEdit()
		{
			ViewerContext.ViewPortChanged -= ViewerContext_ViewPortChanged;
			ViewerContext.Position3DChanged -= ViewerContext_OnPosition3DChanged;
			if (m_document != null)
				m_document.PixelSizeChanged -= Document_OnPixelSizeChanged;
			// Runs while the compound figure is still on the layer, so its RefreshFigures erases
			// the stale line and markers before detaching.
			HideTraceParts();
			DetachFromFeedbackLayer();
			m_previewAdapter.EndEdit();
			// Reset after the wrapped adapter ends so the next session starts with no cached line,
			// selection or marker.
			m_pointLine = PointLineDescriptor.Empty;
			m_selectionPoints = null;
			m_tracePreviewRule.SelectionPoints = null;
			m_markerFigure = null;
		}

		public long[] FindObjects(ImageDataCoordinates location) => m_previewAdapter.FindObjects(location);
		public long[] FindObjects(int viewerX, int viewerY) => m_previewAdapter.FindObjects(viewerX, viewerY);
		public void HideNotifications() => m_previewAdapter.HideNotifications();

		public void UpdateStyles(params IEngineRule[] styleRules)
		{
			m_styleRules = styleRules.Append(m_tracePreviewRule).ToArray();
			m_previewAdapter.UpdateStyles(m_styleRules);
		}

		public void ShowTextNotification(string text) => m_previewAdapter.ShowTextNotification(text);
		public void ShowProgressNotification(string text, int percentComplete) => m_previewAdapter.ShowProgressNotification(text, percentComplete);
		public void ShowMessages(FeedbackMessage[] messages) => m_previewAdapter.ShowMessages(messages);
		public void HideMessages() => m_previewAdapter.HideMessages();
		public ITemporaryObjectLayer GetTemporaryObjectLayer() => m_previewAdapter.GetTemporaryObjectLayer();
		public void RefreshObjects(long[] objectIds) => m_previewAdapter.RefreshObjects(objectIds);
		public StorageObject GetObject(long objectId) => m_previewAdapter.GetObject(objectId);
		public void ClearTemporaryObjects() => m_previewAdapter.ClearTemporaryObjects();
		public ImageDataCoordinates? GetImageDataLocation(int viewerX, int viewerY, ImageDataLocationStrategy strategy) => m_previewAdapter.GetImageDataLocation(viewerX, viewerY, strategy);
		public System.Drawing.Point? GetViewerLocation(ImageDataCoordinates location) => m_previewAdapter.GetViewerLocation(location);
		#endregion

		#region internal
		private bool IsNullOrEmpty<T>(IEnumerable<T> enumerable)
		{
			return enumerable == null || !enumerable.Any();
		}

		/// <summary>
		/// Null and empty count as equal, so null versus an empty array gives true; otherwise
		/// elements are compared in order with default equality.
		/// </summary>
		private bool IsEqual<T>(IEnumerable<T> a, IEnumerable<T> b)
		{
			if (IsNullOrEmpty(a) && IsNullOrEmpty(b))
				return true;
			if (IsNullOrEmpty(a) || IsNullOrEmpty(b))
				return false;
			return a.SequenceEqual(b);
		}

		internal void ShowTraceParts(IEnumerable<TracePointReference> selection, PointLineDescriptor pointLine, TracePointReference pointerMarker = null)
		{
			bool selectionUnchanged = IsEqual(m_selectionPoints, selection);
			// Early exit when line type, points (or both empty) and selection are unchanged and no
			// pointer marker is requested; a pointer marker always forces a redraw.
			if ((m_pointLine.Type == pointLine.Type 
				&& (m_pointLine.IsEmpty && pointLine.IsEmpty || IsEqual(m_pointLine.Points, pointLine.Points)) 
				&& selectionUnchanged) 
				&& pointerMarker == null)
			{
				return;
			}

			m_isRefreshHighlightFigures = true;
			// An invalid pointer marker still skips the early exit but draws nothing.
			if (pointerMarker != null && pointerMarker.IsValid)
				ShowPointerMarker(pointerMarker);

			bool selectionModified = false;
			// Compares distinct object IDs of old and new selection; moving from one point to
			// another on trace 7 keeps IDs [7], so no engine restart. Distinct keeps
			// first-occurrence order, so the same IDs in another order count as changed.
			if (Is2D && TracePreferences.ShowPointsOfSelectedTrace && !selectionUnchanged)
			{
				var prevSelectedObIds = m_selectionPoints?.Select(p => p.EditSupport.ObjectId).Distinct();
				var selectedObjIds = selection?.Select(p => p.EditSupport.ObjectId).Distinct();
				selectionModified = !IsEqual(selectedObjIds, prevSelectedObIds);
			}
			
			// Copied to an array so later changes to the caller's sequence do not leak into the
			// stored selection or the style rule.
			m_selectionPoints = selection != null ? Enumerable.ToArray(selection) : null;
			m_tracePreviewRule.SelectionPoints = m_selectionPoints;
			m_pointLine = pointLine;

			if (selectionModified)
			{
				// restart engine to safe performance
				m_previewAdapter.UpdateStyles(m_styleRules);
			}

			// Only the feedback layer is updated here; the wrapped objects are not refreshed.
			RefreshFigures(refreshObjects: false);
			m_isRefreshHighlightFigures = false;
		}

		/// <summary>
		/// Points in the current selection get the selected style; without colour-by-type the style
		/// is null and the figure's default for its type is used.
		/// </summary>
		internal void ShowPointerMarker(TracePointReference point)
		{
			var markerType = point.IsNode ? PointMarkerType.ActiveNode : PointMarkerType.ActiveEdge;
			var p = point.PositionInStackSpace;

			var isPointSelected = m_selectionPoints != null && m_selectionPoints.Contains(point);
			MarkerStyle style = TracePreferences.ColorSelectionByPointType ? PointMarkerStyles.GetStyle(markerType, isPointSelected, true, GetTypeBasedColor(point)) : null;
			// Math.Round rounds halves to even, so 10.5 becomes 10 and 11.5 becomes 12.
			ShowPointerMarker(new ImageDataCoordinates { X = (int)Math.Round(p.X), Y = (int)Math.Round(p.Y), Z = (int)Math.Round(p.Z) }, markerType, style);
		}

		/// <summary>
		/// Draws nothing when the location has no viewer position.
		/// </summary>
		internal void ShowPointerMarker(ImageDataCoordinates location, PointMarkerType markerType)
		{
			var viewerPoint = GetViewerLocation(location);
			if (viewerPoint.HasValue)
				InternalShowMarker(viewerPoint.Value.X, viewerPoint.Value.Y, markerType);
		}

		internal void UpdateTrace(TracePointReference pointReference)
		{
			if (pointReference == null || !pointReference.IsValid)
				return;
			UpdateTrace(pointReference.EditSupport);
		}

		/// <summary>
		/// If the wrapped adapter holds a TraceObject with this ID, its trace is swapped and that
		/// object refreshed; otherwise a new TraceObject with that ID is passed to BeginEdit with
		/// no style rules.
		/// </summary>
		internal void UpdateTrace(TraceEditSupport editSupport)
		{
			if (m_previewAdapter?.FeedbackLayer == null || editSupport == null)
				return;

			var objId = editSupport.ObjectId;
			var currentSo = m_previewAdapter.GetObject(objId);
			if (currentSo != null && currentSo is TraceObject traceObject)
			{
				traceObject.Layout.Trace = editSupport.Trace.Trace;
				m_previewAdapter.RefreshObjects([traceObject.Id]);
			}
			else
			{
				var newTraceObject = new TraceObject
				{
					Id = objId,
					Layout = new TraceLayout()
					{
						Trace = editSupport.Trace.Trace,
					},
				};
				m_previewAdapter.BeginEdit([newTraceObject], []);
			}
		}

		/// <summary>
		/// Clears the field even when no layer is available, so the next InternalShowMarker creates
		/// a fresh figure.
		/// </summary>
		internal void HidePointerMarker()
		{
			if (m_markerFigure == null)
				return;

			var feedbackLayer = FeedbackLayer;
			var highlightCompoundFigure = m_highlightCompoundFigure;
			if (feedbackLayer != null && highlightCompoundFigure != null)
			{
				highlightCompoundFigure.remove(m_markerFigure);
				feedbackLayer.update();
			}

			m_markerFigure = null;
		}
		#endregion

		#region private
		private void ShowPointerMarker(ImageDataCoordinates location, PointMarkerType markerType, MarkerStyle customStyle = null)
		{
			var viewerPoint = GetViewerLocation(location);
			if (viewerPoint.HasValue)
				InternalShowMarker(viewerPoint.Value.X, viewerPoint.Value.Y, markerType, customStyle);
		}

		/// <summary>
		/// Figures are in viewer pixels, so every viewport change re-projects them; a scene unload
		/// also drops the pointer marker.
		/// </summary>
		private void ViewerContext_ViewPortChanged(object sender, ViewPortChangedEventArgs e)
		{
			if (e.Change == ViewPortChange.SceneUnloaded)
				HidePointerMarker();
			RefreshFigures();
		}

		private void Document_OnPixelSizeChanged(object sender, ScopeEventArgs e)
		{
			RefreshFigures();
		}

		private void HideTraceParts()
		{
			ShowTraceParts(null, PointLineDescriptor.Empty);
		}

		/// <summary>
		/// A 3D position change drops the pointer marker and redraws feedback without refreshing
		/// objects.
		/// </summary>
		private void ViewerContext_OnPosition3DChanged(ViewModel sender, EventArgs args)
		{
			HidePointerMarker();
			RefreshFigures(refreshObjects: false);
		}

		private void AttachToFeedbackLayer()
		{
			var feedbackLayer = FeedbackLayer;
			var highlightCompoundFigure = m_highlightCompoundFigure;
			if (highlightCompoundFigure != null && feedbackLayer != null)
			{
				feedbackLayer.add(highlightCompoundFigure);
				RefreshFigures();
			}
		}

		/// <summary>
		/// Updates the layer after removal to erase the figures, then empties the compound so the
		/// next attach starts clean.
		/// </summary>
		private void DetachFromFeedbackLayer()
		{
			var feedbackLayer = FeedbackLayer;
			var highlightCompoundFigure = m_highlightCompoundFigure;
			if (feedbackLayer != null && highlightCompoundFigure != null)
			{
				feedbackLayer.remove(highlightCompoundFigure);
				feedbackLayer.update();
				highlightCompoundFigure.removeAll();
			}
		}

		private System.Drawing.Point? GetViewerLocation(TracePointReference pointRef)
		{
			if (pointRef == null)
				return null;
			var p = pointRef.PositionInStackSpace;
			return GetViewerLocation(new ImageDataCoordinates { X = (int)Math.Round(p.X), Y = (int)Math.Round(p.Y), Z = (int)Math.Round(p.Z) });
		}

		private System.Drawing.Point? GetViewerLocation(TracePoint point) => GetViewerLocation(new ImageDataCoordinates { X = (int)Math.Round(point.X), Y = (int)Math.Round(point.Y), Z = (int)Math.Round(point.Z) });

		/// <summary>
		/// Reuses one marker figure; the first call creates it and adds it to the compound figure.
		/// </summary>
		private void InternalShowMarker(int viewerX, int viewerY, PointMarkerType markerType, MarkerStyle customStyle = null)
		{
			if (m_markerFigure == null)
			{
				m_markerFigure = new PointMarkerFigure();
				m_highlightCompoundFigure?.add(m_markerFigure);
			}

			m_markerFigure.Type = markerType;
			m_markerFigure.CustomStyle = customStyle;
			m_markerFigure.Center = new System.Drawing.Point(viewerX, viewerY);
			m_markerFigure.Scale = LineWidthStyleMultiplier;
			m_markerFigure.Visible = true; //in case point was hidden before
			if (!m_isRefreshHighlightFigures)
				m_markerFigure.update();
		}

		/// <summary>
		/// Checks in priority order: soma, spine, node type (start, end, else branching), then edge
		/// branch level, where level 0 is the primary edge colour.
		/// </summary>
		private Color GetTypeBasedColor(TracePointReference pointRef)
		{
			if (pointRef == null)
				return FigureStyle.DefaultColor;
			if (pointRef.ComponentType == SemanticType.Soma)
				return ObjectStyleDefaults.SomaColor;
			if (pointRef.ComponentType == SemanticType.Spine)
				return ObjectStyleDefaults.SpineColor;
			if (pointRef.IsNode)
			{
				var nt = pointRef.Node.Type;
				switch (nt)
				{
					case NodeType.Start:
						return ObjectStyleDefaults.StartNodeColor;
					case NodeType.End:
						return ObjectStyleDefaults.EndNodeColor;
					default:
						return ObjectStyleDefaults.BranchingNodeColor;
				}
			}
			if (pointRef.Edge.BranchLevel == 0)
				return ObjectStyleDefaults.EdgeColor;
			else
				return ObjectStyleDefaults.SecondaryEdgeColor;
		}

		/// <summary>
		/// Rebuilds all feedback figures from the stored state each call; points without a viewer
		/// position are dropped, and a line is drawn only if at least two remain.
		/// </summary>
		private void RefreshFigures(bool refreshObjects = true)
		{
			var previewAdapter = m_previewAdapter;
			var feedbackLayer = FeedbackLayer;
			var highlightCompoundFigure = m_highlightCompoundFigure;
			if (feedbackLayer == null || highlightCompoundFigure == null)
				return;

			List<Figure> figuresToAdd = new List<Figure>(capacity: 2);
			if (!m_pointLine.IsEmpty)
			{
				var points = new List<System.Drawing.Point>(m_pointLine.Points.Length);
				foreach (TracePoint p in m_pointLine.Points)
				{
					var viewerPoint = GetViewerLocation(p);
					if (viewerPoint.HasValue)
						points.Add(viewerPoint.Value);
				}

				if (points.Count > 1)
				{
					// Proposal, NoProposal and Waiting draw as a new-trace curve with supporting
					// points, Waiting dashed; every other type draws as a selection line without
					// points.
					if (m_pointLine.Type == PointLineType.Proposal || m_pointLine.Type == PointLineType.NoProposal || m_pointLine.Type == PointLineType.Waiting)
					{ 
						var curveFigure = new CurveFigure()
						{
							Points = points,
							LineWidth = LineWidthStyleMultiplier * CurveStyle.NewTraceLineWidth,
							PointSize = (int)(LineWidthStyleMultiplier * CurveStyle.SupportingPointSize),
						};

						if (m_pointLine.Type == PointLineType.Waiting)
						{
							curveFigure.CustomLineStylePattern = FigureStyle.DefaultDashedLinePattern;
							curveFigure.LineStyle = DashStyle.Custom;
						}
						figuresToAdd.Add(curveFigure);
					}
					else
					{
						float lineWidth = CurveStyle.SelectionLineWidth;
						Color lineColor = FigureStyle.DefaultColorSelected;
						// With colour-by-type, PrimarySelection uses the edge colour and other
						// types the secondary colour; otherwise exactly one selected point
						// switches to the proposal width and colour.
						if (TracePreferences.ColorSelectionByPointType)
						{
							lineColor = m_pointLine.Type == PointLineType.PrimarySelection ? ObjectStyleDefaults.EdgeColor : ObjectStyleDefaults.SecondaryEdgeColor;
						}
						else if (m_selectionPoints != null && m_selectionPoints.Length == 1)
						{
							// slightly different color and width for edge propagation
							lineWidth = CurveStyle.SelectionProposalLineWidth;
							lineColor = CurveStyle.SelectionProposalColor;
						}
						var curveFigure = new CurveFigure()
						{
							Points = points,
							ShowPoints = false,
							LineWidth = LineWidthStyleMultiplier * lineWidth,
							ForegroundColor = lineColor
						};
						figuresToAdd.Add(curveFigure);
					}
				}
			}

			// Each selected point gets a new marker on every refresh.
			if (m_selectionPoints != null && m_selectionPoints.Length > 0)
			{
				foreach (TracePointReference pointRef in m_selectionPoints)
				{
					var viewerPoint = GetViewerLocation(pointRef);
					if (viewerPoint.HasValue)
					{
						var pm = new PointMarkerFigure()
						{
							Type = pointRef.IsNode ? PointMarkerType.ActiveNode : PointMarkerType.ActiveEdge,
							Center = viewerPoint.Value,
							Selected = true,
							Scale = LineWidthStyleMultiplier
						}; 
						if (TracePreferences.ColorSelectionByPointType)
							pm.CustomStyle = PointMarkerStyles.GetStyle(pm.Type, true, false, GetTypeBasedColor(pointRef));
						figuresToAdd.Add(pm);
					}
				}
			}

			// Re-added so the removeAll below does not lose the pointer marker.
			if (m_markerFigure != null)
			{
				figuresToAdd.Add(m_markerFigure);
			}

			highlightCompoundFigure.removeAll();
			highlightCompoundFigure.AddRange(figuresToAdd);

			// Attaching and viewport or pixel-size changes pass true; ShowTraceParts and 3D
			// position changes pass false.
			if (refreshObjects)
				previewAdapter.RefreshObjects(null);
			feedbackLayer.update();
		}
		#endregion
	}
}
