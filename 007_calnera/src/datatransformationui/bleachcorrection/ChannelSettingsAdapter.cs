/*
 * Connects the channel list and the edit controls to the model. Selecting rows loads the selected
 * channels' action and threshold into the controls, and edits in the controls are written to every
 * selected channel, after which the rows are refreshed and the model is notified. The first
 * selected channel becomes the model's preview channel. A suspend flag keeps the controls' own
 * change events from writing back while a selection is being loaded, and method changes on the
 * model refresh all rows and the enabled state.
 */
using calnera.data.transformation.bleachcorrection;
using calnera.datatransformation.bleachcorrection;
using calnera.ImageAbstraction;

using BrowserControls.SegmentedControl;
using System.ComponentModel;

namespace calnera.datatransformationui.bleachcorrection
{
    internal class ChannelSettingsAdapter
    {
        public ChannelSettingsAdapter(BleachCorrectionModel model, ListView channelList, ChannelSettingsControl controls)
        {
            m_model = model;
            m_channelListView = channelList;
            m_editControls = controls;

            // Rows are added in Channels order, so row index i belongs to Channels[i];
            // SelectFirstChannel relies on this.
            ListViewItem[] items = m_model.Channels.Select(channelModel => new ChannelListViewItem(ChannelLabelProvider.GetLabel(m_model.Image, channelModel.Channel), channelModel)).ToArray();
            m_channelListView.Items.AddRange(items);
            m_channelListView.SelectedIndexChanged += Listview_SelectedIndexChanged;

            m_editControls.Actions.SelectionChanged += Actions_SelectionChanged;
            m_editControls.Threshold.Validating += Threshold_Validating;
            m_editControls.EditButton.Click += EditButton_Click;

            m_model.PropertyChanged += M_model_PropertyChanged;

            // Runs the selection handler once so the controls start in the state that matches the
            // current selection, usually none.
            Listview_SelectedIndexChanged(m_channelListView, EventArgs.Empty);
        }

        //*************************************************************************************
        // public
        //-------------------------------------------------------------------------------------
        public void FromAutoFitting(double[]? parameter)
        {
            // A null result leaves all channels unchanged. Otherwise each selected channel gets
            // its own copy, so later edits to one channel's parameters don't alter another's.
            if (parameter != null)
            {
                // Save the parameter
                foreach (var item in m_selectedItems)
                {
                    item.Model.ManualParameter = (double[])parameter.Clone();
                    item.UpdateFromModel();
                }

                // A single notification after the loop makes the preview update once rather than
                // once per channel.
                m_model.NotifyFittingParameterChanged();
            }
        }

        //-------------------------------------------------------------------------------------
        public void SelectFirstChannel()
        {
            BleachCorrectionChannel? first = m_model.Channels.FirstOrDefault();
            if (first != null)
            {
                // Sets the first channel to bleach correction and selects its row. The selection
                // raises SelectedIndexChanged, which loads the controls and makes this channel the
                // preview channel.
                first.Action = ChannelAction.BleachCorrection;
                (m_channelListView.Items[0] as ChannelListViewItem)!.UpdateFromModel();
                m_channelListView.Items[0].Selected = true;
            }
        }

        //*************************************************************************************
        // private
        //-------------------------------------------------------------------------------------
        private void UpdateEnabledState()
        {
            bool hasSelection = m_selectedItems.Length != 0;
            m_editControls.Actions.Enabled = hasSelection;

            // The threshold box and edit button follow the action shown in the selector, not the
            // stored actions, so they react at once to a new choice. The edit button additionally
            // needs the exponential fitting method.
            bool bCorr = hasSelection && m_editControls.Actions.SelectedIndex == (int)ChannelAction.BleachCorrection;
            bool hasChannels = bCorr && m_selectedItems.Length != 0;
            m_editControls.Threshold.Enabled = hasChannels;

            bool isFitting = m_model.Method == BleachCorrectionMethod.ExponentialFitting;
            m_editControls.EditButton.Enabled =bCorr && isFitting;
        }

        //-------------------------------------------------------------------------------------
        private void ReadAction()
        {
            // -1 is the selector's no-selection index, used both for an empty selection and for a
            // selection with mixed actions; for example, channels set to BleachCorrection and Copy
            // show no segment. Casting the action to an index relies on the enum values matching
            // the segment order.
            ChannelAction value = (ChannelAction)(-1);
            if (m_selectedItems.Length == 1)
            {
                value = m_selectedItems[0].Model.Action;
            }
            if (m_selectedItems.Length > 1)
            {
                value = m_selectedItems[0].Model.Action;
                bool allEqual = !m_selectedItems.Any(x => x.Model.Action != value);
                if (!allEqual)
                {
                    value = (ChannelAction)(-1);
                }
            }
            m_editControls.Actions.SelectedIndex = (int)value;
        }
        //-------------------------------------------------------------------------------------
        private void ReadThreshold()
        {
            double? value = null;
            bool allEqual = true;
            if (m_selectedItems.Length == 1)
            {
                value = m_selectedItems[0].Model.Threshold;
            }
            if (m_selectedItems.Length > 1)
            {
                value = m_selectedItems[0].Model.Threshold;
                // With several channels, the box shows a shared value only when all thresholds are
                // equal, with null counting as a value. Otherwise it shows a placeholder that
                // Threshold_Validating cannot parse and therefore ignores.
                allEqual = m_selectedItems.All(x => x.Model.Threshold == value);
            }
            if (allEqual)
            {
                m_editControls.Threshold.Text = value != null ? value.Value.ToString() : string.Empty;
            }
            else
            {
                m_editControls.Threshold.Text = "<different values>";
            }
        }

