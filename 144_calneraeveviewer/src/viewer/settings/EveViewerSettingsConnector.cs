/*
 * Keeps a settings panel's view model and the viewer's render, scene, clipping-plane and object
 * settings in step in both directions. Model-side PropertyChanged handlers and UpdateUI copy model
 * state onto the panel while m_suspendUpdate is raised. SettingsViewModelChanged ignores panel
 * events while that counter is above zero and otherwise writes user edits back to the models. A
 * volume render mode change goes through UpdateOpacityCurve, which swaps each channel's opacity
 * curve to the new mode's threshold preset only if it still equals the old mode's preset. The
 * constructor subscribes to every source, and Cleanup must be called to unsubscribe them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Media;
using calnera.browser;
using calnera.browser.opacity;
using calnera.eve;
using calnera.eve.model;
using calnera.eveviewer.Model;
using calnera.eveviewer.OpacityHandling;
using imagecore.license;
using Color = System.Windows.Media.Color;

namespace calnera.eveviewer.viewer.settings
{
    internal class EveViewerSettingsConnector
    {
        EveViewerModel m_viewerModel = null;
        private EveViewerSettingsViewModel m_settingsViewModel = null;
        /// <summary>
        /// Nesting counter, not a flag: a handler may call UpdateUI, which raises it again, and the
        /// panel listener stays muted until every level has decremented back to zero.
        /// </summary>
        int m_suspendUpdate = 0;
        RenderSettingsModel m_renderSettingsModel = null;
        SceneSettingsModel m_sceneSettingsModel = null;

        /// <summary>
        /// The three planes come from the ClippingSettingsModel adapter once, in the constructor.
        /// They map to panel slots 1 (XY), 2 (XZ) and 3 (YZ).
        /// </summary>
        ClippingPlaneModel m_clippingPlaneModelXY;
        ClippingPlaneModel m_clippingPlaneModelXZ;
        ClippingPlaneModel m_clippingPlaneModelYZ;

        /// <summary>
        /// Subscribes to every model first and to the panel last, then calls UpdateUI so the panel
        /// starts from the current model state. UpdateUI raises the suspend counter, so this first
        /// fill is not written back.
        /// </summary>
        internal EveViewerSettingsConnector(EveViewerSettingsViewModel settingsViewModel, EveViewerModel eveViewerModel)
        {
            m_viewerModel = eveViewerModel;

            m_settingsViewModel = settingsViewModel;

            // Both adapters are kept in fields so Cleanup can unsubscribe from the same instances.
            m_renderSettingsModel = m_viewerModel.GetAdapter<RenderSettingsModel>();
            m_sceneSettingsModel = m_viewerModel.GetAdapter<SceneSettingsModel>();
            m_renderSettingsModel.PropertyChanged += RenderSettingsModel_PropertyChanged;
            m_sceneSettingsModel.PropertyChanged += SceneSettingsModel_PropertyChanged;

            ClippingSettingsModel setting = m_viewerModel.GetAdapter<ClippingSettingsModel>();
            m_clippingPlaneModelXY = setting.PlaneXY;
            m_clippingPlaneModelXZ = setting.PlaneXZ;
            m_clippingPlaneModelYZ = setting.PlaneYZ;

            m_clippingPlaneModelXY.PropertyChanged += clippingPlaneModelXY_PropertyChanged;
            m_clippingPlaneModelXZ.PropertyChanged += clippingPlaneModelXZ_PropertyChanged;
            m_clippingPlaneModelYZ.PropertyChanged += clippingPlaneModelYZ_PropertyChanged;

            ((StackViewModelEventHandler)m_viewerModel.ViewerContext).ObjectSettingsChanged += ViewerContext_ObjectSettingsChanged;

            // The border brush is fixed here and never refreshed afterwards.
            m_settingsViewModel.ClippingPlaneBorder = new SolidColorBrush(Color.FromArgb(255, 32, 32, 32));

            // Subscribing before UpdateUI is harmless because UpdateUI sets every panel value with
            // m_suspendUpdate raised.
            m_settingsViewModel.PropertyChanged += SettingsViewModelChanged;
            UpdateUI();
        }

        /// <summary>
        /// Detaches the clipping-plane, panel, render, scene and ObjectSettingsChanged handlers.
        /// </summary>
        public void Cleanup()
        {
            // The models' events hold delegates that reference this connector, so skipping this
            // call keeps it alive and reacting to the models after the panel is gone.
            m_clippingPlaneModelXY.PropertyChanged -= clippingPlaneModelXY_PropertyChanged;
            m_clippingPlaneModelXZ.PropertyChanged -= clippingPlaneModelXZ_PropertyChanged;
            m_clippingPlaneModelYZ.PropertyChanged -= clippingPlaneModelYZ_PropertyChanged;
            m_settingsViewModel.PropertyChanged -= SettingsViewModelChanged;
            m_renderSettingsModel.PropertyChanged -= RenderSettingsModel_PropertyChanged;
            m_sceneSettingsModel.PropertyChanged -= SceneSettingsModel_PropertyChanged;
            ((StackViewModelEventHandler)m_viewerModel.ViewerContext).ObjectSettingsChanged -= ViewerContext_ObjectSettingsChanged;
        }

        /// <summary>
        /// Marshals to the UI thread and mirrors one plane onto panel slot 1, with the suspend
        /// counter raised so the panel's change does not write IsEnabled straight back.
        /// </summary>
        private void clippingPlaneModelXY_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                m_suspendUpdate++;
                switch (e.PropertyName) 
                {
                    case nameof(m_clippingPlaneModelXY.IsEnabled):
                        m_settingsViewModel.IsClippingPlane1Checked = m_clippingPlaneModelXY.IsEnabled;
                        break;
                    case nameof(m_clippingPlaneModelXY.Color):
                        m_settingsViewModel.ClippingPlane1Color = GenerateClippingPaneColor(m_clippingPlaneModelXY);
                        break;
                    // Any other property name, including the null or empty name that by
                    // INotifyPropertyChanged convention means everything changed, refreshes both
                    // the checkbox and the colour.
                    default:
                        m_settingsViewModel.IsClippingPlane1Checked = m_clippingPlaneModelXY.IsEnabled;
                        m_settingsViewModel.ClippingPlane1Color = GenerateClippingPaneColor(m_clippingPlaneModelXY);
                        break;

                }
                m_suspendUpdate--;
            });
        }

        /// <summary>
        /// Same pattern as the XY handler, for the XZ plane and panel slot 2.
        /// </summary>
        private void clippingPlaneModelXZ_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                m_suspendUpdate++;
                switch (e.PropertyName)
                {
                    case nameof(m_clippingPlaneModelXZ.IsEnabled):
                        m_settingsViewModel.IsClippingPlane2Checked = m_clippingPlaneModelXZ.IsEnabled;
                        break;
                    case nameof(m_clippingPlaneModelXZ.Color):
                        m_settingsViewModel.ClippingPlane2Color = GenerateClippingPaneColor(m_clippingPlaneModelXZ);
                        break;
                    default:
                        m_settingsViewModel.IsClippingPlane2Checked = m_clippingPlaneModelXZ.IsEnabled;
                        m_settingsViewModel.ClippingPlane2Color = GenerateClippingPaneColor(m_clippingPlaneModelXZ);
                        break;

                }
                m_suspendUpdate--;
            });
        }

        /// <summary>
        /// Same pattern as the XY handler, for the YZ plane and panel slot 3.
        /// </summary>
        private void clippingPlaneModelYZ_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                m_suspendUpdate++;
                switch (e.PropertyName)
                {
                    case nameof(m_clippingPlaneModelYZ.IsEnabled):
                        m_settingsViewModel.IsClippingPlane3Checked = m_clippingPlaneModelYZ.IsEnabled;
                        break;
                    case nameof(m_clippingPlaneModelYZ.Color):
                        m_settingsViewModel.ClippingPlane3Color = GenerateClippingPaneColor(m_clippingPlaneModelYZ);
                        break;
                    default:
                        m_settingsViewModel.IsClippingPlane3Checked = m_clippingPlaneModelYZ.IsEnabled;
                        m_settingsViewModel.ClippingPlane3Color = GenerateClippingPaneColor(m_clippingPlaneModelYZ);
                        break;

                }
                m_suspendUpdate--;
            });
        }

        /// <summary>
        /// Copies single render flags onto the panel on the UI thread. Property names not listed
        /// here are ignored.
        /// </summary>
        void RenderSettingsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                m_suspendUpdate++;

                switch (e.PropertyName)
                {
                    case nameof(RenderSettingsModel.IsScalebarVisible):
                        m_settingsViewModel.IsScaleBarChecked = m_renderSettingsModel.IsScalebarVisible;
                        break;
                    case "IsZoomToCursorActive":
                        m_settingsViewModel.IsLookatChecked = m_renderSettingsModel.IsZoomToCursorActive;
                        break;
                    case "IsMomentumEnabled":
                        m_settingsViewModel.IsMomentumChecked = m_renderSettingsModel.IsMomentumEnabled;
                        break;
                    case nameof(RenderSettingsModel.IsLegendVisible):
                        m_settingsViewModel.IsLegendChecked = m_renderSettingsModel.IsLegendVisible;
                        break;
                    // A render mode change affects the volume checkbox, the selected mode and
                    // possibly the channel opacity curves, so it triggers the full refresh rather
                    // than one field.
                    case nameof(RenderSettingsModel.RenderMode):
                        UpdateUI();
                        break;
                }
                m_suspendUpdate--;
            });
        }

        /// <summary>
        /// Mirrors the two scene flags onto the panel, muted by the counter. It calls no
        /// BrowserUI.RunUI, so it runs on the thread that raised the event.
        /// </summary>
        void SceneSettingsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            m_suspendUpdate++;

            switch (e.PropertyName)
            {
                case "IsOrientationCrossVisible":
                    m_settingsViewModel.IsOrientationCrossChecked = m_sceneSettingsModel.IsOrientationCrossVisible;
                    break;
                case "IsMeasureBoxVisible":
                    m_settingsViewModel.IsMeasureBoxChecked = m_sceneSettingsModel.IsMeasureBoxVisible;
                    break;
            }
            m_suspendUpdate--;
        }

        /// <summary>
        /// Runs last in UpdateUI so the license result overrides whatever mode the model state
        /// selected. Both flags come from the VolumeRendering feature check.
        /// </summary>
        private void EnsureLicenceLimitations()
        {
            bool allowed = LicenseHelper.TryValidateFeature(LicenseFeature.VolumeRendering);
            bool visible = LicenseHelper.TryValidateFeature(LicenseFeature.VolumeRendering);
            m_settingsViewModel.IsObjectsVisible = visible;
            m_settingsViewModel.IsModeSelectionAllowed = allowed;

            if (!allowed)
            {
                // Falls back to the first entry the VolumeModes dictionary enumerates. Callers
                // hold m_suspendUpdate raised, so this does not trigger HandleVolumeModeChanged.
                m_settingsViewModel.SelectedMode = m_settingsViewModel.VolumeModes.First().Value;
            }
        }

        /// <summary>
        /// Any object-settings change triggers a full panel refresh, not only the objects checkbox.
        /// </summary>
        private void ViewerContext_ObjectSettingsChanged(object sender, EventArgs e)
        {
            BrowserUI.RunUI(UpdateUI);
        }

        /// <summary>
        /// Expects colour channels in the 0..1 range and scales them to bytes with alpha fixed at
        /// 255. For example, R = 0.5 gives 127.5, which the byte cast truncates to 127. A new brush
        /// is built on every call.
        /// </summary>
        internal static System.Windows.Media.Brush GenerateClippingPaneColor(ClippingPlaneModel clippingPlaneModel)
        {
            return new SolidColorBrush(Color.FromArgb(255, (byte)(clippingPlaneModel.Color.R * 255), (byte)(clippingPlaneModel.Color.G * 255), (byte)(clippingPlaneModel.Color.B * 255)));
        }

        /// <summary>
        /// Full model-to-panel refresh. It reads the clipping planes, render mode, render and scene
        /// flags, object visibility and license limits and pushes them onto the panel.
        /// </summary>
        private void UpdateUI()
        {
            BrowserUI.RunUI(() =>
            {
                // Without an internal model there is nothing to read, so the panel keeps its
                // current values.
                if (m_viewerModel.InternalModel == null)
                    return;

                m_suspendUpdate++;

                m_settingsViewModel.IsClippingPlane1Checked = m_clippingPlaneModelXY.IsEnabled;
                m_settingsViewModel.IsClippingPlane2Checked = m_clippingPlaneModelXZ.IsEnabled;
                m_settingsViewModel.IsClippingPlane3Checked = m_clippingPlaneModelYZ.IsEnabled;

                m_settingsViewModel.ClippingPlane1Color = GenerateClippingPaneColor(m_clippingPlaneModelXY);
                m_settingsViewModel.ClippingPlane2Color = GenerateClippingPaneColor(m_clippingPlaneModelXZ);
                m_settingsViewModel.ClippingPlane3Color = GenerateClippingPaneColor(m_clippingPlaneModelYZ);

                // Translates the engine's calnera.eve.RenderMode plus VolumetricEnhancementMode
                // into the panel's mode. Volumetric with EM becomes Transparency, Volumetric with
                // None becomes Volumetric, and Mip becomes Mip. Any other combination unchecks
                // volume.
                switch (m_viewerModel.InternalModel.RenderSettings.RenderMode)
                {
                    case calnera.eve.RenderMode.Volumetric:
                        if (m_viewerModel.InternalModel.RenderSettings.VolumetricEnhancementMode == VolumetricEnhancementMode.EM)
                        {
                            // UpdateOpacityCurve must run before SelectedMode is overwritten,
                            // because it uses the panel's old selection as the "previous" mode
                            // when deciding which channel curves still match their preset.
                            if (m_settingsViewModel.SelectedMode.RenderMode != RenderMode.Transparency)
                            {
                                UpdateOpacityCurve(m_settingsViewModel.SelectedMode.RenderMode, RenderMode.Transparency);
                                m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.InternalRenderMode);
                            }

                            m_settingsViewModel.IsVolumeChecked = true;
                            m_settingsViewModel.SelectedMode = m_settingsViewModel.VolumeModes[RenderMode.Transparency];
                        }
                        else if (m_viewerModel.InternalModel.RenderSettings.VolumetricEnhancementMode == VolumetricEnhancementMode.None)
                        {
                            if (m_settingsViewModel.SelectedMode.RenderMode != RenderMode.Volumetric)
                            {
                                UpdateOpacityCurve(m_settingsViewModel.SelectedMode.RenderMode, RenderMode.Volumetric);
                                m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.InternalRenderMode);
                            }

                            m_settingsViewModel.IsVolumeChecked = true;
                            m_settingsViewModel.SelectedMode = m_settingsViewModel.VolumeModes[RenderMode.Volumetric];
                        }
                        else
                        {
                            // Any other enhancement mode leaves SelectedMode as it was and only
                            // unchecks volume.
                            m_settingsViewModel.IsVolumeChecked = false;
                        }
                        break;
                    case calnera.eve.RenderMode.Mip:
                        if (m_settingsViewModel.SelectedMode.RenderMode != RenderMode.Mip)
                        {
                            UpdateOpacityCurve(m_settingsViewModel.SelectedMode.RenderMode, RenderMode.Mip);
                            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.InternalRenderMode);
                        }

                        m_settingsViewModel.IsVolumeChecked = true;
                        m_settingsViewModel.SelectedMode = m_settingsViewModel.VolumeModes[RenderMode.Mip];
                        break;
                    // Covers the engine being off and any other render mode.
                    default:
                        m_settingsViewModel.IsVolumeChecked = false;
                        break;
                }

                m_settingsViewModel.IsScaleBarChecked = m_renderSettingsModel.IsScalebarVisible;
                m_settingsViewModel.IsLookatChecked = m_renderSettingsModel.IsZoomToCursorActive;
                m_settingsViewModel.IsMomentumChecked = m_renderSettingsModel.IsMomentumEnabled;
                m_settingsViewModel.IsLegendChecked = m_renderSettingsModel.IsLegendVisible;
                m_settingsViewModel.IsMeasureBoxChecked = m_sceneSettingsModel.IsMeasureBoxVisible;
                m_settingsViewModel.IsOrientationCrossChecked = m_sceneSettingsModel.IsOrientationCrossVisible;
                // UpdateObjectSettings raises the counter again; nesting is fine because it is a
                // counter.
                UpdateObjectSettings();

                EnsureLicenceLimitations();
                m_suspendUpdate--;
            });
        }

        /// <summary>
        /// Moves every channel whose opacity curve still equals the preset of the previous mode to
        /// the preset of the new mode. Curves that differ from that preset are left untouched.
        /// </summary>
        private void UpdateOpacityCurve(RenderMode previous, RenderMode current)
        {
            // Nothing to do when the mode is unchanged, when rendering is being switched off, or
            // when there is no data.
            if (previous == current || current == RenderMode.None || m_viewerModel.InternalModel.RenderSettings.HasData == false)
                return;

            // Mip, Volumetric and Transparency each pick their own preset. ThresholdMIP stays as
            // the value for any other target mode.
            PointF[] mappedPreset = AtfPresets.ThresholdMIP;

            switch (current)
            {
                case RenderMode.Mip:
                    mappedPreset = AtfPresets.ThresholdMIP;
                    break;
                case RenderMode.Volumetric:
                    mappedPreset = AtfPresets.ThresholdVOL;
                    break;
                case RenderMode.Transparency:
                    mappedPreset = AtfPresets.ThresholdEM;
                    break;
            }

            
            var channelCount = m_viewerModel.InternalModel.RenderSettings.GetChannels().Count;

            for (int i = 0; i < channelCount; i++)
            {
                var channel = m_viewerModel.InternalModel.RenderSettings.GetChannels()[i];
                var chItf = channel.ITF;
                bool isCompatible = false;
                // The channel ITF must be an EveItf; the cast throws InvalidCastException
                // otherwise.
                var eveItf = ((EveItf)chItf).NormalizedOpacityPoints;
                // When the previous mode is None, no case matches and isCompatible stays false, so
                // no channel changes.
                switch (previous)
                {
                    case RenderMode.Mip:
                        isCompatible = AtfPresets.AreEqual(AtfPresets.ThresholdMIP, eveItf, 0.00001f);
                        break;
                    case RenderMode.Volumetric:
                        isCompatible = AtfPresets.AreEqual(AtfPresets.ThresholdVOL, eveItf, 0.00001f);
                        break;
                    case RenderMode.Transparency:
                        isCompatible = AtfPresets.AreEqual(AtfPresets.ThresholdEM, eveItf, 0.00001f);
                        break;
                }
                if (isCompatible)
                {
                    var chIdx = m_viewerModel.DataReader.GetSisChannel(i);
                    // A channel without a mapped index ends the whole method, so later channels
                    // are not processed.
                    if (chIdx == null)
                        return;

                    // The preset's X values are mapped onto the channel's
                    // MinIntensity..MaxIntensity range, and Y is divided by 255 to get an opacity
                    // in 0..1. For example, Y = 255 gives 1.0 and Y = 51 gives 0.2.
                    var curve = new OpacityCurve(AtfPresets.MapToRange(mappedPreset, channel.MinIntensity, channel.MaxIntensity).Select(p => new OpacityCurve.Sample(p.X, p.Y / 255f)).ToArray());
                    m_viewerModel.GetAdapter<IOpacityCurveProvider>().SetOpacityCurve((int)chIdx.Value, curve);
                }
            }
        }

        /// <summary>
        /// Copies only ShowObjects onto the panel, under the suspend counter.
        /// </summary>
        private void UpdateObjectSettings()
        {
            if (m_viewerModel == null)
                return;

            m_suspendUpdate++;

            var objSettings = m_viewerModel.ObjectSettings;

            m_settingsViewModel.IsObjectsChecked = objSettings.ShowObjects;

            m_suspendUpdate--;
        }

        /// <summary>
        /// Applies user edits from the panel to the models. Events that arrive while the counter is
        /// raised come from this class's own model-to-panel copies and are dropped.
        /// </summary>
        private void SettingsViewModelChanged(object sender, PropertyChangedEventArgs e)
        {
            if (m_suspendUpdate > 0)
                return;

            switch (e.PropertyName)
            {
                // Checking or unchecking volume and picking a mode both recompute the target mode
                // from the pair of values.
                case nameof(m_settingsViewModel.IsVolumeChecked):
                    HandleVolumeModeChanged();
                    break;
                case nameof(m_settingsViewModel.SelectedMode):
                    HandleVolumeModeChanged();
                    break;
                case nameof(m_settingsViewModel.IsObjectsChecked):
                    ObjectsCheckedChanged();
                    break;
                case nameof(m_settingsViewModel.IsScaleBarChecked):
                    // These flag cases flip the model's own value rather than copying the
                    // checkbox.
                    m_renderSettingsModel.IsScalebarVisible = !m_renderSettingsModel.IsScalebarVisible;
                    break;
                case nameof(m_settingsViewModel.IsLookatChecked):
                    m_renderSettingsModel.IsZoomToCursorActive = !m_renderSettingsModel.IsZoomToCursorActive;
                    break;
                case nameof(m_settingsViewModel.IsOrientationCrossChecked):
                    m_sceneSettingsModel.IsOrientationCrossVisible = !m_sceneSettingsModel.IsOrientationCrossVisible;
                    break;
                case nameof(m_settingsViewModel.IsLegendChecked):
                    m_renderSettingsModel.SetLegendVisibility(!m_renderSettingsModel.IsLegendVisible, false);
                    break;
                case nameof(m_settingsViewModel.IsMomentumChecked):
                    m_renderSettingsModel.IsMomentumEnabled = !m_renderSettingsModel.IsMomentumEnabled;
                    break;
                case nameof(m_settingsViewModel.IsMeasureBoxChecked):
                    m_sceneSettingsModel.IsMeasureBoxVisible = !m_sceneSettingsModel.IsMeasureBoxVisible;
                    break;
                // Clipping planes copy the checkbox value directly.
                case nameof(m_settingsViewModel.IsClippingPlane1Checked):
                    m_clippingPlaneModelXY.IsEnabled = m_settingsViewModel.IsClippingPlane1Checked;
                    break;
                case nameof(m_settingsViewModel.IsClippingPlane2Checked):
                    m_clippingPlaneModelXZ.IsEnabled = m_settingsViewModel.IsClippingPlane2Checked;
                    break;
                case nameof(m_settingsViewModel.IsClippingPlane3Checked):
                    m_clippingPlaneModelYZ.IsEnabled = m_settingsViewModel.IsClippingPlane3Checked;
                    break;
            }
        }

        private void ObjectsCheckedChanged()
        {
            if (m_suspendUpdate > 0)
                return;

            bool checkedValue = m_settingsViewModel.IsObjectsChecked;

            var objSettings = m_viewerModel.ObjectSettings;

            // The settings object is assigned back through the ObjectSettings property, and only
            // when the value differs, so an unchanged checkbox causes no write.
            if (objSettings.ShowObjects != checkedValue)
            {
                objSettings.ShowObjects = checkedValue;
                m_viewerModel.ObjectSettings = objSettings;
            }
        }

        /// <summary>
        /// Applies the panel's volume choice to the renderer and remaps opacity curves from the
        /// mode currently in effect.
        /// </summary>
        private void HandleVolumeModeChanged()
        {
            if (m_suspendUpdate > 0)
                return;

            var currentMode = RenderMode.None;
            // An unchecked volume box means the target is None, whatever mode is selected.
            var selectedMode = (m_settingsViewModel.IsVolumeChecked ? m_settingsViewModel.SelectedMode.RenderMode : RenderMode.None);

            // Derives the mode currently in effect from the engine settings. Volumetric with an
            // enhancement other than None or EM leaves it at None, so UpdateOpacityCurve finds no
            // compatible channels. For example, engine Volumetric/None with panel Mip selected
            // gives Volumetric to Mip, so curves equal to ThresholdVOL become ThresholdMIP.
            switch (m_viewerModel.InternalModel.RenderSettings.RenderMode)
            {
                case calnera.eve.RenderMode.Off:
                    currentMode = RenderMode.None;
                    break;
                case calnera.eve.RenderMode.Volumetric:
                    if (m_viewerModel.InternalModel.RenderSettings.VolumetricEnhancementMode == VolumetricEnhancementMode.None)
                        currentMode = RenderMode.Volumetric;
                    else if (m_viewerModel.InternalModel.RenderSettings.VolumetricEnhancementMode == VolumetricEnhancementMode.EM)
                        currentMode = RenderMode.Transparency;

                    break;
                case calnera.eve.RenderMode.Mip:
                    currentMode = RenderMode.Mip;
                    break;
            }
            // Online rendering is suspended around the curve swap and the mode assignment, then
            // resumed. The change flags are raised only afterwards.
            m_viewerModel.Controller.SuspendOnlineRendering();

            UpdateOpacityCurve(currentMode, selectedMode);

            m_renderSettingsModel.RenderMode = selectedMode;
            m_viewerModel.Controller.ResumeOnlineRendering(false);
            m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.InternalRenderMode | EveModelChanges.User);
        }
    }
}
