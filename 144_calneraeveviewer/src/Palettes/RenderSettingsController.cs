/*
 * Keeps the render settings panel and the 4D viewer's model in step in both directions. Setting
 * ViewerContext finds the current EveViewerModel and its RenderSettingsModel and
 * SceneSettingsModel adapters, copies their state into the RenderSettingsViewModel through
 * UpdateUI, and subscribes to their change events. Edits in the view model arrive in
 * ViewModel_PropertyChanged, which writes them to the model, to EvePreferences or to
 * MeshingPreferences. UpdateUI detaches that handler while it fills the view model, so copied
 * values are not written back. The smoothing slider is one combined level that maps to surface
 * quality, error tolerance, binary smoothing and live smoothing.
 */
using calnera.eve;
using calnera.visionui;
using calnera.eve.renderer;
using calnera.eve.segmentation;
using System;
using System.Linq;
using calnera.browser;
using System.Drawing;
using calnera.eve.model;
using calnera.applicationcallback;
using calnera.exceptionhandling;
using calnera.panelcommand;
using calnera.eveviewer.viewer;
using calnera.eveviewer.preferences;
using calnera.eveviewer.plugin;
using calnera.objectstore.meshing.preferences;
using calnera.objectstore.meshing;
using calnera.imaging.wpf;
using calnera.application;
using Vision.ProductUsage;
using BrowserControls;
using Keyboard = System.Windows.Input.Keyboard;
using Key = System.Windows.Input.Key;
using System.Runtime;
using calnera.segments;
using calnera.eveviewer.renderlayer;
using System.Windows.Threading;
using calnera.eve.transactions;
using calnera.eve.adapter;
using calnera.objectstore;
using Microsoft.Extensions.Logging;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using calnera.objectstore.roi;
using ImageCore_Implementation;
using Vision.Runtime.Interfaces.Objects;

namespace calnera.eveviewer.Palettes
{
    class RenderSettingsController
    {
        #region const
        /// <summary>
        /// These are the error tolerance factors written to MeshingPreferences for the off level,
        /// for levels 1 to 4, and for the top level. etfBoost also marks a High quality surface as
        /// the top level when the settings are read back.
        /// </summary>
        private const float etfOff = 0f;
        private const float etfDefault = 0.5f;
        private const float etfBoost = 10.0f;

        /// <summary>
        /// Live surface smoothing values written for the off level and for every other level.
        /// </summary>
        private const int lssOff = 10;
        private const int lssDefault = 100;
        #endregion

        #region Fields
        private EveViewerModel eveModel;
        private RenderSettingsModel renderSettingsModel;
        private SceneSettingsModel sceneSettingsModel;
        private RenderSettingsViewModel viewModel;
        /// <summary>
        /// Holds the combined level last applied or loaded, so a repeated notification for the same
        /// level is neither logged nor applied again.
        /// </summary>
        private int lastCombinedSmoothingLevel;
        #endregion

        #region Construction
        /// <summary>
        /// Subscribes to the view model here; the viewer side is attached later through
        /// ViewerContext.
        /// </summary>
        public RenderSettingsController(RenderSettingsViewModel vm)
        {
            viewModel = vm;
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }
        #endregion

        #region Public Interface

