/*
 * Keeps an EveSettingsViewModel in step with the active Eve viewer's camera, render settings and
 * lighting adapter, in both directions. Setting ViewerContext subscribes to the context's
 * viewer-type, document and scope events and resolves the current EveViewerModel. The private
 * EveViewModel setter then moves the model and lighting subscriptions and pulls values into the
 * view model through UpdateUI. Edits in the view model arrive through its PropertyChanged, are
 * scaled and written back to the model, and most camera and render edits then raise
 * VisualsChanged. Viewer-context and model events are passed through BrowserUI before they touch
 * the view model.
 */
using System;
using System.ComponentModel;
using calnera.browser;
using calnera.eve;
using calnera.eve.model;
using calnera.eveviewer.preferences;
using calnera.eveviewer.Services;
using calnera.eveviewer.viewer;
using Vision.Wpf.Controls;

namespace calnera.eveviewer.Palettes
{
	/// <summary>
	/// Owns the subscriptions between one settings view model and whichever EveViewerModel is
	/// current.
	/// </summary>
	class EveSettingsController: IDisposable
	{
		#region Fields (4)

		ViewerContext viewerContext;
		EveViewerModel eveViewModel;
		EveSettingsViewModel eveSettingsVM;
		/// <summary>
		/// Lighting adapter taken from the current model; it is replaced whenever the model
		/// changes.
		/// </summary>
		LightingSettingsModel lightingModel;

		#endregion Fields

		#region Constructors (1)

		/// <summary>
		/// Wires the Reset command and listens to view model edits and to the static preferences
		/// event; Dispose removes these two subscriptions.
		/// </summary>
		public EveSettingsController(EveSettingsViewModel vm)
		{
			eveSettingsVM = vm;
			eveSettingsVM.Reset = RelayCommand.Create(Reset, null);

			eveSettingsVM.PropertyChanged += EveSettingsVM_PropertyChanged;

			EvePreferences.Changed += new EventHandler(EvePreferences_Changed);
		}
		#endregion Constructors

		#region Methods (15)

		// Public Methods (3) 

		void EvePreferences_Changed(object sender, EventArgs e)
		{
			// Stereo tab visibility follows the preference only while a viewer model is attached.
			if (eveViewModel != null)
				eveSettingsVM.StereoTabVisible = EvePreferences.ShowStereoTab;
		}


		public ViewerContext ViewerContext
		{
			get
			{
				return viewerContext;
			}
			set
			{
				// Handlers come off the old context before the field is replaced, so a swap does
				// not leave handlers on both contexts.
				if (viewerContext != null)
				{
					viewerContext.ViewerTypeChanging -= this.ViewerContext_ViewerTypeChanging;
					viewerContext.ViewerTypeChanged -= this.ViewerContext_ViewerTypeChanged;
					viewerContext.DocumentChanged -= this.ViewerContext_DocumentChanged;
					viewerContext.ScopeChanged -= this.ViewerContext_ScopeChanged;
				}
				viewerContext = value;
				if (viewerContext != null)
				{
					viewerContext.ViewerTypeChanging += this.ViewerContext_ViewerTypeChanging;
					viewerContext.ViewerTypeChanged += this.ViewerContext_ViewerTypeChanged;
					viewerContext.DocumentChanged += this.ViewerContext_DocumentChanged;
					viewerContext.ScopeChanged += this.ViewerContext_ScopeChanged;
				}

				// A null context, or a view model that is not an EveViewerModel, gives null, which
				// detaches the model and disables the panel.
				EveViewModel = viewerContext?.getViewModel() as EveViewerModel;
			}
		}

		/// <summary>
		/// Viewer-context and model subscriptions are released only by setting ViewerContext to
		/// null; this method does not touch them.
		/// </summary>
		public void Dispose()
		{
			if (eveSettingsVM != null)
				eveSettingsVM.PropertyChanged -= EveSettingsVM_PropertyChanged;
			EvePreferences.Changed -= new EventHandler(EvePreferences_Changed);
		}

