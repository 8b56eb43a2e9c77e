/*
 * A modal dialog where the user picks how a set of files is imported and where the results go.
 * Assigning ImportProblem drives everything. It fills the summary line, rebuilds the scenario list
 * from a fixed sequence of candidates filtered by each scenario's Matches, and builds the "more
 * options" menu. Selecting a list entry writes the scenario back into the import problem. OK, or a
 * double click while OK is enabled, closes with DialogResult.OK once OverwritePrompt agrees. The
 * file-information view re-analyses the problem and rebuilds the dialog, cancelling it if no files
 * remain.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;


namespace importhandler.dialogs
{
	internal class ScenarioSelectionDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Created in the constructor, not by the designer; hidden when the problem imports as
        /// objects.
        /// </summary>
        private controls.ImportTargetControl m_targetEditor = null;
        /// <summary>
        /// Must be assigned before any scenario selection or OK click, since the handlers
        /// dereference it without a null check.
        /// </summary>
        private importexportcore.util.ImportProblem m_importProblem = null;
        /// <summary>
        /// Label in the button panel whose context menu is rebuilt by InitMoreOptions.
        /// </summary>
        private controls.ContextMenuLabel m_moreOptionsLabel;

		private System.ComponentModel.IContainer components;
        private BrowserControls.DialogButtonPanel m_buttonPanel;
        private System.Windows.Forms.Button m_cancelButton;
        private System.Windows.Forms.Button m_okButton;
        private controls.ImportScenarioListview m_scenarioListView;
        private System.Windows.Forms.ImageList m_scenarioImages;
        private System.Windows.Forms.LinkLabel showMoreLink;
        private System.Windows.Forms.Label m_summary;
        private System.Windows.Forms.TableLayoutPanel m_contentPanel;
        private BrowserControls.InfoPanel infoPanel1;


        /// <summary>
        /// The scenario list and target editor are added in code to rows 1 and 2 of the content
        /// panel, each spanning both columns. Row 0 holds the designer's summary and details link.
        /// The target editor receives the OK button reference.
        /// </summary>
        public ScenarioSelectionDialog()
		{
			InitializeComponent();

            m_scenarioListView = new controls.ImportScenarioListview();
            m_scenarioListView.ItemDoubleClick += new System.EventHandler(handleScenarioDoubleClick); 
            m_scenarioListView.ItemSelect += new System.EventHandler(handleScenarioChange); 

            m_scenarioListView.Dock = System.Windows.Forms.DockStyle.Fill;

            m_targetEditor = new controls.ImportTargetControl();
            m_targetEditor.Dock = DockStyle.Fill;
            m_targetEditor.Margin = new System.Windows.Forms.Padding(0,8,0,0);
            m_targetEditor.OkButton = m_okButton;

            m_contentPanel.Controls.Add(m_scenarioListView, 0, 1);
            m_contentPanel.Controls.Add(m_targetEditor, 0, 2);

            m_contentPanel.SetColumnSpan(m_scenarioListView, 2);
            m_contentPanel.SetColumnSpan(m_targetEditor, 2);

            m_moreOptionsLabel = new controls.ContextMenuLabel("more options");
            m_moreOptionsLabel.Anchor = AnchorStyles.Left;
            m_buttonPanel.Controls.Add(m_moreOptionsLabel);

            m_scenarioListView.TabIndex = 1;
            m_targetEditor.TabIndex = 2;

            //hide gzip checkbox when user wants SIS JPEG compression
            if (calnera.browser.importexport.Preferences.UseSaveJPEGCompressedSISFile)
                m_targetEditor.HideGZIPCheckbox();
         }


        /// <summary>
        /// In channel mode the target settings are revalidated whenever the selected scenario
        /// changes, because channel import depends on the scenario.
        /// </summary>
        private void handleScenarioChange(object sender, EventArgs e)
        {
            m_importProblem.ImportScenario = m_scenarioListView.SelectedItem;
         
            if (m_targetEditor.Mode == TargetFileScopeEditorMode.ChannelMode)
            {
                m_targetEditor.ValidateImportAsChannelScenario();
            }
        }


        /// <summary>
        /// Gets or sets the ImportProblem to be handled by this dialog.
        /// </summary>
        public importexportcore.util.ImportProblem ImportProblem
        {
            get { return m_importProblem; }
            // The value must not be null, because AsObjects is read immediately. The summary is
            // updated first, then the scenarios, then the menu, so InitMoreOptions sees the target
            // editor already configured.
            set 
            { 
                m_importProblem = value;

                if (m_importProblem.AsObjects)
                    m_targetEditor.Visible = false;
                else
                      m_targetEditor.ImportProblem = value;
               

                UpdateSummary();
                InitImportScenarios();
                InitMoreOptions(value);
            }
        }

        /// <summary>
        /// Falls back to the default simple scenario when nothing is selected, so callers never
        /// receive null from here.
        /// </summary>
        public importexportcore.ImportScenario getSelectedScenario()
        {
            importexportcore.ImportScenario scenario = m_scenarioListView.SelectedItem;

            if (scenario == null)
                scenario = importexportcore.SimpleImportScenarios.Default;

            return scenario;
        }



        public bool UseGZIP
        {
            get 
            {  
                return m_targetEditor.UseGZIP; 
            }
            // Rechecks the preference because the setter may run after construction.
            set 
            { 
                //hide gzip checkbox when user wants SIS JPEG compression
                if (calnera.browser.importexport.Preferences.UseSaveJPEGCompressedSISFile)
                    m_targetEditor.HideGZIPCheckbox();

                m_targetEditor.UseGZIP = value; 
            }
        }


        /// <summary>
        /// Marking the event handled stops the default help handling after the context help is
        /// shown.
        /// </summary>
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            BrowserControls.ContextHelpProvider.ShowHelp(3306);
            hevent.Handled = true;
        }


        /// <summary>
        /// Selects the first scenario again once the form is visible.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown (e);
            m_scenarioListView.SelectFirst();
        }


        /// <summary>
        /// The call order below is the display order; scenarios that do not match the problem are
        /// skipped inside AddScenario. A null problem or an empty file list leaves the list empty.
        /// </summary>
        private void InitImportScenarios()
        {
            m_scenarioListView.RemoveAll();

            if (m_importProblem == null)
                return;

            if (m_importProblem.ImportInfoList.Count == 0)
                return;

            AddScenario(importexportcore.SimpleImportScenarios.Default);
            AddScenario(importexportcore.SimpleImportScenarios.AsPlanes);
            AddScenario(importexportcore.SimpleImportScenarios.AsFrames);
            AddScenario(importexportcore.SimpleImportScenarios.AsChannels);

            AddScenario(InteractiveImportScenarios.SelectScope);
            AddScenario(InteractiveImportScenarios.SelectScopesAsWells);

            AddScenario(importexportcore.ComplexImportScenarios.ScopesAsPlanes);
            AddScenario(importexportcore.ComplexImportScenarios.ScopesAsFrames);
            AddScenario(importexportcore.ComplexImportScenarios.ScopesAsChannels);
            AddScenario(importexportcore.ComplexImportScenarios.ScopesAsScopes);
            AddScenario(importexportcore.ComplexImportScenarios.StitchWellFields);
            AddScenario(importexportcore.ComplexImportScenarios.ScopesAsScopesAdditional);

            AddScenario(InteractiveImportScenarios.AsGrid);
            AddScenario(InteractiveImportScenarios.Custom);

            AddScenario(InteractiveImportScenarios.TileSorter);

            m_scenarioListView.SelectFirst();
        }


        /// <summary>
        /// Example: 12 files with equal widths, differing heights and differing channel counts give
        /// "12 " plus the lower-cased image name, then ", varying height, varying channel count".
        /// Width/height produce exactly one phrase; the plane, frame and channel phrases are each
        /// independent.
        /// </summary>
        private void UpdateSummary()
        {
            if (m_importProblem == null)
            {
                m_summary.Text = string.Empty;
            }
            else
            {
                if (m_importProblem.ImportInfoList.Count == 0)
                {
                    m_summary.Text = "No images available for import.";
                }
                else
                {
                    StringBuilder summaryText = new StringBuilder();

                    summaryText.Append(m_importProblem.ImportInfoList.Count.ToString());
                    summaryText.Append(" " + importexportcore.ImportScenarioText.GetImageName(m_importProblem).ToLower());
                    if (m_importProblem.sameWidth && m_importProblem.sameHeight)
                        summaryText.Append(", same width and height");
                    else if (!m_importProblem.sameWidth && !m_importProblem.sameHeight)
                        summaryText.Append(", varying width and height");
                    else if (!m_importProblem.sameWidth)
                        summaryText.Append(", varying width");
                    else
                        summaryText.Append(", varying height");

                    if (!m_importProblem.samePlanes)
                        summaryText.Append(", varying plane count");

                    if (!m_importProblem.sameFrames)
                        summaryText.Append(", varying time point count");

                    if (!m_importProblem.sameChannels)
                        summaryText.Append(", varying channel count");

                    m_summary.Text = summaryText.ToString();
                }
            }
        }


        /// <summary>
        /// A missing image is looked up by key and stored on the scenario object itself, so later
        /// calls find it already set. The list receives a per-problem instance from CreateInstance,
        /// not the shared scenario.
        /// </summary>
        private void AddScenario(importexportcore.ImportScenario scenario)
        {
            if (scenario == null)
                return;

            if (!scenario.Matches(m_importProblem))
                return;

            if (scenario.Image == null && scenario.ImageKey != null && m_scenarioImages.Images.ContainsKey(scenario.ImageKey))
                scenario.Image = m_scenarioImages.Images[scenario.ImageKey];

            m_scenarioListView.AddScenario(scenario.CreateInstance(m_importProblem));
        }


        /// <summary>
        /// Reached from both the Details link and the menu entry. After the information dialog
        /// closes the problem is re-analysed, since files may have been removed, and the summary
        /// and list are rebuilt to match.
        /// </summary>
        private void handleDetailedInformations(object sender, EventArgs e)
        {
            if (m_importProblem == null)
                return;

            if (m_importProblem.ImportInfoList == null)
                return;

            DetailedFileInformations detailedInformations = new DetailedFileInformations(m_importProblem.ImportInfoList);
            detailedInformations.StartPosition = FormStartPosition.CenterParent;
            detailedInformations.ShowDialog(this);

            new importexportcore.util.ImportProblemAnalyzer(calnera.browser.importexport.ImportExportCore.MediaHandlerRegistry).Update(m_importProblem);

            UpdateSummary();
            InitImportScenarios();

            // With no files left there is nothing to import, so the dialog closes as cancelled.
            if (m_importProblem.ImportInfoList.Count == 0)
            {
                DialogResult = DialogResult.Cancel;
                Close();
            }
        }


        private void handleOkClicked(object sender, System.EventArgs e)
        {
            // Declining the overwrite prompt leaves the dialog open.
            if (!OverwritePrompt.Prompt(this, m_importProblem))
                return;

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

         
        private void handleScenarioDoubleClick(object sender, EventArgs e)
        {
            //double click on scenario = ok click

            if (m_okButton.Enabled)
              handleOkClicked(sender, e);
            
        }



        /// <summary>
        /// Object imports get an empty menu; otherwise the target editor's own menu is reused with
        /// a separator. Both end with the file-information entry.
        /// </summary>
        private void InitMoreOptions(importexportcore.util.ImportProblem importProblem)
        {
            if (importProblem.AsObjects)
                m_moreOptionsLabel.ContextMenuStrip = new ContextMenuStrip();
            else
            {
                m_moreOptionsLabel.ContextMenuStrip = m_targetEditor.MoreOptionsContextMenu;
                m_moreOptionsLabel.ContextMenuStrip.Items.Add(new ToolStripSeparator());
            }
            EventHandler handleDetailedInformationsClicked = new EventHandler(handleDetailedInformations);
            m_moreOptionsLabel.ContextMenuStrip.Items.Add("Show file information...", null, handleDetailedInformationsClicked);
        }



  		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only designer components are disposed here; controls are released by the base form.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		} 

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScenarioSelectionDialog));
            this.m_buttonPanel = new BrowserControls.DialogButtonPanel();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_scenarioImages = new System.Windows.Forms.ImageList(this.components);
            this.showMoreLink = new System.Windows.Forms.LinkLabel();
            this.m_summary = new System.Windows.Forms.Label();
            this.m_contentPanel = new System.Windows.Forms.TableLayoutPanel();
            this.infoPanel1 = new BrowserControls.InfoPanel();
            this.m_buttonPanel.SuspendLayout();
            this.m_contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_buttonPanel
            // 
            this.m_buttonPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_buttonPanel.Controls.Add(this.m_cancelButton);
            this.m_buttonPanel.Controls.Add(this.m_okButton);
            this.m_buttonPanel.Dock = System.Windows.Forms.DockStyle.None;
            this.m_buttonPanel.Location = new System.Drawing.Point(0, 542);
            this.m_buttonPanel.Name = "m_buttonPanel";
            this.m_buttonPanel.Size = new System.Drawing.Size(544, 43);
            this.m_buttonPanel.TabIndex = 1;
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Location = new System.Drawing.Point(446, 10);
            this.m_cancelButton.Margin = new System.Windows.Forms.Padding(8);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Size = new System.Drawing.Size(75, 23);
            this.m_cancelButton.TabIndex = 1;
            this.m_cancelButton.Text = "Cancel";
            // 
            // m_okButton
            // 
            this.m_okButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.m_okButton.AutoSize = true;
            this.m_okButton.Location = new System.Drawing.Point(363, 10);
            this.m_okButton.Margin = new System.Windows.Forms.Padding(8);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Size = new System.Drawing.Size(75, 23);
            this.m_okButton.TabIndex = 0;
            this.m_okButton.Text = "OK";
            this.m_okButton.Click += new System.EventHandler(this.handleOkClicked);
            // 
            // m_scenarioImages
            // 
            this.m_scenarioImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_scenarioImages.ImageStream")));
            this.m_scenarioImages.TransparentColor = System.Drawing.Color.Transparent;
            this.m_scenarioImages.Images.SetKeyName(0, "planes");
            this.m_scenarioImages.Images.SetKeyName(1, "frames");
            this.m_scenarioImages.Images.SetKeyName(2, "channels");
            this.m_scenarioImages.Images.SetKeyName(3, "custom");
            this.m_scenarioImages.Images.SetKeyName(4, "blue");
            this.m_scenarioImages.Images.SetKeyName(5, "burn");
            this.m_scenarioImages.Images.SetKeyName(6, "colors");
            this.m_scenarioImages.Images.SetKeyName(7, "smily");
            this.m_scenarioImages.Images.SetKeyName(8, "green");
            this.m_scenarioImages.Images.SetKeyName(9, "orange");
            this.m_scenarioImages.Images.SetKeyName(10, "red");
            this.m_scenarioImages.Images.SetKeyName(11, "grid");
            this.m_scenarioImages.Images.SetKeyName(12, "scopes");
            this.m_scenarioImages.Images.SetKeyName(13, "tilesorter");
            this.m_scenarioImages.Images.SetKeyName(14, "default");
            // 
            // showMoreLink
            // 
            this.showMoreLink.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.showMoreLink.AutoSize = true;
            this.showMoreLink.Location = new System.Drawing.Point(479, 15);
            this.showMoreLink.Name = "showMoreLink";
            this.showMoreLink.Padding = new System.Windows.Forms.Padding(0, 0, 0, 5);
            this.showMoreLink.Size = new System.Drawing.Size(39, 18);
            this.showMoreLink.TabIndex = 4;
            this.showMoreLink.TabStop = true;
            this.showMoreLink.Text = "Details";
            this.showMoreLink.Click += new System.EventHandler(this.handleDetailedInformations);
            // 
            // m_summary
            // 
            this.m_summary.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_summary.AutoSize = true;
            this.m_summary.Location = new System.Drawing.Point(26, 15);
            this.m_summary.Name = "m_summary";
            this.m_summary.Size = new System.Drawing.Size(447, 26);
            this.m_summary.TabIndex = 2;
            this.m_summary.Text = "421 images varying in number of planes, number of time points, width and height a" +
                "nd some more text to force a line break";
            // 
            // m_contentPanel
            // 
            this.m_contentPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_contentPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_contentPanel.BackColor = System.Drawing.SystemColors.Control;
            this.m_contentPanel.ColumnCount = 2;
            this.m_contentPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_contentPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_contentPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.m_contentPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.m_contentPanel.Controls.Add(this.m_summary, 0, 0);
            this.m_contentPanel.Controls.Add(this.showMoreLink, 1, 0);
            this.m_contentPanel.Location = new System.Drawing.Point(0, 68);
            this.m_contentPanel.Name = "m_contentPanel";
            this.m_contentPanel.Padding = new System.Windows.Forms.Padding(23, 15, 23, 10);
            this.m_contentPanel.RowCount = 3;
            this.m_contentPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_contentPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_contentPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_contentPanel.Size = new System.Drawing.Size(544, 468);
            this.m_contentPanel.TabIndex = 5;
            // 
            // infoPanel1
            // 
            this.infoPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.infoPanel1.BackColor = System.Drawing.SystemColors.Window;
            this.infoPanel1.BorderSide = System.Windows.Forms.Border3DSide.Bottom;
            this.infoPanel1.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.infoPanel1.HeaderText = "Select import scenario and destination";
            this.infoPanel1.Location = new System.Drawing.Point(0, 0);
            this.infoPanel1.MessageStyle = BrowserControls.InfoPanelMessageStyle.Normal;
            this.infoPanel1.MessageText = "The selected file(s) must be converted to the calnera SIS format.";
            this.infoPanel1.Name = "infoPanel1";
            this.infoPanel1.Size = new System.Drawing.Size(544, 67);
            this.infoPanel1.TabIndex = 8;
            this.infoPanel1.Text = "infoPanel1";
            // 
            // ScenarioSelectionDialog
            // 
            this.AcceptButton = this.m_okButton;
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(544, 585);
            this.Controls.Add(this.infoPanel1);
            this.Controls.Add(this.m_contentPanel);
            this.Controls.Add(this.m_buttonPanel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(560, 490);
            this.Name = "ScenarioSelectionDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Import files";
            this.m_buttonPanel.ResumeLayout(false);
            this.m_buttonPanel.PerformLayout();
            this.m_contentPanel.ResumeLayout(false);
            this.m_contentPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
    }
}
