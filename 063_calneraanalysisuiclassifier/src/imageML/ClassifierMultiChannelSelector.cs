/*
 * Shows and edits which input channels feed an image machine-learning operation, as a WinForms
 * control. After SetOperation supplies the experiment, the operation and a preview callback,
 * UpdateChannelSelection builds one of two layouts. With one to four channels and enough width it
 * shows one ChannelSelectionControl per channel; otherwise it shows a single button that opens a
 * matching dialog for all channels. Each per-channel control is wrapped in a
 * ClassifierChannelAdapter whose position in m_adapterList is its channel index, and its
 * SelectionChanged writes the pick into the operation's Channels and calls the preview callback.
 * OnPipelineChanged either refreshes and auto-fills the adapters or, when there are none, re-runs
 * PerformChannelMatching if stored channels have gone missing, while two flags keep the control's
 * own rebuilds and assignments from feeding back into these handlers.
 */
using calnera.analysis.core;
using calnera.analysis.ui.settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using calnera.analysis.classifier.operation;
using calnera.analysis.classifier;

namespace calnera.analysis.ui.classifier.imageML
{
    // this class assists in managing channels that are used by the user interface
    public class ClassifierMultiChannelSelector : Control
    {
        /// <summary>
        /// The same object as m_mlOperation, typed as the core Operation for port access and
        /// property notifications.
        /// </summary>
        private Operation m_operation;
        /// <summary>
        /// Set by casting the operation passed to SetOperation; a non-null operation that does not
        /// implement IImageMLOperation makes that cast throw.
        /// </summary>
        private IImageMLOperation m_mlOperation;
        private Experiment m_experiment;
        /// <summary>
        /// One adapter per channel, in channel order, so an adapter's list index is the channel
        /// index passed to SetNewChannel; it stays empty while the single "Match channels..."
        /// button layout is shown.
        /// </summary>
        private List<ClassifierChannelAdapter> m_adapterList;
        /// <summary>
        /// True only while PerformChannelMatching assigns Channels, so OnPipelineChanged ignores
        /// the pipeline change that this assignment may raise.
        /// </summary>
        bool m_suppressUpdateAdapter;
        /// <summary>
        /// True while UpdateChannelSelection rebuilds the controls, so selection events raised by
        /// new adapters are not written back to the operation.
        /// </summary>
        bool m_suppressChannelUpdate;

        /// <summary>
        /// Layout cache: UpdateChannelSelection rebuilds only when the channel count or the space
        /// decision differs from these values, or when forced.
        /// </summary>
        int m_oldChannelCount;
        bool? m_oldEnoughSpace;

        /// <summary>
        /// Optional callback run after the user changes channels; null means no preview refresh.
        /// </summary>
        Action m_updatePreview;

        private System.ComponentModel.IContainer components;
        private TableLayoutPanel mainPanel;
        private TableLayoutPanel m_channelSelectionPanel;
        private Label m_channelLabel;
        private Button m_multiChannelSelectionButton;
        private ToolTip toolTip1;

        public ClassifierMultiChannelSelector()
        {
            // Child controls must exist before any other member touches the panels.
            InitializeComponent();
            //in constructor
            m_operation = null;
            m_experiment = null;
            m_suppressUpdateAdapter = false;
            m_suppressChannelUpdate = false;

            // -1 and null never match a real count or space decision, so the first
            // UpdateChannelSelection always rebuilds.
            m_oldChannelCount = -1;
            m_oldEnoughSpace = null;

            m_updatePreview = null;

            m_adapterList = new List<ClassifierChannelAdapter>();
            
        }

        /// <summary>
        /// Must run before UpdateChannelSelection, PerformChannelMatching or the click handlers,
        /// since they all read m_operation and m_mlOperation. Dispose removes the pipeline
        /// subscription made here.
        /// </summary>
        public void SetOperation(Experiment experiment, calnera.analysis.core.Operation operation, Action updatePreview)
        {
            m_operation = operation;
            m_mlOperation = (IImageMLOperation)operation;
            m_experiment = experiment;

            m_updatePreview = updatePreview;

            if ((experiment != null) && (experiment.Pipeline != null))
            {
                experiment.Pipeline.Changed += OnPipelineChanged;
            }
        }