		// Private Methods (12) 

		EveViewerModel EveViewModel
		{
			set
			{
				// lightingModel is assigned together with a non-null eveViewModel, so it is set
				// whenever this branch runs.
				if (eveViewModel != null)
				{
					eveViewModel.InternalModel.EveModelChanged
						-= this.InternalModel_EveModelChanged;
					lightingModel.PropertyChanged -= LightingModel_PropertyChanged;
				}
				eveViewModel = value;
				if (eveViewModel != null)
				{
					eveViewModel.InternalModel.EveModelChanged
						+= this.InternalModel_EveModelChanged;
					// UpdateUI runs after the adapter is assigned because it reads lightingModel.
					lightingModel = eveViewModel.GetAdapter<LightingSettingsModel>();
					lightingModel.PropertyChanged += LightingModel_PropertyChanged;
					this.UpdateUI();
				}
				eveSettingsVM.IsEnabled = (eveViewModel != null);
			}
			get
			{
				return eveViewModel;
			}
		}

		void ViewerContext_ScopeChanged(object sender, ScopeEventArgs e)
		{
			BrowserUI.RunAsync(this.UpdateEnablement);
		}

		void ViewerContext_DocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
		{
			BrowserUI.RunAsync(this.UpdateEnablement);
		}

		private void ViewerContext_ViewerTypeChanged(object sender, EventArgs e)
		{
			// Re-resolves the model once the type change is done; ViewerTypeChanging queues a null
			// assignment that detaches the old model first.
			BrowserUI.RunAsync(() =>
			{
				this.EveViewModel = viewerContext?.getViewModel() as EveViewerModel;
			});
		}
		private void ViewerContext_ViewerTypeChanging(object sender, EventArgs e)
		{
			BrowserUI.RunAsync(() =>
			{
				this.EveViewModel = null;
			});
		}

		void InternalModel_EveModelChanged(object sender, EveModelChangedEventArgs e)
		{
			BrowserUI.RunAsync(() =>
			{
				// Visual changes refresh every slider and combo from the model.
				if (e.HasChange(EveModelChanges.VisualsChanged))
				{
					this.UpdateUI();
				}
				if (e.HasChange(EveModelChanges.DataChanged | EveModelChanges.StateChanged))
				{
					eveSettingsVM.IsEnabled = ((EveViewModel != null)
						&& (EveViewModel.getDocument() != null));
				}
			});
		}

		void LightingModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Lighting edits written by this controller also come back here, and UpdateUI then
			// writes the same values into the view model, whose setters skip unchanged values.
			BrowserUI.RunUI(this.UpdateUI);
		}

