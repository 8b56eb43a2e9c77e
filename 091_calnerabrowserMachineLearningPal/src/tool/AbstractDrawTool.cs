/*
 * Keeps editable mask figures for the viewer's working plane. Each figure is held both in the
 * model's PlaneFigures list and on the feedback layer, and the two are kept in step. Figures are
 * created, merged, clipped, moved and pasted under one tracked edit figure. When the viewer
 * context changes, the figures are written into the model's ObjectGeometries, grouped by class
 * key, and later rebuilt from them. m_planeDirty marks figure changes that have not been saved,
 * while the model's IsDirty marks an edit that is still in progress.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using static calnera.BrowserUI;
using calnera.browser.drawing;
using calnera.objectstore.commands;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.browser.MachineLearningPalette.tool
{
	#region CursorChangedEventArgs
	/// <summary>
	/// Carries the cursor a tool asks for. A null cursor means the viewer should go back to its
	/// default, which DefaultCursor records.
	/// </summary>
	public class CursorChangedEventArgs
	{
		public Cursor NewCursor;
		public bool DefaultCursor;

		public CursorChangedEventArgs(Cursor newCursor)
		{
			NewCursor = newCursor;
			DefaultCursor = (newCursor == null);
		}

		public CursorChangedEventArgs()
		{
			NewCursor = null;
			DefaultCursor = true;
		}
	}
	#endregion CursorChangedEventArgs

	internal abstract class AbstractDrawTool : AbstractMouseTool, IViewerContextListener
	{
		#region initialization
		public AbstractDrawTool(DrawToolModel model) : base()
		{
			m_model = model;
			m_planeDirty = false;
		}

		/// <summary>
		/// Moves every plane figure from the old layer to the new one. It then takes the working
		/// frame and plane from the new context, using 0 when there is no view model.
		/// </summary>
		protected override void OnFeedbackLayerChanged(Layer oldLayer, Layer newLayer) 
		{
			if (oldLayer != null)
			{
				if (m_model.PlaneFigures.Count != 0)
				{ foreach (DrawToolFigure figure in m_model.PlaneFigures) { oldLayer.remove(figure); } }
				oldLayer.update();
			}

			if (newLayer != null)
			{
				foreach (DrawToolFigure figure in m_model.PlaneFigures) { newLayer.add(figure); }

				newLayer.update();

				StackViewModel viewModel = m_viewerContext?.getStackViewModel();
				m_model.WorkingFrame = (int?)viewModel?.getTick() ?? 0;
				m_model.WorkingPlane = (int?)viewModel?.getPlane() ?? 0;
			}
		}
		#endregion initialization

		#region key events
		/// <summary>
		/// Delete removes the edit figure while an edit is dirty; otherwise, in the 2D viewer only,
		/// it runs the object delete action. The key is marked handled either way, even when
		/// neither branch acts.
		/// </summary>
		protected override void OnKeyDown(object sender, KeyEventArgs e)
		{
			if (m_viewerContext == null) { return; }
			if (e.KeyCode == Keys.Delete)
			{
				if (m_model.IsDirty) { RemoveEditFigure(); }
				else if (m_viewerContext.getViewerFactoryId() == "stackviewmodule.viewer.2D")
				{ calnera.BrowserUI.ActionManager.runActionWithLogging("objectstoreui.actions.DeleteObjects", m_viewerContext, null, "shortcut"); }
				e.Handled = true;
			}
			base.OnKeyDown(sender, e);
		}
		#endregion key events

		#region figure handling
		/// <summary>
		/// Tests a 1x1 rectangle at the point. The first intersecting figure in PlaneFigures order
		/// wins.
		/// </summary>
		protected DrawToolFigure FindFigure(Point location) { return FindFigure(new Rectangle(location.X, location.Y, 1, 1)); }
		protected DrawToolFigure FindFigure(Rectangle bounds)
		{
			foreach (DrawToolFigure figure in m_model.PlaneFigures)
			{ if (figure.intersects(bounds)) { return figure; } }
			return null;
		}
		protected DrawToolFigure FindFigure(RegionMask mask)
		{
			if (mask == null || mask.IsEmpty) { return null; }
			foreach (DrawToolFigure figure in m_model.PlaneFigures)
			{ if (figure.Intersects(mask)) { return figure; } }
			return null;
		}
		/// <summary>
		/// Returns an empty list, never null, for a null or empty mask. Callers can therefore
		/// iterate without checking.
		/// </summary>
		protected ICollection<DrawToolFigure> FindTouchingFigures(RegionMask mask)
		{
			var touchingFigures = new List<DrawToolFigure>(m_model.PlaneFigures.Count);
			if (mask == null || mask.IsEmpty) { return touchingFigures; }
			foreach (DrawToolFigure figure in m_model.PlaneFigures)
			{ if (figure.Intersects(mask)) { touchingFigures.Add(figure); } }
			return touchingFigures;
		}

		/// <summary>
		/// The figure takes the tool's current Transform but is not added to the list or the layer.
		/// </summary>
		protected DrawToolFigure CreateFigure(RegionMask mask, FigureType figureType = FigureType.Normal)
		{
			return new DrawToolFigure()
			{
				RegionMask = mask,
				Type = figureType,
				Transform = Transform
			};
		}

		/// <summary>
		/// Adds to the model list and the feedback layer together so both stay in step. It does not
		/// repaint; callers update the layer themselves.
		/// </summary>
		protected void AddFigure(DrawToolFigure newFigure)
		{
			m_model.PlaneFigures.Add(newFigure);
			m_feedbackLayer.add(newFigure);
		}

		/// <summary>
		/// Saves pending changes first, then offsets the copy until its bounds match no Normal
		/// figure. Example: with Normal figures at the template bounds and at +15,+15, the copy
		/// ends at +30,+30. A matching non-Normal figure is removed instead, and the scan stops.
		/// </summary>
		internal void PasteFigure(DrawToolFigure templateFigure)
		{
			if (templateFigure == null) { return; }
			PrepareFinishEditing(); // save current changes
			var newFigure = new DrawToolFigure(templateFigure) { Transform = Transform };
			bool moved = false;
			do 
			{
				moved = false;
				foreach (DrawToolFigure figure in m_model.PlaneFigures)
				{
					if (figure.RegionMask.Bounds.Equals(newFigure.RegionMask.Bounds))
					{
						if (figure.Type == FigureType.Normal)
						{ newFigure.translate(15, 15); moved = true; break; }
						else
						{ RemoveFigure(figure); break; }
					}
				}
			} while (moved);
			AddFigure(newFigure);
			EditFigure = newFigure;
			if (m_model.Function == FunctionStyle.Off)
			{ m_model.Function = FunctionStyle.Create; }
			m_feedbackLayer.update();
			m_planeDirty = true;
			m_model.IsDirty = true;
		}

		/// <summary>
		/// Clears the edit figure if it is the one removed. Only Normal figures mark the plane
		/// dirty. Once the list is empty or null, OnPlaneCleared resets the plane state.
		/// </summary>
		protected void RemoveFigure(DrawToolFigure figure)
		{
			if (figure == null) { return; }
			m_model.PlaneFigures.Remove(figure);
			m_feedbackLayer.remove(figure);
			if (EditFigure == figure) { EditFigure = null; }
			if (figure.Type == FigureType.Normal) { m_planeDirty = true; }
			if (!(m_model.PlaneFigures?.Count > 0))
			{ OnPlaneCleared(m_model.WorkingPlane); }
		}

		/// <summary>
		/// Stored on the model, so subclasses and the model see the same edit figure. Setting it
		/// repaints the feedback layer.
		/// </summary>
		public DrawToolFigure EditFigure
		{
			get { return m_model?.EditFigure; }
			set
			{
				if (m_model == null) { return; }
				m_model.EditFigure = value;
				m_feedbackLayer?.update();
			}
		} // EditFigure

		/// <summary>
		/// Returns false for an empty mask. Otherwise it returns true unless the new mask lies
		/// entirely inside an existing object geometry.
		/// </summary>
		protected bool CreateEditFigure(RegionMask mask)
		{
			if (mask == null || mask.IsEmpty) { return false; }
			EditFigure = CreateFigure(mask);
			AddFigure(EditFigure);
			if (m_model.Function == FunctionStyle.Off) { m_model.Function = FunctionStyle.Create; }
			return !ContainInObjectGeometry(mask);
		}

		/// <summary>
		/// A mask counts as contained when subtracting any single geometry of any class leaves zero
		/// voxels.
		/// </summary>
		private bool ContainInObjectGeometry(RegionMask mask)
		{
			foreach (KeyValuePair<int, ICollection<Geometry>> pair in m_model.ObjectGeometries)
			{
				foreach (Geometry geometry in pair.Value)
				{
					if (RegionMaskOperations.Difference(mask, geometry.GetRegionMask()).GetVoxelCount() == 0) { return true; }
				}
			}
			return false;
		}

		protected void RemoveEditFigure()
		{
			if (EditFigure == null) { return; }
			RemoveFigure(EditFigure);
		}

		/// <summary>
		/// A mask that touches the edit figure is merged into it; one that does not starts a new
		/// edit figure, and the old one stays as a plain figure. The return value checks only the
		/// added mask, not the merged result.
		/// </summary>
		protected bool AddToEditFigure(RegionMask mask)
		{
			if (mask == null || mask.IsEmpty) { return false; }
			m_planeDirty = true;
			if (EditFigure == null) { return CreateEditFigure(mask); }
			if (EditFigure.Intersects(mask))
			{
				EditFigure.RegionMask = RegionMaskOperations.Union(EditFigure.RegionMask, mask);
				return !ContainInObjectGeometry(mask);
			}
			else { return CreateEditFigure(mask); }
		}

		/// <summary>
		/// If the clip leaves nothing, the edit figure is removed entirely rather than left with an
		/// empty mask.
		/// </summary>
		protected void ClipFromEditFigure(RegionMask mask)
		{
			if (EditFigure == null) { return; }
			if (mask == null || mask.IsEmpty) { return; }
			m_planeDirty = true;
			RegionMask newMask = ClipWithMask(EditFigure, mask);
			if (newMask.IsEmpty)
			{ RemoveEditFigure(); EditFigure = null; return; }
			// adapt current edit figure
			EditFigure.RegionMask = newMask;
		}

		/// <summary>
		/// Subtracts the mask and splits the rest into connected components. The first component is
		/// returned as the figure's new mask. Each other piece becomes its own figure only if it is
		/// wider or taller than the clip mask; otherwise it is dropped. Example: with a 10x10 clip,
		/// a 12x3 piece is kept and a 5x5 piece is discarded.
		/// </summary>
		protected RegionMask ClipWithMask(DrawToolFigure figure, RegionMask mask)
		{
			if (figure == null) { return null; }
			// if nothing to clip
			if (mask == null || mask.IsEmpty) { return figure.RegionMask; }
			m_planeDirty = true;
			// calculate clip
			RegionMask newMask = RegionMaskOperations.Difference(figure.RegionMask, mask);
			// if clip removes whole figure
			if (newMask.IsEmpty) { return newMask; }
			// Check if the clipped shape is split off
			RegionMask[] clippedRegions = RegionMaskOperations.ExtractConnectedComponents(newMask, true);
			if (clippedRegions?.Count() < 2) { return newMask; }
			// one figure splitted off otherwise
			for (int i = 1; i < clippedRegions.Length; ++i)
			{
				RegionMask additionalRegion = clippedRegions[i];
				if (additionalRegion.Bounds.SizeX > mask.Bounds.SizeX ||
					additionalRegion.Bounds.SizeY > mask.Bounds.SizeY)
				{ AddFigure(CreateFigure(additionalRegion)); }
			}
			// base figure
			return clippedRegions[0];
		}

		/// <summary>
		/// A zero offset changes nothing and leaves the dirty flags as they are.
		/// </summary>
		protected virtual void TranslateEditFigure(int deltaX, int deltaY)
		{
			if (EditFigure == null) { return; }
			if (deltaX == 0 && deltaY == 0) { return; }
			EditFigure.translate(deltaX, deltaY);
			m_planeDirty = true;
			m_model.IsDirty = true;
			m_feedbackLayer.update();
		}

		internal void ClearPlane() { ClearPlane(m_model.WorkingPlane); }

		/// <summary>
		/// Figures are removed only for the working plane, but OnPlaneCleared runs for any plane.
		/// </summary>
		protected virtual void ClearPlane(int plane)
		{
			if (plane == m_model.WorkingPlane)
			{
				RemovePlaneFigures();
				m_feedbackLayer.update();
			}
			OnPlaneCleared(plane);
		}

		/// <summary>
		/// Clears the stored geometries. IsDirty stays true while in Edit mode or while figures
		/// remain.
		/// </summary>
		protected virtual void OnPlaneCleared(int plane)
		{
			if (plane == m_model.WorkingPlane) { m_planeDirty = false; }
			m_model.ObjectGeometries.Clear();
			m_model.IsDirty = (m_model.Function == FunctionStyle.Edit ||
							   m_model.PlaneFigures?.Count > 0);
		}

		internal virtual void DeleteSelectedFigure()
		{
			RemoveEditFigure();
			m_feedbackLayer.update();
		}

		/// <summary>
		/// Unions all Normal figures and re-splits them into connected components; non-Normal
		/// figures are left alone. It returns false only when there are no figures at all.
		/// </summary>
		protected bool SimplifyPlaneFigures()
		{
			if (!(m_model.PlaneFigures?.Count > 0)) { return false; }

			// With PreventHoles set, the result always counts as modified, even if no shape
			// changes.
			bool modified = m_model.PreventHoles;

			DrawToolFigure[] oldFigures = m_model.PlaneFigures.Where(f => f.Type == FigureType.Normal).ToArray();
			RegionMask[] newMasks = oldFigures.Select(f => f.RegionMask).ToArray();
			if (newMasks.Length != 0)
			{
				RegionMask mask = RegionMaskOperations.Union(newMasks);
				newMasks = RegionMaskOperations.ExtractConnectedComponents(mask, true);
				var fillMasks = new List<RegionMask>();
				if (m_model.PreventHoles)
				{
					var toFill = new List<int>();
					var store = DocumentObjectStore.GetStore(m_viewerContext.getDocument(),
															 m_model.UseAnalysisStore);
					// Every component starts as a hole-filling candidate until it matches an old
					// geometry.
					for (int i = 0; i < newMasks.Length; i++) { toFill.Add(i); }

					foreach (KeyValuePair<int, ICollection<Geometry>> pair in m_model.OldObjectGeometries)
					{
						foreach (Geometry oldGeom in pair.Value)
						{
							if (oldGeom.Bounds.Z1 == m_model.WorkingPlane)
							{
								RegionMask[] oldMasks = RegionMaskOperations.ExtractConnectedComponents(
									oldGeom.GetRegionMask(), true);
								for (int j = 0; j < oldMasks.Count(); j++)
								{
									for (int i = 0; i < newMasks.Length; i++)
									{
										// A component that exactly matches a piece of an old
										// geometry on the working plane (same voxel count and same
										// X/Y bounds) keeps its holes. The match also drops that
										// class key from ObjectGeometries.
										if (oldMasks[j].GetVoxelCount() == newMasks[i].GetVoxelCount() &&
											oldMasks[j].Bounds.X1 == newMasks[i].Bounds.X1 &&
											oldMasks[j].Bounds.X2 == newMasks[i].Bounds.X2 &&
											oldMasks[j].Bounds.Y1 == newMasks[i].Bounds.Y1 &&
											oldMasks[j].Bounds.Y2 == newMasks[i].Bounds.Y2)
										{ toFill.Remove(i); m_model.ObjectGeometries.Remove(pair.Key); }
									}
								}

							}
						}
					}

					for (int i = 0; i < newMasks.Length; i++)
					{ fillMasks.Add(toFill.Contains(i) ? RegionMaskOperations.FillInclusions(newMasks[i]) : newMasks[i]); }
					mask = RegionMaskOperations.Union(fillMasks);
				}

				else { mask = RegionMaskOperations.Union(newMasks); }

				// Split again because filling holes can change which pieces are connected.
				newMasks = RegionMaskOperations.ExtractConnectedComponents(mask, true);
				modified = modified || (oldFigures.Length != newMasks.Length);
			}
			if (modified)
			{
				// If the component count changed, all Normal figures are replaced and the edit
				// figure is cleared. Otherwise old figures get the new masks paired by index.
				if (oldFigures.Length != newMasks.Length)
				{
					foreach (DrawToolFigure oldFigure in oldFigures)
					{ m_model.PlaneFigures.Remove(oldFigure); m_feedbackLayer.remove(oldFigure); }
					m_model.EditFigure = null;
					foreach (RegionMask mask in newMasks)
					{ AddFigure(CreateFigure(mask)); }
				}
				else
				{
					for (int i = 0; i < newMasks.Length; ++i)
					{
						DrawToolFigure oldFigure = oldFigures[i];
						oldFigure.RegionMask = newMasks[i];
						m_feedbackLayer.Invalidate(oldFigure.Bounds);
					}
				}
			}
			m_planeDirty |= modified;
			return modified;
		}

		/// <summary>
		/// Returns the first object figure whose bounds contain the point, or null when there is no
		/// object layer.
		/// </summary>
		protected ObjectFigure FindObjectFigure(Point location)
		{
			ObjectLayer objectLayer = GetObjectLayer(m_viewerContext);
			if (objectLayer == null) { return null; }
			return objectLayer.FindFirst(f => (f.ObjectBounds.Contains(location)));
		}

		protected void SelectObject(long objectId)
		{
			StackViewModel viewModel = m_viewerContext?.getStackViewModel();
			if (viewModel == null) { return; }
			viewModel.getViewSelection().Set(objectId);
		}

		/// <summary>
		/// Ends any active edit before storing the new ids. That call drops the current figures and
		/// geometries.
		/// </summary>
		protected void StartEditObject(List<long> objectIds, List<long> otherClasses)
		{
			if (objectIds == null) { return; }
			if (m_viewerContext?.getStackViewModel() == null) { return; }
			if (m_model.Function != FunctionStyle.Off) { EditFinished(); }

			m_model.OtherClassesObjectId = otherClasses;
			m_model.EditObjectId = objectIds;
		}
		#endregion figure handling

		#region IViewerContextListener
		/// <summary>
		/// Runs before the context changes. Plane and frame changes end editing; EditFinished does
		/// not save, so unsaved figures are dropped. Pixel size and viewport changes save dirty
		/// figures and remove them, because their masks depend on the view transform and are
		/// rebuilt afterwards.
		/// </summary>
		public override void OnViewerContextModifying(ViewerContextChange change)
		{
			StackViewModel vm = m_viewerContext?.getStackViewModel();
			switch (change)
			{
				case ViewerContextChange.Document:
					if (m_viewerContext != null)
					{
						StackViewModel viewModel = m_viewerContext.getStackViewModel();
						// As in the other cases, a missing view model falls back to 0.
						m_model.WorkingPlane = (int?)viewModel?.getPlane() ?? 0;
						m_model.WorkingFrame = (int?)viewModel?.getTick() ?? 0;
					} break;
				// A scope change reloads figures at once for the view model's current plane.
				case ViewerContextChange.Scope:
					m_model.WorkingPlane = (int?)vm?.getPlane() ?? 0;
					RemovePlaneFigures();
					LoadPlaneFigures(m_model.WorkingPlane);
					break;
				case ViewerContextChange.Plane:
				case ViewerContextChange.Frame:
					EditFinished(); break;
				case ViewerContextChange.PixelSize:
				case ViewerContextChange.ViewPort:
					PrepareSavePlaneFigures(m_model.WorkingPlane);
					if (m_planeDirty) { SavePlaneFigures(m_model.WorkingPlane); }
					RemovePlaneFigures();
					break; // these are needed to update masks
				default: break;
			}
		}

		/// <summary>
		/// Runs after the transform has been refreshed. Figures removed in OnViewerContextModifying
		/// are reloaded here, and the layer is always repainted.
		/// </summary>
		public override void OnViewerContextModified(ViewerContextChange change)
		{
			StackViewModel vm = m_viewerContext?.getStackViewModel();
			switch (change)
			{
				case ViewerContextChange.PixelSize:
				case ViewerContextChange.ViewPort: LoadPlaneFigures(m_model.WorkingPlane); break;
				case ViewerContextChange.Frame:
					m_model.WorkingFrame = (int?)vm?.getTick() ?? 0; break;
				case ViewerContextChange.Plane:
					m_model.WorkingPlane = (int?)vm?.getPlane() ?? 0;
					LoadPlaneFigures(m_model.WorkingPlane); break;
				default: break;
			}
			m_feedbackLayer?.update();
		}

		/// <summary>
		/// Rebuilds the figures from the stored geometries. Any figure change not yet saved is
		/// lost.
		/// </summary>
		public void Update()
		{ RemovePlaneFigures(); EditFigure = null; LoadPlaneFigures(m_model.WorkingPlane); m_feedbackLayer?.update(); }
		#endregion IViewerContextListener

		#region cursor handling
		/// <summary>
		/// A null cursor tells listeners to use their default cursor.
		/// </summary>
		protected void SetDefaultToolCursor() { OnCursorChanged(null); }

		protected void SetToolCursor(Cursor newCursor) { OnCursorChanged(newCursor); }

		public delegate void CursorChangedEventHandler(AbstractDrawTool sender, CursorChangedEventArgs e);
		public event CursorChangedEventHandler CursorChanged;
		protected void OnCursorChanged(Cursor cursor)
		{
			CursorChanged?.Invoke(this, new CursorChangedEventArgs(cursor));
		}
		#endregion cursor handling

		#region figure store
		/// <summary>
		/// Does not repaint. Without a feedback layer it returns and leaves the list untouched.
		/// </summary>
		protected virtual void RemovePlaneFigures()
		{
			if (!(m_model.PlaneFigures?.Count > 0)) { return; }
			if(m_feedbackLayer == null) { return; }
			foreach (DrawToolFigure figure in m_model.PlaneFigures) { m_feedbackLayer.remove(figure); }
			m_model.PlaneFigures.Clear();
			m_model.EditFigure = null;
		}

		/// <summary>
		/// Copies the matches first, because RemoveFigure changes PlaneFigures during the loop.
		/// Returns whether anything was removed.
		/// </summary>
		protected virtual bool RemovePlaneFigures(FigureType type)
		{
			if (!(m_model.PlaneFigures?.Count > 0)) { return false; }
			if (m_feedbackLayer == null) { return false; }
			var figures = new List<DrawToolFigure>();
			figures.AddRange(m_model.PlaneFigures.Where(f => f.Type == type));
			foreach (DrawToolFigure figure in figures) { RemoveFigure(figure); }

			return figures.Count > 0;
		}

		/// <summary>
		/// Turns every geometry of every class into a Normal figure. Null or empty masks are
		/// skipped.
		/// </summary>
		protected virtual void LoadPlaneFigures(int plane)
		{
            if (m_feedbackLayer == null) { return; }
			var type = FigureType.Normal;
			foreach (ICollection<Geometry> geometries in m_model.ObjectGeometries.Values)
			{
				foreach (Geometry geometry in geometries)
				{
					if (geometry != null)
					{
						RegionMask regionMask = geometry.GetRegionMask();
						if (regionMask != null && !(regionMask.IsEmpty))
						{ AddFigure(CreateFigure(regionMask, type)); }
					}
				}
			}
		}

		protected virtual void PrepareSavePlaneFigures(int plane)
		{ }

		/// <summary>
		/// Hands figures to class keys in key order, with -1 appended if absent, one figure per
		/// key. All figures left after the last key share that key's list. Example: keys [3,5]
		/// become [3,5,-1]; four figures give 3:[f1], 5:[f2], -1:[f3,f4]. With no figures, each key
		/// other than -1 gets an empty list and -1 is omitted. Each geometry is tagged with the
		/// given plane.
		/// </summary>
		protected virtual void SavePlaneFigures(int plane)
		{
			List<int> newClasses = m_model.ObjectGeometries.Keys.ToList();
			if (!newClasses.Contains(-1)) { newClasses.Add(-1); }
			m_model.ObjectGeometries.Clear();
			var classEnumerator = newClasses.GetEnumerator();
			int classId = -2;

			if (m_model.PlaneFigures.Count > 0)
			{
				classEnumerator.MoveNext();
				classId = classEnumerator.Current;

				var list = new List<Geometry>();
				foreach (DrawToolFigure figure in m_model.PlaneFigures)
				{
					list.Add(new RegionMaskGeometry(figure.RegionMask, plane));
					if (classEnumerator.MoveNext())
					{
						m_model.ObjectGeometries.Add(classId, list);
						classId = classEnumerator.Current;
						list = new List<Geometry>();
					}
				}
				m_model.ObjectGeometries.Add(classId, list);
			}

			while (classId != -1 && classEnumerator.MoveNext())
			{
				classId = classEnumerator.Current;
				if (classId != -1)
				{ m_model.ObjectGeometries.Add(classId, new List<Geometry>()); }
			}

			m_planeDirty = false;
		}

		/// <summary>
		/// Saves only when figures changed since the last save or load.
		/// </summary>
		public virtual void PrepareFinishEditing()
		{
			PrepareSavePlaneFigures(m_model.WorkingPlane);
			if (m_planeDirty) { SavePlaneFigures(m_model.WorkingPlane); }
		}

		/// <summary>
		/// Does not save: changes not written by PrepareFinishEditing beforehand are lost. The
		/// figure list and geometries are set to null.
		/// </summary>
		public virtual void EditFinished()
		{
			m_model.IsDirty = false;
			RemovePlaneFigures();
			m_model.EditFigure = null;
			m_model.PlaneFigures = null;
			m_model.ObjectGeometries = null;
			m_feedbackLayer?.update();
		}
		#endregion figure store

		#region helper
		/// <summary>
		/// Reads the current global modifier state, not the state stored with an event.
		/// </summary>
		protected bool ShiftKeyPressed { get { return ((Control.ModifierKeys & Keys.Shift) == Keys.Shift); } }
		#endregion helper

		#region member
		protected DrawToolModel m_model;
		/// <summary>
		/// True after figure changes that SavePlaneFigures has not yet written. Saving clears it,
		/// and so does clearing the working plane.
		/// </summary>
		protected bool m_planeDirty;
		#endregion member
	}
}
