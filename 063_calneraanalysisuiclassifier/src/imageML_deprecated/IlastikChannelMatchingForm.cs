/*
 * Lets the user pair each channel name of an imported classifier with one channel of the
 * operation's image set. The constructor adds one row per name below the designer's header row,
 * with the name as a label in column 1 and a single-selection channel control in column 3,
 * preselecting the proposed match at the same index. Each selection change rechecks all adapters
 * and enables the finish button only when every adapter has a channel. On close, each control's
 * chosen channel is collected into MatchResult.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using calnera.analysis.core;
using calnera.analysis.ui.settings;
using BrowserControls;
using System.Linq;

namespace calnera.analysis.ui.classifier.imageML_deprecated {
    public partial class IlastikChannelMatchingForm : WizardDialog {

        private Operation m_operation;
        public string[] m_classifierChannelNames { get; internal set; }

        public ChannelIdentifier[] MatchResult;
        List<IDisposable> m_resources = new List<IDisposable>();

        public IlastikChannelMatchingForm(Operation operation, string[] classifierChannelNames, ChannelIdentifier[] channelMatches, ChannelIdentifier[] experimentChannelRange, InputPort inputPort) {

            InitializeComponent();

            m_operation = operation;

            m_classifierChannelNames = classifierChannelNames;

            m_channelAdapters = new List<InputPortChannelSelectionAdapter>();

            int n = 0;

            // Rows 0 and 1 come from the designer, with the column headers in row 1, so channel
            // rows start at 2. The designer's rows 2 and 3 get fixed 30-pixel heights and later
            // rows are appended; for three names, rows 2 and 3 are reused and row 4 is added.
            var row = 2;

            foreach (var c in this.m_classifierChannelNames) {
                if (tableLayoutPanel1.RowStyles.Count > row)
                    tableLayoutPanel1.RowStyles[row] = new RowStyle(SizeType.Absolute, 30);
                else {
                    tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
                    tableLayoutPanel1.RowCount++;
                }

                var label = new Label();
                label.Dock = DockStyle.Fill;
                label.Text = c;
                label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                this.tableLayoutPanel1.Controls.Add(label, 1, row);

                var control = new ChannelSelectionControl();
                control.Dock = DockStyle.Fill;
                control.Margin = new Padding(3, 4, 3, 4);
                var selector = new InputPortChannelSelectionAdapter(control);
                selector.AllowMultiSelection = false;
                selector.SetSource(this.m_operation);
                // Proposals are matched by position, so a name past the end of channelMatches gets
                // no preselection call, and a null proposal clears the selection.
                if (n < channelMatches.Length) {
                    if (channelMatches[n] != null) {
                        selector.SetSelectedChannels(new ChannelIdentifier[] { channelMatches[n] });
                    }
                    else
                        selector.SetSelectedChannels((IEnumerable<InputId>)null);
                }
                selector.SelectionChanged += ChannelAdapter_SelectionChanged;

                this.m_channelAdapters.Add(selector);

                this.tableLayoutPanel1.Controls.Add(control, 3, row);

                ++row;
                ++n;
            }
            // A trailing zero-height row follows the last channel row.
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 0));
            this.tableLayoutPanel1.RowCount++;

            this.ButtonPanel.FinishButton.DialogResult = DialogResult.OK;
            this.ButtonPanel.CancelButton.DialogResult = DialogResult.Cancel;

            // The adapters are updated only after all rows exist. The handler is then run once, so
            // the finish button starts disabled unless every channel already has a match.
            this.m_channelAdapters.ForEach(adapter => adapter.Update());
            ChannelAdapter_SelectionChanged(this, EventArgs.Empty);
        }

        private List<InputPortChannelSelectionAdapter> m_channelAdapters;

        private void ChannelAdapter_SelectionChanged(object sender, EventArgs e) {

            var allSelected = true;
            foreach (var adapter in this.m_channelAdapters) {
                var selectedChannels = adapter.GetSelectedChannels();
                // A null or empty selection counts as unmatched and keeps the finish button
                // disabled.
                if ((selectedChannels == null) || (selectedChannels.Length == 0))
                {
                    allSelected = false;
                }
            }

            this.ButtonPanel.FinishButton.Enabled = allSelected;
        }

        protected override void OnLayout(LayoutEventArgs levent) {
            base.OnLayout(levent);

            var bottom = this.InfoPanel.Bottom;
        }

        protected override void OnFormClosed(FormClosedEventArgs e) {
            List<ChannelIdentifier> matches = new List<ChannelIdentifier>();
            // Only the selection controls are read and the labels are skipped. The controls were
            // added in name order, so MatchResult[i] belongs to m_classifierChannelNames[i]; a
            // control with no selection adds the default value, and this also runs when the dialog
            // is cancelled.
            foreach(var ctrl in this.tableLayoutPanel1.Controls) {
                if(ctrl is ChannelSelectionControl chCtrl) {
                    matches.Add(chCtrl.GetSelectedChannels().FirstOrDefault());

                }
            }
            MatchResult = matches.ToArray();
            base.OnFormClosed(e);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            foreach (var item in this.m_resources)
                item.Dispose();
            base.Dispose(disposing);
        }
    }
}
