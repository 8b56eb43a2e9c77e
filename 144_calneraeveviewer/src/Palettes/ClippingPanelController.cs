/*
 * Connects the clipping palette's view model to the viewer's EveViewerModel.
 * ClippingPanelController follows the ViewerContext to find the current EveViewerModel, subscribes
 * to its selection, model, annotation-clipping and plane-sync events, and copies that state into
 * ClippingPanelViewModel. In the other direction, changes to the panel's clip-on-ROI,
 * clip-on-selection, invert and XY plane-sync properties are written back to the EveViewerModel.
 * The three PlaneViewModels are bound to the ClippingSettingsModel's per-dimension plane models
 * when a view model is attached, and unbound when it is detached. The ROI dialog is handled by a
 * RoiClippingController that is created on first use and kept pointing at the current view model.
 */
using System;
using System.Drawing;
using System.Windows.Media;
using SharpDX;
using SharpDX.Mathematics.Interop;
using calnera.ImageAbstraction;
using calnera.browser;
using calnera.eve.model;
using calnera.eveviewer.core;
using calnera.objectstore;
using calnera.objectstore.commands;
using ImageContent = calnera.imagecore.content.ImageContent;
using calnera.eveviewer.Model;
using Vision.Wpf.Controls;

using RectangleF = System.Drawing.RectangleF;
using Rectangle = System.Drawing.Rectangle;

using calnera.browser.shareds;
using calnera.browser.interop;
using TimeCodeInfo = calnera.browser.shareds.TimeCodeInfo;
using ViewSelectionChangedListener = calnera.browser.ViewSelectionChangedListener;
using ViewModelChangedListener = calnera.browser.ViewModelChangedListener;
using ViewModelRenderState = calnera.browser.ViewModel.RenderState;
using SceneActionListener = calnera.browser.SceneActionListener;
using RenderFlags = calnera.browser.interop.RenderFlags;
using System.Windows;
using calnera.eveviewer.Interfaces;
using static calnera.eveviewer.Palettes.ClippingPalette.RoiClippingViewModel;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using calnera.eveviewer.Palettes.ClippingPalette;
using ROI3DType = calnera.eveviewer.Model.ROI3DType;

namespace calnera.eveviewer.Palettes
{
	/// <summary>
	/// Until a ViewerContext or EveViewModel is assigned, nothing sets Enabled, so the panel keeps
	/// the view model's default of false.
	/// </summary>
	class ClippingPanelController
	{
		/// <summary>
		/// Assigned once in the constructor; the EveViewModel setter and every handler dereference
		/// it without a null check.
		/// </summary>
		private ClippingPanelViewModel viewModel;

		ViewerContext m_viewerContext;
		EveViewerModel m_eveViewModel;
		/// <summary>
		/// Stays null until the ROI dialog is first opened.
		/// </summary>
		RoiClippingController m_roiController;

		/// <summary>
		/// The setter moves the four context subscriptions from the old context to the new one, so
		/// a replaced context no longer drives this panel.
		/// </summary>
		public ViewerContext ViewerContext
		{
			get { return m_viewerContext; }
			set
			{
				if (m_viewerContext != null)
				{
					m_viewerContext.ViewerTypeChanging -= ViewerContext_ViewerTypeChanging;
					m_viewerContext.ViewerTypeChanged -= ViewerContext_ViewerTypeChanged;
					m_viewerContext.DocumentChanged -= ViewerContext_DocumentChanged;
					m_viewerContext.ScopeChanged -= ViewerContext_ScopeChanged;
				}

				m_viewerContext = value;

				if (m_viewerContext != null)
				{
					m_viewerContext.ViewerTypeChanging += ViewerContext_ViewerTypeChanging;
					m_viewerContext.ViewerTypeChanged += ViewerContext_ViewerTypeChanged;
					m_viewerContext.DocumentChanged += ViewerContext_DocumentChanged;
					m_viewerContext.ScopeChanged += ViewerContext_ScopeChanged;
				}

				// The cast yields null when the context is null or its view model is not an
				// EveViewerModel; assigning null detaches everything from the previous model.
				EveViewModel = m_viewerContext?.getViewModel() as EveViewerModel;
			}
		}

