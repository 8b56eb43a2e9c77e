/*
 * Provides the edit actions of a trace tool: splitting, removing, moving, scaling and inserting
 * trace points, connecting points, assigning semantic types, roots and cell bodies, and jumping to
 * a point's storage object. Most mutating methods follow one pattern: check a precondition through
 * TraceEditSupport or NeuronEditSupport, open an edit with ActionContext.BeginEdit, apply the
 * change through ref parameters that may replace the point references, refresh visualization, and
 * pass the resulting references to ConfirmEdit as the new selection. Selection helpers interpret
 * the last one or two entries of a selection list, treating the final entry as the most recently
 * selected. The only state is ActionContext; segment geometry is loaded on demand through
 * EnsureObjectGeometry before cell body checks.
 */
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.edit.trace;
using calnera.objectstoreui.traces.preferences;
using static calnera.BrowserUI;
using BrowserControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using calnera.objectstore.edit;
using calnera.objectstore.geometry;
using calnera.visionui;

namespace calnera.objectstoreui.traces.tools
{
    /// <summary>
    /// Holds no state besides the action context, so one instance can serve repeated calls from the
    /// same tool.
    /// </summary>
    public class ActionSupport
    {
        public ActionSupport(TraceToolActionContext context)
        {
            ActionContext = context;
        }

		public TraceToolActionContext ActionContext { get; private set; }

