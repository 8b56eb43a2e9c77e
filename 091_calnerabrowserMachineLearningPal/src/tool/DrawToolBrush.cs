/*
 * Lets the user paint or erase region masks for the selected machine-learning class on the current
 * plane, then turns each stroke into object-store commands. A mouse press picks Add or Remove from
 * the button and the default mode, loads the selected tag's objects as editable figures and
 * applies the brush mask. Mouse moves extend the stroke and bridge large jumps with a polygon.
 * Release of the same button, or a viewport or pixel-size change, commits through ActionOnMouseUp,
 * which edits existing segments or creates new ones and bundles them with training-metadata
 * commands. Holding Shift hands input to the base selection tool, and objectsChanged and
 * m_MouseUpAlready carry one stroke's state from press to commit.
 */
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using calnera.browser.drawing;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.visionui;
using calnera.browser.MachineLearningPalette.model;
using calnera.browser.MachineLearningPalette.model.saveInMetaData;
using calnera.analysis.classifier;
using calnera.browser.MachineLearningPalette.Resources;
using calnera.analysis.classifier.classifier.model;
using calnera.browser.MachineLearningPalette.viewmodels;
using calnera.browser.commands;
using static calnera.BrowserUI;

namespace calnera.browser.MachineLearningPalette.tool;

/// <summary>
/// Extends the selection tool; whenever Shift is held, mouse events fall through to the base class
/// instead of painting.
/// </summary>
internal class DrawToolBrush : DrawToolSelect
{
	/// <summary>
	/// None means no stroke is running; Add and Remove hold only between a press and its commit.
	/// </summary>
	protected enum BrushMode
	{
		None,
		Add,
		Remove
	}

	/// <summary>
	/// Mode taken by a left-button stroke; a right-button stroke takes the opposite one.
	/// </summary>
	protected BrushMode m_defaultMode = BrushMode.Add;

	/// <summary>
	/// Current stroke mode; ActionOnMouseUp resets it to None.
	/// </summary>
	private BrushMode m_mode;

	/// <summary>
	/// Circle shown on the feedback layer; it stays null until a feedback layer is set.
	/// </summary>
	private DrawToolBrushFigure m_brushFigure;

	/// <summary>
	/// Screen position of the last brush application, used to bridge gaps between mouse-move
	/// events.
	/// </summary>
	private Point m_lastBrushPos;

	/// <summary>
	/// Button that started the stroke; only its release commits, and it is reset to None after the
	/// commit.
	/// </summary>
	private MouseButtons m_keyDownMouseButton;

	/// <summary>
	/// Voxel limit for a single object; a larger object stops saving and shows a message box.
	/// </summary>
	private readonly int MAXIMUM_OBJECTSIZE = 500000;

	/// <summary>
	/// True once any brush application in the current stroke changed figures; commit saves only
	/// when it is set.
	/// </summary>
	private bool objectsChanged;

	/// <summary>
	/// Set once the current stroke has been committed or dropped, so that a later viewport or
	/// pixel-size change does not commit it a second time.
	/// </summary>
	private bool m_MouseUpAlready;

	public DrawToolBrush(DrawToolModel model)
		: base(model)
	{
		// Keeps the brush circle's radius in step with the model's BrushRadius.
		m_model.PropertyChanged += OnModelPropertyChanged;
		m_MouseUpAlready = false;
	}

	protected override void OnSelectModeChanged(bool selectModeEnabled)
	{
		// In select mode the brush circle is hidden so only the selection feedback shows.
		m_brushFigure.Visible = !selectModeEnabled;
		m_feedbackLayer.update();
		base.OnSelectModeChanged(selectModeEnabled);
	}