		public EveViewerModel EveViewModel
		{
			get { return m_eveViewModel; }
			set
			{
				if (m_eveViewModel != null)
				{
					// Old handlers are removed before the field is replaced; otherwise a discarded
					// model would keep updating this panel.
					m_eveViewModel.getViewSelection().ViewSelectionChanged -= EveClippingController_ViewSelectionChanged;

					m_eveViewModel.InternalModel.EveModelChanged -= InternalModel_EveModelChanged;
					m_eveViewModel.GeometrySelectionChanged -= EveViewModel_GeometrySelectionChanged;
					m_eveViewModel.AnnotationClippingChanged -= EveViewModel_AnnotationClippingChanged;
					m_eveViewModel.PlaneSyncStateChanged -= EveViewModel_PlaneSyncStateChanged;

					// Clearing the plane models makes each PlaneViewModel unsubscribe from its old
					// ClippingPlaneModel and report no model.
					viewModel.PlaneXY.Model = null;
					viewModel.PlaneXZ.Model = null;
					viewModel.PlaneYZ.Model = null;
				}

				m_eveViewModel = value;

				if (m_eveViewModel != null)
				{
					m_eveViewModel.getViewSelection().ViewSelectionChanged += EveClippingController_ViewSelectionChanged;
					m_eveViewModel.GeometrySelectionChanged += EveViewModel_GeometrySelectionChanged;
					m_eveViewModel.InternalModel.EveModelChanged += InternalModel_EveModelChanged;
					m_eveViewModel.AnnotationClippingChanged += EveViewModel_AnnotationClippingChanged;
					m_eveViewModel.PlaneSyncStateChanged += EveViewModel_PlaneSyncStateChanged;

					var settings = m_eveViewModel.GetAdapter<ClippingSettingsModel>();

					// m_eveViewModel is already assigned at this point, so if this changes the
					// flag, PlaneXY_PropertyChanged runs and calls SetPlaneSync with the model's
					// own value.
					viewModel.PlaneXY.SyncWithCurrentZ = m_eveViewModel.PlaneSyncEnabled;
					// ClippingPlanes is indexed by dimension, and each plane view model gets the
					// entry for its own dimension.
					viewModel.PlaneXY.Model = settings.ClippingPlanes[ClippingPlaneDimension.XY];
					viewModel.PlaneXZ.Model = settings.ClippingPlanes[ClippingPlaneDimension.XZ];
					viewModel.PlaneYZ.Model = settings.ClippingPlanes[ClippingPlaneDimension.YZ];
				}

				// The ROI controller is only kept in step if it already exists; otherwise it
				// receives the view model when the dialog is opened.
				if (m_roiController != null)
				{
					m_roiController.EveViewModel = value;
				}

				// Both refreshes also run on detach: with no model, UpdateRoiPanel disables the
				// panel and UpdateSelectionBox clears both "possible" flags.
				UpdateRoiPanel();
				UpdateSelectionBox();
			}
		}

		public ClippingPanelController(ClippingPanelViewModel vm)
		{
			viewModel = vm;

			viewModel.PropertyChanged += ViewModel_PropertyChanged;
			// Only PlaneXY is observed, because only the XY plane exposes the sync-with-current-Z
			// option.
			viewModel.PlaneXY.PropertyChanged += PlaneXY_PropertyChanged;

			viewModel.RegionOfInterestCommand = RelayCommand.Create(OpenRoiClippingDialog_Execute);

			// One command is shared by all three planes, and the PlaneViewModel that invokes it
			// arrives as the parameter.
			var command = RelayCommand.Create<PlaneViewModel>(ResetOrientation_Execute);

			viewModel.PlaneXY.ResetOrientation = command;
			viewModel.PlaneXZ.ResetOrientation = command;
			viewModel.PlaneYZ.ResetOrientation = command;
		}

		/// <summary>
		/// Resets yaw, pitch and position of the invoking plane to 0; it does nothing when the
		/// plane has no model.
		/// </summary>
		void ResetOrientation_Execute(PlaneViewModel model)
		{
			if (model.HasModel)
			{
				model.Model.Yaw = 0;
				model.Model.Pitch = 0;
				model.Model.Position = 0;
			}
		}

		void OpenRoiClippingDialog_Execute()
		{
			// The ROI controller is created on first use and then reused, and it is given the
			// current view model before every open.
			if (m_roiController == null)
			{
				m_roiController = new RoiClippingController();
			}

			m_roiController.EveViewModel = EveViewModel;
			m_roiController.OpenDialog();
		}

		/// <summary>
		/// Enabled requires both a view model and an open document; the other fields are only
		/// refreshed while enabled.
		/// </summary>
		void UpdateRoiPanel()
		{
			viewModel.Enabled = m_eveViewModel != null && EveViewModel.getDocument() != null;

			if (viewModel.Enabled)
			{
				calnera.eveviewer.core.ClippingRegion clippingRegion = EveViewModel.ClippingRegion;
				ClippingRegion fullRegion = new ClippingRegion(EveViewModel.getScope());

				// ClipOnROI is true when the current region is unequal, by ClippingRegion's !=
				// operator, to a region built from the whole scope.
				viewModel.ClipOnROI = clippingRegion != fullRegion;

				viewModel.ClipOnSelection = EveViewModel.AnnotationClipping;
				viewModel.Invert = EveViewModel.AnnotationClippingInvert;
				// Inverting is offered whenever clip-on-selection is on, regardless of what is
				// selected.
				viewModel.InvertClippingPossible = viewModel.ClipOnSelection;
			}
		}

