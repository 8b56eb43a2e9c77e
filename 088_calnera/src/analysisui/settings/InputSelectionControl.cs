/*
 * Shows a WinForms editor for a list of selected inputs that mirrors an InputSelectionModel. The
 * constructor builds a top label, a bottom add button and a filling content panel, then subscribes
 * to the model's list and property events. Membership changes in Model.Inputs rebuild the item
 * controls through UpdateInputControls. Property changes refresh the label, the button and the
 * tooltips. Add and remove clicks change the panel and Model.Inputs directly, and the model in
 * turn recomputes limits and raises events that flow back here.
 */
using calnera.analysis.core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace calnera.analysisui.settings
{
	public class InputSelectionControl : UserControl
	{
		private InputItemControlType m_inputControlType;
		private Label m_noInputLabel;
		private AddInputButton m_addInputButton;
		private ToolTip m_tooltip;
		private IContainer components;
		private Panel m_content;

		public InputSelectionControl()
			: this(InputItemControlType.InputItemControl)
		{

        }

		public InputSelectionModel Model { get; } = new InputSelectionModel();

		public InputSelectionControl(InputItemControlType inputControlType)
		{
			m_tooltip = new ToolTip();
			// AutoPopDelay is in milliseconds.
			m_tooltip.AutoPopDelay = 20_000; // 20 seconds

			m_inputControlType = inputControlType;

			// This must run before UpdateInputControls at the end of the constructor, because
			// m_content is only created here.
			InitializeComponent();

			SuspendLayout();

			m_noInputLabel = new Label();
			m_noInputLabel.Dock = DockStyle.Top;
			m_noInputLabel.Padding = new Padding(0, 6, 0, 0);
			m_noInputLabel.MinimumSize = new Size(100, 22);

			m_addInputButton = new AddInputButton();
			m_addInputButton.Dock = DockStyle.Bottom;
			m_addInputButton.MinimumSize = new Size(100, 22);

			Controls.Add(m_noInputLabel);
			Controls.Add(m_addInputButton);

			ResumeLayout(false);
			PerformLayout();

			m_addInputButton.Click += m_addInputButton_Click;

			// The handlers are attached after the label and button exist; the update methods still
			// null-check them.
			Model.Inputs.ListChanged += OnModelInputsListChanged;
			Model.PropertyChanged += OnModelPropertyChanged;

			UpdateInputControls();
		}

		private void OnModelInputsListChanged(object sender, ListChangedEventArgs e)
		{
			UpdateNoInputLabel();
			UpdateAddInputButton();

			// ItemChanged means a property of an existing item changed and membership did not, so
			// the label and button are refreshed but the item controls are not rebuilt.
			if (e.ListChangedType == ListChangedType.ItemChanged)
				return;

			UpdateInputControls();
		}

		private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			UpdateNoInputLabel();
			UpdateAddInputButton();
			UpdateToolTips();
		}

		private void UpdateNoInputLabel()
		{
			if (m_noInputLabel is null)
				return;

			m_noInputLabel.Text = Model.NoInputText;
			// The label shows only when AvailableInputs is empty, not when Inputs is empty.
			m_noInputLabel.Visible = !Model.AvailableInputs.Any();

			if (Model.ToolTip != null)
			{
				m_tooltip?.SetToolTip(m_noInputLabel, Model.ToolTip);
			}
		}

		private void UpdateAddInputButton()
		{
			if (m_addInputButton is null)
				return;

			m_addInputButton.Text = Model.AddButtonText;
			m_addInputButton.Visible = Model.MoreInputsPossible;

			if (Model.ToolTip != null)
			{
				m_tooltip?.SetToolTip(m_addInputButton, Model.ToolTip);
			}
		}

		private void UpdateToolTips()
		{
			foreach (var item in Model.Inputs)
			{
				item.ToolTip = Model.ToolTip;
			}
		}

		private void UpdateInputControls()
		{
			// When the panel's controls already match the model list, the rebuild is skipped.
			if (Model.Inputs.SequenceEqualsAccordingToData(m_content.Controls.OfType<IInputItemControl>().Select(control => control.Model)))
				return;

			// Each model starts mapped to null; a null entry later means no existing control was
			// found for it and a new one must be created.
			var inputModelToControlDict = Model.Inputs.ToDictionary(item => item, item => (IInputItemControl)null);

			var controls = m_content.Controls.OfType<IInputItemControl>().ToArray();
			m_content.SuspendLayout();
			// The panel is cleared first, so re-adding in Model.Inputs order makes the panel order
			// follow the list. Kept controls are re-added, and dropped ones are unhooked and
			// disposed.
			m_content.Controls.Clear();
			foreach (var control in controls)
			{
				if (inputModelToControlDict.ContainsKey(control.Model))
				{
					inputModelToControlDict[control.Model] = control;
				}
				else
				{
					control.RemoveClicked -= OnInputItemControlRemoveClicked;
					control.Dispose();
				}
			}

			foreach (var item in Model.Inputs)
			{
				item.ToolTip = Model.ToolTip;

				var newControl = inputModelToControlDict[item] 
					?? CreateNewControl(item);
				m_content.Controls.Add(newControl as Control);
					
			}
			m_content.ResumeLayout();
		}

		private IInputItemControl CreateNewControl(InputItemModel model)
		{
			model.ToolTip = Model.ToolTip;

			// Which concrete control is built depends on the type fixed in the constructor. Only
			// the tag variant receives SupportsWildcards.
			switch (m_inputControlType)
			{
				case InputItemControlType.InputItemControl:
					var itemControl = new InputItemControl(model, Model.AvailableInputs);
					itemControl.RemoveClicked += OnInputItemControlRemoveClicked;
					itemControl.Dock = DockStyle.Bottom;
					return itemControl;

				case InputItemControlType.InputTagItemControl:
					var tagControl = new InputItemTagControl(model, Model.AvailableInputs, Model.SupportsWildcards);
					tagControl.RemoveClicked += OnInputItemControlRemoveClicked;
					tagControl.Dock = DockStyle.Bottom;
					return tagControl;

				default:
					throw new NotImplementedException($"Unknown control type: {m_inputControlType}");
			}


		}

		private void m_addInputButton_Click(object sender, EventArgs e)
		{
			IEnumerable<InputIdentifier> selectedInputs = Model.Inputs.Select(model => model.Input).Where(x => x != null);
			var latestVersions = new LatestCollection(Model.AvailableInputs);
			InputIdentifier input = null;
			// When any channel identifiers are available, the first latest version not yet
			// selected is preferred. Otherwise, or if none is left, the first available input not
			// yet selected is used. If every input is taken, input stays null.
			if (Model.AvailableInputs.Any(input => input is ChannelIdentifier))
			{
				input = latestVersions.Latest.Except(selectedInputs).FirstOrDefault();
			}
			input ??= Model.AvailableInputs.Except(selectedInputs).FirstOrDefault();

			var inputItem = new InputItemModel(input, latestVersions.IsLatest(input));
			inputItem.Image = Model.InputImageResolver?.Invoke(input);
			m_content.Controls.Add(CreateNewControl(inputItem) as Control);
			// Adding to Model.Inputs raises ListChanged, which refreshes the label and button and
			// runs UpdateInputControls.
			Model.Inputs.Add(inputItem);
		}

		private void OnInputItemControlRemoveClicked(object sender, EventArgs e)
		{
			var itemControl = sender as IInputItemControl;
			if (itemControl != null)
			{
				// The control is taken out of the panel before its model leaves the list.
				m_content.Controls.Remove(itemControl as Control);
				Model.Inputs.Remove(itemControl.Model);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				components?.Dispose();
				// The tooltip is created in code rather than in components, so it has to be
				// disposed separately.
				m_tooltip?.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// The content panel fills the space between the docked label and button. It and the
		/// control itself grow and shrink with the item controls.
		/// </summary>
		private void InitializeComponent()
		{
            this.m_content = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // m_content
            // 
            this.m_content.AutoSize = true;
            this.m_content.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_content.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_content.Location = new System.Drawing.Point(0, 0);
            this.m_content.Name = "m_content";
            this.m_content.Size = new System.Drawing.Size(100, 0);
            this.m_content.TabIndex = 1;
            // 
            // InputSelectionControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_content);
            this.MinimumSize = new System.Drawing.Size(100, 0);
            this.Name = "InputSelectionControl";
            this.Size = new System.Drawing.Size(100, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
	}
}