        private ViewerContext viewerContext;
        /// <summary>
        /// Moves the viewer-type event handlers from the old context to the new one, then rebinds
        /// to whatever EveViewerModel the new context returns. A null context, or a view model of
        /// another type, leaves the panel unbound and disabled.
        /// </summary>
        public ViewerContext ViewerContext
        {
            get
            {
                return viewerContext;
            }
            set
            {
                if (null != viewerContext)
                {
                    viewerContext.ViewerTypeChanging -= ViewerContext_ViewerTypeChanging;
                    viewerContext.ViewerTypeChanged -= ViewerContext_ViewerTypeChanged;
                }

                viewerContext = value;

                if (null != viewerContext)
                {
                    viewerContext.ViewerTypeChanging += ViewerContext_ViewerTypeChanging;
                    viewerContext.ViewerTypeChanged += ViewerContext_ViewerTypeChanged;
                }

                EveViewerModel viewModel = (null == viewerContext) ? null : viewerContext.getViewModel() as EveViewerModel;
                SetEveViewModel(viewModel);
            }
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// Detaches from the previous model and its adapters before switching, so no handler stays
        /// on a model the panel no longer shows. The panel is enabled only when a model with a
        /// document is present. UpdateUI runs before the new handlers are attached. With a null
        /// model, UpdateUI returns early and the view model keeps its last values; only IsEnabled
        /// becomes false.
        /// </summary>
        private void SetEveViewModel(EveViewerModel viewModel)
        {
            if (null != eveModel)
            {
                eveModel.InternalModel.EveModelChanged -= InternalModel_EveModelChanged;
                renderSettingsModel.PropertyChanged -= RenderSettingsModel_PropertyChanged;
                sceneSettingsModel.PropertyChanged -= SceneSettingsModel_PropertyChanged;

                renderSettingsModel = null;
                sceneSettingsModel = null;
            }

            eveModel = viewModel;

            if (null != eveModel)
            {
                renderSettingsModel = eveModel.GetAdapter<RenderSettingsModel>();
                sceneSettingsModel = eveModel.GetAdapter<SceneSettingsModel>();
            }

            this.viewModel.IsEnabled = (null != eveModel && null != eveModel.getDocument());
            UpdateUI();

            if (null != eveModel)
            {
                eveModel.InternalModel.EveModelChanged += InternalModel_EveModelChanged;
                renderSettingsModel.PropertyChanged += RenderSettingsModel_PropertyChanged;
                sceneSettingsModel.PropertyChanged += SceneSettingsModel_PropertyChanged;
            }
        }

        /// <summary>
        /// Records a usage event whose payload is an anonymous object holding the property name and
        /// the new and old values; only the combined smoothing level uses it.
        /// </summary>
        private void LogChange(string propertyName, object newValue, object oldValue)
        {
            var data = new { Property = propertyName, New = newValue, Old = oldValue };
            ProductUsage.LogEvent(DateTime.Now, null, "eveviewer.palette.rendersettings", "ObjectSettings_PropertyChanged", "panel", data);
        }

        /// <summary>
        /// Turns each view model property change into a write on the model or the preferences;
        /// property names not listed here are ignored.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CombinedSmoothingLevel":
                    // While the slider is dragged, the view model holds back this notification, so
                    // a drag ends in a single notification carrying the final level. This
                    // comparison skips that notification when the level equals the one last
                    // applied.
                    if (lastCombinedSmoothingLevel == viewModel.CombinedSmoothingLevel) break;
                    LogChange(e.PropertyName, viewModel.CombinedSmoothingLevel, lastCombinedSmoothingLevel);
                    lastCombinedSmoothingLevel = viewModel.CombinedSmoothingLevel;
                    UpdateSurfaceSmoothing();
                    break;
                case "SamplingRate":
                    EvePreferences.SampleRate = viewModel.SamplingRate;
                    // The view model keeps a percentage and the model a factor, so 75 becomes
                    // 0.75. The percentage is also stored in EvePreferences, and a RenderSettings
                    // change is raised.
                    eveModel.InternalModel.RenderSettings.PerformanceSettings.InteractiveSamplingRateFactor = viewModel.SamplingRate / 100.0f;
                    eveModel.InternalModel.RaiseModelChanges(EveModelChanges.RenderSettings);
                    break;
                case "Resolution":
                    EvePreferences.SampleResolution = viewModel.Resolution;
                    eveModel.InternalModel.RenderSettings.PerformanceSettings.InteractiveSizeFactor = viewModel.Resolution / 100.0f;
                    eveModel.InternalModel.RaiseModelChanges(EveModelChanges.RenderSettings);
                    break;
                case "BackgroundColor":
                    // Converts the WPF color channel by channel into a System.Drawing color for
                    // the preferences, then raises the preferences change.
                    EvePreferences.BackgroundColor = System.Drawing.Color.FromArgb(viewModel.BackgroundColor.A,
                        viewModel.BackgroundColor.R,
                        viewModel.BackgroundColor.G,
                        viewModel.BackgroundColor.B);
                    EvePreferences.RaisePreferencesChanged();
                    break;
                case "CentroidSize":
                    // Centroid size is a percentage, so 150 sets a scaling factor of 1.5.
                    this.eveModel.PreferenceHandler.SetCentroidScalingFactor(viewModel.CentroidSize / 100.0f);
                    break;
                case "MeasureBoxStyleIndex":
                    UpdateMeasureBox();
                    break;
                case "OrientationCrossPositionIndex":
                    // The combo index is shifted by one before the cast, so index 0 maps to the
                    // enum member with value 1. An index that lands outside the enum is logged
                    // instead of applied.
                    var position = (OrientationCrossPosition)(viewModel.OrientationCrossPositionIndex + 1);
                    if (Enum.IsDefined(typeof(OrientationCrossPosition), position))
                    {
                        this.eveModel.UI.RenderOrientationCrossOnAxes = (position == OrientationCrossPosition.AtAxis);
                        this.eveModel.PreferenceHandler.SetOrientationCrossPosition(position);
                    }
                    else
                    {
                        LogManager.GetLogger("RenderSettingsController").Error("Invalid orientation cross position.");
                    }
                    break;
                case "ShineThrough":
                    {
                        var objectSettings = eveModel.ObjectSettings;
                        // Shine-through is a percentage, so 40 becomes 0.4. The settings are
                        // assigned back to the model only when the factor actually differs.
                        var value = viewModel.ShineThrough / 100.0f;

                        if (objectSettings.ObjectShinethrough4d != value)
                        {
                            objectSettings.ObjectShinethrough4d = value;
                            this.eveModel.ObjectSettings = objectSettings;
                        }
                        break;
                    }
                case "ShowLegend":
                    this.renderSettingsModel?.SetLegendVisibility(viewModel.ShowLegend);
                    break;
                case "ShowMeasureBox":
                    this.sceneSettingsModel.IsMeasureBoxVisible = viewModel.ShowMeasureBox;
                    break;
                case "ShowOrientationCross":
                    this.sceneSettingsModel?.IsOrientationCrossVisible = viewModel.ShowOrientationCross;
                    break;
                case "Smoothing":
                    if (MeshingPreferences.LiveSurfaceSmoothing != viewModel.Smoothing)
                        MeshingPreferences.LiveSurfaceSmoothing = viewModel.Smoothing;
                    break;
                case "UseGradient":
                    EvePreferences.BackgroundGradient = viewModel.UseGradient;
                    EvePreferences.RaisePreferencesChanged();
                    break;
                case "InteractiveUpdate":
                    // Starting a drag begins an interactive operation on the internal model;
                    // ending it closes the operation and raises a RenderSettings change.
                    if (viewModel.InteractiveUpdate)
                    {
                        this.eveModel.InternalModel.StartInteractiveOperation();
                    }
                    else
                    {
                        this.eveModel.InternalModel.EndInteractiveOperation();
                        this.eveModel.InternalModel.RaiseModelChanges(EveModelChanges.RenderSettings);
                    }
                    break;
            }
        }