	private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName == "BrushRadius")
		{
			if (m_brushFigure != null)
			{
				m_brushFigure.Radius = m_model.BrushRadius;
			}
			// The feedback layer can still be null when the radius changes before a layer is set.
			m_feedbackLayer?.update();
		}
	}

	protected override void OnFeedbackLayerChanged(Layer oldLayer, Layer newLayer)
	{
		// The brush figure is moved from the old layer to the new one.
		base.OnFeedbackLayerChanged(oldLayer, newLayer);
		if (oldLayer != null)
		{
			if (m_brushFigure != null)
			{
				oldLayer.remove(m_brushFigure);
			}
			oldLayer.update();
		}
		// Cleared first so that, without a new layer, no figure tied to the old layer is kept.
		m_brushFigure = null;
		if (newLayer != null)
		{
			m_brushFigure = new DrawToolBrushFigure
			{
				Radius = m_model.BrushRadius,
				EraserStyle = (m_defaultMode == BrushMode.Remove)
			};
			// ShowBrush decides whether the circle is drawn; AdaptBrushVisibility adds or removes
			// it later.
			if (ShowBrush)
			{
				newLayer.add(m_brushFigure);
			}
			newLayer.update();
		}
	}

	/// <summary>
	/// Brings the layer's content in line with ShowBrush; the Contains checks keep the figure from
	/// being added twice or removed when absent.
	/// </summary>
	protected override void AdaptBrushVisibility(Layer layer)
	{
		if (ShowBrush)
		{
			if (layer != null && !layer.Contains(m_brushFigure))
			{
				layer.add(m_brushFigure);
				layer.update();
			}
		}
		else if (layer != null && layer.Contains(m_brushFigure))
		{
			layer.remove(m_brushFigure);
			layer.update();
		}
	}

	protected BrushMode Mode
	{
		get
		{
			return m_mode;
		}
		set
		{
			m_mode = value;
			if (m_brushFigure != null)
			{
				// Eraser look shows during a Remove stroke, or while idle when the default mode is
				// Remove. Example: default Add with a right-button stroke gives Remove and the
				// eraser look; after release Mode is None and the look returns to normal.
				m_brushFigure.EraserStyle = m_mode == BrushMode.Remove || (m_mode == BrushMode.None && m_defaultMode == BrushMode.Remove);
			}
		}
	}

	protected override void OnKeyDown(object sender, KeyEventArgs e)
	{
		// Select mode follows the Shift key on every key event.
		SelectModeEnabled = ShiftKeyPressed;
		base.OnKeyDown(sender, e);
	}

	protected override void OnKeyUp(object sender, KeyEventArgs e)
	{
		SelectModeEnabled = ShiftKeyPressed;
		base.OnKeyUp(sender, e);
	}

	protected override void OnMouseDown(object sender, MouseEventArgs e)
	{
		// The side button only hides the brush while held; release shows it again, and no stroke
		// starts.
		if (e.Button == MouseButtons.XButton2)
		{
			if (m_brushFigure != null)
			{
				m_brushFigure.Visible = false;
			}
		}
		else
		{
			// Per-stroke flags are reset so the release of this press can commit.
			m_MouseUpAlready = false;
			objectsChanged = false;
			SelectModeEnabled = ShiftKeyPressed;
			if (SelectModeEnabled)
			{
				base.OnMouseDown(sender, e);
			}
			else if (Mode == BrushMode.None && (MachineLearningData.Get(m_viewerContext)?.IsVisible ?? false))
			{
				m_keyDownMouseButton = e.Button;
				m_lastBrushPos = e.Location;
				// The brush mask is taken in stack coordinates through Transform.
				RegionMask mask = m_brushFigure.GetRegionMask(Transform);
				EditFigure = FindFigure(mask);
				IImage5D scope = m_viewerContext.getStackViewModel().getScope();
				if (e.Button == MouseButtons.Left)
				{
					Mode = m_defaultMode;
				}
				else if (e.Button == MouseButtons.Right)
				{
					if (m_defaultMode == BrushMode.Add)
					{
						Mode = BrushMode.Remove;
					}
					if (m_defaultMode == BrushMode.Remove)
					{
						Mode = BrushMode.Add;
					}
				}
				if (Mode == BrushMode.Add)
				{
					// Objects of the selected tag become editable, while the ids of every other
					// tag are gathered separately for StartEditObject.
					List<long> editedObjectIdsOfntOfSelectedClass = MachineLearningData.Get(m_viewerContext)!.GetAllIdsForTag(m_viewerContext, scope, MachineLearningData.Get(m_viewerContext)!.SelectedTag);
					List<long> list = new List<long>();
					foreach (string item in MachineLearningData.Get(m_viewerContext)!.GetAllExistingTags())
					{
						if (item != MachineLearningData.Get(m_viewerContext)!.SelectedTag)
						{
							list.AddRange(MachineLearningData.Get(m_viewerContext)!.GetAllIdsForTag(m_viewerContext, scope, item));
						}
					}
					StartEditObject(editedObjectIdsOfntOfSelectedClass, list);
					objectsChanged |= AddToEditFigure(mask);
					// An Add press marks the model dirty even if the brush changed nothing.
					m_model.IsDirty = true;
				}
				else if (Mode == BrushMode.Remove)
				{
					List<long> editObjectIds = MachineLearningData.Get(m_viewerContext)!.GetAllIdsForTag(m_viewerContext, scope, MachineLearningData.Get(m_viewerContext)!.SelectedTag);
					StartEditObject(editObjectIds, null);
					bool flag = false;
					// When the brush fully covers the figure's bounds the whole figure is dropped
					// instead of being clipped.
					if (EditFigure != null && m_brushFigure.Bounds.Contains(EditFigure.Bounds))
					{
						flag = true;
						RemoveEditFigure();
						m_model.IsDirty = true;
					}
					else
					{
						// Otherwise every figure touching the brush is clipped.
						flag |= DoErase(mask);
					}
					m_model.IsDirty |= flag;
					objectsChanged |= flag;
				}
				m_feedbackLayer.update();
			}
		}
	}

	protected override void OnMouseUp(object sender, MouseEventArgs e)
	{
		if (e.Button == MouseButtons.XButton2)
		{
			if (m_brushFigure != null)
			{
				m_brushFigure.Visible = true;
			}
		}
		else if (SelectModeEnabled || m_MouseUpAlready)
		{
			m_MouseUpAlready = true;
			base.OnMouseUp(sender, e);
		}
		else if (e.Button == m_keyDownMouseButton && e.Button != MouseButtons.None)
		{
			ActionOnMouseUp(objectsChanged);
		}
		else
		{
			// Release of another button ends the stroke's handling without saving.
			m_MouseUpAlready = true;
		}
	}

	/// <summary>
	/// Creates one segment per ObjectGeometries entry, executing each command right away, then
	/// selects the created ids. Nothing happens if there is no geometry or the view, document or
	/// data is missing.
	/// </summary>
	private void CreateNewSegment()
	{
		// Editing is prepared before the geometry counts are read.
		PrepareFinishEditing();
		if (m_model.ObjectGeometries.Count == 0 && m_model.PlaneFigures.Count == 0)
		{
			return;
		}
		StackViewModel stackViewModel = m_viewerContext?.getStackViewModel();
		if (stackViewModel == null)
		{
			return;
		}
		Document document = stackViewModel.getDocument();
		MachineLearningData machineLearningData = MachineLearningData.Get(m_viewerContext);
		if (document == null || machineLearningData == null)
		{
			return;
		}
		List<long> list = new List<long>();
		foreach (KeyValuePair<int, ICollection<Geometry>> objectGeometry in m_model.ObjectGeometries)
		{
			ICollection<Geometry> value = objectGeometry.Value;
			long num = 0L;
			foreach (Geometry item in value)
			{
				// num ends as the voxel count of the last geometry in the collection.
				num = item.GetRegionMask().GetVoxelCount();
			}
			if (num > MAXIMUM_OBJECTSIZE)
			{
				// Returning here leaves segments already executed in this loop in place.
				MessageBox.Show("One or more objects were too large and could not be created", "Could not create Object", MessageBoxButtons.OK);
				return;
			}
			CreateSegmentCommand getCreateNewSegment = GetCreateNewSegment(value);
			machineLearningData.Controller?.ExecuteCommandThatChangesMetaData(getCreateNewSegment);
			list.Add(getCreateNewSegment.CreatedObjectId);
		}
		stackViewModel.getViewSelection().SetRange(list);
		// Refreshes the object settings of the stack view after the new selection.
		ObjectSettingsHelper.UpdateObjectSettings(stackViewModel, 30);
	}

	/// <summary>
	/// Builds, but does not run, a create command. It returns null without stack view or document.
	/// Tags are Manual, the tool tag and, with data present, the selected tag. Color falls back to
	/// 0 without data.
	/// </summary>
	private CreateSegmentCommand GetCreateNewSegment(ICollection<Geometry> geometryList)
	{
		StackViewModel stackViewModel = m_viewerContext?.getStackViewModel();
		if (stackViewModel == null)
		{
			return null;
		}
		Document document = stackViewModel.getDocument();
		if (document == null)
		{
			return null;
		}
		// UseAnalysisStore is refreshed from the settings, and the store choice below reads it.
		m_model.UseAnalysisStore = m_viewerContext.getStackViewModel().ObjectSettings.UseAnalysis;
		int tick = (int)stackViewModel.getTick();
		IImage5D scope = stackViewModel.getScope();
		List<string> list = new List<string>();
		list.Add(KnownObjectTags.Manual);
		list.Add(MachineLearningToolTag.Tag);
		int color = 0;
		MachineLearningData machineLearningData = MachineLearningData.Get(m_viewerContext);
		if (machineLearningData != null)
		{
			list.Add(machineLearningData.SelectedTag);
			color = machineLearningData.SelectedColor;
		}
		CreateSegmentCommand createSegmentCommand = new CreateSegmentCommand(document, geometryList, tick);
		createSegmentCommand.FilterTags = list.ToArray();
		createSegmentCommand.Name = "Segment";
		createSegmentCommand.Color = color;
		createSegmentCommand.UseAnalysisStore = m_model.UseAnalysisStore;
		// The scope id comes from the factory for the chosen store, so it matches the store the
		// segment goes to.
		ScopeID scopeID = document.GetObjectStoreFactory(m_model.UseAnalysisStore).GetScopeID(scope);
		createSegmentCommand.SetScope(scopeID);
		return createSegmentCommand;
	}

	/// <summary>
	/// Gathers all object edits into one compound command, then runs it either alone or together
	/// with training-metadata commands.
	/// </summary>
	private void SaveModifiedSegment(bool deletedEverything)
	{
		StackViewModel stackViewModel = m_viewerContext?.getStackViewModel();
		if (stackViewModel == null)
		{
			return;
		}
		Document document = stackViewModel.getDocument();
		MachineLearningData machineLearningData = MachineLearningData.Get(m_viewerContext);
		if (document == null || machineLearningData == null)
		{
			return;
		}
		int tick = (int)stackViewModel.getTick();
		int workingPlane = (int)stackViewModel.getPlane();
		IImage5D scope = stackViewModel.getScope();
		CompoundObjectCommand compoundObjectCommand = new CompoundObjectCommand(document);
		// Nothing is left and everything was erased, so the edited objects on the working plane
		// are deleted.
		if (m_model.ObjectGeometries.Count == 0 & deletedEverything)
		{
			if (m_model.EditObjectId != null)
			{
				foreach (long item2 in m_model.EditObjectId)
				{
					// IsOnWorkingPlane also clears the view selection and the model's geometry
					// maps. This branch runs only when ObjectGeometries is already empty.
					if (IsOnWorkingPlane(item2, tick, workingPlane))
					{
						DeleteObjectsCommand deleteObjectsCommand = new DeleteObjectsCommand(document);
						deleteObjectsCommand.UseAnalysisStore = m_model.UseAnalysisStore;
						DeleteObjectsCommand deleteObjectsCommand2 = deleteObjectsCommand;
						deleteObjectsCommand2.SetObjectId(item2);
						compoundObjectCommand.AddCommand(deleteObjectsCommand2);
					}
				}
			}
		}
		else
		{
			foreach (KeyValuePair<int, ICollection<Geometry>> objectGeometry in m_model.ObjectGeometries)
			{
				ICollection<Geometry> value = objectGeometry.Value;
				int key = objectGeometry.Key;
				// Key -1 holds geometry not bound to an existing object; each piece becomes its
				// own new segment.
				if (key == -1)
				{
					foreach (Geometry item3 in value)
					{
						if (item3.GetRegionMask().GetVoxelCount() > MAXIMUM_OBJECTSIZE)
						{
							MessageBox.Show("One or more objects were too large and could not be created", "Could not create Object", MessageBoxButtons.OK);
							return;
						}
						CreateSegmentCommand getCreateNewSegment = GetCreateNewSegment(new List<Geometry> { item3 });
						compoundObjectCommand.AddCommand(getCreateNewSegment);
					}
					continue;
				}
				// An empty collection means the object was erased completely, so it is deleted.
				if (value.Count == 0)
				{
					DeleteObjectsCommand deleteObjectsCommand = new DeleteObjectsCommand(document);
					deleteObjectsCommand.UseAnalysisStore = m_model.UseAnalysisStore;
					deleteObjectsCommand.SetObjectId(key);
					compoundObjectCommand.AddCommand(deleteObjectsCommand);
					continue;
				}
				long num = 0L;
				foreach (Geometry item4 in value)
				{
					// As in CreateNewSegment, only the last geometry's voxel count is checked.
					num = item4.GetRegionMask().GetVoxelCount();
				}
				if (num > MAXIMUM_OBJECTSIZE)
				{
					MessageBox.Show("One or more objects were too large and could not be created", "Could not create Object", MessageBoxButtons.OK);
					return;
				}
				EditSegmentCommand editSegmentCommand = new EditSegmentCommand(document, key, value);
				editSegmentCommand.UseAnalysisStore = m_model.UseAnalysisStore;
				editSegmentCommand.Preprocessing = GeometryPreprocessingMode.None;
				EditSegmentCommand command = editSegmentCommand;
				compoundObjectCommand.AddCommand(command);
			}
		}
		// The history description names the edited class.
		string classname = MachineLearningSerializer.GetClassname(machineLearningData.SelectedTag, machineLearningData.TrainingName);
		compoundObjectCommand.SetDescription(string.Format(ResourceStrings.ImageML_HistoryEntry_EditClass, classname));
		if (machineLearningData.IsDirty)
		{
			// If classifier metadata exists, the edits run together with a command that creates
			// object styles for the current classes.
			if (RandomForestClassifierMetadata.Load(m_viewerContext.getDocument()).Count != 0)
			{
				CombinedUndoableCommand combinedUndoableCommand = new CombinedUndoableCommand(m_viewerContext.getDocument());
				// Sub-commands are kept out of history themselves; the combined command carries
				// the description.
				compoundObjectCommand.PutIntoHistory = false;
				combinedUndoableCommand.AddUndoableCommand(compoundObjectCommand);
				CreateObjectStylesForMLCommand createObjectStylesForMLCommand = new CreateObjectStylesForMLCommand(m_viewerContext.getDocument(), machineLearningData.Controller.ViewModel.Classes.ToList(), machineLearningData.Controller.ViewModel.TrainingName);
				createObjectStylesForMLCommand.PutIntoHistory = false;
				combinedUndoableCommand.AddUndoableCommand(createObjectStylesForMLCommand);
				combinedUndoableCommand.Description = compoundObjectCommand.getDescription();
				machineLearningData.Controller?.ExecuteCommandThatChangesMetaData(combinedUndoableCommand);
				return;
			}
			// Without an active training descriptor only the edits go into the combined command.
			RandomForestClassifierDescriptor? randomForestClassifierDescriptor = machineLearningData.Controller?.GetDescriptorForActiveTraining();
			SaveTrainingMetadataCommand saveTrainingMetadataCommand = null;
			if (randomForestClassifierDescriptor != null)
			{
				saveTrainingMetadataCommand = new SaveTrainingMetadataCommand(m_viewerContext.getDocument(), randomForestClassifierDescriptor, false);
				saveTrainingMetadataCommand.PutIntoHistory = false;
			}
			CombinedUndoableCommand combinedUndoableCommand2 = new CombinedUndoableCommand(m_viewerContext.getDocument());
			if (saveTrainingMetadataCommand != null)
			{
				combinedUndoableCommand2.AddUndoableCommand(saveTrainingMetadataCommand);
			}
			compoundObjectCommand.PutIntoHistory = false;
			combinedUndoableCommand2.AddUndoableCommand(compoundObjectCommand);
			combinedUndoableCommand2.Description = compoundObjectCommand.getDescription();
			machineLearningData.Controller?.ExecuteCommandThatChangesMetaData(combinedUndoableCommand2);
		}
		else
		{
			// Not dirty: the stored descriptor matching the active training id is looked up, and
			// the last match wins.
			List<RandomForestClassifierDescriptor> list = RandomForestClassifierMetadata.Load(m_viewerContext.getDocument());
			long activeTrainingId = RandomForestClassifierMetadata.GetActiveTrainingId(m_viewerContext.getDocument());
			// Id -1 marks that no stored descriptor matches the active training; then only the
			// object edits are executed.
			RandomForestClassifierDescriptor descriptor = new RandomForestClassifierDescriptor(-1L, "");
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].MetaDataId == activeTrainingId)
				{
					descriptor = list[i];
				}
			}
			SaveTrainingMetadataCommand saveTrainingMetadataCommand = null;
			if (descriptor.MetaDataId != -1L)
			{
				// The descriptor is read, and its configuration is copied into a new one with a
				// fresh in-memory classifier that keeps the same feature set and classes. That
				// copy is then saved back before the edits.
				RandomForestClassifierMetadata.Read(m_viewerContext, descriptor, false);
				MLPixelTrainerConfig mLPixelTrainerConfig = descriptor.LoadConfiguration();
				if (mLPixelTrainerConfig != null)
				{
					// The classifier is sized by the configuration's channel count.
					MLOnnxInMemoryClassifier mLOnnxInMemoryClassifier = new MLOnnxInMemoryClassifier(mLPixelTrainerConfig.ChannelInfos.Length);
					mLOnnxInMemoryClassifier.FeatureSet.Clear();
					mLOnnxInMemoryClassifier.FeatureSet.Assign(mLPixelTrainerConfig.Classifier.FeatureSet);
					mLOnnxInMemoryClassifier.Classes = mLPixelTrainerConfig.Classifier.Classes;
					MLPixelTrainerConfig mLPixelTrainerConfig2 = new MLPixelTrainerConfig
					{
						Filename = mLPixelTrainerConfig.Filename,
						Classifier = mLOnnxInMemoryClassifier,
						ClassifierModel = mLPixelTrainerConfig.ClassifierModel,
						CustomFeatureSet = mLPixelTrainerConfig.CustomFeatureSet,
						Name = mLPixelTrainerConfig.Name,
						SelectedFeatureSetId = mLPixelTrainerConfig.SelectedFeatureSetId,
						ChannelInfos = mLPixelTrainerConfig.ChannelInfos,
						ImageSetChannels = mLPixelTrainerConfig.ImageSetChannels,
						SmoothingSigma = mLPixelTrainerConfig.SmoothingSigma,
						SegmentationThreshold = mLPixelTrainerConfig.SegmentationThreshold,
						PixelSizes = mLPixelTrainerConfig.PixelSizes,
						PixelType = mLPixelTrainerConfig.PixelType,
						FeatureZoom = mLPixelTrainerConfig.FeatureZoom
					};
					descriptor.SaveClassifier(mLPixelTrainerConfig2);
					saveTrainingMetadataCommand = new SaveTrainingMetadataCommand(m_viewerContext.getDocument(), descriptor, false);
					saveTrainingMetadataCommand.PutIntoHistory = false;
				}
				CombinedUndoableCommand combinedUndoableCommand3 = new CombinedUndoableCommand(m_viewerContext.getDocument());
				if (saveTrainingMetadataCommand != null)
				{
					combinedUndoableCommand3.AddUndoableCommand(saveTrainingMetadataCommand);
				}
				compoundObjectCommand.PutIntoHistory = false;
				combinedUndoableCommand3.AddUndoableCommand(compoundObjectCommand);
				combinedUndoableCommand3.Description = compoundObjectCommand.getDescription();
				machineLearningData.Controller?.ExecuteCommandThatChangesMetaData(combinedUndoableCommand3);
			}
			else
			{
				// No matching descriptor, so only the object edits are run.
				machineLearningData.Controller?.ExecuteCommandThatChangesMetaData(compoundObjectCommand);
			}
		}
	}

	/// <summary>
	/// Without machine-learning data the tool hands over to the default tool; if the data is hidden
	/// the cursor shows that painting is not allowed.
	/// </summary>
	protected override void OnMouseMove(object sender, MouseEventArgs e)
	{
		MachineLearningData machineLearningData = MachineLearningData.Get(m_viewerContext);
		if (machineLearningData == null)
		{
			BrowserUI.ToolManager.activateDefaultTool();
		}
		else if (!machineLearningData.IsVisible)
		{
			SetToolCursor(Cursors.No);
		}
		else
		{
			SetDefaultToolCursor();
			SelectModeEnabled = ShiftKeyPressed;
			if (SelectModeEnabled)
			{
				base.OnMouseMove(sender, e);
				return;
			}
			// num starts as whether a brush exists and later also marks that the stroke painted;
			// it decides the redraw.
			bool num = m_brushFigure != null;
			if (num)
			{
				m_brushFigure.Center = e.Location;
			}
			RegionMask regionMask = m_brushFigure?.GetRegionMask(Transform);
			RegionMask regionMask2 = null;
			if (Mode != BrushMode.None)
			{
				int dx = e.Location.X - m_lastBrushPos.X;
				int dy = e.Location.Y - m_lastBrushPos.Y;
				int brushRadius = m_model.BrushRadius;
				// A jump larger than the radius on either axis is bridged by a band of width
				// 2×radius. Example: last (0,0), now (30,40), radius 10 gives length 50, x=8, y=6,
				// and corners (-8,6),(8,-6),(38,34),(22,46), each offset perpendicular to the
				// path.
				if (Math.Abs(dx) > brushRadius || Math.Abs(dy) > brushRadius)
				{
					double length = Math.Sqrt(dx * dx + dy * dy);
					double x = (double)brushRadius * (double)dy / length;
					double y = (double)brushRadius * (double)dx / length;
					Polygon polygon = new Polygon
					{
						Contour = new List<Point2D>
						{
							new Point2D((double)m_lastBrushPos.X - x, (double)m_lastBrushPos.Y + y),
							new Point2D((double)m_lastBrushPos.X + x, (double)m_lastBrushPos.Y - y),
							new Point2D((double)e.Location.X + x, (double)e.Location.Y - y),
							new Point2D((double)e.Location.X - x, (double)e.Location.Y + y)
						},
						Holes = new List<List<Point2D>>()
					};
					TransformationHelper transform = Transform;
					if (transform != null)
					{
						// Corners are in screen coordinates and are moved to stack coordinates to
						// match the brush mask.
						polygon.Contour = transform.TransformPointsToStack(polygon.Contour).ToList();
					}
					regionMask2 = new PolygonRegionMaskBuilder().GetRegionMask(polygon);
				}
				if (EditFigure == null)
				{
					// If the press found no figure, the stroke picks up the first figure it meets.
					EditFigure = FindFigure(regionMask);
				}
				m_lastBrushPos = e.Location;
			}
			// In Add mode other classes' areas are cut out of the plane figures before painting.
			SubtractOtherClassesGeometries();
			switch (Mode)
			{
			case BrushMode.Add:
				if (regionMask2 != null)
				{
					objectsChanged |= AddToEditFigure(regionMask2);
				}
				objectsChanged |= AddToEditFigure(regionMask);
				// IsDirty is set to the stroke's change flag rather than or-ed with it.
				m_model.IsDirty = objectsChanged;
				num = true;
				break;
			case BrushMode.Remove:
			{
				bool flag = false;
				if (regionMask2 != null)
				{
					flag |= DoErase(regionMask2);
				}
				flag |= DoErase(regionMask);
				m_model.IsDirty |= flag;
				objectsChanged |= flag;
				num = true;
				break;
			}
			}
			if (num)
			{
				m_feedbackLayer?.update();
			}
		}
	}

	/// <summary>
	/// Clips every figure touching the mask and removes those left empty. It returns true when any
	/// figure was touched, even where clipping returned null.
	/// </summary>
	private bool DoErase(RegionMask mask)
	{
		ICollection<DrawToolFigure> collection = FindTouchingFigures(mask);
		foreach (DrawToolFigure item in collection)
		{
			RegionMask regionMask = ClipWithMask(item, mask);
			if (regionMask != null)
			{
				if (regionMask.IsEmpty)
				{
					RemoveFigure(item);
				}
				else
				{
					item.RegionMask = regionMask;
				}
			}
		}
		return collection.Count > 0;
	}

	/// <summary>
	/// Cuts every other-class geometry out of each plane figure, so painting adds no area already
	/// owned by another class. It runs only in Add mode and only when such geometry exists.
	/// </summary>
	private void SubtractOtherClassesGeometries()
	{
		if (m_model.OtherClassesGeometries.Count <= 0 || Mode != BrushMode.Add)
		{
			return;
		}
		for (int i = 0; i < m_model.PlaneFigures.Count; i++)
		{
			// Every other-class collection contributes all of its geometries.
			RegionMask regionMask = m_model.PlaneFigures.ElementAt(i).RegionMask;
			for (int j = 0; j < m_model.OtherClassesGeometries.Values.Count; j++)
			{
				for (int k = 0; k < m_model.OtherClassesGeometries.Values.ElementAt(j).Count; k++)
				{
					regionMask = RegionMaskOperations.Difference(regionMask, m_model.OtherClassesGeometries.Values.ElementAt(j).ElementAt(k).GetRegionMask());
				}
			}
			m_model.PlaneFigures.ElementAt(i).RegionMask = regionMask;
		}
	}

	/// <summary>
	/// Besides the check, this clears the view selection and the model's current and old geometries
	/// and refreshes UseAnalysisStore. Frame and plane are compared with the model's WorkingFrame
	/// and WorkingPlane. A missing object counts as on the plane.
	/// </summary>
	public bool IsOnWorkingPlane(long objectId, int workingFrame, int workingPlane)
	{
		StackViewModel stackViewModel = m_viewerContext?.getStackViewModel();
		if (stackViewModel == null)
		{
			return false;
		}
		stackViewModel.getViewSelection().Clear();
		m_model.ObjectGeometries.Clear();
		m_model.OldObjectGeometries.Clear();
		m_model.UseAnalysisStore = stackViewModel.ObjectSettings.UseAnalysis;
		using IObjectStoreCommands objectStoreCommands = DocumentObjectStore.GetStore(m_viewerContext.getDocument(), m_model.UseAnalysisStore).CreateCommands();
		StorageObject @object = objectStoreCommands.GetObject(objectId);
		if (@object != null)
		{
			// The object's first frame must be the working frame.
			if (@object.Bounds.T1 != m_model.WorkingFrame)
			{
				return false;
			}
			foreach (Geometry geometry in objectStoreCommands.GetGeometry(objectId))
			{
				// Any geometry starting on another plane rules the object out.
				if (geometry.Bounds.Z1 != m_model.WorkingPlane)
				{
					return false;
				}
			}
		}
		return true;
	}

	public override void OnViewerContextModifying(ViewerContextChange change)
	{
		StackViewModel stackViewModel = m_viewerContext?.getStackViewModel();
		switch (change)
		{
		// A new document records the current plane and frame.
		case ViewerContextChange.Document:
			if (m_viewerContext != null)
			{
				StackViewModel stackViewModel2 = m_viewerContext.getStackViewModel();
				DrawToolModel drawToolModel = m_model;
				uint? num = stackViewModel2?.getPlane();
				// Without a stack view model the plane and tick fall back to 0.
				drawToolModel.WorkingPlane = (int)(num ?? 0);
				DrawToolModel drawToolModel2 = m_model;
				num = stackViewModel2?.getTick();
				drawToolModel2.WorkingFrame = (int)(num ?? 0);
			}
			break;
		case ViewerContextChange.Scope:
			// A new scope reloads the plane figures for the current plane.
			m_model.WorkingPlane = ((stackViewModel != null) ? ((int)stackViewModel.getPlane()) : 0);
			RemovePlaneFigures();
			LoadPlaneFigures(m_model.WorkingPlane);
			break;
		case ViewerContextChange.Plane:
		case ViewerContextChange.Frame:
			// Changing plane or frame ends the current edit.
			EditFinished();
			break;
		case ViewerContextChange.ViewPort:
		case ViewerContextChange.PixelSize:
			// A viewport or pixel-size change during a stroke commits it with the stroke's change
			// flag.
			if (!m_MouseUpAlready)
			{
				ActionOnMouseUp(objectsChanged);
			}
			break;
		}
	}

	/// <summary>
	/// Commits the stroke when it changed figures, then always clears the edit state and returns
	/// Mode to None.
	/// </summary>
	private void ActionOnMouseUp(bool objectsChanged)
	{
		m_MouseUpAlready = true;
		if (objectsChanged)
		{
			SubtractOtherClassesGeometries();
			// Starts true and becomes false once a non-empty geometry is found; only the first
			// geometry of each collection is tested. With no entries it stays true.
			bool deletedEverything = true;
			foreach (KeyValuePair<int, ICollection<Geometry>> objectGeometry in m_model.ObjectGeometries)
			{
				for (int i = 0; i < objectGeometry.Value.Count; i++)
				{
					if (!objectGeometry.Value.ElementAt(0).GetRegionMask().IsEmpty)
					{
						deletedEverything = false;
						break;
					}
				}
				if (!deletedEverything)
				{
					break;
				}
			}
			// Redraw only when simplifying changed the figures.
			if (SimplifyPlaneFigures())
			{
				m_feedbackLayer?.update();
			}
			// Plane figures are saved only if preparing them marked the plane dirty.
			PrepareSavePlaneFigures(m_model.WorkingPlane);
			if (m_planeDirty)
			{
				SavePlaneFigures(m_model.WorkingPlane);
			}
			// Edit mode saves changes to existing segments; any other function creates new ones.
			if (m_model.Function == FunctionStyle.Edit)
			{
				SaveModifiedSegment(deletedEverything);
			}
			else
			{
				CreateNewSegment();
			}
		}
		// Cleanup runs even when nothing changed, so the next stroke starts from an empty model.
		RemovePlaneFigures();
		m_model.EditFigure = null;
		m_model.PlaneFigures = null;
		m_model.ObjectGeometries = null;
		m_model.IsDirty = false;
		m_model.EditObjectName = null;
		m_model.EditObjectId = null;
		Mode = BrushMode.None;
		// The next release no longer matches a stroke button, so it cannot commit again.
		m_keyDownMouseButton = MouseButtons.None;
		m_feedbackLayer?.update();
	}
}
