/*
 * Lets the user select objects in a 2D object viewer, move them by mouse drag or arrow keys, and
 * pick, drop or copy them to the current frame and plane from an options bar. ActivateInstance
 * hooks the viewer's mouse, key and selection events, the document's object events and the model,
 * and DeactivateInstance unhooks them. Selection flows both ways: view selection changes feed
 * MoveToolModel.SelectedObjects, and model changes are pushed back to the view through
 * SetSelection. During a drag, polygon proxies in the feedback layer follow the cursor. On
 * release, the total view offset is converted to scope pixels with the transform captured at mouse
 * down and applied with a MoveObjectsCommand.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using calnera.browser;
using calnera.browser.commands;
using calnera.browser.drawing;
using calnera.browser.util;

using calnera.ImageAbstraction;

using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.objectstore.figures;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

using calnera.visionui;
using calnera.visionui.tools;

namespace calnera.objectstoreui.tools
{
	class MoveTool : IMultiplexerToolInstance
	{
		/// <summary>
		/// The model is created once per instance, and its handler stays attached across every
		/// activate/deactivate cycle, so PickedObjects and CopyCounter live as long as the
		/// instance.
		/// </summary>
		public MoveTool()
		{
			m_model = new MoveToolModel();

			m_model.PropertyChanged += OnModelPropertyChanged;
		}

		/// <summary>
		/// m_viewerContext is stored first because every handler and lookup below reads it. With a
		/// null context, no mouse or key handlers are attached, but the options bar is still added
		/// and the selection starts empty.
		/// </summary>
		public void ActivateInstance(Tool tool)
		{  
			m_toolInstance = tool;

			m_viewerContext = tool.getViewerContext();

			if (m_viewerContext != null)
			{
				m_viewerContext.MouseMove += OnMouseMove;
				m_viewerContext.MouseUp += OnMouseUp;
				m_viewerContext.MouseDown += OnMouseDown;

				m_viewerContext.KeyDown += OnKeyDown;

				LayeredPane pane = BrowserUI.ViewerManager.getLayeredPane(m_viewerContext);
				if (pane != null)
				{
					// Stays null when the viewer has no layered pane; updateFeedbackLayer returns
					// early in that case.
					m_feedbackLayer = pane.getFeedbackLayer();
				}

                m_viewerObjectEditSupport = m_viewerContext.GetViewerObjectEditSupport();
            }

			m_optionsbar = new MoveToolOptionsBar();
			m_optionsbar.Dock = DockStyle.Fill;

			m_optionsbar.Model = m_model;
            m_optionsbar.ActionTriggered += OnActionTriggered;

            tool.OptionsBar.Container.Controls.Add(m_optionsbar);

            var selectedObjects = new List<long>();

			var stackview = m_viewerContext?.getStackViewModel();

			if (stackview != null)
			{
				// The handler is attached before the current selection is read, so a change made
				// right after activation is still seen.
				stackview.getViewSelection().ViewSelectionChanged += OnViewSelectionChanged;

				if (stackview.getViewSelection().Count > 0)
				{
					selectedObjects.AddRange(stackview.getViewSelection().ToArray());
				}

				m_model.WorkingPlane = stackview.getPlane();
			}

            // Assigning raises "SelectedObjects", which OnModelPropertyChanged turns into
            // SetSelection, writing the same ids back to the view.
            m_model.SelectedObjects = selectedObjects;

            var document = m_viewerContext?.getDocument();

			if (document != null)
			{
				document.ObjectChanged += OnObjectChanged;
			}
		}

		/// <summary>
		/// Reverses ActivateInstance. The document and stack view are reached through
		/// m_viewerContext, so their handlers are removed before that field is cleared at the end.
		/// </summary>
		public void DeactivateInstance(Tool tool)
		{
			var document = m_viewerContext?.getDocument();
			if (document != null)
			{
				document.ObjectChanged -= OnObjectChanged;
			}

			if (m_viewerContext != null)
			{
				m_viewerContext.MouseMove -= OnMouseMove;
				m_viewerContext.MouseUp -= OnMouseUp;
				m_viewerContext.MouseDown -= OnMouseDown;

				m_viewerContext.KeyDown -= OnKeyDown;
			}

            m_viewerObjectEditSupport = null;

			var stackview = m_viewerContext?.getStackViewModel();
			if (stackview != null)
			{
				stackview.getViewSelection().ViewSelectionChanged -= OnViewSelectionChanged;
			}

			if (m_optionsbar != null)
			{
				m_optionsbar.Model = null;
				m_optionsbar = null;
			}

            // Clearing PickedObjects also resets CopyCounter to 1. Setting ProxyFigures to null
            // raises "ProxyFigures", and updateFeedbackLayer clears the layer, which only works
            // because m_feedbackLayer is nulled afterwards.
            m_model.PickedObjects = null;
            m_model.ProxyFigures = null;

            m_feedbackLayer = null;

			m_toolInstance = null;
			m_viewerContext = null;
		}

		/// <summary>
		/// Only these two property names trigger work here; every other name is ignored.
		/// </summary>
		private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "SelectedObjects":
				{
					SetSelection(m_model.SelectedObjects);
				}
				break;

				case "ProxyFigures":
				{
					updateFeedbackLayer();
				}
				break;
			}
		}

		/// <summary>
		/// Rebuilds the layer from scratch, so removeAll drops everything on it before the current
		/// proxies are added back. Each Add to ProxyFigures during a drag raises "ProxyFigures" and
		/// causes one such rebuild.
		/// </summary>
		private void updateFeedbackLayer()
		{
			if (m_feedbackLayer == null)
			{
				return;
			}

			m_feedbackLayer.removeAll();
			m_feedbackLayer.AddRange(m_model.ProxyFigures);
		}

		private void OnViewSelectionChanged(ViewSelection source, ViewSelectionEventArgs args)
		{
			// The ids are compared as sets, by count and containment. For example, a model {3,5}
			// and a view {5,3} match, so no assignment happens, and the view→model→view round trip
			// begun by SetSelection ends here.
			BrowserUI.RunAsync(
				() =>
				{
					var stackview = m_viewerContext?.getStackViewModel();
					if (stackview != null)
					{
						var selectedObjects = new List<long>();

						if (stackview.getViewSelection().Count > 0)
						{
							selectedObjects.AddRange(stackview.getViewSelection().ToArray());
						}

						if (m_model.SelectedObjects.Count != selectedObjects.Count ||
							!m_model.SelectedObjects.All(selectedObjects.Contains))
						{
							m_model.SelectedObjects = selectedObjects;
						}
					}
				});
		}

		/// <summary>
		/// The press position is recorded for any button, but only a single left click starts tool
		/// logic. setupTransformation snapshots zoom and offset here, so they stay fixed for the
		/// whole drag and for later arrow-key moves.
		/// </summary>
		private void OnMouseDown(object sender, MouseEventArgs e)
		{
			m_mouseDownPos = e.Location;

			if (e.Button == MouseButtons.Left && e.Clicks == 1)
			{
				m_dragStartPos = e.Location;

				setupTransformation();

				m_clickedObjects = new List<long>();
				m_clickedObjects.AddRange(FindObjectsIds(e.Location));

				if (m_clickedObjects?.Count > 0)
				{
					if (ShiftKeyPressed || CtrlKeyPressed)
					{
						// With Shift or Ctrl alone, a click toggles the hit objects in the
						// selection. m_mouseDownPos is emptied so the following move and up events
						// are ignored: no drag and no rubber band.
						ModifySelection(m_clickedObjects);

						m_mouseDownPos = Point.Empty;
						return;
					}
				}

				if (m_clickedObjects?.Count > 0)
				{
					// A plain click on an object already selected keeps the whole selection so it
					// drags as a group. A click on an unselected object replaces the selection
					// with the hit ids. A click on empty space is handled in OnMouseUp.
					if (m_model.SelectedObjects == null ||
						m_model.SelectedObjects.Count == 0 ||
						!m_clickedObjects.Any(o => m_model.SelectedObjects.Contains(o)))
					{
						m_model.SelectedObjects = m_clickedObjects;
					}
				}
			}
		}

		/// <summary>
		/// The drag threshold is half the system DragSize on either axis, measured from
		/// m_mouseDownPos. That anchor moves to the cursor after each step, so dx and dy are
		/// incremental. With a DragSize of 4×4, a 3-pixel move translates the proxies by 3. Smaller
		/// moves fall through and are dropped by the m_clickedObjects check below.
		/// </summary>
		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
			{
				return;
			}
			if (m_mouseDownPos.IsEmpty)
			{
				return;
			}

			int dx = e.Location.X - m_mouseDownPos.X;
			int dy = e.Location.Y - m_mouseDownPos.Y;

			if (m_clickedObjects?.Count > 0)
			{
				if ((Math.Abs(dx) > SystemInformation.DragSize.Width / 2) ||
					(Math.Abs(dy) > SystemInformation.DragSize.Height / 2))
				{
					if (m_model.SelectedObjects?.Count > 0)
					{
						// Proxies are built once per drag, when the collection is still empty, and
						// BeginEdit is called at the same moment. OnMouseUp pairs it with EndEdit.
						if (m_model.ProxyFigures.Count == 0)
						{
							foreach (long id in m_model.SelectedObjects)
							{
								foreach (var proxyFigure in CreateProxyFigureFromObject((id)))
								{
									m_model.ProxyFigures.Add(proxyFigure);
								}
							}

							m_viewerObjectEditSupport?.BeginEdit(m_model.SelectedObjects);
						}

						m_mouseDownPos = e.Location;

						foreach (var figure in m_model.ProxyFigures)
						{
							figure.translate(dx, dy);
						}

						m_feedbackLayer.update();

						return;
					}
				}
			}

			// The rubber band needs both |dx| and |dy| above 5. A move of dx=20, dy=3 starts
			// nothing. m_mouseDownPos is not moved here, so the rectangle always spans from the
			// press point to the cursor.
			if (Math.Abs(dx) > MouseMoveEpsilon && Math.Abs(dy) > MouseMoveEpsilon)
			{
                if (m_clickedObjects?.Count > 0)
				{
                    return;
                }

				if (m_selectionFigure == null)
				{
					m_selectionFigure = new SelectionFigure();
					m_selectionFigure.setBounds(m_mouseDownPos, e.Location);

					m_feedbackLayer.add(m_selectionFigure);
				}
				else
				{
					m_selectionFigure.setBounds(m_mouseDownPos, e.Location);
					m_selectionFigure.update();
				}
			}
		}

		/// <summary>
		/// There are three exclusive outcomes: finish a drag, finish a rubber band, or clear the
		/// selection when the press hit nothing. A click on an object without dragging changes
		/// nothing here.
		/// </summary>
		private void OnMouseUp(object sender, MouseEventArgs e)
		{
			if (m_mouseDownPos.IsEmpty)
			{
				return;
			}

			if (m_model.ProxyFigures.Count > 0)
			{
				// The offset is the total since the press, not the incremental anchor. A press at
				// (100,100) and a release at (130,90) give dx=30, dy=-10 in view pixels.
				int dx = e.Location.X - m_dragStartPos.X;
				int dy = e.Location.Y - m_dragStartPos.Y;

				{
					MoveSelectedObjects(dx, dy);

                    m_viewerObjectEditSupport?.EndEdit(m_model.SelectedObjects);

					m_model.ProxyFigures.Clear();
					m_feedbackLayer.update();
				}
			}
			else
			if (m_selectionFigure != null)
			{
				// Only objects whose whole object bounds lie inside the rectangle are found.
				// ModifySelection replaces the selection, or toggles it when Shift or Ctrl is
				// held.
				var objects = FindObjectsIds(m_selectionFigure.Bounds);
				ModifySelection(objects);

				m_feedbackLayer.remove(m_selectionFigure);
				m_selectionFigure = null;
				m_feedbackLayer.update();
			}
			else
			if (!(m_clickedObjects?.Count > 0))
			{
				m_model.SelectedObjects = new List<long>();
			}

			m_clickedObjects = null;

			m_mouseDownPos = Point.Empty;
		}

		/// <summary>
		/// Arrow keys nudge the selection by 1 view pixel, or 10 with Shift. When zoomed in, the
		/// step is multiplied by the zoom so MoveSelectedObjects' division gives whole scope
		/// pixels: at ZoomX 4, 1→4→1. When zoomed out it is not scaled: at ZoomX 0.5, 1 becomes 2
		/// scope pixels. Before any mouse down m_transform is null and no conversion happens.
		/// </summary>
		protected void OnKeyDown(object sender, KeyEventArgs e)
		{
			int dx = 0;
			int dy = 0;
			switch (e.KeyCode)
			{
				case Keys.Left:
					dx = -1;
					break;
				case Keys.Right:
					dx = 1;
					break;
				case Keys.Up:
					dy = -1;
					break;
				case Keys.Down:
					dy = 1;
					break;
			}

			if (dx != 0 || dy != 0)
			{
				// on shift, move ten pixels at once
				if (ShiftKeyPressed)
				{
					dx *= 10;
					dy *= 10;
				}

				// if transform, adapt according to zoom factor
				if (m_transform?.ZoomX > 1)
				{
					dx = (int)(dx * m_transform.ZoomX);
				}
				if (m_transform?.ZoomY > 1)
				{
					dy = (int)(dy * m_transform.ZoomY);
				}

				MoveSelectedObjects(dx, dy);
				e.Handled = true;

				return;
			}

			if (m_viewerContext == null)
			{
				return;
			}

			var viewerFactoryId = m_viewerContext.getViewerFactoryId();

            // only in 2D viewers
			if (viewerFactoryId != "stackviewmodule.viewer.2D")
			{
				return;
			}

            // delete selected objects
			if (e.KeyCode == Keys.Delete)
			{
				BrowserUI.ActionManager.runActionWithLogging("objectstoreui.actions.DeleteObjects", m_viewerContext, null, "shortcut");

                e.Handled = true;
            }
		}

		/// <summary>
		/// Without a modifier the list starts empty, so the objects replace the selection and an
		/// empty set clears it. With Shift or Ctrl it starts from the current selection and toggles
		/// each id: {1,2} with {2,3} gives {1,3}, and an empty set leaves it unchanged.
		/// </summary>
		void ModifySelection(IEnumerable<long> objects)
		{
			var newSelection = new List<long>();

			if (ShiftKeyPressed || CtrlKeyPressed)
			{
				newSelection.AddRange(m_model.SelectedObjects);
			}

			if (objects.Count() > 0)
			{
				if (newSelection.Count == 0)
				{
					// just add new objects
					newSelection.AddRange(objects);
				}
				else
				{
					// toggle between old and new selection
					foreach (var id in objects)
					{
						if (newSelection.Contains(id))
						{
							newSelection.Remove(id);
						}
						else
						{
							newSelection.Add(id);
						}
					}
				}
			}

			m_model.SelectedObjects = newSelection;
		}

		/// <summary>
		/// The HashSet collapses duplicate ids when one object has several figures. The result is
		/// empty, never null, when nothing is hit.
		/// </summary>
		protected ICollection<long> FindObjectsIds(System.Drawing.Point location)
		{
			var ids = new HashSet<long>();

			var figures = FindObjectFigures(location);
			if (figures != null)
			{
				var foundId = figures.Select(f => f.ObjectId);
				ids.UnionWith(foundId);
			}

			return ids;
		}

		/// <summary>
		/// Three hit tests are tried from most to least precise, and the first non-empty one is
		/// returned. The result is null when all three miss or the layer is unavailable.
		/// </summary>
		protected IEnumerable<ObjectFigure> FindObjectFigures(Point location)
		{
			var viewer = m_viewerContext;
			if (viewer == null)
			{
				return null;
			}

			var layeredPane = BrowserUI.ViewerManager.getLayeredPane(viewer);
			if (layeredPane == null)
			{
				return null;
			}

			var objectLayer = layeredPane.getObjectLayer();
			if (objectLayer == null)
			{
				return null;
			}

			// objects with visible clipped contour
			var foundFigures = objectLayer.FindAll((f) => f.Contains(location));
			if (foundFigures.Count > 0)
			{
				return foundFigures;
			}

			// objects with figure bounding box
			foundFigures = objectLayer.FindAll((f) => f.Bounds.Contains(location));
			if (foundFigures.Count > 0)
			{
				return foundFigures;
			}

			// objects with real object bounding box
			foundFigures = objectLayer.FindAll((f) => f.ObjectBounds.Contains(location));
			if (foundFigures.Count > 0)
			{
				return foundFigures;
			}

			return null;
		}

		protected ICollection<long> FindObjectsIds(Rectangle region)
		{
			var ids = new HashSet<long>();

			var figures = FindObjectFigures(region);
			if (figures != null)
			{
				var foundId = figures.Select(f => f.ObjectId);
				ids.UnionWith(foundId);
			}

			return ids;
		}

		/// <summary>
		/// Partially covered objects are excluded, because containment is tested against the full
		/// ObjectBounds.
		/// </summary>
		protected IEnumerable<ObjectFigure> FindObjectFigures(Rectangle region)
		{
			var viewer = m_viewerContext;
			if (viewer == null)
			{
				return null;
			}

			var layeredPane = BrowserUI.ViewerManager.getLayeredPane(viewer);
			if (layeredPane == null)
			{
				return null;
			}

			var objectLayer = layeredPane.getObjectLayer();
			if (objectLayer == null)
			{
				return null;
			}

			// objects with real object bounding box
			var foundFigures = objectLayer.FindAll((f) => region.Contains(f.ObjectBounds));
			if (foundFigures.Count > 0)
			{
				return foundFigures;
			}

			return null;
		}

		/// <summary>
		/// Builds one view-space polygon per contour of the object's geometry on the current plane,
		/// passed as both start and end. When zoomed in, more accurate polygons are requested. If
		/// there is no geometry, it falls back to the object's bounding rectangle. As a side effect
		/// it updates m_model.UseAnalysisStore.
		/// </summary>
		protected ICollection<DragProxyFigure> CreateProxyFigureFromObject(long objectId)
		{
			var stackview = m_viewerContext?.getStackViewModel();
			if (stackview == null)
			{
				return null;
			}

			var scope = stackview.getScope();
			if (scope == null)
			{
				return null;
			}

			int plane = (int)stackview.getPlane();

            m_model.UseAnalysisStore = stackview.ObjectSettings.UseAnalysis;
			var objectStoreFactory = DocumentObjectStore.GetStore(m_viewerContext.getDocument(), m_model.UseAnalysisStore);

			using (var store = objectStoreFactory.CreateStore())
			{
				using (var cmd = objectStoreFactory.CreateCommands())
				{
					var figures = new List<DragProxyFigure>();

					bool useMoreAccuratePolygon = (m_transform != null) &&
												 ((m_transform.ZoomX > 1.0) || (m_transform.ZoomY > 1.0));

					var geometries = cmd.GetGeometry(objectId, plane, plane);
					foreach (var geometry in geometries)
					{
						var polygons = geometry.AsPolygons(useMoreAccuratePolygon);

						foreach (var polygon in polygons)
						{
							var figure = new DragProxyFigure()
							{
								Points = m_transform.ToView(polygon.Contour).Select(p2d => new Point(p2d.X, p2d.Y)).ToArray()
							};
							figures.Add(figure);
						}
					}

                    if (figures.Count == 0)
					{
						var bounds = cmd.GetObject(objectId).Bounds;
						var bounds2D = new Bounds2D(bounds.X1, bounds.Y1, bounds.X2, bounds.Y2);

                        // When zoomed in, the far edges are widened by one scope pixel so the
                        // outline encloses the last row and column.
                        if (m_transform.ZoomX > 1 || m_transform.ZoomY > 1)
						{
							++bounds2D.X2;
							++bounds2D.Y2;
						}

						var figure = new DragProxyFigure(m_transform.ToView(bounds2D));
						figures.Add(figure);
					}

					return figures;
				}
			}
		}

		protected void SetSelection(long objectId)
		{
			var stackview = m_viewerContext?.getStackViewModel();
			if (stackview == null)
			{
				return;
			}

			stackview.getViewSelection().Set(objectId);
		}

		/// <summary>
		/// Replaces the view selection. The resulting ViewSelectionChanged reaches
		/// OnViewSelectionChanged, which finds equal sets and stops.
		/// </summary>
		protected void SetSelection(ICollection<long> objectIds)
		{
			var stackview = m_viewerContext?.getStackViewModel();
			if (stackview == null)
			{
				return;
			}

			stackview.getViewSelection().SetRange(objectIds);
		}

		protected void ClearSelection()
		{
			SetSelection(null);
		}

		/// <summary>
		/// Deleted ids are removed from the picked list in place, and the list is reassigned so
		/// listeners are notified. That assignment also resets CopyCounter to 1.
		/// </summary>
		private void OnObjectChanged(object sender, ObjectEventArgs e)
		{
			if (e.Change == ObjectChangeType.Delete)
			{
				if (m_model.PickedObjects?.Count > 0)
				{
					var pickedObjects = m_model.PickedObjects;
					pickedObjects.RemoveAll((id) => e.ObjectIds.Contains(id));
					m_model.PickedObjects = pickedObjects;
				}
			}
		}

		/// <summary>
		/// Inputs are view pixels. They are divided by zoom and rounded with Math.Round's default
		/// to-even rounding: dx=30 at zoom 2 gives 15, and dx=2 at zoom 4 gives Round(0.5)=0, so
		/// the move is lost.
		/// </summary>
		void MoveSelectedObjects(int dx, int dy)
		{
			var document = m_viewerContext?.getDocument();
			if (document == null)
			{
				return;
			}

			var stackview = m_viewerContext?.getStackViewModel();
			if (stackview == null)
			{
				return;
			}

			var scope = stackview.getScope();
			if (scope == null)
			{
				return;
			}

			// if transform, dx/dy is the value on view; convert to scope space here...
			if (m_transform != null)
			{
				dx = (int)Math.Round((float)dx / m_transform.ZoomX);
				dy = (int)Math.Round((float)dy / m_transform.ZoomY);
			}

			var translate = new ObjectTranslation()
			{
				LocationDelta = new Size(dx, dy),
			};

            var move = new MoveObjectsCommand(document, translate)
			{
				UseAnalysisStore = stackview.ObjectSettings.UseAnalysis,
			};
			move.SetObjectIds(m_model.SelectedObjects.ToArray());

			document.executeCommand(move);
		}

		private void DropPickedObjects(bool copy)
		{
			if (m_viewerContext?.getDocument() == null)
			{
				return;
			}

			var stackview = m_viewerContext?.getStackViewModel();
			if (stackview == null)
			{
				return;
			}

			var scope = stackview.getScope();
			if (scope == null)
			{
				return;
			}

			// Drops target the stack view's current scope, tick and plane.
			DropPickedObjects(copy, scope, (int)stackview.getTick(), (int)stackview.getPlane());
		}

		private void DropPickedObjects(bool copy, IImage5D image, int frame, int plane)
		{
			if (!(m_model.PickedObjects?.Count > 0))
			{
				return;
			}

			var document = m_viewerContext?.getDocument();
			if (document == null)
			{
				return;
			}

			var stackview = m_viewerContext?.getStackViewModel();
			if (stackview == null)
			{
				return;
			}

            bool useAnalysis = stackview.ObjectSettings.UseAnalysis;

            var translate = new ObjectTranslation()
			{
				ScopeId = document.GetObjectStoreFactory(useAnalysis).GetScopeID(image),
				Frame = frame,
				Plane = plane,
			};

			if (copy)
			{
				// The shift grows with each copy of the same pick. An 800×600 view gives
				// max(10,40,30)=40. The first copy uses CopyCounter 1, so it shifts by 40 and the
				// counter becomes 2 for the next, which shifts by 80.
				translate.AutoShiftEnabled = true;

				var bounds = stackview.getViewBounds();
				int shiftValue = Math.Max(Math.Max(10, bounds.Width / 20), bounds.Height / 20);

				translate.AutoShiftValue = shiftValue * m_model.CopyCounter;

				var copyCommand = new CopyObjectsCommand(document, translate)
				{
					UseAnalysisStore = useAnalysis,
					FilterTag = KnownObjectTags.Copy,
					CopyCountingHint = ++m_model.CopyCounter,
					CreateGroups = false,
				};

				copyCommand.SetObjectIds(m_model.PickedObjects.ToArray());

				document.executeCommand(copyCommand);

				if (copyCommand.CreatedObjectIds != null)
				{
					// The new copies become the view selection, so a following drag moves them
					// rather than the originals.
					stackview.getViewSelection().SetRange(copyCommand.CreatedObjectIds);
				}
			}
			else
			{
				var moveCommand = new MoveObjectsCommand(document, translate)
				{
                    UseAnalysisStore = useAnalysis,
                };

				moveCommand.SetObjectIds(m_model.PickedObjects.ToArray());

				document.executeCommand(moveCommand);
			}

			ObjectSettingsHelper.UpdateObjectSettings(stackview);
		}

		/// <summary>
		/// A fresh Transform is created even when there is no scope; it then keeps its default
		/// values.
		/// </summary>
		private void setupTransformation()
		{
			m_transform = new Transform();
            var stackview = m_viewerContext?.getStackViewModel();
            if (stackview == null)
            {
                return;
            }
            var scope = stackview.getScope();
            if (scope == null)
            {
                return;
            }			

			m_transform.ScopeX = scope.Bounds.X;
			m_transform.ScopeY = scope.Bounds.Y;
			m_transform.ZoomX = stackview.ZoomFactorX;
			m_transform.ZoomY = stackview.ZoomFactorY;
			m_transform.ViewX = stackview.getViewOffset().X;
			m_transform.ViewY = stackview.getViewOffset().Y;
		}

		protected bool ShiftKeyPressed
		{
			get
			{
				// Equality means Shift alone. Shift+Ctrl counts as neither modifier.
				return (Control.ModifierKeys == Keys.Shift);
			}
		}

		protected bool CtrlKeyPressed
		{
			get
			{
				return (Control.ModifierKeys == Keys.Control);
			}
		}

		private void OnActionTriggered(object sender, MoveToolOptionsBar.Action action, object argument)
		{
			switch (action)
			{
				case MoveToolOptionsBar.Action.Pick:
				{
					if (m_model.SelectedObjects?.Count == 0)
					{
						m_model.PickedObjects = null;
						break;
					}

					// The selection is copied, so later selection changes don't alter the picked
					// set. The setter resets CopyCounter to 1.
					var pickedObjects = new List<long>(m_model.SelectedObjects);
					m_model.PickedObjects = pickedObjects;
					break;
				}

				case MoveToolOptionsBar.Action.Drop:
				{
					DropPickedObjects(copy: false);
					break;
				}

				case MoveToolOptionsBar.Action.Copy:
				{
					DropPickedObjects(copy: true);
					break;
				}

				case MoveToolOptionsBar.Action.Cancel:
				{
					m_model.PickedObjects = null;
					break;
				}
			}
		}

        private Tool m_toolInstance;

		private ViewerContext m_viewerContext;

        private IViewerObjectEditSupport m_viewerObjectEditSupport;

        protected calnera.browser.drawing.Layer m_feedbackLayer;

		private SelectionFigure m_selectionFigure;

		private MoveToolModel m_model;

		private MoveToolOptionsBar m_optionsbar;

		/// <summary>
		/// Point.Empty means no gesture is active. It is moved along during a drag.
		/// </summary>
		private System.Drawing.Point m_mouseDownPos;

		/// <summary>
		/// The fixed press point, used for the total drag offset.
		/// </summary>
		private System.Drawing.Point m_dragStartPos;

		/// <summary>
		/// Ids under the press point; null between gestures.
		/// </summary>
		private List<long> m_clickedObjects;

		/// <summary>
		/// The zoom and offset snapshot from the last mouse down, used for view↔scope conversion.
		/// </summary>
		private Transform m_transform;

		/// <summary>
		/// Per-axis threshold, in view pixels, before a rubber band starts.
		/// </summary>
		private const int MouseMoveEpsilon = 5;
	}
}