        /// <summary>
        /// Writes one channel into the operation's channel array and refreshes that channel's
        /// tooltip; indexes outside the configuration are ignored.
        /// </summary>
        private void SetNewChannel(int channelIndex, InputId newChannelId)
        {
            int numChannels = m_mlOperation.Configuration.ChannelInfos.Length;
            if (channelIndex < 0 || channelIndex >= numChannels)
                return;

            // Example: with 3 configured channels and an old array of 2, the first 2 are copied
            // and slot 2 stays null until filled below; an old array of 4 loses its last entry.
            InputId[] newChannels = new InputId[numChannels];
            InputId[] oldChannels = m_mlOperation.Channels != null ? m_mlOperation.Channels : new InputId[0];
            Array.Copy(oldChannels, newChannels, Math.Min(oldChannels.Length, newChannels.Length));
            newChannels[channelIndex] = newChannelId;

            // Empty ids replace nulls so the array handed to the operation holds no null entries.
            for (int i = 0; i < newChannels.Length; i++)
            {
                if (newChannels[i] == null)
                    newChannels[i] = new InputId(String.Empty, null);
            }

            // it is important to only change the operation's channels if they have been changed since doing so will cause the operation to be executed. 
            if (!InputId.AreEqual(oldChannels, newChannels))
                m_mlOperation.Channels = newChannels;
            
            // Reads the channel back from the operation, which now holds newChannels or, when
            // unchanged, an equal array.
            var channel = StorageFactory.GetChannelIdentifier(m_operation.GetPrimaryInputPort(), m_mlOperation.Channels[channelIndex]);
            if (channel != null && m_mlOperation.Configuration.ChannelInfos.Length > channelIndex)
            {
                // In the multi-control layouts labels and buttons alternate, so channel i's button
                // is control i*2+1, and for channel 2 that is control 5. The single-channel layout
                // has only the button, at index 0.
                if (m_adapterList.Count > 1)
                    toolTip1.SetToolTip(m_channelSelectionPanel.Controls[channelIndex*2+1], channel.Name + " : " + m_mlOperation.Configuration.ChannelInfos[channelIndex].Name);
                else
                    toolTip1.SetToolTip(m_channelSelectionPanel.Controls[0], channel.Name + " : " + m_mlOperation.Configuration.ChannelInfos[channelIndex].Name);
            }
        }

        /// <summary>
        /// Takes a 1-based channel number and creates its button, tooltip and adapter. The adapter
        /// is appended to m_adapterList, so callers must create buttons in channel order.
        /// </summary>
        private ChannelSelectionControl CreateChannelSelectionButton(int number, bool compactMode)
        {
            number--; // Index starts w/ 0 -> Channel 1 has index 0 (as in the MLConfig model)

            // A channel without a stored id gets an adapter with no selection, which
            // OnPipelineChanged may auto-fill.
            InputId[] channelInputs = m_mlOperation.Channels ?? new InputId[0];
            InputId refChannel = null;
            if (number >= 0 && number < channelInputs.Length)
                refChannel = channelInputs[number];

            ChannelSelectionControl button = new ChannelSelectionControl();
            button.CompactMode = compactMode;
            button.Size = new Size(100, 20);
            button.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            button.Margin = new Padding(0, 3, 0, 7);

            var channel = StorageFactory.GetChannelIdentifier(m_operation.GetPrimaryInputPort(), refChannel);
            // The tooltip is set only when the stored id resolves to a channel and the
            // configuration has that index.
            if (channel != null && m_mlOperation.Configuration.ChannelInfos.Length > number)
            {
                toolTip1.SetToolTip(button, channel.Name + " : " + m_mlOperation.Configuration.ChannelInfos[number].Name);
            }

            ClassifierChannelAdapter adapter = new ClassifierChannelAdapter(button);
            m_adapterList.Add(adapter);
            adapter.SetSource(m_operation);

            // A stored channel is preselected and locked against auto-selection, so pipeline
            // updates keep it.
            if (refChannel != null)
            {
                adapter.CanAutoSelect = false;
                adapter.SetSelectedChannels(new InputId[] { refChannel });
            }

            // Subscribed after the preselection above, so any event raised during that call does
            // not reach OnSelectedChannelChanged.
            adapter.SelectionChanged += OnSelectedChannelChanged;
            return button;
        }

        /// <summary>
        /// Builds the "n:" caption shown before each compact button; its height follows the channel
        /// panel.
        /// </summary>
        private Label CreateChannelLabel(int Number)
        {
            Label label = new Label();
            label.Margin = new Padding(0);
            label.Padding = new Padding(6,0,0,2);
            label.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left;
            label.Text = Number.ToString() + ":";
            label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            label.Height = m_channelSelectionPanel.Height;

            toolTip1.SetToolTip(label, "Select Channel #" + Number.ToString());
            return label;
        }

