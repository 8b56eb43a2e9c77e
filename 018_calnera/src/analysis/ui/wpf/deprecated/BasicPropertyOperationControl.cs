/*
 * Hosts the settings of one operation in a WinForms control. SetOperation takes the experiment,
 * operation and view model, hooks their events, and fills the control with a docked PropertiesView
 * built from the view model. Tool and preview support come from adapters of the view model and are
 * optional, so members that depend on them fall back to false or Inactive when they are absent.
 * Events from the view model, tools model and preview are re-raised with this control as sender,
 * and pipeline changes can trigger a preview update. DisposeSettingsControl undoes SetOperation,
 * including the handler that SetOperation adds to the experiment's pipeline.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using calnera.analysis;
using calnera.analysis.core;

using calnera.analysis.ui;
using calnera.analysis.ui.utils;
// using calnera.analysis.ui.controls; (no such namespace; nothing of it is used here)
// using calnera.analysis.ui.wpf.controls; (no such namespace; nothing of it is used here)
using calnera.analysis.ui.preview;

using calnera.ImageAbstraction;

// using calnera.vision.ui.wpf.deprecated.combo; (no such namespace; nothing of it is used here)

using calnera.analysis.ui.wpf.deprecated.propertyui;
using calnera.vision.ui.wpf.deprecated;

namespace calnera.analysis.ui.wpf.deprecated
{
	public class BasicPropertyOperationControl<OperationType> : UserControl, DisposableSettingsControl, ExpandableSettingsControl, ISettingsControl, IWinFormsToolTipSettingsControl
	where OperationType : Operation
	{
		public event EventHandler ExpandedChanged;
		public event EventHandler IsToolActiveChanged;
		public event EventHandler PreviewStateChanged;
		public event EventHandler PreviewSupportChanged;

		protected void FireExpandedChanged()
		{
			// Raised through BrowserUI.RunUI rather than invoked directly, unlike the other events
			// of this control.
			BrowserUI.RunUI(() => this.ExpandedChanged?.Invoke(this, EventArgs.Empty));
		}

		public bool Expanded
		{
			get
			{
				return m_viewModel?.ShowAdvancedSettings ?? false;
			}
			set
			{
				// A value set before SetOperation is silently dropped.
				if (m_viewModel == null)
					return;

				m_viewModel.ShowAdvancedSettings = value;
			}
		}

		public bool CanBeExpanded
		{
			get
			{
				return m_viewModel?.HasAdvancedSettings ?? false;
			}
		}

		/// <summary>
		/// Only the two view-model properties behind Expanded and CanBeExpanded re-raise
		/// ExpandedChanged, and other property names are ignored.
		/// </summary>
		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			string property = e.PropertyName;
			switch (property)
			{
				case "HasAdvancedSettings":
				case "ShowAdvancedSettings":
					FireExpandedChanged();
					break;
			}
		}

		public bool IsPreviewSupported
		{
			get { return m_preview?.IsPreviewSupported ?? false; }
		}

		public PreviewStates PreviewState
		{
			get { return m_preview?.PreviewState ?? PreviewStates.Inactive; }
			set
			{
				if (m_preview != null)
					m_preview.PreviewState = value;

				// Raised even without a preview, in which case listeners that read PreviewState
				// again get Inactive.
				PreviewStateChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public bool IsToolActive
		{
			get { return m_toolsModel?.IsToolActive ?? false; }
		}

		public void DeactivateTools()
		{
			m_toolsModel?.DeactivateTools();
		}

		public IPreviewSettingsAdapter GetPreviewSettingsAdapter()
		{
			return m_preview;
		}

		public BasicPropertyOperationControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		public void DisposeSettingsControl()
		{
			if (m_propertiesView != null)
			{
				// The view is taken out of Controls before it is disposed, so the control no
				// longer holds a disposed child.
				this.Controls.Clear();
				m_propertiesView.DisposePropertyView();
				m_propertiesView.Dispose();
				m_propertiesView = null;
			}

			if (m_viewModel != null)
			{
				// Detached before disposal so the disposed view model keeps no handler into this
				// control.
				m_viewModel.PropertyChanged -= OnPropertyChanged;
				m_viewModel?.Dispose();
				m_viewModel = null;
			}

			if (m_experiment != null)
			{
				// Only the handler is removed, and the experiment itself is not disposed here.
				m_experiment.Pipeline.Changed -= OnPipelineChanged;
				m_experiment = null;
			}

			if (m_toolsModel != null)
			{
				m_toolsModel.IsToolActiveChanged -= OnToolActivated;
				m_toolsModel = null;
			}

			if (m_preview != null)
			{
				m_preview.PreviewSupportChanged -= OnPreviewSupportChanged;
				m_preview.PreviewStateChanged -= OnPreviewStateChanged;

				m_preview.Dispose();
				m_preview = null;
			}
		}

		/// <summary>
		/// Meant to run once per instance. A second call without DisposeSettingsControl in between
		/// adds another PropertiesView and subscribes every handler again.
		/// </summary>
		public virtual void SetOperation(Experiment experiment, OperationType operation, GenericViewModelBase<OperationType> viewModel, IPropertyViewGenerator customViewGenerator = null)
		{
			m_experiment = experiment ?? throw new ArgumentNullException(nameof(experiment));
			m_operation = operation ?? throw new ArgumentNullException(nameof(operation));
			m_viewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));

			m_viewModel.PropertyChanged += OnPropertyChanged;

			if (Adaptable.GetAdapter<IToolsViewModel>(m_viewModel) is IToolsViewModel toolsModel)
			{
				m_toolsModel = toolsModel;
				m_toolsModel.IsToolActiveChanged += OnToolActivated;
			}

			// The adapter is requested as IPreviewViewModel but kept only when it is the Preview
			// type, whose Update and Dispose this control calls.
			if (Adaptable.GetAdapter<IPreviewViewModel>(m_viewModel) is Preview preview)
			{
				m_preview = preview;

				m_preview.PreviewSupportChanged += OnPreviewSupportChanged;
				m_preview.PreviewStateChanged += OnPreviewStateChanged;
			}

			m_propertiesView = new PropertiesView<OperationType>(m_viewModel);
			// customViewGenerator may be null. It is wrapped together with the default generator.
			m_propertiesView.ViewGenerator = new WrappedPropertyViewGenerator(
				customViewGenerator,
				new DefaultPropertyViewGenerator()
			);
			m_propertiesView.Dock = DockStyle.Fill;
			m_propertiesView.UpdateUI();
			this.Controls.Add(m_propertiesView);

			// Subscribed last, so any pipeline change handled here finds the operation and the
			// preview already set.
			m_experiment.Pipeline.Changed += OnPipelineChanged;
		}

		public void InitializeOperation()
		{
			m_viewModel?.InitializeOperation();
		}

		public void UpdateUIControls(SettingsControlChanges changes)
		{
		}

		private void OnPipelineChanged(object sender, ListChangedEventArgs e)
		{
			// workaround ... DO NOT update if state of this operation is computing ... !
			var state = m_operation?.Adapter?.State;
			// The state is null when the operation has no adapter. No update is made then, nor
			// while the operation is running.
			if (state == null || state == OperationState.Running)
				return;

			// when preview is supported, update preview ...
			if (m_preview != null)
			{
				// only update if operation is before previewed operation ...
				if (e == null || e.OldIndex < m_experiment.Pipeline.IndexOf(m_operation.Adapter))
				{
					// For example, with the operation at pipeline index 3, a change with OldIndex
					// 1 updates the preview, while OldIndex 3 or 5 does not. A null e always
					// updates it.
					m_preview.Update();
				}
			}
		}

		private void OnToolActivated(object sender, EventArgs e)
		{
			this.IsToolActiveChanged?.Invoke(this, EventArgs.Empty);
		}

		private void OnPreviewStateChanged(object sender, EventArgs e)
		{
			PreviewStateChanged?.Invoke(this, EventArgs.Empty);
		}

		private void OnPreviewSupportChanged(object sender, EventArgs e)
		{
			PreviewSupportChanged?.Invoke(this, EventArgs.Empty);
		}

		void IWinFormsToolTipSettingsControl.SetToolTip(ToolTip toolTip)
		{
			// Usable only between SetOperation and DisposeSettingsControl, while m_propertiesView
			// is set.
			m_propertiesView.SetToolTip(toolTip);
		}

		#region "private code"

		private Experiment m_experiment;
		private OperationType m_operation;
		/// <summary>
		/// Protected so that subclasses can cast it to other view-model interfaces, such as the
		/// context-menu one.
		/// </summary>
		protected GenericViewModelBase<OperationType> m_viewModel;
		private PropertiesView<OperationType> m_propertiesView;
		private Preview m_preview;
		private IToolsViewModel m_toolsModel;

		#endregion

		#region "edit code here"

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components stays null unless the designer adds parts to it. DisposeSettingsControl
			// is not called from here.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.SuspendLayout();
			//
			// OperationControl
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Name = "BasicOperationControl";
			this.AccessibleName = "BasicOperationControl";
			this.Size = new System.Drawing.Size(0, 0);
			this.ResumeLayout(false);

		}

		#endregion

		private System.ComponentModel.IContainer components = null;

		#endregion
	}
}