        //-------------------------------------------------------------------------------------
        private void M_model_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only method changes matter here, since the fitting column and the edit button depend
            // on the method. BeginUpdate and EndUpdate batch the row refreshes into one repaint.
            if ("Method" == e.PropertyName)
            {
                // Update fitting columns
                m_channelListView.BeginUpdate();
                foreach (var item in m_channelListView.Items.Cast<ChannelListViewItem>())
                {
                    item.UpdateFromModel();
                }
                m_channelListView.EndUpdate();
                UpdateEnabledState();
            }
        }

        //*************************************************************************************
        // Control handler
        //-------------------------------------------------------------------------------------
        private void Actions_SelectionChanged(SegmentedControl sender, SelectionChangedEventArgs args)
        {
            // Skipped while a selection is being loaded, because ReadAction setting SelectedIndex
            // raises this event. Without the check, the loaded value, possibly -1, would be
            // written to every selected channel.
            if(m_suspendUpdate)
            {
                return;
            }

            // The preview channel's action is recorded so that NotifyActionChanged fires only when
            // that channel's action actually changed; the other channels' actions don't affect the
            // preview.
            ChannelAction? startValue = null;
            if(m_model.PreviewChannel != null)
            {
                startValue = m_model.PreviewChannel.Action;
            }
            foreach (var item in m_selectedItems)
            {
                item.Model.Action = (ChannelAction)m_editControls.Actions.SelectedIndex;
                // Channels on manual exponential fitting that have no parameters get the default
                // A=1, B=-0.1, C=0, so the fitting column and the preview have three values to
                // work with.
                if (m_model.Method == BleachCorrectionMethod.ExponentialFitting && item.Model.ManualFitting && item.Model.ManualParameter == null)
                {
                    item.Model.ManualParameter = [1.0, -0.1, 0.0];
                }
                item.UpdateFromModel();
            }

            UpdateEnabledState();

            if(startValue != null && startValue.Value != m_model.PreviewChannel.Action)
            {
                m_model.NotifyActionChanged();
            }
        }

        //-------------------------------------------------------------------------------------
        private void Listview_SelectedIndexChanged(object? sender, EventArgs e)
        {
            // Snapshot of the selection, used by every handler until the next selection change.
            m_selectedItems = m_channelListView.SelectedItems.Cast<ChannelListViewItem>().ToArray();
            // Suspend updates until the end of the routine
            m_suspendUpdate = true;
            ReadAction();
            ReadThreshold();
            UpdateEnabledState();
            // Select the first item for preview
            m_model.SetPreviewChannel(m_selectedItems.Length != 0 ? m_selectedItems[0].Model : null);
            m_suspendUpdate = false;
        }

        //-------------------------------------------------------------------------------------
        private void Threshold_Validating(object? sender, CancelEventArgs e)
        {
            if(m_suspendUpdate)
            {
                return;
            }

            // Parsing uses the current culture. Unparseable text, including the mixed-values
            // placeholder, leaves thresholds unchanged, while empty or blank text removes the
            // threshold. The notification is sent in every case.
            if (double.TryParse(m_editControls.Threshold.Text, out var value))
            {
                foreach (var item in m_selectedItems)
                {
                    item.Model.Threshold = value;
                    item.UpdateFromModel();
                }
            }
            else if (string.IsNullOrWhiteSpace(m_editControls.Threshold.Text))
            {
                foreach (var item in m_selectedItems)
                {
                    item.Model.Threshold = null;
                    item.UpdateFromModel();
                }
            }
            m_model.NotifyThresholdChanged();
        }

        //-------------------------------------------------------------------------------------
        private void EditButton_Click(object? sender, EventArgs e)
        {
            // The preview channel
            if (m_model.PreviewChannel == null)
            {
                return;
            }

            // Save old settings
            bool oldFitting = m_model.PreviewChannel.ManualFitting;
            // Copies the parameters so the restore on cancel does not depend on the array the
            // channel holds once the dialog closes.
            double[]? oldValues = m_model.PreviewChannel.ManualParameter != null 
                ? m_model.PreviewChannel.ManualParameter.ToArray() 
                : null;

            ManualExpFitDialog dialog = new ManualExpFitDialog();
            dialog.SetParameter(m_model, m_model.PreviewChannel);
            var result = dialog.ShowDialog(m_editControls.EditButton);
            if (result == DialogResult.OK)
            {
                bool manualFit = dialog.ManualFitting;
                double[] values = dialog.Values;
                // On OK, the dialog values are applied to all selected channels, each receiving
                // its own copy.
                foreach (var item in m_selectedItems)
                {
                    item.Model.ManualFitting = manualFit;
                    item.Model.ManualParameter = values.ToArray();
                    item.UpdateFromModel();
                }

                m_model.NotifyFittingParameterChanged();
            }
            else
            {
                // Cancelled, restore original settings
                m_model.PreviewChannel.ManualFitting = oldFitting;
                m_model.PreviewChannel.ManualParameter = oldValues;
                m_model.NotifyFittingParameterChanged();
            }
        }

        //*************************************************************************************
        #region === private ======================================================================================

        private BleachCorrectionModel m_model;
        private ListView m_channelListView;
        private ChannelSettingsControl m_editControls;
        private ChannelListViewItem[] m_selectedItems = [];
        private bool m_suspendUpdate;

        #endregion
    }
}
