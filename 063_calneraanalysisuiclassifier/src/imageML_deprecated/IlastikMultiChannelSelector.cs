/*
 * Lets the user choose, for each input channel an IIlastikImageMLOperation expects, which channel
 * of the operation's primary input port feeds it, and writes the choice into the operation's
 * Channels array. SetOperation must run first: it stores the operation, experiment and preview
 * callback and subscribes to pipeline changes. UpdateChannelSelection rebuilds a table layout
 * either as one selection button per expected channel, each wrapped in an IlastikChannelAdapter,
 * or, for many channels or a narrow control, as a single button that opens a matching dialog.
 * Manual picks go through OnSelectedChannelChanged into SetNewChannel, then to the preview
 * callback. Pipeline changes either refresh and auto-fill the adapters or, when there are none,
 * rerun PerformChannelMatching; two flags keep these paths from feeding back into each other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using calnera.analysis.classifier.operation.vigra;
using calnera.analysis.core;
using calnera.analysis.ui.settings;

namespace calnera.analysis.ui.classifier.imageML_deprecated
{
    public class IlastikMultiChannelSelector : Control
    {
        /// <summary>
        /// m_operation and m_mlOperation hold the same object under two types; SetOperation fills
        /// both from one argument.
        /// </summary>
        Operation m_operation;
        IIlastikImageMLOperation m_mlOperation;
        Experiment m_experiment;

        /// <summary>
        /// One adapter per selection button, in channel order, so an adapter's position in this
        /// list is the channel index passed to SetNewChannel. Stays empty while the single
        /// matching-dialog button is shown.
        /// </summary>
        List<IlastikChannelAdapter> m_adapterList;

        /// <summary>
        /// Set while PerformChannelMatching writes Channels, so a pipeline change raised meanwhile
        /// is ignored by OnPipelineChanged instead of re-running auto-selection or matching.
        /// </summary>
        bool m_suppressUpdateAdapter;
        /// <summary>
        /// True while UpdateChannelSelection rebuilds the buttons, so selection events from
        /// adapters created during the rebuild neither write channels back nor clear the matching
        /// warning.
        /// </summary>
        bool m_suppressChannelUpdate;

        /// <summary>
        /// Layout key of the last rebuild; -1 and null make the first UpdateChannelSelection call
        /// always rebuild.
        /// </summary>
        int m_oldChannelCount;
        bool? m_oldEnoughSpace;
        /// <summary>
        /// Invoked after every channel change made here, to refresh the caller's preview; may be
        /// null.
        /// </summary>
        Action m_updatePreview;

        public IlastikMultiChannelSelector()
        {
            InitializeComponent();

            m_operation = null;
            m_experiment = null;
            m_suppressUpdateAdapter = false;
            m_suppressChannelUpdate = false;
            m_oldChannelCount = -1;
            m_oldEnoughSpace = null;
            m_updatePreview = null;
            m_adapterList = new List<IlastikChannelAdapter>();
        }

        #region -- Operation / Extent Update --

        /// <summary>
        /// The cast throws if the operation does not implement IIlastikImageMLOperation. The
        /// pipeline handler added here is removed again in both Dispose methods.
        /// </summary>
        public void SetOperation(Experiment experiment, Operation operation, Action updatePreview)
        {
            m_operation = operation;
            m_mlOperation = (IIlastikImageMLOperation)operation;
            m_experiment = experiment;
            m_updatePreview = updatePreview;
            if (experiment?.Pipeline != null)
            {
                experiment.Pipeline.Changed += OnPipelineChanged;
            }
        }

        #endregion

        #region -- Channel Selection --

        /// <summary>
        /// Builds a fresh array sized to the configuration's channel count, copies the overlapping
        /// prefix of the current array, replaces one slot and fills gaps. Example: 3 configured
        /// channels, current [A], index 2 set to C gives [A, empty, C].
        /// </summary>
        private void SetNewChannel(int channelIndex, InputId newChannelId)
        {
            var numChannel = m_mlOperation.Configuration.Channels.Length;

            // An index outside the configured channels is ignored.
            if (channelIndex < 0 || channelIndex >= numChannel)
            {
                return;
            }

            // get current channels
            var oldChannels = m_mlOperation.Channels ?? new InputId[0];

            // create new channels
            var newChannels = new InputId[numChannel];

            // Min covers both a stored array shorter than the configuration and one left longer
            // from an earlier configuration.
            var items = Math.Min(oldChannels.Length, newChannels.Length);
            Array.Copy(oldChannels, newChannels, items);

            // replace new channel
            newChannels[channelIndex] = newChannelId;

            // fill null channels with empty values
            for (int i = 0; i < newChannels.Length; i++)
            {
                // Also catches a null newChannelId, which OnSelectedChannelChanged passes when the
                // adapter has no selection. Keeping every slot non-null matters because
                // RefreshAdapater and OnPipelineChanged read .Id of each entry.
                if (newChannels[i] == null) newChannels[i] = new InputId(string.Empty, null);
            }

            // update operation channels
            if (!InputId.AreEqual(oldChannels, newChannels)) m_mlOperation.Channels = newChannels;

            // The tooltip is derived from the value stored on the operation, which equals
            // newChannels after the assignment above.
            var chanel = StorageFactory.GetChannelIdentifier(m_operation.GetPrimaryInputPort(), m_mlOperation.Channels[channelIndex]);
            if (chanel != null && m_mlOperation.Configuration.ChannelNames.Length > channelIndex)
            {
                // With several adapters the panel holds label/button pairs, labels in even columns
                // and buttons in odd ones, so channel index i maps to control i*2+1; for index 1
                // that is control 3. A single adapter is the only control in the panel.
                if (m_adapterList.Count > 1)
                {
                    toolTip1.SetToolTip(m_channelSelectionPanel.Controls[channelIndex * 2 + 1], chanel.Name + " : " + m_mlOperation.Configuration.ChannelNames[channelIndex]);
                }
                else
                {
                    toolTip1.SetToolTip(m_channelSelectionPanel.Controls[0], chanel.Name + " : " + m_mlOperation.Configuration.ChannelNames[channelIndex]);
                }
            }
        }

        /// <summary>
        /// number is 1-based and is turned into an index into the operation's Channels. The new
        /// adapter is appended to m_adapterList, so callers must create buttons in ascending
        /// channel order for list positions to match channel indices.
        /// </summary>
        private ChannelSelectionControl CreateChannelSelectionButton(int number, bool compactMode)
        {
            number--;

            // get current channel, if it exists
            var channels = m_mlOperation.Channels ?? new InputId[0];

            InputId channel = null;

            // A missing or too-short Channels array leaves the button without a preselection.
            if (number >= 0 && number < channels.Length)
            {
                channel = channels[number];
            }

            // create and fill the channel selection button
            ChannelSelectionControl button = new ChannelSelectionControl();
            button.CompactMode = compactMode;
            button.Size = new Size(100, 20);
            button.Anchor = (AnchorStyles.Left | AnchorStyles.Right);
            button.Margin = new Padding(0, 3, 0, 7);

            var channelIdentifier = StorageFactory.GetChannelIdentifier(m_operation.GetPrimaryInputPort(), channel);
            // The tooltip needs both a resolved channel and a configured name at that index.
            if (channelIdentifier != null && m_mlOperation.Configuration.ChannelNames.Length > number)
            {
                toolTip1.SetToolTip(button, channelIdentifier.Name + " : " + m_mlOperation.Configuration.ChannelNames[number]);
            }

            IlastikChannelAdapter adapter = new IlastikChannelAdapter(button);
            m_adapterList.Add(adapter);
            adapter.SetSource(m_operation);
            // An existing channel is preselected and auto-select switched off; an empty button
            // keeps auto-select so OnPipelineChanged can fill it. The preselection happens before
            // SelectionChanged is subscribed below, so it never reaches OnSelectedChannelChanged.
            if (channel != null) //if not null; prevent auto-select
            {
                adapter.CanAutoSelect = false;
                adapter.SetSelectedChannels(new[] { channel });
            }

            // register to adapter events
            adapter.SelectionChanged += OnSelectedChannelChanged;

            return button;
        }

        /// <summary>
        /// Builds the number label ("1:", "2:", ...) placed in the column left of each compact
        /// button; its height follows the panel.
        /// </summary>
        private Label CreateChannelLabel(int Number)
        {
            Label label = new Label();
            label.Margin = new Padding(0, 0, 0, 0);
            label.Padding = new Padding(6, 0, 0, 2);
            label.Anchor = (AnchorStyles.Top | AnchorStyles.Left);
            label.Text = Number.ToString() + ":";
            label.TextAlign = ContentAlignment.MiddleLeft;
            label.Height = m_channelSelectionPanel.Height;

            toolTip1.SetToolTip(label, "Select Channel #" + Number.ToString());

            return label;
        }

        /// <summary>
        /// Any selection change outside a rebuild first clears the operation's auto-matching
        /// warning and notifies listeners, then stores the adapter's first selected channel at that
        /// adapter's index and refreshes the preview.
        /// </summary>
        private void OnSelectedChannelChanged(object sender, EventArgs e)
        {
            if (m_mlOperation.AutoMatchingWarning && !m_suppressChannelUpdate)
            {
                m_mlOperation.AutoMatchingWarning = false;
                m_operation.NotifyPropertiesChanged();
            }

            // Events raised while the buttons are being rebuilt are not user choices and must not
            // change the operation.
            if (m_suppressChannelUpdate)
            {
                return;
            }

            var adapter = sender as IlastikChannelAdapter;
            var channelIndex = m_adapterList.IndexOf(adapter);

            // Senders that are not adapters, or adapters dropped from m_adapterList by an earlier
            // rebuild, are ignored.
            if (adapter == null || channelIndex < 0)
            {
                return;
            }

            // if a channel is selected manually, disable auto select permanently
            adapter.CanAutoSelect = false;

            var firstSelectedChannel = adapter.GetSelectedChannels().FirstOrDefault();

            SetNewChannel(channelIndex, firstSelectedChannel);

            m_updatePreview?.Invoke();
        }

        /// <summary>
        /// The work is handed to calnera.BrowserUI.RunUI. The panel is rebuilt only when the
        /// channel count or the fit decision changed, or when forceRebuild is set, so a resize that
        /// keeps both the same leaves existing adapters and their selections alone.
        /// </summary>
        public void UpdateChannelSelection(bool forceRebuild = false)
        {
            calnera.BrowserUI.RunUI(new Action(() =>
            {
                // check required stuff
                if (m_operation == null || m_operation.GetPrimaryInputPort().Extent == null || m_mlOperation.Configuration == null)
                {
                    // Nothing is built without an operation, an input extent and a configuration.
                    return;
                }

                m_suppressChannelUpdate = true;

                // get the space we have...
                var EnoughSpace = true;
                var NumChannel = m_mlOperation.Configuration.Channels.Length;
                // Inline buttons need 60 px plus 55 px per channel. Example: 3 channels need 225
                // px; at a width of 200 the control falls back to the dialog button.
                if (Size.Width < (60 + NumChannel * 55)) EnoughSpace = false;

                if (m_oldChannelCount != NumChannel || m_oldEnoughSpace != EnoughSpace || forceRebuild)
                {
                    m_oldChannelCount = NumChannel;
                    m_oldEnoughSpace = EnoughSpace;

                    m_channelSelectionPanel.Controls.Clear();
                    // Clearing the adapter list restarts channel indexing from 0 for the buttons
                    // created below.
                    m_adapterList.Clear(); //do not add existing adapters

                    // The negative top margin and the shorter label line the selection row up with
                    // the label column.
                    m_channelSelectionPanel.Margin = new Padding(0, -5, 0, 0); //we need to move it up
                    m_channelLabel.Height = m_channelSelectionPanel.Height - 7; //make label smaller so it fits in the panel

                    if (NumChannel == 1)
                    {
                        m_channelLabel.Text = "Channel:";
                    }
                    else
                    {
                        m_channelLabel.Text = "Channels:";
                    }

                    switch (NumChannel)
                    {
                        // One channel with room gets a single full-width non-compact button
                        // without a number label; this is the single-adapter case in SetNewChannel
                        // that targets control 0.
                        case 1:
                            if (EnoughSpace)
                            {
                                m_channelSelectionPanel.ColumnStyles.Clear();
                                m_channelSelectionPanel.ColumnCount = 1;
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

                                m_channelSelectionPanel.Controls.Add(CreateChannelSelectionButton(1, false), 0, 0);
                                m_channelSelectionPanel.Controls[0].Margin = new Padding(0, 4, 5, 0); //we need to move it down
                            }
                            else
                            {
                                m_channelSelectionPanel.ColumnStyles.Clear();
                                m_channelSelectionPanel.ColumnCount = 1;
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

                                m_multiChannelSelectionButton.Height = m_channelSelectionPanel.Height - 8;
                                m_channelSelectionPanel.Controls.Add(m_multiChannelSelectionButton, 0, 0);
                            }
                            break;

                        // Columns alternate 22 px labels and 35 px compact buttons, and a final
                        // percentage column absorbs the remaining width. Buttons land in columns 1
                        // and 3, matching the i*2+1 index used by SetNewChannel.
                        case 2:
                            if (EnoughSpace)
                            {
                                m_channelSelectionPanel.ColumnStyles.Clear();
                                m_channelSelectionPanel.ColumnCount = 5;
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 35));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 35));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

                                m_channelSelectionPanel.Controls.Add(CreateChannelLabel(1), 0, 0);
                                m_channelSelectionPanel.Controls.Add(CreateChannelSelectionButton(1, true), 1, 0);
                                m_channelSelectionPanel.Controls.Add(CreateChannelLabel(2), 2, 0);
                                m_channelSelectionPanel.Controls.Add(CreateChannelSelectionButton(2, true), 3, 0);
                            }
                            else
                            {
                                // Without room only the matching-dialog button is shown and
                                // m_adapterList stays empty, which sends OnPipelineChanged into
                                // its matching branch.
                                m_channelSelectionPanel.ColumnStyles.Clear();
                                m_channelSelectionPanel.ColumnCount = 1;
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

                                m_multiChannelSelectionButton.Height = m_channelSelectionPanel.Height - 8;
                                m_channelSelectionPanel.Controls.Add(m_multiChannelSelectionButton, 0, 0);
                            }
                            break;

                        // Same layout as two channels, extended to three label/button pairs in
                        // seven columns.
                        case 3:
                            if (EnoughSpace)
                            {
                                m_channelSelectionPanel.ColumnStyles.Clear();
                                m_channelSelectionPanel.ColumnCount = 7;
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 35));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 35));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 35));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

                                m_channelSelectionPanel.Controls.Add(CreateChannelLabel(1), 0, 0);
                                m_channelSelectionPanel.Controls.Add(CreateChannelSelectionButton(1, true), 1, 0);
                                m_channelSelectionPanel.Controls.Add(CreateChannelLabel(2), 2, 0);
                                m_channelSelectionPanel.Controls.Add(CreateChannelSelectionButton(2, true), 3, 0);
                                m_channelSelectionPanel.Controls.Add(CreateChannelLabel(3), 4, 0);
                                m_channelSelectionPanel.Controls.Add(CreateChannelSelectionButton(3, true), 5, 0);
                            }
                            else
                            {
                                m_channelSelectionPanel.ColumnStyles.Clear();
                                m_channelSelectionPanel.ColumnCount = 1;
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

                                m_multiChannelSelectionButton.Height = m_channelSelectionPanel.Height - 8;
                                m_channelSelectionPanel.Controls.Add(m_multiChannelSelectionButton, 0, 0);
                            }
                            break;

                        // Same layout extended to four pairs in nine columns.
                        case 4:
                            if (EnoughSpace)
                            {
                                m_channelSelectionPanel.ColumnStyles.Clear();
                                m_channelSelectionPanel.ColumnCount = 9;
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 35));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 35));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 35));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 35));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

                                m_channelSelectionPanel.Controls.Add(CreateChannelLabel(1), 0, 0);
                                m_channelSelectionPanel.Controls.Add(CreateChannelSelectionButton(1, true), 1, 0);
                                m_channelSelectionPanel.Controls.Add(CreateChannelLabel(2), 2, 0);
                                m_channelSelectionPanel.Controls.Add(CreateChannelSelectionButton(2, true), 3, 0);
                                m_channelSelectionPanel.Controls.Add(CreateChannelLabel(3), 4, 0);
                                m_channelSelectionPanel.Controls.Add(CreateChannelSelectionButton(3, true), 5, 0);
                                m_channelSelectionPanel.Controls.Add(CreateChannelLabel(4), 6, 0);
                                m_channelSelectionPanel.Controls.Add(CreateChannelSelectionButton(4, true), 7, 0);
                            }
                            else
                            {
                                m_channelSelectionPanel.ColumnStyles.Clear();
                                m_channelSelectionPanel.ColumnCount = 1;
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

                                m_multiChannelSelectionButton.Height = m_channelSelectionPanel.Height - 8;
                                m_channelSelectionPanel.Controls.Add(m_multiChannelSelectionButton, 0, 0);
                            }
                            break;

                        // Any other count, including zero or more than four channels, always uses
                        // the matching-dialog button.
                        default:
                            m_channelSelectionPanel.ColumnStyles.Clear();
                            m_channelSelectionPanel.ColumnCount = 1;
                            m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

                            m_multiChannelSelectionButton.Height = m_channelSelectionPanel.Height - 8;
                            m_channelSelectionPanel.Controls.Add(m_multiChannelSelectionButton, 0, 0);
                            break;

                    }
                }
                // Cleared after the rebuild; the layout pass runs even when nothing was rebuilt.
                m_suppressChannelUpdate = false;
                PerformLayout();
            }));
        }

        /// <summary>
        /// Opens the matching dialog from the fallback button. Each stored channel is prefilled by
        /// looking up the available channel with the same Id, giving null where none matches.
        /// </summary>
        private void OnChannelSelectionClick(object sender, EventArgs e)
        {
            // check stuff
            if (m_operation.GetPrimaryInputPort().Extent == null)
            {
                return;
            }

            var availableChannels = StorageFactory.FindChannels(m_operation.InputPorts[0]).ToArray();
            if (availableChannels.Length == 0)
            {
                return;
            }

            // create the matching dialog and prefill it with current channels
            var form = new IlastikChannelMatchingForm(
                m_operation,
                m_mlOperation.Configuration.ChannelNames,
                (m_mlOperation.Channels ?? new InputId[0]).Select(chRef => availableChannels.FirstOrDefault(ch => ch.Id == chRef.Id)).ToArray(),
                availableChannels,
                m_operation.GetPrimaryInputPort());

            form.StartPosition = FormStartPosition.CenterScreen;
            // Only OK applies the result: channels are written only when they differ, but the
            // warning is cleared and listeners notified in any case.
            if (form.ShowDialog() == DialogResult.OK)
            {
                var result = form.MatchResult.Select(x => (InputId)x).ToArray();

                if (!InputId.AreEqual(m_mlOperation.Channels, result))
                {
                    m_mlOperation.Channels = result;
                }

                m_mlOperation.AutoMatchingWarning = false;
                m_operation.NotifyPropertiesChanged();

                // update preview
                m_updatePreview?.Invoke();
            }
        }

        /// <summary>
        /// The configuration lists integer indices into the latest available channels; each becomes
        /// that channel. An index outside that list takes the last available channel and raises the
        /// warning. Example: 2 available channels and configuration [0, 3] give [channel 0, channel
        /// 1] with a warning.
        /// </summary>
        public void PerformChannelMatching()
        {
            if (m_operation == null || m_mlOperation.Configuration == null)
            {
                return;
            }

            var availableChannels = StorageFactory.FindLatestChannels(m_operation.GetPrimaryInputPort()).ToArray();
            if (availableChannels.Length == 0)
            {
                return; // nothing can be matched
            }

            var giveWarning = false;
            // giveWarning is set inside the lambda, which runs during ToArray, so it is final
            // before the check below.
            var newChannels = (m_mlOperation.Configuration.Channels ?? new int[0]).Select(chIdx =>
               {
                   if (chIdx >= 0 && chIdx < availableChannels.Length)
                   {
                       return (InputId)availableChannels[chIdx];
                   }
                   else
                   {
                       giveWarning = true;
                       return (InputId)availableChannels[availableChannels.Length - 1];
                   }
               }).ToArray();

            // update channel if required
            if (!InputId.AreEqual(m_mlOperation.Channels, newChannels))
            {
                // The flag keeps OnPipelineChanged out while Channels is written; finally clears
                // it even if the setter throws.
                m_suppressUpdateAdapter = true; //prevent updating of selection
                try
                {
                    m_mlOperation.Channels = newChannels;
                }
                finally
                {
                    m_suppressUpdateAdapter = false;
                }

                // A forced rebuild recreates the buttons so their preselection shows the newly
                // matched channels.
                UpdateChannelSelection(true);

                // The warning is only raised when the channels actually changed.
                if (giveWarning)
                {
                    m_mlOperation.AutoMatchingWarning = true;
                    m_operation.NotifyPropertiesChanged();
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread via BeginInvoke when called from another thread. With buttons
        /// present, each adapter is refreshed and, if still auto-selectable and empty, given
        /// available channel i, clamped to the last one. Example: 3 adapters and 2 channels select
        /// channels 0, 1 and 1.
        /// </summary>
        public void OnPipelineChanged(object sender, ListChangedEventArgs e)
        {
            if (m_suppressUpdateAdapter)
            {
                return;
            }

            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => OnPipelineChanged(sender, e)));
                return;
            }

            if (m_adapterList.Count > 0)
            {
                var availableChannels = StorageFactory.FindLatestChannels(m_operation.GetPrimaryInputPort()).ToArray();

                for (int i = 0; i < m_adapterList.Count; i++)
                {
                    var adapter = m_adapterList[i];
                    adapter.Update();

                    if (adapter.CanAutoSelect)
                    {
                        if (availableChannels.Length > 0 && adapter.GetSelectedChannels().Length == 0)
                        {
                            adapter.SetSelectedChannels(new[] { availableChannels[Math.Min(i, availableChannels.Length - 1)] });
                        }
                    }
                }
            }
            else
            {
                // Without adapters (dialog mode, or before the first build) the stored channels
                // are checked against the primary input's extent; if any Id is missing, matching
                // reruns and the warning is set.
                var primartyInputPort = m_operation?.GetPrimaryInputPort();

                if (m_mlOperation?.Channels != null)
                {
                    if (m_operation?.InputPorts != null && primartyInputPort.Extent != null)
                    {
                        var hasAllChannels = m_mlOperation.Channels.All(chan =>
                        {
                            return primartyInputPort.Extent.Channels.Any(chanIdentifier => chanIdentifier.Id == chan.Id);
                        });

                        if (!hasAllChannels)
                        {
                            PerformChannelMatching();
                            m_mlOperation.AutoMatchingWarning = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the operation's stored channels into the buttons, touching only adapters whose
        /// selection is not exactly that one channel. Nothing happens when the adapter count
        /// differs from the channel count, as in dialog mode with an empty list.
        /// </summary>
        public void RefreshAdapater()
        {
            if (m_mlOperation.Channels == null || m_adapterList.Count != m_mlOperation.Channels.Length)
            {
                return;
            }

            for (int i = 0; i < m_adapterList.Count; i++)
            {
                var first = m_adapterList[i].GetSelectedChannels();
                if (first.Length != 1 || first[0].Id != m_mlOperation.Channels[i].Id)
                {
                    m_adapterList[i].SetSelectedChannels(new[] { m_mlOperation.Channels[i] });
                }
            }
        }

        #endregion

        /// <summary>
        /// Detaches the pipeline handler added by SetOperation before the base disposal.
        /// </summary>
        public void Dispose()
        {
            if (m_experiment?.Pipeline != null)
            {
                m_experiment.Pipeline.Changed -= OnPipelineChanged;
            }

            base.Dispose();
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Disposal through the framework path also detaches the pipeline handler; otherwise
            // the pipeline's event would keep a reference to this control.
            if (disposing && m_experiment?.Pipeline != null)
            {
                m_experiment.Pipeline.Changed -= OnPipelineChanged;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Cleared and refilled by UpdateChannelSelection; its controls are indexed by
        /// SetNewChannel.
        /// </summary>
        private TableLayoutPanel m_channelSelectionPanel;
        private TableLayoutPanel mainPanel;
        private Label m_channelLabel;
        /// <summary>
        /// Created once and re-added to the panel on each fallback rebuild; its Click opens the
        /// matching dialog.
        /// </summary>
        private Button m_multiChannelSelectionButton;
        /// <summary>
        /// Shared by every tooltip this control sets on labels and buttons.
        /// </summary>
        private ToolTip toolTip1;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.m_channelSelectionPanel = new System.Windows.Forms.TableLayoutPanel();
            this.mainPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_channelLabel = new System.Windows.Forms.Label();
            this.m_multiChannelSelectionButton = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.Text = "IlastikMultiChannelSelector";
            this.mainPanel.AutoSize = true;
            this.mainPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.mainPanel.ColumnCount = 4;
            this.mainPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.mainPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mainPanel.Controls.Add(this.m_channelSelectionPanel, 1, 0);
            this.mainPanel.Controls.Add(this.m_channelLabel, 0, 0);
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPanel.Location = new System.Drawing.Point(0, 0);
            this.mainPanel.Margin = new System.Windows.Forms.Padding(0);
            this.mainPanel.Padding = new System.Windows.Forms.Padding(0);
            this.mainPanel.Name = "mainPanel";
            this.mainPanel.RowCount = 4;
            this.mainPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 33F));
            this.mainPanel.Size = new System.Drawing.Size(316, 117);
            this.mainPanel.TabIndex = 0;
            this.m_channelSelectionPanel.AutoSize = true;
            this.m_channelSelectionPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_channelSelectionPanel.ColumnCount = 1;
            this.m_channelSelectionPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_channelSelectionPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_channelSelectionPanel.Location = new System.Drawing.Point(74, 59);
            this.m_channelSelectionPanel.Name = "m_channelSelectionPanel";
            this.m_channelSelectionPanel.Padding = new System.Windows.Forms.Padding(0, 0, 6, 0);
            this.m_channelSelectionPanel.RowCount = 1;
            this.m_channelSelectionPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 33F));
            this.m_channelSelectionPanel.Size = new System.Drawing.Size(112, 27);
            this.m_channelSelectionPanel.TabIndex = 13;
            this.m_channelLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_channelLabel.Location = new System.Drawing.Point(3, 56);
            this.m_channelLabel.Name = "m_channelLabel";
            this.m_channelLabel.Padding = new System.Windows.Forms.Padding(4, 0, 0, 2);
            this.m_channelLabel.Size = new System.Drawing.Size(65, 33);
            this.m_channelLabel.TabIndex = 10;
            this.m_channelLabel.Text = "Channels:";
            this.m_channelLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.m_multiChannelSelectionButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_multiChannelSelectionButton.AutoSize = true;
            this.m_multiChannelSelectionButton.Location = new System.Drawing.Point(0, 0);
            this.m_multiChannelSelectionButton.Margin = new System.Windows.Forms.Padding(0, 3, 4, 3);
            this.m_multiChannelSelectionButton.Name = "m_multiChannelSelectionButton";
            this.m_multiChannelSelectionButton.Size = new System.Drawing.Size(75, 23);
            this.m_multiChannelSelectionButton.TabIndex = 0;
            this.m_multiChannelSelectionButton.Text = "Match channels...";
            this.m_multiChannelSelectionButton.Click += new System.EventHandler(this.OnChannelSelectionClick);
            this.AutoSize = true;
            this.Controls.Add(this.mainPanel);
            this.Name = "IlastikMultiChannelSelector";
            this.Size = new System.Drawing.Size(189, 89);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
