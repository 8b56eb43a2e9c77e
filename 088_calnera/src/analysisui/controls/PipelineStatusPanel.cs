/*
 * Shows the state of an analysis pipeline as a strip holding a status icon and text, a step label
 * and a thin progress bar, all fed by a PipelineStatusModel built from the experiment adapter. The
 * model raises UpdateUIRequested and ProgressChanged, and each handler passes a refresh method to
 * BrowserUI.RunUI, which reads the model and sets the controls. While the status is Error or
 * Warning the status button shows a drop-down arrow. Opening it rebuilds one menu item per entry
 * in the model's Details, and clicking an item looks up its operation and scrolls the matching
 * part of the shared PipelineControl into view. Dispose detaches from the model and then disposes
 * it.
 */
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisui.Resources;
using BrowserControls;
using TeltaTec.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace calnera.analysisui.controls
{
    internal class PipelineStatusPanel : UserControl
    {
        /// <summary>
        /// Owned by this panel: created in the constructor and disposed and nulled in Dispose.
        /// </summary>
        private PipelineStatusModel m_model;
        /// <summary>
        /// Supplied by the caller and not owned here; used only to find an operation's part and
        /// scroll it into view.
        /// </summary>
        private PipelineControl m_pipelineControl;

        #region Component Designer generated code

        private System.ComponentModel.IContainer components;
        private ProgressBar m_progressBar;
        private BrowserToolStrip m_toolstrip;
        private ToolStripLabel m_stepLabel;
        private TableLayoutPanel layout;
        private ToolStripDropDownButton m_statusText;

        #endregion

        #region Constructor

        public PipelineStatusPanel(IExperimentAdapter experimentAdapter, PipelineControl pipelineControl)
        {
            m_model = new PipelineStatusModel(experimentAdapter);
            InitializeComponent();
            this.m_pipelineControl = pipelineControl;

            m_statusText.ShowDropDownArrow = false;
            // Placeholder item so the button has a drop-down at all;
            // m_expandButton_DropDownOpening clears it and adds fresh items on each opening.
            m_statusText.DropDownItems.Add("No errors or warnings.");

            m_toolstrip.Renderer = new PipelineStatusPanelToolStripRenderer();
            // In the two-column table the first column takes 100 percent, so the status button
            // fills the width, and the second column is set to an absolute width of 1.
            m_toolstrip.LayoutStyle = ToolStripLayoutStyle.Table;
            TableLayoutSettings settings = m_toolstrip.LayoutSettings as TableLayoutSettings;
            settings.ColumnCount = 2;
            settings.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            settings.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 1));

            m_statusText.ImageAlign = ContentAlignment.MiddleLeft;
            m_statusText.TextAlign = ContentAlignment.MiddleLeft;
            m_statusText.Dock = DockStyle.Fill;
            m_stepLabel.Dock = DockStyle.Fill;

            // Both subscriptions are removed in Dispose before the model itself is disposed.
            m_model.UpdateUIRequested += OnModel_UpdateUIRequested;
            m_model.ProgressChanged += OnModel_ProgressChanged;
        }


        /// <summary>
        /// Model cleanup runs whatever the value of disposing; nulling the field makes a second
        /// call skip it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_model != null)
            {
                m_model.ProgressChanged -= OnModel_ProgressChanged;
                m_model.UpdateUIRequested -= OnModel_UpdateUIRequested;

                m_model.Dispose();
                m_model = null;
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Constructor

        private void OnModel_ProgressChanged(object sender, EventArgs e)
        {
            // Only the progress bar and status text are refreshed for this event; UpdateIRequested
            // leads to the full refresh in UpdateUI.
            BrowserUI.RunUI(UpdateProgress);
        }

        private void OnModel_UpdateUIRequested(object sender, EventArgs e)
        {
            BrowserUI.RunUI(UpdateUI);
        }

        /// <summary>
        /// A null StatusText or StepText becomes an empty string, and a null StepText also hides
        /// the step label; the icon and progress are then refreshed from the same model state.
        /// </summary>
        private void UpdateUI()
        {
            m_statusText.Text = m_model.StatusText ?? string.Empty;
            // The arrow is shown for Error and Warning only, and the custom renderer draws the
            // button background only while the arrow is shown.
            m_statusText.ShowDropDownArrow = m_model.Status == PipelineStatus.Error || m_model.Status == PipelineStatus.Warning;
            m_stepLabel.Visible = m_model.StepText != null;
            m_stepLabel.Text = m_model.StepText ?? string.Empty;

            UpdateStatusImage();
            UpdateProgress();
        }

        /// <summary>
        /// Warning and Error get their own icons, the four in-progress states share the running
        /// icon, Finished gets the success icon, and ReadyToRun or any other value gets no icon.
        /// </summary>
        private void UpdateStatusImage()
        {
            Image img = null;
            switch (m_model.Status)
            {
                case PipelineStatus.Warning:
                    img = Images16.Warning;
                    break;
                case PipelineStatus.Error:
                    img = OperationPartResources.error_16;
                    break;
                case PipelineStatus.Running:
                case PipelineStatus.Stopping:
                case PipelineStatus.Resetting:
                case PipelineStatus.Reverting:
                    img = OperationPartResources.running;
                    break;
                case PipelineStatus.Finished:
                    img = OperationPartResources.success_16;
                    break;
                case PipelineStatus.ReadyToRun:
                default:
                    img = null;
                    break;
            }

            var currentImage = m_statusText.Image;
            if (currentImage != img)
            {
                m_statusText.Image = img;
            }
            if (currentImage != null)
            {
                currentImage.Dispose();
            }
        }

        private void UpdateProgress()
        {
            var status = m_model.Status;
            // Stopping is left out here, so during Stopping the running icon is shown but the bar
            // is hidden.
            m_progressBar.Visible = status == PipelineStatus.Running || status == PipelineStatus.Resetting || status == PipelineStatus.Reverting;
            // Taken straight from the model; a ProgressBar throws ArgumentOutOfRangeException for
            // a value outside Minimum..Maximum, 0..100 unless changed.
            m_progressBar.Value = m_model.Progress;
            m_statusText.Text = m_model.StatusText;
        }

        #region Error and Warning DropDownMenu

        /// <summary>
        /// Turns off rounded edges and skips the drop-down button background while its arrow is
        /// hidden, so outside Error and Warning the status button draws like a plain label.
        /// </summary>
        private class PipelineStatusPanelToolStripRenderer : ToolStripProfessionalRenderer
        {
            public PipelineStatusPanelToolStripRenderer() : base()
            {
                this.RoundedEdges = false;
            }

            protected override void OnRenderDropDownButtonBackground(ToolStripItemRenderEventArgs e)
            {
                var button = e.Item as ToolStripDropDownButton;
                if (button != null && !button.ShowDropDownArrow)
                {
                    return;
                }
                base.OnRenderDropDownButtonBackground(e);
            }
        }

        /// <summary>
        /// The icon is the error icon when IsError is true and the warning icon otherwise; the text
        /// joins the name and message, so operation "Filter" with message "No input" reads "Filter:
        /// No input". The Tag keeps the operation identifier, which OnMessage_Click reads back.
        /// </summary>
        public ToolStripMenuItem AsMenuItem(PipelineStatusEntry detailRow, EventHandler clickHandler)
        {
            Bitmap img = detailRow.IsError ? OperationPartResources.error_16 : Images16.Warning;
            ToolStripMenuItem menuItem = new ToolStripMenuItem(detailRow.OperationName + ": " + detailRow.Message, img, clickHandler);
            menuItem.Tag = detailRow.OperationIdentifier;
            return menuItem;
        }

        /// <summary>
        /// Returns without doing anything when the sender has no non-empty string Tag, when the
        /// pipeline has no operation with that identifier, or when PipelineControl has no part for
        /// it.
        /// </summary>
        private void OnMessage_Click(object sender, EventArgs e)
        {
            var menuItem = sender as ToolStripItem;
            var id = menuItem?.Tag as string;
            if (string.IsNullOrEmpty(id))
            {
                return;
            }

            var op = m_model.Experiment.Pipeline.GetOperation(id);
            if (op == null)
            {
                return;
            }
            var part = m_pipelineControl.FindPipelinePart(op);
            if (part != null)
            {
                m_pipelineControl.ScrollControlIntoView(part.ViewPartControl);
            }

        }

        #endregion

        /// <summary>
        /// Rebuilt on every opening so the list matches the current Details; an empty Details
        /// leaves the menu with no items.
        /// </summary>
        private void m_expandButton_DropDownOpening(object sender, EventArgs e)
        {
            m_statusText.DropDownItems.Clear();
            ToolStripMenuItem[] items = m_model.Details.Select(x => AsMenuItem(x, OnMessage_Click)).ToArray();
            m_statusText.DropDownItems.AddRange(items);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        [
        SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Designer")]
        private void InitializeComponent()
        {
            this.m_progressBar = new System.Windows.Forms.ProgressBar();
            this.m_toolstrip = new BrowserControls.BrowserToolStrip();
            this.m_statusText = new System.Windows.Forms.ToolStripDropDownButton();
            this.m_stepLabel = new System.Windows.Forms.ToolStripLabel();
            this.layout = new System.Windows.Forms.TableLayoutPanel();
            this.m_toolstrip.SuspendLayout();
            this.layout.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_progressBar
            // 
            this.m_progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.m_progressBar.BackColor = System.Drawing.SystemColors.Window;
            this.m_progressBar.Location = new System.Drawing.Point(0, 25);
            this.m_progressBar.Margin = new System.Windows.Forms.Padding(0);
            this.m_progressBar.Name = "m_progressBar";
            this.m_progressBar.Size = new System.Drawing.Size(150, 2);
            this.m_progressBar.TabIndex = 0;
            // 
            // m_toolstrip
            // 
            this.m_toolstrip.BackColor = System.Drawing.SystemColors.Control;
            this.m_toolstrip.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_toolstrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_toolstrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.m_statusText, this.m_stepLabel });
            this.m_toolstrip.Location = new System.Drawing.Point(0, 0);
            this.m_toolstrip.Name = "m_toolstrip";
            this.m_toolstrip.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
            this.m_toolstrip.Size = new System.Drawing.Size(150, 25);
            this.m_toolstrip.TabIndex = 7;
            this.m_toolstrip.Text = "plainColorToolStrip1";
            // 
            // m_statusText
            // 
            this.m_statusText.Image = calnera.analysisui.Properties.Resources.Analysis16;
            this.m_statusText.Margin = new System.Windows.Forms.Padding(0, 1, 0, 1);
            this.m_statusText.Name = "m_statusText";
            this.m_statusText.ShowDropDownArrow = false;
            this.m_statusText.Size = new System.Drawing.Size(58, 23);
            this.m_statusText.Text = "status";
            this.m_statusText.DropDownOpening += new System.EventHandler(this.m_expandButton_DropDownOpening);
            // 
            // m_stepLabel
            // 
            this.m_stepLabel.Margin = new System.Windows.Forms.Padding(0, 1, 0, 1);
            this.m_stepLabel.Name = "m_stepLabel";
            this.m_stepLabel.Size = new System.Drawing.Size(24, 23);
            this.m_stepLabel.Text = "1/1";
            // 
            // layout
            // 
            this.layout.AutoSize = true;
            this.layout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.layout.ColumnCount = 1;
            this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layout.Controls.Add(this.m_toolstrip, 0, 0);
            this.layout.Controls.Add(this.m_progressBar, 0, 1);
            this.layout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layout.Location = new System.Drawing.Point(0, 0);
            this.layout.Name = "layout";
            this.layout.RowCount = 2;
            this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 2F));
            this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.layout.Size = new System.Drawing.Size(150, 27);
            this.layout.TabIndex = 8;
            // 
            // PipelineStatusPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.layout);
            this.MinimumSize = new System.Drawing.Size(150, 0);
            this.Name = "PipelineStatusPanel";
            this.Size = new System.Drawing.Size(150, 27);
            this.m_toolstrip.ResumeLayout(false);
            this.m_toolstrip.PerformLayout();
            this.layout.ResumeLayout(false);
            this.layout.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

    }
}