		/// <summary>
		/// Maps each view-model property name to the model, dividing slider units back into model
		/// units, for example Parallax 150 gives FocalLengthAdjustment 1.5 and EyeSeparation 25
		/// gives EyeSeparationFactor 0.025. The branches use EveViewModel and lightingModel without
		/// null checks, so they expect a model to be attached.
		/// </summary>
		void EveSettingsVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Parallax")
			{
				EveViewModel.RenderCamera.FocalLengthAdjustment =
					(float)eveSettingsVM.Parallax / 100;
				EveViewModel.InternalModel.RaiseModelChanges(
					EveModelChanges.VisualsChanged);
			}
			if (e.PropertyName == "EyeSeparation")
			{
				EveViewModel.RenderCamera.EyeSeparationFactor =
					(float)eveSettingsVM.EyeSeparation / 1000;
				EveViewModel.InternalModel.RaiseModelChanges(
					EveModelChanges.VisualsChanged);
			}
			if (e.PropertyName == "EnableStereo")
			{
				EveViewModel.UI.EnableStereo =
					eveSettingsVM.EnableStereo;
				EveViewModel.InternalModel.RaiseModelChanges(
					EveModelChanges.VisualsChanged);
			}
			if (e.PropertyName == "LightingEffectsSelectedIndex")
			{
				// Index order 0, 1, 2 must match the reverse switch in UpdateUI; any other index
				// leaves the light mode unchanged.
				switch (eveSettingsVM.LightingEffectsSelectedIndex)
				{
					case 0:
						lightingModel.LightMode = LightMode.Uniform;
						break;
					case 1:
						lightingModel.LightMode = LightMode.UniformEnhanced;
						break;
					case 2:
						lightingModel.LightMode = LightMode.Directional;
						break;
				}
			}
			if (e.PropertyName == "ZScaling")
			{
				EveViewModel.InternalModel.RenderSettings.ZScaling =
					(float)eveSettingsVM.ZScaling / 100;
				// Geometry is marked dirty as well, because a new Z scale changes geometry and not
				// only the camera.
				EveViewModel.InternalModel.SceneGeometry.SetAllPropsDirty();
				EveViewModel.InternalModel.RaiseModelChanges(
					EveModelChanges.VisualsChanged);
			}
			if (e.PropertyName == "Azimuth")
			{
				// Lighting edits raise no model change here; the lighting adapter's own
				// PropertyChanged drives the refresh.
				lightingModel.Azimuth = eveSettingsVM.Azimuth;
			}
			if (e.PropertyName == "Elongation")
			{
				lightingModel.Elongation = eveSettingsVM.Elongation;
			}
			if (e.PropertyName == "Exposure")
			{
				lightingModel.Exposure = (float) eveSettingsVM.Exposure / 100;
			}
			if (e.PropertyName == "Perspective")
			{
				EveViewModel.RenderCamera.ProjectionFactor =
					(float) eveSettingsVM.Perspective / 100;
				EveViewModel.InternalModel.RaiseModelChanges(
					EveModelChanges.VisualsChanged);
			}
			if (e.PropertyName == "SelectedStereoModeIndex")
			{
				switch (eveSettingsVM.SelectedStereoModeIndex)
				{
					case 0:
						EveViewModel.UI.ProjectionMode = ProjectionMode.SideBySide;
						break;
					case 1:
						EveViewModel.UI.ProjectionMode = ProjectionMode.Superimposed;
						break;
					case 2:
						EveViewModel.UI.ProjectionMode = ProjectionMode.AnaglyphRedCyan;
						break;
				}
				EveViewModel.InternalModel.RaiseModelChanges(
					EveModelChanges.VisualsChanged);
			}
			if (e.PropertyName == "Shadows")
			{
				lightingModel.Shadows = (float)eveSettingsVM.Shadows / 100;
			}
			// The name string must match the view model property exactly, spelling included, or
			// this branch never runs.
			if (e.PropertyName == "ShineGeoemtry")
			{
				lightingModel.GeometryShininess = (float) eveSettingsVM.ShineGeoemtry / 100;
			}
			if (e.PropertyName == "ShineVolume")
			{
				lightingModel.VolumeShininess = (float)eveSettingsVM.ShineVolume / 100;
			}
			if (e.PropertyName == "WhitePoint")
			{
				lightingModel.WhitePointCorrection = (float)eveSettingsVM.WhitePoint / 100;
			}
			if (e.PropertyName == "InteractiveUpdate")
			{
				// The end of a slider drag closes the interactive operation and raises a Data
				// change; a drag start opens one.
				if (!eveSettingsVM.InteractiveUpdate)
				{
					eveViewModel.InternalModel.EndInteractiveOperation();
					eveViewModel.InternalModel.RaiseModelChanges(EveModelChanges.Data);
				}
				else
				{
					eveViewModel.InternalModel.StartInteractiveOperation();
				}
			}
		}
		/// <summary>
		/// The panel is enabled only when a model with a document is attached.
		/// </summary>
		void UpdateEnablement()
		{
			if ((EveViewModel == null) || (EveViewModel.getDocument() == null))
			{
				eveSettingsVM.IsEnabled = false;
			}
			else
			{
				eveSettingsVM.IsEnabled = true;
			}
		}
		/// <summary>
		/// Reverses the scaling used for edits, for example FocalLengthAdjustment 1.5 gives
		/// Parallax 150. Shadows truncates (0.257 gives 25) while WhitePoint rounds (0.257 gives
		/// 26).
		/// </summary>
		void UpdateUI()
		{
			if ((EveViewModel == null) || (EveViewModel.getDocument() == null))
			{
				eveSettingsVM.IsEnabled = false;
			}
			else
			{
				eveSettingsVM.IsEnabled = true;
				eveSettingsVM.Parallax
					= EveViewModel.RenderCamera.FocalLengthAdjustment * 100;
				eveSettingsVM.EyeSeparation
					= EveViewModel.RenderCamera.EyeSeparationFactor * 1000;
				eveSettingsVM.EnableStereo = EveViewModel.UI.EnableStereo;
				eveSettingsVM.ZScaling
					= EveViewModel.InternalModel.RenderSettings.ZScaling * 100;
				eveSettingsVM.Azimuth = lightingModel.Azimuth;
				eveSettingsVM.Elongation = lightingModel.Elongation;
				eveSettingsVM.Exposure = lightingModel.Exposure * 100;
				eveSettingsVM.Perspective
					= EveViewModel.RenderCamera.ProjectionFactor * 100;
				eveSettingsVM.Shadows = (int) (lightingModel.Shadows * 100);
				eveSettingsVM.ShineGeoemtry = lightingModel.GeometryShininess * 100;
				eveSettingsVM.ShineVolume = lightingModel.VolumeShininess * 100;
				eveSettingsVM.WhitePoint = (int) Math.Round(lightingModel.WhitePointCorrection * 100);

				switch (lightingModel.LightMode)
				{
					case LightMode.Uniform:
						eveSettingsVM.LightingEffectsSelectedIndex = 0;
						break;
					case LightMode.UniformEnhanced:
						eveSettingsVM.LightingEffectsSelectedIndex = 1;
						break;
					case LightMode.Directional:
						eveSettingsVM.LightingEffectsSelectedIndex = 2;
						break;
				}
				switch (EveViewModel.UI.ProjectionMode)
				{
					case ProjectionMode.SideBySide:
						eveSettingsVM.SelectedStereoModeIndex = 0;
						break;
					case ProjectionMode.Superimposed:
						eveSettingsVM.SelectedStereoModeIndex = 1;
						break;
					case ProjectionMode.AnaglyphRedCyan:
						eveSettingsVM.SelectedStereoModeIndex = 2;
						break;
				}
			}
			// Runs in both branches, so it reads lightingModel even when the panel is disabled.
			UpdateResetButtonEnablement();
		}

		void Reset()
		{
			// After the adapter is reset, UpdateUI pulls the restored values into the sliders and
			// re-evaluates the reset button.
			lightingModel.Reset();
			UpdateUI();
		}
		void UpdateResetButtonEnablement()
		{
			// The reset button stays enabled unless every listed lighting value equals the
			// compared value: Directional mode, intensity 1, azimuth 65, elongation 135, default
			// materials and the adapter's default exposure, white point and shadows.
			bool b = true;
			if (lightingModel.LightMode == LightMode.Directional
				&& lightingModel.Intensity == 1
				&& 65 == lightingModel.Azimuth
				&& 135 == lightingModel.Elongation
				&& lightingModel.VolumeMaterial == Material.Default
				&& lightingModel.GeometryMaterial == Material.Default
				&& lightingModel.Exposure == LightingSettingsModel.DefaultExposure
				&& lightingModel.WhitePointCorrection == LightingSettingsModel.DefaultWhitePointCorrection
				&& lightingModel.Shadows == LightingSettingsModel.DefaultShadows)
			{
				b = false;
			}
			eveSettingsVM.ResetEnabled = b;
		}

		#endregion Methods
	}
}
