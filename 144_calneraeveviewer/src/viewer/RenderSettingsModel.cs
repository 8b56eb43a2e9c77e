/*
 * Holds view interaction settings (zoom to cursor, momentum, slice-handle interaction, render
 * mode, scale bar and legend). It forwards them to the RenderService and UIService and persists
 * most of them in EvePreferences. Unlike the lighting model, the setters have no equality check,
 * so every assignment stores, persists and pushes the value again. The BeginUpdate/EndUpdate
 * overrides suspend and resume the RenderService around batched changes.
 */
using calnera.eveviewer.preferences;
using calnera.eveviewer.Services;
using System;
using System.Runtime.CompilerServices;

namespace calnera.eveviewer.viewer
{
    internal class RenderSettingsModel : ModelBase
    {
        bool m_isScalebarVisible;
        bool m_isZoomToCursorActive;
        bool m_isMomentumModeEnabled;
        RenderMode m_renderMode;

        public RenderSettingsModel(IServiceProvider serviceProvider) : base(serviceProvider)
        {
            // Only three settings are loaded from preferences; render mode and scale bar keep
            // their defaults until they are assigned.
            BeginUpdate();

            IsZoomToCursorActive = EvePreferences.View.UseZoomToCursor;
            IsMomentumEnabled = EvePreferences.View.IsMomentumEnabled;
            IsSliceHandleInteractionEnabled = EvePreferences.View.IsSliceHandleInteractionEnabled;

            EndUpdate();

        }

        public bool IsScalebarVisible
        {
            get => m_isScalebarVisible;
            set
            {
                // Stored and announced only; nothing is persisted or sent to a service.
                m_isScalebarVisible = value;
                NotifyPropertyChanged();
            }
        }
        public bool IsZoomToCursorActive
        {
            get => m_isZoomToCursorActive;
            set
            {
                m_isZoomToCursorActive = value;
                var renderService = GetService<RenderService>();
                // Without a RenderService the field still changes, but nothing is persisted and no
                // notification is raised.
                if (renderService == null)
                {
                    return;
                }
                EvePreferences.View.UseZoomToCursor = m_isZoomToCursorActive;
                renderService.SetZoomToCursorEnabled(m_isZoomToCursorActive);
                // Turning zoom-to-cursor off also resets the center of rotation in the render
                // service.
                if (!m_isZoomToCursorActive)
                {
                    renderService.ResetCenterOfRotation();
                }
                NotifyPropertyChanged();
                EvePreferences.View.UseZoomToCursor = IsZoomToCursorActive;
            }
        }
        public bool IsMomentumEnabled
        {
            get => m_isMomentumModeEnabled;
            set
            {
                m_isMomentumModeEnabled = value;
                var renderService = GetService<RenderService>();
                if (renderService == null)
                {
                    return;
                }
                EvePreferences.View.IsMomentumEnabled = m_isMomentumModeEnabled;
                renderService.SetMomentumModeEnabled(m_isMomentumModeEnabled);
                NotifyPropertyChanged();
                EvePreferences.View.IsMomentumEnabled = IsMomentumEnabled;
            }
        }
        /// <summary>
        /// Read from the UIService on every get. The model keeps no copy, so SetLegendVisibility
        /// must announce changes explicitly.
        /// </summary>
        public bool IsLegendVisible => GetService<UIService>().IsLegendVisible;
        bool m_isSliceHandleInteractionEnabled;
        public bool IsSliceHandleInteractionEnabled
        {
            get => m_isSliceHandleInteractionEnabled;
            set
            {
                m_isSliceHandleInteractionEnabled = value;
                // Unlike the other setters, this one writes the preference even when no
                // RenderService is registered, and it raises no PropertyChanged.
                GetService<RenderService>()?.SetSliceHandleInteractionEnabled(IsSliceHandleInteractionEnabled);
                EvePreferences.View.IsSliceHandleInteractionEnabled = IsSliceHandleInteractionEnabled;
            }
        }

        public RenderMode RenderMode
        {
            get => m_renderMode;
            set
            {
                m_renderMode = value;
                var renderService = GetService<RenderService>();
                if (renderService == null)
                {
                    return;
                }
                renderService.SetRenderMode(m_renderMode);
                NotifyPropertyChanged();
                // RenderMode.None is never persisted. Other values are converted by name with
                // Enum.Parse, which throws if calnera.eve.RenderMode has no member with the same
                // name.
                if (m_renderMode != RenderMode.None)
                {
                    EvePreferences.Rendermode = (calnera.eve.RenderMode)Enum.Parse(typeof(calnera.eve.RenderMode), m_renderMode.ToString());
                }
            }
        }

        public void SetLegendVisibility(bool value, bool isTemp = false)
        {
            var uiService = GetService<UIService>();
            uiService.SetLegendVisibility(value, isTemp);
            uiService.UpdateLegend();
            uiService.Refresh();
            // IsLegendVisible is computed, so its change is announced here, after the UI service
            // has updated and refreshed the legend.
            NotifyPropertyChanged(nameof(IsLegendVisible));
        }

        public override void BeginUpdate()
        {
            base.BeginUpdate();
            var renderService = GetService<RenderService>();
            if (renderService != null)
            {
                renderService.SuspendUpdate();
            }
        }
        public override void EndUpdate()
        {
            var renderService = GetService<RenderService>();
            if (renderService != null)
            {
                renderService.ResumeUpdate();
            }
            base.EndUpdate();
        }
        public override void Reset()
        {
            // Re-applies the stored zoom and momentum preferences and pushes them to the render
            // service. Slice-handle interaction and render mode are left as they are.
            BeginUpdate();
            IsZoomToCursorActive = EvePreferences.View.UseZoomToCursor;
            IsMomentumEnabled = EvePreferences.View.IsMomentumEnabled;
            EndUpdate();
        }
    }
}