        /// <summary>
        /// Runs when a channel is picked in one adapter. It clears the auto-matching warning,
        /// stores the pick at the adapter's index and refreshes the preview.
        /// </summary>
        private void OnSelectedChannelChanged(object sender, EventArgs e)
        {
            // The warning is cleared only for real user changes, not for events raised while the
            // controls are rebuilt.
            if (m_mlOperation.AutoMatchingWarning && !m_suppressChannelUpdate)
            {
                m_mlOperation.AutoMatchingWarning = false;
                m_operation.NotifyPropertiesChanged();
            }

            if (m_suppressChannelUpdate)
                return;

            ClassifierChannelAdapter adapter = sender as ClassifierChannelAdapter;
            int adapterIndex = m_adapterList.IndexOf(adapter);
            if (adapter == null || adapterIndex < 0)
                return;

            // After a manual pick, OnPipelineChanged no longer auto-fills this adapter.
            adapter.CanAutoSelect = false;

            // An empty selection gives null, which SetNewChannel turns into an empty id.
            InputId channel = adapter.GetSelectedChannels().FirstOrDefault();
            SetNewChannel(adapterIndex, channel);

            if (m_updatePreview != null)
                m_updatePreview();
        }

        /// <summary>
        /// Rebuilds the channel controls when the configured count, the available width or
        /// forceRebuild calls for it; otherwise it only lays out again. The body runs through
        /// calnera.BrowserUI.RunUI.
        /// </summary>
        public void UpdateChannelSelection(bool forceRebuild = false)
        {
            calnera.BrowserUI.RunUI(() =>
            {
                // Without a primary input extent or a configuration there is nothing to lay out,
                // and the cached layout values stay as they were.
                if (m_operation == null || m_operation.GetPrimaryInputPort().Extent == null || m_mlOperation.Configuration == null)
                    return;

                m_suppressChannelUpdate = true;

                bool enoughSpace = true;
                int count = m_mlOperation.Configuration.ChannelInfos.Length;
                // Each channel needs 55 pixels plus 60 for the rest. With 3 channels, a width of
                // 224 or less falls back to the single matching button, and 225 or more shows
                // per-channel buttons.
                if (Size.Width < 60 + count * 55)
                    enoughSpace = false;

                if ((m_oldChannelCount != count) || (m_oldEnoughSpace != enoughSpace) || forceRebuild)
                {
                    m_oldChannelCount = count;
                    m_oldEnoughSpace = enoughSpace;

                    // Clearing both together keeps m_adapterList in step with the buttons; old
                    // adapters are dropped along with their controls.
                    m_channelSelectionPanel.Controls.Clear();
                    m_adapterList.Clear();

                    m_channelSelectionPanel.Margin = new Padding(0, -5, 0, 0);
                    m_channelLabel.Height = m_channelSelectionPanel.Height - 7;
                    if (count == 1)
                        m_channelLabel.Text = "Channel:";
                    else
                        m_channelLabel.Text = "Channels:";

                    // Counts 1 to 4 get per-channel buttons when space allows and jump to default
                    // otherwise; 0 or more than 4 channels always use default.
                    switch (count)
                    {
                        // One channel uses a full-width, non-compact button with no number label.
                        case 1:
                            if (enoughSpace)
                            {
                                m_channelSelectionPanel.ColumnStyles.Clear();
                                m_channelSelectionPanel.ColumnCount = 1;
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));

                                m_channelSelectionPanel.Controls.Add(CreateChannelSelectionButton(1, false), 0, 0);
                                m_channelSelectionPanel.Controls[0].Margin = new Padding(0, 4, 5, 0);
                                

                                break;
                            }
                            else
                                goto default;
                        // Label columns (22 px) and compact button columns (35 px) alternate per
                        // channel, with a final 100% column taking up the rest; cases 3 and 4
                        // extend the same pattern.
                        case 2:
                            if (enoughSpace)
                            {
                                m_channelSelectionPanel.ColumnStyles.Clear();
                                m_channelSelectionPanel.ColumnCount = 5;
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22F));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 35F));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22F));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 35F));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
                                

                                m_channelSelectionPanel.Controls.Add(CreateChannelLabel(1), 0, 0);
                                m_channelSelectionPanel.Controls.Add(CreateChannelSelectionButton(1, true), 1, 0);
                                m_channelSelectionPanel.Controls.Add(CreateChannelLabel(2), 2, 0);
                                m_channelSelectionPanel.Controls.Add(CreateChannelSelectionButton(2, true), 3, 0);
                                
                                break;
                            }
                            else
                                goto default;
                        case 3:
                            if (enoughSpace)
                            {
                                m_channelSelectionPanel.ColumnStyles.Clear();
                                m_channelSelectionPanel.ColumnCount = 7;
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22F));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 35F));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22F));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 35F));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22F));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 35F));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
                                

                                
                                m_channelSelectionPanel.Controls.Add(CreateChannelLabel(1), 0, 0);
                                m_channelSelectionPanel.Controls.Add(CreateChannelSelectionButton(1, true), 1, 0);
                                m_channelSelectionPanel.Controls.Add(CreateChannelLabel(2), 2, 0);
                                m_channelSelectionPanel.Controls.Add(CreateChannelSelectionButton(2, true), 3, 0);
                                m_channelSelectionPanel.Controls.Add(CreateChannelLabel(3), 4, 0);
                                m_channelSelectionPanel.Controls.Add(CreateChannelSelectionButton(3, true), 5, 0);
                                break;
                            }
                            else
                                goto default;
                        case 4:
                            if (enoughSpace)
                            {
                                m_channelSelectionPanel.ColumnStyles.Clear();
                                m_channelSelectionPanel.ColumnCount = 9;
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22F));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 35F));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22F));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 35F));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22F));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 35F));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 22F));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 35F));
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
                               

								m_channelSelectionPanel.Controls.Add(CreateChannelLabel(1), 0, 0);
								m_channelSelectionPanel.Controls.Add(CreateChannelSelectionButton(1, true), 1, 0);
								m_channelSelectionPanel.Controls.Add(CreateChannelLabel(2), 2, 0);
								m_channelSelectionPanel.Controls.Add(CreateChannelSelectionButton(2, true), 3, 0);
								m_channelSelectionPanel.Controls.Add(CreateChannelLabel(3), 4, 0);
								m_channelSelectionPanel.Controls.Add(CreateChannelSelectionButton(3, true),	5, 0);
								m_channelSelectionPanel.Controls.Add(CreateChannelLabel(4), 6, 0);			
								m_channelSelectionPanel.Controls.Add(CreateChannelSelectionButton(4, true), 7, 0);
																
								break;							
							} else
                                goto default;
                        // The fallback shows only the "Match channels..." button, which edits all
                        // channels in a dialog and leaves m_adapterList empty.
                        default:
                            {
                                m_channelSelectionPanel.ColumnStyles.Clear();
                                m_channelSelectionPanel.ColumnCount = 1;
                                m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
                                
                                m_multiChannelSelectionButton.Height = m_channelSelectionPanel.Height - 8;

                                m_channelSelectionPanel.Controls.Add(m_multiChannelSelectionButton, 0, 0);

                                break;
                            }
                    }
                }
                // The rebuild is finished, so later adapter events count as user changes again.
                m_suppressChannelUpdate = false;
                PerformLayout();
            });
        }

        /// <summary>
        /// Opens the matching dialog with the configured channel names, the available channels and
        /// the current assignment, and stores the result on OK.
        /// </summary>
        private void OnChannelSelectionClick(object sender, EventArgs e)
        {
            if (m_operation.GetPrimaryInputPort().Extent == null)
                return;

            // No dialog is shown when no channels are available.
            ChannelIdentifier[] availableChannels = StorageFactory.FindChannels(m_operation.InputPorts[0]).ToArray();
            if (availableChannels.Length == 0)
                return;
            string[] mlChannels = m_mlOperation.Configuration.ChannelInfos.Select(info => info.Name).ToArray();
            // Each stored id maps to the available channel with the same Id, or to null when none
            // matches. With no stored channels, the dialog gets an array of nulls, one per
            // configured channel.
            ChannelIdentifier[] preSelection = m_mlOperation.Channels?.Select(chRef => availableChannels.FirstOrDefault(ch => ch.Id == chRef.Id)).ToArray() ?? new ChannelIdentifier[mlChannels.Length];  

            imageML_deprecated.IlastikChannelMatchingForm channelSelection = new imageML_deprecated.IlastikChannelMatchingForm(m_operation, mlChannels, preSelection, availableChannels, m_operation.GetPrimaryInputPort());
            channelSelection.StartPosition = FormStartPosition.CenterScreen;
            // Cancelling leaves the channels, the warning and the preview unchanged.
            if (channelSelection.ShowDialog() == DialogResult.OK)
            {
                InputId[] selectedChannels = channelSelection.MatchResult.Select(x => (InputId)x).ToArray();
                if (!InputId.AreEqual(m_mlOperation.Channels, selectedChannels))
                    m_mlOperation.Channels = selectedChannels;

                // Confirming the dialog counts as a user choice, so the warning is cleared even
                // when the channels stay the same.
                m_mlOperation.AutoMatchingWarning = false;
                m_operation.NotifyPropertiesChanged();

                if (m_updatePreview != null)
                    m_updatePreview();
            }
        }

        /// <summary>
        /// Assigns channels from the latest available channels by each configured channel's Index,
        /// and marks the operation with a warning when some index could not be matched.
        /// </summary>
        public void PerformChannelMatching()
        {
            if (m_operation == null || m_mlOperation.Configuration == null)
                return;
            var availableChannels = StorageFactory.FindLatestChannels(m_operation.GetPrimaryInputPort()).ToArray();
            if (availableChannels.Length == 0)
                return;

            bool giveWarning = false;
            int[] channelIndices = m_mlOperation.Configuration.ChannelInfos?.Select(info => info.Index).ToArray()
                 ?? new int[0];
            // Example: configured indices {0, 1, 4} with 3 available channels give channels 0, 1
            // and 2, because index 4 is out of range, takes the last channel and sets the warning.
            InputId[] newChannels = channelIndices.Select(chIdx =>
            {
                if (chIdx >= 0 && chIdx < availableChannels.Length)
                    return (InputId)availableChannels[chIdx];
                else
                {
                    giveWarning = true;
                    return (InputId)availableChannels[availableChannels.Length - 1];
                }

            }).ToArray();

            // When the matched channels equal the current ones, nothing happens, including the
            // warning.
            if (!InputId.AreEqual(m_mlOperation.Channels, newChannels))
            {
                // The flag stays set only around the assignment; finally clears it even if the
                // assignment throws.
                m_suppressUpdateAdapter = true;
                try
                {
                    m_mlOperation.Channels = newChannels; // trigger rerun of preview after this
                }
                finally
                {
                    m_suppressUpdateAdapter = false;
                }
                // Forced because the count can be unchanged while the buttons must show the new
                // channels.
                UpdateChannelSelection(forceRebuild: true);

                if (giveWarning)
                {
                    m_mlOperation.AutoMatchingWarning = true;
                    m_operation.NotifyPropertiesChanged();
                }
            }
        }

        /// <summary>
        /// Keeps the controls in step with the pipeline: it refreshes and auto-fills adapters or,
        /// without adapters, re-matches when stored channels are no longer in the input.
        /// </summary>
        public void OnPipelineChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            if (m_suppressUpdateAdapter)
                return;

            // When called off the control's thread, the handler reposts itself with BeginInvoke
            // and returns.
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

                    // Only adapters that still allow auto-selection and have no selection are
                    // filled. Adapter i takes available channel i, clamped to the last one, so
                    // with 3 adapters and 2 channels the third adapter gets channel 1.
                    if (adapter.CanAutoSelect && availableChannels.Length > 0)
                    {
                        var selectedChannel = adapter.GetSelectedChannels();
                        if (selectedChannel.Length == 0)
                            adapter.SetSelectedChannels(new ChannelIdentifier[] { availableChannels[Math.Min(i, availableChannels.Length - 1)] });
                    }
                }
            }
            else
            {
                // No adapters means the matching-button layout is shown, or no layout has been
                // built yet.
                var primartyInputPort = m_operation?.GetPrimaryInputPort();

                if(m_mlOperation?.Channels != null)
                {
                    // Re-matches when any stored channel Id is missing from the primary input
                    // extent's channels.
                    if (m_operation?.InputPorts != null && primartyInputPort.Extent != null && !m_mlOperation.Channels.All(chan => primartyInputPort.Extent.Channels.Any(chanIdentifier => chanIdentifier.Id == chan.Id)))
                    {
                        PerformChannelMatching();

                        // Set after the matching, so the warning holds even when
                        // PerformChannelMatching found nothing to change; no property notification
                        // is raised here.
                        m_mlOperation.AutoMatchingWarning = true;
                    }
                }
            }
        }       

        /// <summary>
        /// Pushes the operation's channels back into the adapters, one per index, when both have
        /// the same length; otherwise it does nothing.
        /// </summary>
        public void RefreshAdapater()
        {
            if (m_mlOperation.Channels == null || m_adapterList.Count != m_mlOperation.Channels.Length)
                return; //should never happen
            
            for (int i = 0; i < m_adapterList.Count; i++)
            {
                var actualChannels = m_adapterList[i].GetSelectedChannels();
                // Adapters already holding exactly the stored channel are left alone, avoiding a
                // needless SetSelectedChannels.
                if (actualChannels.Length != 1 || actualChannels[0].Id != m_mlOperation.Channels[i].Id)
                    m_adapterList[i].SetSelectedChannels(new InputId[] { m_mlOperation.Channels[i]});
            }
        }

        /// <summary>
        /// Hides Component.Dispose, so a call through a Control, Component or IDisposable reference
        /// skips it; that is why Dispose(bool) also removes the handler.
        /// </summary>
        public void Dispose()
        {
            if ((m_experiment != null) && (m_experiment.Pipeline!= null))
            {
                m_experiment.Pipeline.Changed -= OnPipelineChanged;
            }

            base.Dispose();
           

        }

        /// <summary>
        /// When disposing explicitly, removes the pipeline handler and disposes the container that
        /// owns the tooltip.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (m_experiment != null) && (m_experiment.Pipeline != null))
            {
                m_experiment.Pipeline.Changed -= OnPipelineChanged;
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the outer table with the caption label in column 0 and the channel panel in
        /// column 1. The "Match channels..." button is created and wired here, but only
        /// UpdateChannelSelection places it into the panel.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ClientSize = new Size(800, 450);
            m_channelSelectionPanel = new TableLayoutPanel();
            mainPanel = new TableLayoutPanel();
            m_channelLabel = new Label();
            m_multiChannelSelectionButton = new Button();
            toolTip1 = new ToolTip(components);
            Text = "ScikitMultiChannelSelector";
            // 
            // mainPanel
            // 
            mainPanel.AutoSize = true;
            mainPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            mainPanel.ColumnCount = 4;
            mainPanel.ColumnStyles.Add(new ColumnStyle());
            mainPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            mainPanel.Controls.Add(m_channelSelectionPanel, 1, 0);
            mainPanel.Controls.Add(m_channelLabel, 0, 0);
            mainPanel.Dock = DockStyle.Fill;
            mainPanel.Location = new Point(0, 0);
            mainPanel.Margin = new Padding(0);
            mainPanel.Padding = new Padding(0);
            mainPanel.Name = "mainPanel";
            mainPanel.RowCount = 4;
            mainPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 33F));
            mainPanel.Size = new Size(316, 117);
            mainPanel.TabIndex = 0;
            // 
            // m_channelSelectionPanel
            // 
            m_channelSelectionPanel.AutoSize = true;
            m_channelSelectionPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_channelSelectionPanel.ColumnCount = 1;
            m_channelSelectionPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            m_channelSelectionPanel.Dock = DockStyle.Fill;
            m_channelSelectionPanel.Location = new Point(74, 59);
            m_channelSelectionPanel.Name = "m_channelSelectionPanel";
            m_channelSelectionPanel.Padding = new Padding(0, 0, 6, 0);
            m_channelSelectionPanel.RowCount = 1;
            m_channelSelectionPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 33F));
            m_channelSelectionPanel.Size = new Size(112, 27);
            m_channelSelectionPanel.TabIndex = 13;
            // 
            // m_channelLabel
            // 
            m_channelLabel.Dock = DockStyle.Fill;
            m_channelLabel.Location = new Point(3, 56);
            m_channelLabel.Name = "m_channelLabel";
            m_channelLabel.Padding = new Padding(4, 0, 0, 2);
            m_channelLabel.Size = new Size(65, 33);
            m_channelLabel.TabIndex = 10;
            m_channelLabel.Text = "Channels:";
            m_channelLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_multiChannelSelectionButton
            // 
            m_multiChannelSelectionButton.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_multiChannelSelectionButton.AutoSize = true;
            m_multiChannelSelectionButton.Location = new Point(0, 0);
            m_multiChannelSelectionButton.Margin = new Padding(0, 3, 4, 3);
            m_multiChannelSelectionButton.Name = "m_multiChannelSelectionButton";
            m_multiChannelSelectionButton.Size = new Size(75, 23);
            m_multiChannelSelectionButton.TabIndex = 0;
            m_multiChannelSelectionButton.Text = "Match channels...";
            m_multiChannelSelectionButton.Click += OnChannelSelectionClick;
            // 
            // ClassifierMultiChannelSelector
            // 
            AutoSize = true;
            Controls.Add(mainPanel);
            Name = "ScikitMultiChannelSelector";
            Size = new Size(189, 89);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
