/*
 * Binds a per-channel list view to an edit panel. Selecting rows copies the selected channels'
 * action, threshold and sigma into the editors. Editing a control writes its value into every
 * selected channel model and notifies the model. One m_suspendUpdate flag guards every handler, so
 * values pushed into controls while reading do not come back as edits. Model method changes
 * refresh row text, the third column header and editor visibility, then re-read the selection.
 */
using calnera.analysis.binaryImageToImage.operations;
using calnera.ImageAbstraction;
using calnera.shareui.dialogs;
using calnera.units;
using BrowserControls.SegmentedControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace calnera.analysis.imagefilter.ui.background {
	/// <summary>
	/// Encapsulates logic to populate and react to UI events (selection changes, button actions)
	/// </summary>
	class ChannelSettingsAdapter {
		private BackgroundSubtractionModel m_model;
		private ListView m_channelListView;
		private ChannelSettingsControl m_editControls;
		private bool m_suspendUpdate;
		private ChannelListViewItem[] m_selectedItems = new ChannelListViewItem[] { };
		private long MinIntensityValue;
		private long MaxIntensityValue;
		private bool IsManualUniformExtraction => m_model.MethodSettings.CorrectionMethod == ImageCorrectionMethod.Manual;
		private bool IsSmoothedVaryingExtraction => m_model.MethodSettings.CorrectionMethod == ImageCorrectionMethod.Automatic && !m_model.MethodSettings.ConstantInput;
		public ChannelSettingsAdapter(BackgroundSubtractionModel model, ListView channelList, ChannelSettingsControl controls) {
			m_model = model;
			m_channelListView = channelList;
			m_editControls = controls;

			// Rows are built in the same order as m_model.Channels, which SelectFirstChannel
			// relies on when it pairs the first channel with row 0.
			var items = m_model.Channels.Select(channelModel => new ChannelListViewItem(ChannelLabelProvider.GetLabel(m_model.Scope, channelModel.Channel), channelModel)).ToArray();
			m_channelListView.Items.AddRange(items);

			m_channelListView.SelectedIndexChanged += Listview_SelectedIndexChanged;
			m_editControls.Actions.SelectionChanged += Actions_SelectionChanged;
			m_editControls.Threshold.ValueChanged += ThresholdChanged;
			m_editControls.Sigma.UnitValuePropertyChanged += SigmaChanged;
			m_model.PropertyChanged += M_model_PropertyChanged;

			// The threshold range follows the pixel type: UInt8 gives 0..255 and UInt16 gives
			// 0..65535, both with no decimals; a null scope or any other pixel type keeps ±100000
			// with 4 decimal places.
			MinIntensityValue = -100000;
			MaxIntensityValue = +100000;
			bool outOfRange = true;
			if (m_model.Scope != null) {
				switch (m_model.Scope.PixelType) {
				case PixelType.UInt8:
					MinIntensityValue = 0;
					MaxIntensityValue = 255;
					outOfRange = false;
					break;
				case PixelType.UInt16:
					MinIntensityValue = 0;
					MaxIntensityValue = 65535;
					outOfRange = false;
					break;
				case PixelType.Float32:
					MinIntensityValue = 0;
					MaxIntensityValue = (long)UInt32.MaxValue;
					outOfRange = false;
					break;
				}
			}

			m_editControls.Threshold.Minimum = MinIntensityValue;
			m_editControls.Threshold.Maximum = MaxIntensityValue;
			m_editControls.Threshold.DecimalPlaces = outOfRange ? 4 : 0;

			// Runs the model-change path once to set row text, the column header and visibility,
			// then the selection path to fill the editors, so the panel reflects the model without
			// waiting for a first event.
			M_model_PropertyChanged(m_model, new System.ComponentModel.PropertyChangedEventArgs("Method"));
			Listview_SelectedIndexChanged(m_channelListView, EventArgs.Empty);
		}
		/// <summary>
		/// Marks the first channel for correction, refreshes its row and selects row 0, which
		/// raises the selection handler so the editors and preview channel follow; does nothing
		/// when there are no channels.
		/// </summary>
		public void SelectFirstChannel() {
			var channel = m_model.Channels.FirstOrDefault();
			if (channel is not null) {
				channel.Action = ChannelAction.Correct;
				if (m_channelListView.Items[0] is ChannelListViewItem item)
					item.UpdateFromModel();
				m_channelListView.Items[0].Selected = true;
			}
		}
		private void UpdateEnabledState() {
			bool selection = m_selectedItems.Length != 0;
			m_editControls.Actions.Enabled = selection;

			// Threshold is shown only with a selection, the Correct segment chosen and the manual
			// method; sigma only with the automatic method and ConstantInput off.
			bool action_perform = selection && m_editControls.Actions.SelectedIndex == (int)ChannelAction.Correct;
			bool thresholdenabled = action_perform && IsManualUniformExtraction;
			m_editControls.SetThresholdVisible(thresholdenabled);

			bool sigmaenabled = action_perform && IsSmoothedVaryingExtraction;
			m_editControls.SetSigmaVisible(sigmaenabled);
		}
		/// <summary>
		/// A mixed or empty selection shows the index of Undefined.
		/// </summary>
		private void ReadAction() {
			ChannelAction action = ChannelAction.Undefined;
			if (m_selectedItems.Length == 1) {
				action = m_selectedItems[0].Model.Action;
			}
			if (m_selectedItems.Length > 1) {
				action = m_selectedItems[0].Model.Action;
				if (m_selectedItems.Any(x => x.Model.Action != action)) {
					action = ChannelAction.Undefined;
				}
			}
			m_editControls.Actions.SelectedIndex = (int)action;
		}
		private void ReadThreshold() {
			if (!IsManualUniformExtraction)
				return;

			// Example: two rows with CustomValue 50 show 50, while 50 and 80 show 0, as does an
			// empty selection; skipped unless the method is manual.
			double threshold = 0;
			bool allValuesEqual = true;
			if (m_selectedItems.Length == 1) {
				threshold = m_selectedItems[0].Model.CustomValue;
			}
			if (m_selectedItems.Length > 1) {
				threshold = m_selectedItems[0].Model.CustomValue;
				allValuesEqual = m_selectedItems.All(x => x.Model.CustomValue == threshold);
			}
			if (allValuesEqual) {
				m_editControls.Threshold.Value = (decimal)threshold;
				return;
			}
			m_editControls.Threshold.Value = 0;
		}
		private void ReadSigma() {
			if (!IsSmoothedVaryingExtraction)
				return;

			// Same rule as ReadThreshold applied to Sigma, shown as micrometers; runs only for
			// automatic, non-constant correction.
			double sigma = 0;
			bool allValuesEqual = true;
			if (m_selectedItems.Length == 1) {
				sigma = m_selectedItems[0].Model.Sigma;
			}
			if (m_selectedItems.Length > 1) {
				sigma = m_selectedItems[0].Model.Sigma;
				allValuesEqual = m_selectedItems.All(x => x.Model.Sigma == sigma);
			}
			if (allValuesEqual) {
				m_editControls.Sigma.UnitValue = Length.Micrometers(sigma).AsUnitValue();
				return;
			}
			m_editControls.Sigma.UnitValue = Length.Micrometers(0).AsUnitValue();
		}

		private void M_model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			if (m_suspendUpdate)
				return;
			bool requireListUpdate = false;
			m_suspendUpdate = true;
			switch (e.PropertyName) {
			case "Method":
			case "ExtractionMethod":
			case "ExtractionSetting":
			case "SubtractionMethod":
				m_channelListView.BeginUpdate();
				foreach (var item in m_channelListView.Items.Cast<ChannelListViewItem>()) {
					item.UpdateFromModel();
				}

				// Column 2 names the per-channel value for the current method; any other
				// combination blanks it.
				if (m_model.MethodSettings.CorrectionMethod == ImageCorrectionMethod.Automatic && !m_model.MethodSettings.ConstantInput)
					m_channelListView.Columns[2].Text = "Diameter";
				else if (m_model.MethodSettings.CorrectionMethod == ImageCorrectionMethod.Manual && !m_model.MethodSettings.ConstantInput)
					m_channelListView.Columns[2].Text = "Custom Threshold";
				else
					m_channelListView.Columns[2].Text = string.Empty;

				m_channelListView.EndUpdate();
				UpdateEnabledState();
				requireListUpdate = true;
				break;
			}
			// The flag is cleared before re-reading the selection because
			// Listview_SelectedIndexChanged returns at once while it is set.
			m_suspendUpdate = false;
			if (requireListUpdate) {
				Listview_SelectedIndexChanged(m_channelListView, EventArgs.Empty);
			}
		}

		private void Actions_SelectionChanged(SegmentedControl sender, SelectionChangedEventArgs args) {
			if (m_suspendUpdate)
				return;
			
			// Captures the preview channel's action before the write, so NotifyActionChanged fires
			// only when that channel's action changes.
			ChannelAction? previous = null;
			if (m_model.PreviewChannel != null) {
				previous = m_model.PreviewChannel.Action;
			}
			foreach (var item in m_selectedItems) {
				item.Model.Action = (ChannelAction)m_editControls.Actions.SelectedIndex;
				item.UpdateFromModel();
			}
			UpdateEnabledState();

			if (previous.HasValue && previous.Value != m_model.PreviewChannel.Action) {
				m_model.NotifyActionChanged();
			}
		}

		private void Listview_SelectedIndexChanged(object sender, EventArgs e) {
			if (m_suspendUpdate)
				return;
			m_selectedItems = m_channelListView.SelectedItems.Cast<ChannelListViewItem>().ToArray();

			m_suspendUpdate = true;
			ReadAction();
			ReadThreshold();
			ReadSigma();
			UpdateEnabledState();
			// The first selected channel becomes the preview; an empty selection sets it to null.
			m_model.SetPreviewChannel(m_selectedItems.Length != 0 ? m_selectedItems[0].Model : null);
			m_suspendUpdate = false;
		}
		private void ThresholdChanged(object sender, EventArgs e) {
			if (m_suspendUpdate)
				return;
			if (!IsManualUniformExtraction)
				return;

			// Writes the spinner value into every selected channel, then sends one model
			// notification for the whole batch.
			m_suspendUpdate = true;
			var value = (double)m_editControls.Threshold.Value;
			foreach (var item in m_selectedItems) {
				item.Model.CustomValue = value;
				item.UpdateFromModel();
			}
			m_model.NotifyExtractionSettingChanged();
			m_suspendUpdate = false;
		}
		private void SigmaChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			if (m_suspendUpdate)
				return;
			if (!IsSmoothedVaryingExtraction)
				return;

			m_suspendUpdate = true;
			// Scales the control's base value by 1,000,000 before storing it; ReadSigma passes
			// Sigma to Length.Micrometers when showing it.
			var value = m_editControls.Sigma.UnitValue.NumericBaseValue * 1_000_000;
			foreach (var item in m_selectedItems) {
				item.Model.Sigma = value;
				item.UpdateFromModel();
			}
			m_model.NotifyExtractionSettingChanged();
			m_suspendUpdate = false;
		}
	}
}