        /// <summary>
        /// All four flags are cleared first and then set by style. Style 0 turns on outline, grid,
        /// scale and scale info; 1 turns on all but scale info; 2 turns on only the outline; any
        /// other index leaves all four off. The result is also saved through the preference
        /// handler.
        /// </summary>
        private void UpdateMeasureBox()
        {
            var setup = eveModel.UI.MeasureboxSetup;
            setup.ShowOutlineBox = false;
            setup.ShowGrid = false;
            setup.ShowScale = false;
            setup.ShowScaleInfo = false;
            switch (viewModel.MeasureBoxStyleIndex)
            {
                case 0:
                    setup.ShowOutlineBox = true;
                    setup.ShowGrid = true;
                    setup.ShowScale = true;
                    setup.ShowScaleInfo = true;
                    break;
                case 1:
                    setup.ShowOutlineBox = true;
                    setup.ShowGrid = true;
                    setup.ShowScale = true;
                    break;
                case 2:
                    setup.ShowOutlineBox = true;
                    break;
            }
            eveModel.PreferenceHandler.SetMeasurebox(setup.ShowOutlineBox, setup.ShowGrid, setup.ShowScale, setup.ShowScaleInfo);
        }

        /// <summary>
        /// Splits the current combined level into its four meshing preferences and writes each one
        /// only when it differs from the stored value.
        /// </summary>
        private void UpdateSurfaceSmoothing()
        {
            DecomposeCombinedSmoothingLevel(viewModel.CombinedSmoothingLevel,
                                            out float etf,
                                            out bool bs,
                                            out SurfaceQuality sq,
                                            out int lss);

            if (MeshingPreferences.LiveSurfaceQuality != sq)
                MeshingPreferences.LiveSurfaceQuality = sq;

            if (MeshingPreferences.ErrorToleranceFactor != etf)
                MeshingPreferences.ErrorToleranceFactor = etf;

            if (MeshingPreferences.IsBinarySmoothingEnabled != bs)
                MeshingPreferences.IsBinarySmoothingEnabled = bs;

            if (MeshingPreferences.LiveSurfaceSmoothing != lss)
                MeshingPreferences.LiveSurfaceSmoothing = lss;
        }

        /// <summary>
        /// Rebinding after the type change is run through BrowserUI.RunAsync, and it reads the
        /// context's view model at the time it runs.
        /// </summary>
        private void ViewerContext_ViewerTypeChanged(object sender, EventArgs e)
        {
            BrowserUI.RunAsync(() =>
            {
                EveViewerModel viewModel = (null == viewerContext) ? null : viewerContext.getViewModel() as EveViewerModel;
                SetEveViewModel(viewModel);
            });
        }