		void EveViewModel_AnnotationClippingChanged(object sender, EventArgs e)
		{
			// The panel refresh is handed to BrowserUI.RunUI, while the three plane positions are
			// reset directly in this handler.
			BrowserUI.RunUI(UpdateRoiPanel);

			// Each assignment goes through PlaneViewModel.Position, which divides by 100 and
			// writes 0 to the plane model only if it has one and the value differs.
			viewModel.PlaneXY.Position = 0;
			viewModel.PlaneXZ.Position = 0;
			viewModel.PlaneYZ.Position = 0;

		}

		private void EveViewModel_GeometrySelectionChanged(object sender, EventArgs e)
		{
			// Maps the selected slice's name to tab index 0, 1 or 2; any other name, or no
			// selected slice, leaves the current tab unchanged.
			if ((EveViewModel.InternalModel.RenderSettings.SelectedSlice != null))
			{
				switch (EveViewModel.InternalModel.RenderSettings.SelectedSlice.Name)
				{
					case "Plane XY": 
						viewModel.SelectedTabIndex = 0; 
						break;
					case "Plane XZ": 
						viewModel.SelectedTabIndex = 1; 
						break;
					case "Plane YZ": 
						viewModel.SelectedTabIndex = 2; 
						break;
					default:
						break;
				}
			}
		}

		void InternalModel_EveModelChanged(object sender, EveModelChangedEventArgs e)
		{
			// The two change flags are checked independently, so one event can trigger both
			// refreshes.
			if (e.HasChange(EveModelChanges.ClippingRegion))
			{
				UpdateRoiPanel();
			}

			if (e.HasChange(EveModelChanges.ClippingPlanes))
			{
				// UpdateUI re-announces each plane's derived properties so bindings re-read color,
				// position, render mode and pitch/yaw enablement.
				viewModel.PlaneXY.UpdateUI();
				viewModel.PlaneXZ.UpdateUI();
				viewModel.PlaneYZ.UpdateUI();
			}
		}

		void EveViewModel_PlaneSyncStateChanged(object sender, EventArgs e)
		{
			// This handler writes to PlaneXY.SyncWithCurrentZ, which triggers
			// PlaneXY_PropertyChanged and SetPlaneSync again. The loop ends because that setter
			// raises nothing when the value is unchanged: toggling on calls SetPlaneSync(true),
			// and a resulting sync event sets true again, which is ignored.
			viewModel.PlaneXY.SyncWithCurrentZ = m_eveViewModel.PlaneSyncEnabled;
		}

		void EveClippingController_ViewSelectionChanged(ViewSelection source, ViewSelectionEventArgs args)
		{
			UpdateSelectionBox();
		}

		private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ClipOnROI")
			{
				// Unchecking ROI clipping resets the region to the full scope. Checking it changes
				// nothing here; the region is then set through the ROI dialog.
				if (viewModel.ClipOnROI == false)
				{
					EveViewModel.ClippingRegion = new ClippingRegion(EveViewModel.getScope());
				}
			}
			if (e.PropertyName == "ClipOnSelection")
			{
				// These write-backs can fire model events that call UpdateRoiPanel, which assigns
				// the same values again; equal values raise nothing, so the chain stops.
				EveViewModel.AnnotationClipping = viewModel.ClipOnSelection;
			}
			if (e.PropertyName == "Invert")
			{
				EveViewModel.AnnotationClippingInvert = viewModel.Invert;
			}
		}

		void PlaneXY_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (m_eveViewModel == null)
			{
				return;
			}

