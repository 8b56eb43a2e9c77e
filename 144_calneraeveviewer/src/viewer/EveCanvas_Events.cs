/*
 * These handlers start the renderer, keep linked viewers' cameras in step and fit the render view
 * bounds to the control. Startup runs when the viewer context reports initialization, inside
 * BrowserUI.RunAsync. It rejects 32-bit processes, checks the GPU's OpenGL support and runs a
 * performance test if the stored test version is older than CurrentPerfTestVersion. Only then does
 * it attach and start the engine and set up the active tool. Camera linking loops through the
 * viewer context: each camera clipping change fires Position3DChanged with this camera, and a
 * receiver applies the incoming camera only when it differs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using calnera.browser;
using calnera.eve.model;
using calnera.eve.Rendering;
using calnera.eveviewer.preview;
using calnera.eveviewer.preferences;
using calnera.eve;
using calnera.eveviewer.misc;
using calnera.eveviewer.viewer;

namespace calnera.eveviewer.viewer
{
	public partial class EveCanvas
	{
		#region events

		#region ctrl
		private void ViewerContext_LinkStateChanged(ViewerContext sender, LinkStateChangedEventArgs args)
		{
			// Each link state change sends this viewer's current camera out through the context.
			SyncLinkedCamera();
		}

		/// <summary>
		/// Compares the seven camera fields with ==, and any one difference gives false. Skipping a
		/// camera that is equal to the current one is what ends the ping-pong between linked
		/// viewers.
		/// </summary>
		internal static bool CameraEqual(CameraProperties camProps1, CameraProperties camProps2)
		{
			bool equals = true;

			equals &= camProps1.Front == camProps2.Front;
			equals &= camProps1.ModelCenter == camProps2.ModelCenter;
			equals &= camProps1.ModelRotation == camProps2.ModelRotation;
			equals &= camProps1.Position == camProps2.Position;
			equals &= camProps1.ProjectionFactor == camProps2.ProjectionFactor;
			equals &= camProps1.Right == camProps2.Right;
			equals &= camProps1.Up == camProps2.Up;

			return equals;
		}

		/// <summary>
		/// Trace: viewer A's camera moves, so A fires its camera. Viewer B finds it different,
		/// applies it and raises CameraClippingData, so B fires the same camera. A now finds it
		/// equal and returns. Arguments of any other type are ignored.
		/// </summary>
		private void ViewerContext_Position3DChanged(ViewModel sender, EventArgs args)
		{
			if (args is not LinkedViewChangedEventArgs linkedEvent)
				return;

			CameraProperties camProps = m_viewerModel.RenderCamera.getCameraProperties();
			CameraProperties camPropsLinked = linkedEvent.CameraProperties;

			if (CameraEqual(camPropsLinked, camProps))
				return;

			// Any running momentum motion is reset and its interactive operation ended before the
			// incoming camera replaces the current one.
			if (m_viewerModel.InternalModel.RenderSettings.MomentumModeActive)
			{
				m_viewerModel.InternalModel.RenderSettings.resetMomentum();
				m_viewerModel.InternalModel.EndInteractiveOperation();
			}

			m_viewerModel.RenderCamera.setCameraProperties(camPropsLinked);
			// This change reaches InternalModel_EveModelChanged, which calls SyncLinkedCamera, so
			// the applied camera is fired again. The equality check on the receivers stops the
			// loop.
			m_viewerModel.InternalModel.RaiseModelChanges(EveModelChanges.CameraClippingData);
		}

		private void SyncLinkedCamera()
		{
			// The camera is read inside the action passed to RunAsync, so the properties sent are
			// the ones current when that action runs.
			BrowserUI.RunAsync(() =>
			{
				LinkedViewChangedEventArgs linkedEvent = new LinkedViewChangedEventArgs();
				linkedEvent.CameraProperties = m_viewerModel.RenderCamera.getCameraProperties();
				m_viewerContext.firePosition3DChanged(linkedEvent);
			});
		}
		#endregion

		/// <summary>
		/// One event can carry both flags, and each one is handled on its own.
		/// </summary>
		private void InternalModel_EveModelChanged(object sender, EveModelChangedEventArgs e)
		{
			if (e.HasChange(EveModelChanges.RenderState))
				HandleRenderStateChanged();

			if (e.HasChange(EveModelChanges.CameraClippingData))
				SyncLinkedCamera();
		}

		/// <summary>
		/// Only the Running and Error states act; every other state leaves the status as it is.
		/// </summary>
		private void HandleRenderStateChanged()
		{
			BrowserUI.RunAsync(() =>
			{
				switch (m_viewerModel.Controller.RendererState)
				{
					case RendererState.Running:
						m_updateStatus(null);
						// OnSizeChanged ignores resizes until the renderer is Running, so the
						// control's current size is applied here once it is.
						UpdateViewerSize();
						m_viewerModel.GoToDefaultHomePosition();
						m_viewerModel.UpdateLegend();
						break;
					case RendererState.Error:
						m_updateStatus("An unknown error occured in the renderer, see error log for more details." +
										Environment.NewLine + "Please restart the viewer.");
						break;
				}
			});
		}

		/// <summary>
		/// Each failed check leaves its message in the status and returns before the engine is
		/// attached or started.
		/// </summary>
		private void viewerContext_ViewerInitialized(object sender, EventArgs e)
		{
			BrowserUI.RunAsync(() =>
			{
				if (!Environment.Is64BitProcess)
				{
					m_updateStatus("32-bit environment is not supported.");
					return;
				}

				if (!RunRequirementsCheck())
					return;

				// Example: a stored value of 40200 is below 40300, so the test runs.
				// RunPerformanceTest then stores 40300, so the next start skips it.
				if (calnera.eveviewer.preferences.PerformancePreferences.Current.PerformanceTestVersion < CurrentPerfTestVersion)
					RunPerformanceTest();

				m_updateStatus("Setting up rendering resources...");
				// The control gets the engine instance before the engine is started on the window
				// handle given to the constructor.
				eveCoreControl.SetAndAttachExternalEveCoreInstance(m_viewerModel.EveCore);
				m_viewerModel.EveCore.StartRenderer(m_windowHandle);
				m_updateStatus(null);
				setupRenderer();
			});
		}

		/// <summary>
		/// Raising this value makes every install with an older stored version rerun the
		/// performance test at its next initialization.
		/// </summary>
		internal const int CurrentPerfTestVersion = 40300;

		private void RunPerformanceTest()
		{
			m_updateStatus("Running performance test...");

			// VerySlow stays the classification unless the dialog reports no exception. A failed
			// test therefore still applies and saves the VerySlow settings.
			var classification = calnera.eveviewer.preferences.HardwareClasses.VerySlow;

			var d = new calnera.eveviewer.preferences.PerformanceDialog();
			d.ShowDialog();
			if (d.Exception == null)
			{
				var msg = $"Performances Test - CPU Score: {d.CpuScore}, GPU Score: {d.GpuScore}";
				global::Microsoft.Extensions.Logging.Log4NetCompatibility.Info(global::Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(EveViewerPlugin)), msg);

				calnera.eveviewer.preferences.PerformancePreferences.Current.CpuScore = d.CpuScore;
				calnera.eveviewer.preferences.PerformancePreferences.Current.GpuScore = d.GpuScore;
				calnera.eveviewer.preferences.PerformancePreferences.Current.PerformanceTestTargetGpu = calnera.eveviewer.preferences.EvePreferences.LastStartupGpu;
				// The timings string holds the CPU time, followed by the GPU averages in the
				// dictionary's enumeration order.
				var gpuTimingsStr = String.Join(", ", d.TestResult.GpuAverages.Values.Select(x => x.ToString()));
				calnera.eveviewer.preferences.PerformancePreferences.Current.PerformanceTestTimings = $"{d.TestResult.CpuTime}, {gpuTimingsStr}";

				// Only the GPU score picks the hardware class; the CPU score is stored but not
				// used for it.
				classification = HardwareClasses.GetHardwareClassFromElapsedTime(d.GpuScore);
			}
			else
			{
				MessageBox.Show("Failed to run performance test. See error log for more information.",
												Browser.Product.GetApplicationName(),
												MessageBoxButton.OK,
												MessageBoxImage.Error);
			}

			EvePreferences.DataQuality = classification.DataQuality;
			EvePreferences.SampleRate = classification.SamplingRate;
			EvePreferences.SampleResolution = classification.SamplingResolution;
			EvePreferences.LodBias = classification.LodBias;
			// Converts between the two enum types by member name. Enum.Parse throws if the name
			// does not exist in the target type.
			EvePreferences.OnlineSamplingQuality = (calnera.eve.Rendering.Interfacing.SamplingQuality)Enum.Parse(typeof(calnera.eve.Rendering.Interfacing.SamplingQuality), classification.OnlineSamplingQuality.ToString());
			EvePreferences.SuspendLoadRequestsDuringMove = classification.SuspendLoadWhileMoving;
			EvePreferences.MaxLevelsOfTranslucency = classification.MaxLevelsOfTranslucency;
			EvePreferences.MaxAccumulationCount = (int)classification.MaxAccumulationCount;
			// The version is stamped whether or not the test succeeded, so a failed test is not
			// retried at the next start.
			calnera.eveviewer.preferences.PerformancePreferences.Current.PerformanceTestVersion = calnera.eveviewer.viewer.EveCanvas.CurrentPerfTestVersion;
			// Listeners are notified of the new settings before they are written to storage.
			EvePreferences.RaisePreferencesChanged();
			EvePreferences.Save();
		}

		/// <summary>
		/// Returns false at the first failing check, after putting its reason in the status. GPU
		/// data is collected with a temporary 100×100 form, which the using block disposes.
		/// </summary>
		private bool RunRequirementsCheck()
		{
			m_updateStatus("Running requirements check...");

			var sessionKey = global::imagecore.license.LicenseHelper.CreateSessionKey("evecore");
			using (System.Windows.Forms.Form f = new System.Windows.Forms.Form { Width = 100, Height = 100 })
			{
				GpuProperties gpu = calnera.eve.Rendering.Interfacing.GpuPropertiesCollector.CollectFullGpuInfo(sessionKey, f);

				// Store GPU memory size in preferences for future range calculations
				calnera.eveviewer.preferences.PerformancePreferences.Current.AvailableVideoMemory =
					calnera.eve.DataSettings.GetAvailableVideoRamBytes(gpu);

				// Video memory is stored before these checks, so it is kept even when a check
				// fails.
				if (!gpu.OGL46)
				{
					gpu.ErrorMessage = "OpenGL 4.6 is not supported";
					m_updateStatus("Viewer initialization failed: " + gpu.ErrorMessage);
					return false;
				}

				if (!gpu.Barrier)
				{
					gpu.ErrorMessage = "OpenGL Memory Barrier is not supported";
					m_updateStatus("Viewer initialization failed: " + gpu.ErrorMessage);
					return false;
				}

				if (!gpu.ILSExtension)
				{
					gpu.ErrorMessage = "OpenGL ILS extension is not supported";
					m_updateStatus("Viewer initialization failed: " + gpu.ErrorMessage);
					return false;
				}

				// Catches errors reported by the collector itself, after the three explicit
				// feature checks have passed.
				if (!string.IsNullOrEmpty(gpu.ErrorMessage))
				{
					m_updateStatus("Viewer initialization failed: " + gpu.ErrorMessage);
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Only the FPS counter preference is applied to the control here.
		/// </summary>
		private void EvePreferences_Changed(object sender, EventArgs e)
		{
			eveCoreControl.ShowStats = EvePreferences.FPSCounter;
		}

		/// <summary>
		/// Only Error notifications reach the status, with the source name lowercased and the
		/// message on a new line. All other categories are ignored.
		/// </summary>
		private void EngineNotificationReceived(object sender, EngineNotificationEventArgs e)
		{
			if (e.Category == NotificationCategory.Error)
			{
				string errorMessage = $"The viewer encountered a critical error in the {e.Source.ToString().ToLower()} system:" +
									  $"{Environment.NewLine}{e.Message}";
				m_updateStatus(errorMessage);
			}
		}

		/// <summary>
		/// An active tool has its interactor enabled. With no active tool, the default tool is
		/// activated unless the preview box is enabled, in which case no tool is activated.
		/// </summary>
		private void setupRenderer()
		{
			if (m_viewerModel.ActiveTool != null)
			{
				m_viewerModel.EnableActiveToolInteractor();
			}
			else if (!m_viewerModel.GetAdapter<calnera.eveviewer.preview.PreviewBoxAdapter>().IsPreviewBoxEnabled)
			{
				// activate default tool if the first tool activation failed
				BrowserUI.ToolManager.activateDefaultTool();
			}

			eveCoreControl.ShowStats = EvePreferences.FPSCounter;
		}

		/// <summary>
		/// The engine is detached from the control before it is stopped. The control's own size,
		/// focus and mouse handlers stay attached.
		/// </summary>
		public void StopRenderer()
		{
			eveCoreControl.RemoveAndDetachExternalEveCoreInstance();
			m_viewerModel.EveCore.Stop();

			m_viewerContext.ViewerInitialized -= viewerContext_ViewerInitialized;
			m_viewerContext.Position3DChanged -= ViewerContext_Position3DChanged;
			m_viewerContext.LinkStateChanged -= ViewerContext_LinkStateChanged;

			m_viewerModel.InternalModel.EveModelChanged -= InternalModel_EveModelChanged;
			m_viewerModel.EveCore.EngineNotification -= EngineNotificationReceived;

			EvePreferences.Changed -= EvePreferences_Changed;
		}

		private void OnLostFocus(object sender, RoutedEventArgs e)
		{
			// Disengaging means an interaction started in this control does not stay engaged after
			// focus moves elsewhere.
			if (m_viewerModel == null
				|| m_viewerModel.Controller == null
				|| m_viewerModel.EveCore.ActiveInteractor == null)
				return;

			// Fire a mouse up event on the current active tool-interactor.
			m_viewerModel.EveCore.DisengageActiveInteractor(false);
		}

		protected void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Resizes that arrive before the renderer runs are dropped; HandleRenderStateChanged
			// applies the size when it reaches Running.
			if (m_viewerModel == null
				|| m_viewerModel.EveCore.Controller.RendererState != RendererState.Running)
				return;

			UpdateViewerSize();
		}

		protected void OnMouseEnter(object sender, MouseEventArgs e)
		{
			m_viewerContext.fireMouseEnter();
		}

		protected void OnMouseLeave(object sender, MouseEventArgs e)
		{
			m_viewerContext.fireMouseLeave();
		}

		internal void SetCameraState(CameraProperties camState)
		{
			if (m_viewerModel == null)
				return;

			m_viewerModel.SetCameraState(camState, true, true);
		}

		internal void ReCenter()
		{
			if (m_viewerModel == null)
				return;

			m_viewerModel.RecenterCamera();
		}
		#region viewBounds
		/// <summary>
		/// Keeps a rectangle of the control's size inside the maximum bounds. Right and bottom are
		/// clamped first, so left and top win when the control is larger. Example: with max 0..800,
		/// left 500 and width 400, the right edge is 900, so left becomes 400. With width 1000,
		/// left becomes -200 and is then raised to 0.
		/// </summary>
		private void UpdateViewerSize()
		{
			// Current bounds from ViewModel
			var current = ((ViewModel)m_viewerModel).getViewBounds();

			var max = ((StackViewModel)m_viewerModel).getViewBoundsMax();

			int left = current.Left;
			int top = current.Top;

			// Clamp horizontally
			if (left + ActualWidth > max.Right)
				left = max.Right - (int)ActualWidth;

			if (left < max.Left)
				left = max.Left;

			// Clamp vertically
			if (top + ActualHeight > max.Bottom)
				top = max.Bottom - (int)ActualHeight;

			if (top < max.Top)
				top = max.Top;

			// Build new bounds
			var bounds = new Rectangle(
				left,
				top,
				(int)ActualWidth,
				(int)ActualHeight);

			// Bounds, the view size event and the progress UI are only updated when the rectangle
			// actually changed.
			if (bounds != current)
			{
				((ViewModel)m_viewerModel).setViewBounds(bounds);
				m_viewerContext.fireViewSizeChanged(bounds.Width, bounds.Height);

				m_viewerModel.ProgressUiManager.SetViewerSize(bounds.Width, bounds.Height);
				m_viewerModel.ProgressUiManager.RefreshProgressesAsync();
			}
		}
		#endregion

		#endregion
	}
}