        /// <summary>
        /// Unbinds before the viewer type changes, also through BrowserUI.RunAsync.
        /// </summary>
        private void ViewerContext_ViewerTypeChanging(object sender, EventArgs e)
        {
            BrowserUI.RunAsync(() =>
            {
                SetEveViewModel(null);
            });
        }

        /// <summary>
        /// A licence change reloads the whole panel, which also refreshes the licence-dependent
        /// flags. A validation change only recomputes whether a document is present to enable the
        /// panel.
        /// </summary>
        private void InternalModel_EveModelChanged(object sender, calnera.eve.model.EveModelChangedEventArgs e)
        {
            if (e.HasChange(EveModelChanges.Licence))
            {
                UpdateUI();
            }
            if (e.HasChange(EveModelChanges.Validation))
            {
                this.viewModel.IsEnabled = (null != eveModel && null != eveModel.getDocument());
            }
        }

        /// <summary>
        /// Mirrors visibility changes made elsewhere into the view model; the view model setters
        /// raise notifications only on a real change.
        /// </summary>
        private void SceneSettingsModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SceneSettingsModel.IsMeasureBoxVisible))
            {
                viewModel.ShowMeasureBox = sceneSettingsModel.IsMeasureBoxVisible;
            }
            if (e.PropertyName == nameof(SceneSettingsModel.IsOrientationCrossVisible))
            {
                viewModel.ShowOrientationCross = sceneSettingsModel.IsOrientationCrossVisible;
            }
        }

        /// <summary>
        /// Mirrors legend visibility from the render settings model into the view model.
        /// </summary>
        private void RenderSettingsModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(RenderSettingsModel.IsLegendVisible))
            {
                this.viewModel.ShowLegend = this.renderSettingsModel.IsLegendVisible;
            }
        }
        #endregion

        #region Update UI
        /// <summary>
        /// Copies model and preference state into the view model; does nothing without a bound
        /// model.
        /// </summary>
        private void UpdateUI()
        {
            if (null == eveModel)
                return;

            // remove the controller event handling while update ui changes in the model
            viewModel.PropertyChanged -= ViewModel_PropertyChanged;

            // Factors go back to rounded percentages, so 0.333 gives 33.
            viewModel.SamplingRate = (int)Math.Round(eveModel.InternalModel.RenderSettings.PerformanceSettings.InteractiveSamplingRateFactor * 100);
            viewModel.Resolution = (int)Math.Round(eveModel.InternalModel.RenderSettings.PerformanceSettings.InteractiveSizeFactor * 100);
            var mbsetup = eveModel.UI.MeasureboxSetup;
            // Reverses UpdateMeasureBox. Outline only gives 2; outline and grid without scale info
            // gives 1; outline with scale info gives 0. Any other combination leaves the index as
            // it was.
            if (mbsetup.ShowOutlineBox && !mbsetup.ShowGrid && !mbsetup.ShowScale && !mbsetup.ShowScaleInfo)
            {
                viewModel.MeasureBoxStyleIndex = 2;
            }
            else if (mbsetup.ShowOutlineBox && mbsetup.ShowGrid && !mbsetup.ShowScaleInfo)
            {
                viewModel.MeasureBoxStyleIndex = 1;
            }
            else if (mbsetup.ShowOutlineBox && mbsetup.ShowScaleInfo)
            {
                viewModel.MeasureBoxStyleIndex = 0;
            }
            viewModel.ShowMeasureBox = sceneSettingsModel.IsMeasureBoxVisible;
            viewModel.ShowOrientationCross = sceneSettingsModel.IsOrientationCrossVisible;
            viewModel.ShowLegend = renderSettingsModel.IsLegendVisible;

            viewModel.BackgroundColor = System.Windows.Media.Color.FromArgb(EvePreferences.BackgroundColor.A,
                EvePreferences.BackgroundColor.R,
                EvePreferences.BackgroundColor.G,
                EvePreferences.BackgroundColor.B);
            viewModel.UseGradient = EvePreferences.BackgroundGradient;
            // Index 1 when the cross is drawn on the axes, 0 otherwise.
            viewModel.OrientationCrossPositionIndex = eveModel.UI.RenderOrientationCrossOnAxes != false ? 1 : 0;
            viewModel.ShineThrough = (int)(eveModel.ObjectSettings.ObjectShinethrough4d * 100);
            viewModel.Smoothing = MeshingPreferences.LiveSurfaceSmoothing;

            var centroidScalingFactor = (int)(eveModel.PreferenceHandler.GetCentroidScalingFactor() * 100);
            // Clamps the percentage into 1 to 200, so a factor of 3.5 gives 200 and a factor of 0
            // gives 1.
            viewModel.CentroidSize = Math.Max(Math.Min(centroidScalingFactor, 200), 1);

            // Storing the loaded level means a later notification for the same level, such as the
            // one after a drag, does not reapply it.
            int value = GetCombinedSmoothingLevel(MeshingPreferences.LiveSurfaceQuality, MeshingPreferences.ErrorToleranceFactor);
            lastCombinedSmoothingLevel = value;
            viewModel.CombinedSmoothingLevel = value;

            EnsureLicenceLimitations();
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        #region combined surface smoothing mapping
        /// <summary>
        /// Reads the stored quality and error tolerance back into a slider value. High with a
        /// factor of at least 10 is index 5 (100), other High is 4 (80), Medium 3 (60), Low 2 (40),
        /// VeryLow 1 (20), and anything else 0. The index is looked up in
        /// AvailableCombinedSmoothingLevels, so that list's order must match this switch.
        /// </summary>
        private int GetCombinedSmoothingLevel(SurfaceQuality surfaceQuality, float errorToleranceFactor)
        {
            int combinedSmoothingLevel;

            switch (surfaceQuality)
            {
                case SurfaceQuality.High:
                    if (errorToleranceFactor >= etfBoost)
                        combinedSmoothingLevel = 5;
                    else
                        combinedSmoothingLevel = 4;
                    break;

                case SurfaceQuality.Medium:
                    combinedSmoothingLevel = 3;
                    break;

                case SurfaceQuality.Low:
                    combinedSmoothingLevel = 2;
                    break;

                case SurfaceQuality.VeryLow:
                    combinedSmoothingLevel = 1;
                    break;

                default: // Undefined
                    combinedSmoothingLevel = 0;
                    break;
            }

            return (int)viewModel.AvailableCombinedSmoothingLevels[combinedSmoothingLevel];
        }

        /// <summary>
        /// The slider value's position in AvailableCombinedSmoothingLevels picks the settings. For
        /// 60: index 3 gives tolerance 0.5, binary smoothing on, live smoothing 100, and quality
        /// index 4−3 = 1, which is Medium. For 100: index 5 gives tolerance 10, and the quality
        /// index is clamped from −1 to 0, which is High. A value not in the list gives −1, which
        /// falls to the off settings and, clamped to 4, to SurfaceQuality.Default.
        /// </summary>
        private void DecomposeCombinedSmoothingLevel(int combinedSmoothingLevel, out float errorToleranceFactor, out bool binarySmoothing, out SurfaceQuality surfaceQuality, out int liveSurfaceSmoothing)
        {
            int index = viewModel.AvailableCombinedSmoothingLevels.IndexOf(combinedSmoothingLevel);

            switch (index)
            {
                case 0:
                default:
                    errorToleranceFactor = etfOff;
                    binarySmoothing = false;
                    liveSurfaceSmoothing = lssOff;
                    break;

                case 1:
                case 2:
                case 3:
                case 4:
                    errorToleranceFactor = etfDefault;
                    binarySmoothing = true;
                    liveSurfaceSmoothing = lssDefault;
                    break;

                case 5:
                    errorToleranceFactor = etfBoost;
                    binarySmoothing = true;
                    liveSurfaceSmoothing = lssDefault;
                    break;
            }

            int sqi = Math.Clamp(4 - index, 0, 4);

            switch (sqi)
            {
                case 0:
                    surfaceQuality = SurfaceQuality.High;
                    break;
                case 1:
                    surfaceQuality = SurfaceQuality.Medium;
                    break;
                case 2:
                    surfaceQuality = SurfaceQuality.Low;
                    break;
                case 3:
                    surfaceQuality = SurfaceQuality.VeryLow;
                    break;
                default: // 4
                    surfaceQuality = SurfaceQuality.Default;
                    break;
            }
        }
        #endregion
        /// <summary>
        /// Both the legend toggle and the segments tab follow the model's EnableObjectsFeatures
        /// flag; UpdateUI calls this before reattaching its handler.
        /// </summary>
        private void EnsureLicenceLimitations()
        {
            viewModel.ShowLegendEnabled = this.eveModel.EnableObjectsFeatures;

            viewModel.ShowSegmentsTab = this.eveModel.EnableObjectsFeatures;
        }
        #endregion
    }

}