		/// <summary>
		/// Resolves the last one or two selected points to a pair of nodes and replaces the
		/// selection with them; returns false, leaving the selection unchanged, when no pair can be
		/// resolved.
		/// </summary>
		public bool ExtendSelectionToEdge( IReadOnlyList<TracePointReference> selection)
		{
			if (selection.Count == 0)
			{
				return false;
			}

			if (selection.Count == 1)
			{
				// With exactly one entry, Last() is that entry.
				TracePointReference firstSelected = selection.Last();
				TraceEdge edge = null;
				if (firstSelected.IsEdge)
				{
					edge = firstSelected.Edge;
				}
				else if (firstSelected.IsNode)
				{
					// A node with several edges uses whichever edge GetEdges yields first; a node
					// with none yields null and the method returns false.
					edge = firstSelected.EditSupport.Trace.GetEdges(firstSelected.Node).FirstOrDefault();
				}
				if (edge != null)
				{
					var start = new TracePointReference(firstSelected.EditSupport, edge.StartNode);
					var end = new TracePointReference(firstSelected.EditSupport, edge.EndNode);
					ActionContext.SetSelection(new TracePointReference[] { start, end });
					return true;
				}
			}
			else
			{
				// Only the last two entries matter; earlier selections are ignored.
				var first = selection[selection.Count - 2];
				var second = selection[selection.Count - 1];
				TraceNode fromNode = first.IsNode ? first.Node : null;
				TraceNode toNode = second.IsNode ? second.Node : null;

				// An edge point stands for the end of its edge away from the other node. Example:
				// first is node A, second lies on edge A–B; toNode starts null, the StartNode
				// equals A, so toNode becomes B and the selection becomes A, B.
				if (fromNode == null && first.IsEdge)
				{
					fromNode = (first.Edge.StartNode == toNode) ? first.Edge.EndNode : first.Edge.StartNode;
				}

				// Runs after fromNode is resolved, so when both entries are edge points the second
				// is resolved against the node chosen for the first.
				if (toNode == null && second.IsEdge)
				{
					toNode = (second.Edge.StartNode == fromNode) ? second.Edge.EndNode : second.Edge.StartNode;
				}

				if (fromNode != null && toNode != null)
				{
					var start = new TracePointReference(first.EditSupport, fromNode);
					var end = new TracePointReference(second.EditSupport, toNode);
					ActionContext.SetSelection(new TracePointReference[] { start, end });
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Both overloads only ask whether the two references can be disconnected; the tuple form
		/// feeds Split, RemovePointsBetween, RefineConnection and SimplifyConnection.
		/// </summary>
		public bool CanSplit((TracePointReference Start, TracePointReference End) pointRef)
		{
			return TraceEditSupport.CanDisconnect(pointRef.Start, pointRef.End);
		}

		public bool CanSplit(TracePointReference A, TracePointReference B)
		{
			return TraceEditSupport.CanDisconnect(A, B);
		}

		/// <summary>
		/// RemoveConnection may replace Start and End through the tuple's fields, and the replaced
		/// references become the selection.
		/// </summary>
		public bool Split((TracePointReference Start, TracePointReference End) pointRef)
		{
			if (!CanSplit(pointRef)) return false;

			// Captured before the removal because pointRef.Start can be replaced by the call.
			var editSupport = pointRef.Start.EditSupport;
			var token = ActionContext.BeginEdit("Split");
			TraceEditSupport.RemoveConnection(ref pointRef.Start, ref pointRef.End, RemovalCleanupMode.CollapseBranch);
			ActionContext.UpdateVisualization(editSupport);
			ActionContext.ConfirmEdit(token,new[] { pointRef.Start,pointRef.End });
			return true;
		}

		/// <summary>
		/// Performs no precondition check and always returns true. RemovePointAndSplit may set
		/// pointRef to null, in which case the selection is cleared.
		/// </summary>
		public bool SplitAt(TracePointReference pointRef)
		{
			var editSupport = pointRef.EditSupport;
			var token = ActionContext.BeginEdit("SplitAt");
			TraceEditSupport.RemovePointAndSplit(ref pointRef, RemovalCleanupMode.CollapseBranch);
			ActionContext.UpdateVisualization(editSupport);
			if (pointRef != null)
			{
				ActionContext.ConfirmEdit(token, new[] { pointRef });
			}
			else
			{
				ActionContext.ConfirmEdit(token, EmptySelection);
			}
			return true;
		}

		/// <summary>
		/// A single point is always allowed; several points are allowed only when every one of them
		/// survives GetSortedPointsOfLastSection, that is, each is the last selected point or can
		/// be disconnected from it.
		/// </summary>
		public bool CanMagicDeletePoints(IReadOnlyList<TracePointReference> points)
		{
			if (points.Count == 0)
			{
				return false;
			}
			else if (points.Count == 1)
			{
				return true;
			}

			var liste = GetSortedPointsOfLastSection(points);
			return liste.Count() == points.Count;
		}

		/// <summary>
		/// One point is split at or removed; several points are reduced to the sorted section
		/// around the last selected point, whose first and last entries bound the range to split or
		/// thin out.
		/// </summary>
		public bool MagicDeletePoints(IReadOnlyList<TracePointReference> points, bool split = false)
		{
			if (points.Count == 0)
			{
				return false;
			}
			else if (points.Count == 1)
			{
				var point = points.Last();
				if (split)
				{
					return SplitAt(point);
				}
				else
				{
					return RemovePoint(point);
				}
			}
			else
			{
				if (points.Count > 1)
				{
					var linearSection = GetSortedPointsOfLastSection(points);
					if (linearSection.Any())
					{
						var slicedSection = (linearSection.First(), linearSection.Last());
						if (CanSplit(slicedSection))
						{
							if (split) return Split(slicedSection);
							// Counts what GetSupportingPointsBetween returns with its flag set to
							// true; a count of exactly 2 leads to a split, any other count removes
							// the supporting points between the ends.
							var anzSupp = TraceEdgeReference.GetSupportingPointsBetween(slicedSection.Item1, slicedSection.Item2,true).Length;
							if (anzSupp == 2) return Split(slicedSection);
							else return RemovePointsBetween(slicedSection);
						}
					}
				}

				// Reached when the section is empty or cannot be disconnected; then all given
				// points are removed individually.
				return RemovePoints(points);
			}
		}

		public bool RemovePoint(TracePointReference pointRef)
		{
			return RemovePoints(new[] { pointRef });
		}

		/// <summary>
		/// Returns true even when CanRemovePoints refuses and nothing changes; only an empty list
		/// returns false.
		/// </summary>
		public bool RemovePoints(IReadOnlyList<TracePointReference> points)
		{
			if (points.Count == 0)
			{
				return false;
			}

			// Higher Index values come first in the array passed to RemovePoints.
			var toRemove = points.OrderByDescending(x => x.Index).ToArray();
			if (toRemove.Length != 0 && TraceEditSupport.CanRemovePoints(toRemove))
			{
				// Edit supports are collected before removal because RemovePoints may replace the
				// references in toRemove.
				var groups = toRemove.Select(point => point.EditSupport).Distinct().ToArray();

				var token = ActionContext.BeginEdit("RemovePoints");
				TraceEditSupport.RemovePoints(ref toRemove, RemovalCleanupMode.CollapseBranch);

				// Unlike the other actions, the edit is confirmed before the visualization of each
				// affected group is refreshed.
				ActionContext.ConfirmEdit(token,toRemove);

				foreach (var group in groups)
				{
					ActionContext.UpdateVisualization(group);
				}
			}

			return true;
		}

		/// <summary>
		/// Removes the supporting points between two disconnectable ends; only the visualization
		/// around Start is refreshed.
		/// </summary>
		public bool RemovePointsBetween((TracePointReference Start, TracePointReference End) pointRef)
		{
			if (!CanSplit(pointRef)) return false;

			var token = ActionContext.BeginEdit("RemovePointsBetween");
			TraceEditSupport.RemoveSupportingPointsBetween(ref pointRef.Start, ref pointRef.End);

			ActionContext.UpdateVisualization(new[] { pointRef.Start });
			ActionContext.ConfirmEdit(token, new[] { pointRef.Start, pointRef.End });
			return true;
		}

		/// <summary>
		/// A null supportingPoints becomes an empty array before it is passed to
		/// RefineSupportingPoints.
		/// </summary>
		public bool RefineConnection((TracePointReference Start, TracePointReference End) pointRef, TracePoint[] supportingPoints = null)
		{
			if (!CanSplit(pointRef)) return false;
			if (supportingPoints == null) supportingPoints = new TracePoint[0];

			var token = ActionContext.BeginEdit("RefineConnection");
			TraceEditSupport.RefineSupportingPoints(ref pointRef.Start, ref pointRef.End, supportingPoints);

			ActionContext.UpdateVisualization(new[] { pointRef.Start });
			ActionContext.ConfirmEdit(token, new[] { pointRef.Start, pointRef.End });

			return true;
		}

		/// <summary>
		/// Returns false without opening an edit when the ends cannot be disconnected, fewer than
		/// two points lie between them, or Simplify returns null.
		/// </summary>
		public bool SimplifyConnection((TracePointReference Start, TracePointReference End) pointRef, PixelSize? pixelSize)
		{
			if (!CanSplit(pointRef)) return false;
			var startPos = pointRef.Start.PositionInWorldSpace;
			var endPos = pointRef.End.PositionInWorldSpace;
			var ipoints = TraceEdgeReference.GetSupportingPointsBetween(pointRef.Start, pointRef.End, true);
			if (ipoints.Length < 2) return false;

			// The threshold is a pixel count, scaled into world units by the smallest voxel
			// extent. Example: 2 pixels with a pixel size of 0.5, 0.5, 2 gives 2 × 0.5 = 1.0.
			double threshold = TracePreferences.SimplificationThresholdInPixels;
			if (pixelSize != null) 
			{
				threshold *= Math.Min(pixelSize.Value.X, Math.Min(pixelSize.Value.Y, pixelSize.Value.Z));
			}

			var points = TraceHelper.Simplify(ipoints, threshold, pixelSize);

			if (points != null)
			{
				var token = ActionContext.BeginEdit("SimplifyConnection");
				TraceEditSupport.RefineSupportingPoints(ref pointRef.Start, ref pointRef.End, points.ToArray());

				ActionContext.UpdateVisualization(new[] { pointRef.Start });
				ActionContext.ConfirmEdit(token, new[] { pointRef.Start, pointRef.End });
				return true;
			}
			return false;
		}

		/// <summary>
		/// Moves only in X and Y, with Z fixed at 0; an empty list or a zero offset returns false
		/// without an edit.
		/// </summary>
		public bool MovePoints(IReadOnlyList<TracePointReference> points, double dx, double dy)
		{
			if (points.Count == 0)
			{
				return false;
			}

			if (dx == 0 && dy == 0)
			{
				return false;
			}

			var token = ActionContext.BeginEdit("MovePoints");
			var toMove = points.ToArray();
			TraceEditSupport.MovePoints(ref toMove, dx, dy, 0);

			// Groups come from the references as updated by MovePoints.
			var groups = toMove.Select(point => point.EditSupport).Distinct().ToArray();
			foreach (var group in groups)
			{
				ActionContext.UpdateVisualization(group);
			}

			ActionContext.ConfirmEdit(token, toMove);
			return true;
		}

		/// <summary>
		/// Inserts a new point midway between two adjacent points: the last two selected entries,
		/// or a lone edge point together with its neighbour on the same edge.
		/// </summary>
		public bool InsertPoint(IReadOnlyList<TracePointReference> selection)
		{
			if (selection.Count == 0)
			{
				return false;
			}

			var firstSelected = selection[selection.Count - 1];
			TracePointReference otherPoint = null;
			if (selection.Count > 1)
			{
				otherPoint = selection[selection.Count - 2];
			}
			else if (firstSelected.IsEdge)
			{
				var edge = firstSelected.Edge;
				// Prefers the previous index and uses the next one only at index 0, clamped to the
				// last supporting point. Example: index 3 gives 2; index 0 on an edge with three
				// supporting points gives 1.
				var index = firstSelected.Index > 0 ? Math.Max(0, firstSelected.Index - 1) : Math.Min(edge.SupportingPoints.Length - 1, firstSelected.Index + 1);
				otherPoint = new TracePointReference(firstSelected.EditSupport, edge, index);
			}

			if (otherPoint == null)
			{
				return false;
			}

			if (!CanSplit(firstSelected, otherPoint))
			{
				return false;
			}

			// The two points must be adjacent: if any supporting point lies between them, nothing
			// is inserted.
			var supportingPoints = TraceEdgeReference.GetSupportingPointsBetween(firstSelected, otherPoint, false);
			if (supportingPoints.Length != 0)
			{
				return false;
			}

			// Position and radius are averaged in stack space. Example: (10, 0, 4, radius 2) and
			// (14, 2, 4, radius 4) give (12, 1, 4, radius 3).
			var x = (firstSelected.PositionInStackSpace.X + otherPoint.PositionInStackSpace.X) / 2.0;
			var y = (firstSelected.PositionInStackSpace.Y + otherPoint.PositionInStackSpace.Y) / 2.0;
			var z = (firstSelected.PositionInStackSpace.Z + otherPoint.PositionInStackSpace.Z) / 2.0;
			var r = (firstSelected.PositionInStackSpace.Radius + otherPoint.PositionInStackSpace.Radius) / 2.0;
			if (RefineConnection((firstSelected, otherPoint), new[] { new TracePoint(x, y, z, r) }))
			{
				// The new point is selected by looking up the point nearest the computed midpoint;
				// if none is found, the selection ConfirmEdit set is kept.
				var nextTo = ActionContext.FindPointNextTo(x, y, z);
				if (nextTo != null)
				{
					ActionContext.SetSelection(new[] { nextTo });
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// A factor of 1 changes nothing and a factor of 0 is refused; both return false without an
		/// edit.
		/// </summary>
		public bool ScalePoints(IReadOnlyList<TracePointReference> points, double radiusScale)
		{
			if (points.Count == 0)
			{
				return false;
			}

			if (radiusScale == 1.0 || radiusScale == 0.0)
			{
				return false;
			}

			var token = ActionContext.BeginEdit("ScalePoints");
			var toScale = points.ToArray();
			TraceEditSupport.ScalePoints(ref toScale, radiusScale);

			var groups = toScale.Select(point => point.EditSupport).Distinct().ToArray();
			foreach (var group in groups)
			{
				ActionContext.UpdateVisualization(group);
			}

			ActionContext.ConfirmEdit(token, toScale);
			return true;
		}

		/// <summary>
		/// Extends the trace from a point to a new position, using only the supporting points
		/// between the two ends.
		/// </summary>
		public bool ContinueTrace(TracePointReference from, TracePoint to,TracePoint[] supportingPoints = null)
		{
			if (from == null) return false;
			if (supportingPoints == null) supportingPoints = new TracePoint[0];

			var token = ActionContext.BeginEdit("ContinueTrace");
			// Drops leading entries equal to the start position and stops at the first entry equal
			// to the target. Example: [from, a, b, to, c] yields [a, b].
			var toSupporting = supportingPoints.SkipWhile(p => p == from.PositionInStackSpace)
												.TakeWhile(p => p != to)
												.ToArray();

			var edge = NeuronEditSupport.AddTraceTo(from, to, false, toSupporting);
			// When no edge is added, the edit opened above is confirmed with an empty selection.
			if (edge == null)
			{
				ActionContext.ConfirmEdit(token, EmptySelection);
				return false;
			}

			ActionContext.UpdateVisualization(new TracePointReference[] { edge.EndPoint });
			ActionContext.ConfirmEdit(token, new[] { edge.EndPoint });

			return true;
		}

		/// <summary>
		/// MakePrimaryFromRoot may replace the references, and the replaced ones become the
		/// selection.
		/// </summary>
		public bool MakePrimary(IReadOnlyList<TracePointReference> points)
		{
			if (points.Count == 0)
			{
				return false;
			}

			var token = ActionContext.BeginEdit("MakePrimary");
			var sp = points.First();
			var groups = points.ToArray();
			NeuronEditSupport.MakePrimaryFromRoot(ref groups);

			foreach (var group in groups.Select(point => point.EditSupport).Distinct())
			{
				ActionContext.UpdateVisualization(group);
			}
			ActionContext.ConfirmEdit(token, groups);
			return true;
		}

		/// <summary>
		/// Like SplitAt, this runs without a precondition check, always returns true and clears the
		/// selection when the call nulls pointRef.
		/// </summary>
		public bool RemoveBranch(TracePointReference pointRef)
		{
			var editSupport = pointRef.EditSupport;
			var token = ActionContext.BeginEdit("RemoveBranch");
			NeuronEditSupport.RemoveBranch(ref pointRef, RemovalCleanupMode.CollapseBranch);
			ActionContext.UpdateVisualization(editSupport);
			if (pointRef != null)
			{
				ActionContext.ConfirmEdit(token, new[] { pointRef });
			}
			else
			{
				ActionContext.ConfirmEdit(token,EmptySelection);
			}
			return true;
		}

		/// <summary>
		/// Any ConnectionPossibility other than Can counts as refusal.
		/// </summary>
		public bool CanConnect((TracePointReference Start, TracePointReference End) pointRef)
		{
			return TraceEditSupport.CanConnect(pointRef.Start, pointRef.End) == ConnectionPossibility.Can;
		}
		/// <summary>
		/// Maps each refusal to a message; values not listed get a generic one, so reasonIfNot is
		/// never null when the result is false.
		/// </summary>
		public bool CanConnect((TracePointReference Start, TracePointReference End) pointRef,out string reasonIfNot)
		{
			var reason = TraceEditSupport.CanConnect(pointRef.Start, pointRef.End);
			reasonIfNot = null;
			switch (reason)
			{
				case ConnectionPossibility.Can:
					return true;
				case ConnectionPossibility.NoCir:
					reasonIfNot = "Connecting would lead to a circle."; break;
				case ConnectionPossibility.Two:
					reasonIfNot = "Both points are already connected to a cell body."; break;
				case ConnectionPossibility.Type:
					reasonIfNot = "The points' semantic types are not compatible."; break;
				default:
					reasonIfNot = "Unable to connect these points."; break;
			}
			return false;
		}

		/// <summary>
		/// Shows the refusal reason in a message box. Once the check passes it returns true even
		/// when AddConnection yields no edge, in which case the selection is cleared.
		/// </summary>
		public bool AddConnection((TracePointReference Start, TracePointReference End) pointRef,TracePoint[] points = null)
		{
			if (pointRef.Start==null|| pointRef.End == null)
			{
				return false;
			}

			if (!CanConnect(pointRef, out var reasonIfNot))
			{
				if (reasonIfNot != null)
					System.Windows.Forms.MessageBox.Show(reasonIfNot, "Unable to connect", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			var token = ActionContext.BeginEdit("AddConnection");
			var edge = TraceEditSupport.AddConnection(pointRef.Start, pointRef.End, false,points);
			if (edge!=null)
			{
				ActionContext.UpdateVisualization(new[] { edge.StartPoint, edge.EndPoint });
				ActionContext.ConfirmEdit(token, new[] { edge.StartPoint, edge.EndPoint });
			}
			else
			{
				ActionContext.ConfirmEdit(token,Array.Empty<TracePointReference>());
			}
			return true;
		}

		/// <summary>
		/// An empty list is not rejected here; CanAssignSemanticType alone decides.
		/// </summary>
		public bool SetSemanticType(IReadOnlyList<TracePointReference> points, SemanticType type)
		{
			var groups = points.ToArray();
			if (TraceEditSupport.CanAssignSemanticType(type, groups) != AssignPossibility.Can)
			{
				return false;
			}

			var token = ActionContext.BeginEdit("SetSemanticType");
			TraceEditSupport.AssignSemanticType(ref groups, type);
			foreach (var group in groups.Select(point => point.EditSupport).Distinct())
			{
				ActionContext.UpdateVisualization(group);
			}
			ActionContext.ConfirmEdit(token, groups);
			return true;
		}

		/// <summary>
		/// A null reference, or one that is neither node nor edge, counts as Segment; an edge point
		/// takes the component type of its edge's start node.
		/// </summary>
		public SemanticType GetSemanticType(TracePointReference pointRef)
		{
			if (pointRef == null)
			{
				return SemanticType.Segment;
			}

			if (pointRef.IsNode)
			{
				return pointRef.EditSupport.Trace.GetComponentType(pointRef.Node);
			}

			if (pointRef.IsEdge)
			{
				return pointRef.EditSupport.Trace.GetComponentType(pointRef.Edge.StartNode);
			}

			return SemanticType.Segment;
		}

		/// <summary>
		/// Returns the common type, or Unknown when the types differ or the list is empty. Example:
		/// Segment, Segment gives Segment; Segment, Soma gives Unknown.
		/// </summary>
		public SemanticType GetSemanticType(IReadOnlyList<TracePointReference> points)
		{
			SemanticType type = SemanticType.Unknown;
			foreach (var point in points)
			{
				var currentType = GetSemanticType(point);
				if (type == SemanticType.Unknown)
				{
					type = currentType;
				}

				if (currentType != type)
				{
					return SemanticType.Unknown;
				}
			}

			return type;
		}
			
		public bool CanMakeRoot(TracePointReference pointRef)
		{
			if (pointRef == null)
			{
				return false;
			}
			return NeuronEditSupport.CanMakeRoot(pointRef) == AssignPossibility.Can;
		}

		/// <summary>
		/// Refreshes and selects the same reference passed in, since MakeRoot does not take it by
		/// ref.
		/// </summary>
		public bool MakeRoot(TracePointReference pointRef)
		{
			if (!CanMakeRoot(pointRef))
			{
				return false;
			}

			var token = ActionContext.BeginEdit("MakeRoot");
			NeuronEditSupport.MakeRoot(pointRef);
			ActionContext.UpdateVisualization(new[]{pointRef});
			ActionContext.ConfirmEdit(token, new[] { pointRef });
			return true;
		}

		/// <summary>
		/// Loads the segment's geometry before asking NeuronEditSupport, then turns the result into
		/// a message via EvaluateAssignPossibilityReasonIfNot.
		/// </summary>
		public bool CanConnectSegmentAsCellBody(TracePointReference pointRef, StorageObject segment,out string reasonIfNot)
		{
			reasonIfNot = null;
			if (pointRef == null || segment==null)
			{
				return false;
			}
			AssignPossibility possibility;
			if(segment == null)
			{
				possibility = AssignPossibility.Seg;
			}
			else
			{
				EnsureObjectGeometry(ref segment);
				possibility = NeuronEditSupport.CanConnectToSoma(pointRef, segment);
			}

			reasonIfNot = EvaluateAssignPossibilityReasonIfNot(possibility);
			return possibility == AssignPossibility.Can;
		}

		public bool CanAssignSegmentAsCellBody(TracePointReference pointRef,StorageObject segment)
		{
			if (pointRef == null||segment==null)
			{
				return false;
			}
			// Returns false when the geometry cannot be ensured, without calling CanConnectToSoma.
			return EnsureObjectGeometry(ref segment) && NeuronEditSupport.CanConnectToSoma(pointRef, segment) == AssignPossibility.Can;
		}

		/// <summary>
		/// With useGeometry false, the check runs with a null segment instead of the loaded object;
		/// a point that is not a node is refused as Left before NeuronEditSupport is asked.
		/// </summary>
		public bool CanAssignSegmentAsCellBody(TracePointReference pointRef, StorageObject segment, bool useGeometry,out string reasonIfNot)
		{
			reasonIfNot = null;
			if (pointRef == null || segment==null)
			{
				return false;
			}

			var ap = AssignPossibility.Can;
			if (useGeometry && segment==null)
			{
				ap = AssignPossibility.Seg;
			}
			else if (!pointRef.IsNode)
			{
				ap = AssignPossibility.Left;
			}
			else
			{
				if(useGeometry)EnsureObjectGeometry(ref segment);
				ap = NeuronEditSupport.CanConnectToSoma(pointRef, (useGeometry) ? segment : null);
			}
			reasonIfNot = EvaluateAssignPossibilityReasonIfNot(ap);

			return ap == AssignPossibility.Can;
		}

		/// <summary>
		/// Can gives null; NoSpe and NoOth share one message, and unlisted values fall back to a
		/// generic one.
		/// </summary>
		private string EvaluateAssignPossibilityReasonIfNot(AssignPossibility assignPossibility)
		{
			if (assignPossibility == AssignPossibility.Can)
				return null;
			switch (assignPossibility)
			{
				case AssignPossibility.NoCir:
					return "Connecting would lead to a circle.";
				case AssignPossibility.NoSpe:
				case AssignPossibility.NoOth:
					return "It is impossible to reconstruct the trace from this point.";
				case AssignPossibility.Seg:
					return "A selected point and a segment like object is needed to assign the given object as cell body to the trace.";
				case AssignPossibility.Left:
					return "Only starting points, branch points, and terminals can be connected to a cell body segment.";
				case AssignPossibility.Sup:
					return "The point cannot be a supporting point of a connection.";
				case AssignPossibility.Neu:
					return "Incompatible trace type. Only neurons can have a cell body.";
				case AssignPossibility.Ske:
					return "The unusually shaped segment leads to a calculated center point outside of the segment.";
				default:
					return "Unable to assign the segment as cell body.";
			}
		}

		/// <summary>
		/// Uses the geometry-based check and shows the reason on refusal; the connection is made
		/// without supporting points.
		/// </summary>
		public bool AssignSegmentAsCellBody(TracePointReference pointRef, StorageObject segment)
		{
			if (pointRef == null) return false;
			if (!CanAssignSegmentAsCellBody(pointRef, segment,true, out var reasonIfNot))
			{
				System.Windows.Forms.MessageBox.Show(reasonIfNot, "Unable to assign segment as cell body", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			var token = ActionContext.BeginEdit("AssignSegmentAsCellBody");
			NeuronEditSupport.ConnectToSoma(ref pointRef, segment, null);
			ActionContext.UpdateVisualization(new[] { pointRef });
			ActionContext.ConfirmEdit(token, new[] { pointRef });

			return true;
		}

		/// <summary>
		/// When the trace already has a soma, the user must confirm, and the old soma nodes are
		/// reset to Segment in a separate edit before the new link is made. Cancelling, or failing
		/// the check below, cancels the open edit, which has no change, before returning false.
		/// </summary>
		public bool ConnectToSegmentAsCellBody(TracePointReference pointRef, StorageObject segment, TracePoint[] supportingPoints,bool keepSelection=false)
		{
			if (pointRef == null || !pointRef.IsValid) return false;

			var token = ActionContext.BeginEdit("ConnectToSegmentAsCellBody");
			var editSupport = pointRef.EditSupport;
			// The query is lazy, so each Any and Contains below re-reads the trace's current soma
			// nodes.
			var somaComponents = editSupport.Trace.Trace.Components.Where(c => c.Type == SemanticType.Soma).SelectMany(s=>s.Nodes);
			if (somaComponents.Any())
			{
				var mb = new BrowserControls.MessageBox("Replace existing cell body?", "Do you want to replace the cell body of this trace by this segment?", "Cell Body", "", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

				mb.ButtonTextOK = "Replace";
				if (BrowserUI.WindowManager.showDialog(mb) == DialogResult.Cancel)
				{
					ActionContext.CancelEdit(token);
					return false;
				}

				// If the chosen point is itself a soma node, it is reset to Segment on its own and
				// excluded from the remaining set, and the possibly replaced reference is used
				// from then on.
				if (pointRef.IsNode && somaComponents.Contains(pointRef.Node))
				{
					somaComponents = somaComponents.Where(s => s != pointRef.Node);
					var p = new[] { pointRef };
					TraceEditSupport.AssignSemanticType(ref p, SemanticType.Segment);
					pointRef = p.FirstOrDefault();
					if (pointRef == null||!pointRef.IsValid) return false;
					ActionContext.UpdateVisualization(new[] { pointRef });
				}
				if (somaComponents.Any())
				{
					var removedPoints = somaComponents.Select(n => new TracePointReference(editSupport, n)).ToArray();
					TraceEditSupport.AssignSemanticType(ref removedPoints, SemanticType.Segment);
					foreach (var group in removedPoints.Select(point => point.EditSupport).Distinct())
					{
						ActionContext.UpdateVisualization(group);
					}
				}
				// The reset is committed as its own edit, and a fresh token is opened for the
				// connection, so the two steps stay separate edits.
				ActionContext.ConfirmEdit(token, new[] { pointRef });

				token = ActionContext.BeginEdit("ConnectToSegmentAsCellBody");
			}

			// This check runs after any reset, so it sees the trace without its old soma.
			if (!CanConnectSegmentAsCellBody(pointRef, segment, out string reasonIfNot))
			{
				System.Windows.Forms.MessageBox.Show(reasonIfNot, "Unable to assign segment as cell body", MessageBoxButtons.OK, MessageBoxIcon.Error);
				ActionContext.CancelEdit(token);
				return false;
			}

			NeuronEditSupport.ConnectToSoma(ref pointRef, segment, supportingPoints);
			ActionContext.UpdateVisualization(new[] { pointRef });
			// With keepSelection false the confirmed selection is a single null entry.
			ActionContext.ConfirmEdit(token, new[] { keepSelection? pointRef : null });
			return true;
		}

		public bool CanJumpToObject(TracePointReference pointRef)
		{
			if (pointRef == null)
			{
				return false;
			}
			// The cast requires the edit support to be an ObjectEditSupport; otherwise it throws
			// InvalidCastException. Ids below 0 mean there is no object.
			return ((ObjectEditSupport)pointRef.EditSupport).ObjectId>-1;
		}

		/// <summary>
		/// Needs a stack view model. It opens the dialog action, jumps to and selects the object
		/// without centering or zooming, then scrolls the dialog to the object, in that order.
		/// </summary>
		public bool JumpToObject(TracePointReference pointRef)
		{
			if (pointRef == null)
			{
				return false;
			}
			var objId = ((ObjectEditSupport)pointRef.EditSupport).ObjectId;
			if (objId < 0) return false;
			if (ActionContext.ViewerContext.getStackViewModel() == null)
			{
				return false;
			}

			BrowserUI.ActionManager.runActionWithLogging("objectstoreui.actions.ShowDialog", ActionContext.ViewerContext,null,"tracing");
			var action = new browser.actions.JumpToObject()
			{
				ObjectId = objId,
				SelectObject = true,
				ForceCenterPlane = false,
				AutoZoom = false,
				CenterInView = false
			};
			browser.actions.JumpToObject.Run(ActionContext.ViewerContext, action, "tracing");
			BrowserUI.ActionManager.runActionWithLogging("objectstoreui.actions.ScrollDialogToObject", ActionContext.ViewerContext,(object)objId, "tracing");
			return true;
		}

		/// <summary>
		/// Keeps the last selected point and every point that can be disconnected from it, then
		/// orders them along the edge. Edge points sort by Index, the start node of the last
		/// point's edge sorts first at -1, and other nodes sort last. Example: last point index 3
		/// on edge S–E with S, index 1 and E selected gives S, 1, 3, E. OrderBy is stable, so ties
		/// keep their input order.
		/// </summary>
		public IEnumerable<TracePointReference> GetSortedPointsOfLastSection(IReadOnlyList<TracePointReference> points)
		{
			if(points.Count < 2) return points;

			var lastSelected = points.Last();

			return points.Where(p => p == lastSelected || CanSplit(p, lastSelected))
						 .OrderBy(p => p.IsEdge ? p.Index : (lastSelected.IsEdge && lastSelected.Edge.StartNode == p.Node) ? -1 : int.MaxValue);
		}

		/// <summary>
		/// With a minimum of 1, any non-empty list whose points all fall into the section
		/// qualifies.
		/// </summary>
		public bool IsAllPointsAtTheSameEdge(IReadOnlyList<TracePointReference> points)
		{
			return IsNPointsAtTheSameEdge(points, 1);
		}
		/// <summary>
		/// True when at least minimumCount points are given and none is dropped by
		/// GetSortedPointsOfLastSection.
		/// </summary>
		public bool IsNPointsAtTheSameEdge(IReadOnlyList<TracePointReference> points, int minimumCount)
		{
			var cnt = points.Count();
			if (cnt < minimumCount) return false;

			var liste = GetSortedPointsOfLastSection(points);
			return liste.Count() == cnt;
		}

		/// <summary>
		/// Shared empty selection used to clear the selection on confirm.
		/// </summary>
		public static readonly TracePointReference[] EmptySelection = new TracePointReference[0];

		/// <summary>
		/// Returns false only for null. If Geometries is null, they are fetched by object id from
		/// the document's store, using the stack view's analysis setting, and stored on the object;
		/// the commands object is disposed afterwards.
		/// </summary>
		public bool EnsureObjectGeometry(ref StorageObject geometryObject)
		{
			if (geometryObject==null)
			{
				return false;
			}

			if (geometryObject.Geometries == null)
			{
				var id = geometryObject.Id;
				var doc = ActionContext.ViewerContext.getDocument();
				var useObjectAnalysis = ActionContext.ViewerContext.getStackViewModel().ObjectSettings.UseAnalysis;
				using (var cmds = DocumentObjectStore.GetStore(doc,useObjectAnalysis).CreateCommands())
				{
					geometryObject.Geometries = cmds.GetGeometry(id).ToList();
				}
			}
			
			return true;
		}
	}
}