			if (e.PropertyName == "SyncWithCurrentZ")
			{
				m_eveViewModel.SetPlaneSync(viewModel.PlaneXY.SyncWithCurrentZ);
			}
		}

		void UpdateSelectionBox()
		{
			// Both flags are cleared first, so every early return leaves them false.
			viewModel.ObjectClippingPossible = false;
			viewModel.InvertClippingPossible = false;
			if (EveViewModel == null) return;
			var viewSelection = EveViewModel.getViewSelection().ToArray();
			bool allVisible = false;
            // A null store makes CreateCommands, and so commands, null; the using block accepts
            // null, and the method then returns with both flags false.
            using (var commands = DocumentObjectStore.GetStore(EveViewModel.ViewerContext.getDocument(), EveViewModel.ViewerContext.getStackViewModel().ObjectSettings.UseAnalysis)?.CreateCommands())
            {
                if (commands == null)
                {
                    return;
                }
                foreach(var obj in viewSelection)
                {
                    // The loop stops at the first Spot or Track; despite its name, allVisible
                    // means at least one selected object is a Spot or Track.
                    var objectType = (ObjectType)commands.GetObjectType(obj);
                    if ((objectType == ObjectType.Spot || objectType == ObjectType.Track))
					{
						allVisible = true;
						break;
					}
				}
            }

            // For example, with clip-on-selection off and one selected spot, object clipping
            // becomes possible but inverting does not; with it on and no spot or track selected,
            // object clipping is possible and inverting is not.
            viewModel.ObjectClippingPossible = viewModel.ClipOnSelection || allVisible;
			viewModel.InvertClippingPossible = viewModel.ClipOnSelection && allVisible;
		}

		private void ViewerContext_ScopeChanged(object sender, ScopeEventArgs e)
		{
			// Scope and document changes are both queued through BrowserUI.RunAsync to the same
			// handler.
			BrowserUI.RunAsync(ViewerContext_DocumentOrScopeChanged);
		}

		private void ViewerContext_DocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
		{
			BrowserUI.RunAsync(ViewerContext_DocumentOrScopeChanged);
		}

		void ViewerContext_DocumentOrScopeChanged()
		{
		}

		private void ViewerContext_ViewerTypeChanged(object sender, EventArgs e)
		{
			// Both viewer-type handlers are queued with RunAsync. "Changing" detaches the model,
			// and "changed" re-reads whatever view model the context now holds.
			BrowserUI.RunAsync(() =>
			{
				EveViewModel = m_viewerContext?.getViewModel() as EveViewerModel;
			});
		}

		private void ViewerContext_ViewerTypeChanging(object sender, EventArgs e)
		{
			BrowserUI.RunAsync(() =>
			{
				EveViewModel = null;
			});
		}
	}

	/// <summary>
	/// Bindable state of the clipping palette. Every setter except RegionOfInterestCommand raises
	/// PropertyChanged only when the value actually changes.
	/// </summary>
	class ClippingPanelViewModel : PropertyChangedModel
	{
		bool clipOnROI;
		bool clipOnSelection;
		bool invert;
		bool objectClippingPossible;
		bool invertClippingPossible;
		bool enabled;
		int selectedTabIndex;

		/// <summary>
		/// The three planes are created once and never replaced; the controller only swaps their
		/// Model.
		/// </summary>
		public ClippingPanelViewModel()
		{
			PlaneXY = new PlaneViewModel(ClippingPlaneDimension.XY);
			PlaneXZ = new PlaneViewModel(ClippingPlaneDimension.XZ);
			PlaneYZ = new PlaneViewModel(ClippingPlaneDimension.YZ);
		}

		public PlaneViewModel PlaneXY { get; }
		public PlaneViewModel PlaneXZ { get; }
		public PlaneViewModel PlaneYZ { get; }

		/// <summary>
		/// The controller uses 0 for XY, 1 for XZ and 2 for YZ.
		/// </summary>
		public int SelectedTabIndex
		{
			get => selectedTabIndex;
			set {
				if (selectedTabIndex != value)
				{
					selectedTabIndex = value;
					OnPropertyChanged();
				}
			}
		}

		Vision.Wpf.Controls.IRelayCommand regionOfInterestCommand;

		public bool ClipOnROI
		{
			get { return clipOnROI; }
			set
			{
				if (clipOnROI != value)
				{
					clipOnROI = value;
					OnPropertyChanged();
				}
			}
		}

		public bool ClipOnSelection
		{
			get { return clipOnSelection; }
			set
			{
				if (clipOnSelection != value)
				{
					clipOnSelection = value;
					// Turning clip-on-selection on enables both "possible" flags immediately,
					// before its own change is announced. Turning it off leaves them for
					// UpdateSelectionBox to recompute.
					if (clipOnSelection)
					{
						ObjectClippingPossible = true;
						InvertClippingPossible = true;
					}
					OnPropertyChanged();
				}
			}
		}

		public bool ObjectClippingPossible
		{
			get => objectClippingPossible;
			set
			{
				if (objectClippingPossible != value)
				{
					objectClippingPossible = value;
					OnPropertyChanged();
				}
			}
		}

		public bool Invert
		{
			get { return invert; }
			set { if (invert != value) { invert = value; OnPropertyChanged(); } }
		}

		public bool InvertClippingPossible
		{
			get => invertClippingPossible;
			set
			{
				if (invertClippingPossible != value)
				{
					invertClippingPossible = value;
					OnPropertyChanged();
				}
			}
		}

		public bool Enabled
		{
			get => enabled;
			set
			{
				if (enabled != value)
				{
					enabled = value;
					OnPropertyChanged();
				}
			}
		}
		public IRelayCommand RegionOfInterestCommand
		{
			get => regionOfInterestCommand;
			set { regionOfInterestCommand = value; OnPropertyChanged(); }
		}
	}
}
