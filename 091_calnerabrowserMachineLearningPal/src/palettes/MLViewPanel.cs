/*
 * Hosts a WPF trainer control inside a WinForms panel, with a header strip docked at the top and a
 * bordered content area filling the rest. The constructor creates one controller, shares it with
 * the training executor and the header, and binds the trainer to the controller's view model. View
 * model changes to HeaderEnabled are mirrored onto the header. Close tears this down in a fixed
 * order: it clears the viewer context, turns preview off, unsubscribes, and disposes the
 * controller before clearing the trainer's data context.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using calnera.browser.MachineLearningPalette.model;
using calnera.browser.MachineLearningPalette.Resources;
using calnera.browser.MachineLearningPalette.tool;
using BrowserControls;
using AnalysisOperations.MachineLearning;
using static calnera.BrowserUI;

namespace calnera.browser.MachineLearningPalette.palettes {
	/// <summary>
	/// <see cref="WindowsFormsHost"/> panel with content for displaying the machine learning palette.
	/// </summary>
	[DesignerCategory("Generic")]
	internal class MLViewPanel: Control, IViewPanel {
		private ElementHost m_host;
		private FrameworkElement m_panel;
		private PCPanelHeader m_header;
		private BorderPanel m_contentPanel;

		private calnera.browser.MachineLearningPalette.model.PCPanelController m_controller;
		private PCPanelTrainingExecutor m_executor;

		/// <summary>
		/// Creates a new <see cref="MLViewPanel"/> instance.
		/// </summary>
		public MLViewPanel() {
			ResizeRedraw = true;
			AutoSize = true;
			m_controller = new PCPanelController();
			// The executor is built on the same controller instance that the header and trainer
			// use.
			m_executor = new PCPanelTrainingExecutor(m_controller);


			m_contentPanel = new BorderPanel {
				AutoSize = true,
				BorderSides = BorderPanelSides.Right,
				Padding = new System.Windows.Forms.Padding(0, 0, 1, 1),
				Dock = DockStyle.Fill
			};
			this.Controls.Add(m_contentPanel);

			BorderPanel pnlHeader = new BorderPanel {
				AutoSize= true,
				BorderSides = BorderPanelSides.Top | BorderPanelSides.Right,
				Padding = new System.Windows.Forms.Padding(0, 1, 1, 0),
				Dock = DockStyle.Top
			};

			// This is added after the Fill panel. WinForms docks the last-added control first, so
			// the header takes the top strip before the content panel fills what is left.
			this.Controls.Add(pnlHeader);

			m_header = new PCPanelHeader(m_controller) {
				AutoSize = true,
				Dock = DockStyle.Fill,
				Text = ResourceStrings.ImageML_Header_Title
			};
			// Clicking the header's close button hides the panel through M_header_Closed.
			m_header.CloseClick += M_header_Closed;
			pnlHeader.Controls.Add(m_header);

			m_panel = new calnera.browser.MachineLearningPalette.usercontrols.MLTrainer {
				DataContext = m_controller.ViewModel,
			};

			m_host = new ElementHost {
				Dock = DockStyle.Fill,
				Child = m_panel
			};

			// This subscription is removed in Close before the view model is dropped.
			m_controller.ViewModel.PropertyChanged += ViewModel_PropertyChanged;
			m_contentPanel.Controls.Add(m_host);
		}

		private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
			// Only HeaderEnabled is forwarded; any other property change is ignored.
			if(e.PropertyName == nameof(calnera.browser.MachineLearningPalette.viewmodels.PCPanelViewModel.HeaderEnabled) ) {
				m_header.ContentEnabled = m_controller.ViewModel.HeaderEnabled;
			}
		}

		/// <inheritdoc/>
		protected override void Dispose(bool disposing) {
			// The controller is not released here; Close disposes it.
			base.Dispose(disposing);
			m_host = null;
			m_executor = null;
		}

		/// <inheritdoc/>
		public string ViewPanelId => MLViewPanelDescriptor.MACHINELEARNINGVIEWPANEL_ID;

		/// <inheritdoc/>
		public Control ViewPanelControl => this;


		/// <inheritdoc/>
		public bool Close(bool force) {
			// This must run before m_controller is cleared, because SubViewChanged dereferences
			// it.
			SubViewChanged(null);
			m_controller.ViewModel.SelectedPreviewMode = m_controller.ViewModel.PreviewModeOff;

			m_controller.ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
			m_controller.ViewModel = null;
			m_controller.Dispose();
			m_controller = null;

			// Clearing the data context detaches the WPF bindings from the released view model.
			m_panel.DataContext = null;
			m_panel = null;
			return true;
		}

		/// <inheritdoc/>
		public void SubViewChanged(ViewerContext newSubViewer) {
			m_controller.ViewerContext = newSubViewer;
		}

		/// <summary>
		/// Create new training.
		/// </summary>
		public void CreateNewTraining() {
			// After Close has run, m_controller is null, so the call is skipped.
			if(m_controller != null) {
				m_controller.Reset(true, true);
			}
		}

		/// <summary>
		/// Open the help document with the help helper.
		/// </summary>
		/// <param name="hevent"></param>
		protected override void OnHelpRequested(HelpEventArgs hevent) {
			HelpHelper.OnHelpRequested(this, hevent);
		}

		private void M_header_Closed(object sender, System.EventArgs e) {
			if(m_controller != null) {
				// Object settings are restored before the panel is hidden for the controller's
				// current viewer context.
				m_controller.RestoreOldObjectSettings();
				calnera.BrowserUI.ViewerManager.HideViewPanel(m_controller.ViewerContext, MLViewPanelDescriptor.MACHINELEARNINGVIEWPANEL_ID);
			}
		}
	}
}
