/*
 * Shows a modal dialog that sets how the files of an ImportProblem are laid out as a grid of tiles
 * and where the result goes. Assign ImportProblem before the dialog is shown, because the OK and
 * save handlers use it without a null check. OK and "save import definition..." both fill the
 * definition's outputs and then call updateIED. updateIED reads the tile counts, overlaps, grid
 * mode, alignment operator and the blending toggle. It turns them into the definition's operators
 * and options through GridTileCalculator.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Aga.Controls;
using calnera.browser.importexport;
using BrowserControls;
using importcore.xml;
using importexportcore.util;
using importhandler.controls;
using PopupControl;

namespace importhandler.dialogs
{
	class GridImportDialog : Form
	{
		private ImportTargetControl m_targetEditor;
		private ImportProblem m_importProblem;

		/// <summary>
		/// The alignment descriptor is looked up once in the constructor. The operator and its
		/// properties dialog are created only when first needed, and then reused for the rest of
		/// the dialog's life.
		/// </summary>
		private OperationDescriptor m_alignmentOperatorDescriptor;
		private IOperator m_alignmentOperator;
		private Form m_alignmentPropertiesDialog;

		private GridModeControl m_gridModeControl;

		private Popup m_popup;
		/// <summary>
		/// Set by the "Disable Blending" menu item. While it is true, updateIED never adds the
		/// blending option.
		/// </summary>
		private bool m_disableBlending;

		private IContainer components;
		private MainInstruction m_mainInstruction;
		private Button cancelButton;
		private Button m_okButton;
		private TableLayoutPanel contentPanel;
		private TableLayoutPanel settingsPanel;
		private Label hTiles;
		private Label vTiles;
		private NumericTextBox m_hTiles;
		private NumericTextBox m_vTiles;
		private Label vOverlap;
		private NumericTextBox m_hOverlap;
		private Label hOverlap;
		private NumericTextBox m_vOverlap;
		private Label direction;
		private Button m_direction;
		private CheckBox m_alignment;
		private Button m_alignmentProperties;
		private GroupBox gridGroupBox;
		private GroupBox m_alignmentGroup;
		private GroupBox m_fileGroup;
		private FlowLayoutPanel alignmentPanel;
		private DialogButtonPanel buttonPanel;

		public GridImportDialog()
		{
			InitializeComponent();

			// The destination editor is built here, not in InitializeComponent. It is handed the
			// OK button.
			m_targetEditor = new ImportTargetControl();
			m_targetEditor.Margin = new Padding(8);
			m_targetEditor.Dock = DockStyle.Fill;
			m_targetEditor.OkButton = m_okButton;
			m_fileGroup.Controls.Add(m_targetEditor);

			ContextMenuLabel label = new ContextMenuLabel("more options");
			label.Anchor = AnchorStyles.Left;
			label.ContextMenuStrip = m_targetEditor.MoreOptionsContextMenu;
			buttonPanel.Controls.Add(label);

			m_targetEditor.MoreOptionsContextMenu.Items.Add(new ToolStripSeparator());			
			m_targetEditor.MoreOptionsContextMenu.Items.Add("show file information...", null, handleFileInfoClick);
			m_targetEditor.MoreOptionsContextMenu.Items.Add("save import definition...", null, handleSaveImportDefinitionClick);
			
			m_targetEditor.MoreOptionsContextMenu.Items.Add(new ToolStripSeparator());
			m_targetEditor.MoreOptionsContextMenu.Items.Add("Disable Blending", null, handleDisableBlendingClick);
			m_targetEditor.UseGZIP = Preferences.UseGZIP;

			m_gridModeControl = new GridModeControl();
			m_popup = new Popup(m_gridModeControl);

			m_gridModeControl.GridModeSelected += handleGridModeSelected;
			m_alignmentOperatorDescriptor = ImportExportCore.ImportExportRegistry.GetOperationDesriptor("calnera.browser.importexport.alignmentoperator");

			m_alignment.Checked = false;
			m_alignmentProperties.Enabled = false;

			// Without a registered descriptor the alignment group is hidden.
			// handleUseAlignmentChanged also does nothing in that case.
			m_alignmentGroup.Visible = (m_alignmentOperatorDescriptor != null);

			// Called directly to replace the placeholder "button1" text with the current grid mode
			// image.
			handleGridModeSelected(null,null);
		}

		public ImportProblem ImportProblem
		{
			get
			{
				return m_importProblem;
			}

			set
			{
				m_importProblem = value;

				// The value must not be null, since it is read at once. Reference imports switch
				// the editor to scope mode.
				bool isReferenceImport = m_importProblem.TargetFile.WriteMode == WriteModes.ImportReference;
				
				m_targetEditor.ImportProblem = value;
				
				if (isReferenceImport)
				{
					m_targetEditor.SelectMode(TargetFileScopeEditorMode.ScopeMode);
				}

				int cnt = m_importProblem.ImportInfoList.Count;
				int x,y;
				// The default grid is close to square. y is the floor of the square root, and x
				// grows until x*y covers every file. For 10 files y=3 and x goes 3→4, giving 4×3.
				// For 0 files both are 0.
				y = x = (int)Math.Sqrt(cnt);

				for (; x * y < cnt; x++) ;

				m_hTiles.Text = x.ToString();
				m_vTiles.Text = y.ToString();
			}
		}		

		protected override void OnHelpRequested(HelpEventArgs hevent)
		{
			ContextHelpProvider.ShowHelp(3300);
			// Marks the request handled, so it does not go on to the parent control.
			hevent.Handled = true;
		}

		private void handleDisableBlendingClick(object sender, EventArgs e)
		{
			// The checked state is kept on the menu item itself, and the field mirrors it.
			ToolStripMenuItem item = (ToolStripMenuItem)sender;
			item.Checked = !item.Checked;
			
			m_disableBlending = item.Checked;
		}

		private void handleFileInfoClick(object sender, EventArgs e)
		{
			if (ImportProblem == null)
				return;

			DetailedFileInformations infos = new DetailedFileInformations(ImportProblem.ImportInfoList);
			infos.CanRemoveItems = false;
			infos.StartPosition = FormStartPosition.CenterParent;
			infos.ShowDialog(this);
		}

		private void handleOKClick(object sender, EventArgs e)
		{
			// The single output is rebuilt before the overwrite prompt, so the prompt gets the
			// current destination. If the user declines, the dialog stays open with the outputs
			// already replaced.
			m_importProblem.ImportDefinition.Outputs.Clear();
			m_importProblem.ImportDefinition.Outputs.Add(SingleFileImport.CreateOutputImageLocator(m_importProblem));

			if (!OverwritePrompt.Prompt(this, m_importProblem))
				return;

			// The definition is rebuilt only after the overwrite is confirmed.
			updateIED();

			DialogResult = DialogResult.OK;
			Close();
		}

		private void handleDirectionClick(object sender, EventArgs e)
		{
			m_popup.Show(m_direction);
		}

		private void handleGridModeSelected(object sender, EventArgs e)
		{
			m_popup.Hide();
			// The text is cleared so that only the mode image shows on the button.
			m_direction.Text = string.Empty;
			m_direction.BackgroundImage = m_gridModeControl.GridModeImage;
		}

		private void handleAlignmentPropertiesClick(object sender, EventArgs e)
		{
			if (m_alignmentOperator == null)
				return;

			if (m_alignmentPropertiesDialog == null)
			{
				Control settingsControl = m_alignmentOperatorDescriptor.CreateSettingsControl(m_alignmentOperator);
				if (settingsControl == null)
				{
					// With no settings control, the button is disabled for good and no dialog is
					// cached.
					m_alignmentProperties.Enabled = false;
					return;
				}

				m_alignmentPropertiesDialog = new AlignmentPropertiesDialog(settingsControl);
			}

			AlignmentPropertiesDialog dlg = (AlignmentPropertiesDialog)m_alignmentPropertiesDialog;
			// The correction range comes from the first file's width and height, and it is reset
			// on each open.
			if (m_importProblem != null && m_importProblem.ImportInfoList.Count > 0)
			{
				calnera.MediaHandler.ImportScopeInfo info = m_importProblem.ImportInfoList[0];
				dlg.SetMaxCorrectionRange(info.width, info.height);
			}

			dlg.ShowDialog(this);
		}

		private void handleUseAlignmentChanged(object sender, EventArgs e)
		{
			if (m_alignmentOperatorDescriptor == null)
				return;

			// The operator is created on the first toggle, even when unchecking. That keeps its
			// settings across later toggles.
			if (m_alignmentOperator == null)
				m_alignmentOperator = m_alignmentOperatorDescriptor.CreateInstance();

			m_alignmentProperties.Enabled = m_alignment.Checked;
		}

		private void handleSaveImportDefinitionClick(object sender, EventArgs e)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.FileName = "import.ied";

			if (dlg.ShowDialog() != DialogResult.OK)
				return;

			// The destination is copied into both the target file and the first output before
			// saving. The output at index 0 is created here if handleOKClick has not created it yet.
			m_importProblem.TargetFile.Filename = m_targetEditor.GetFilename();
			if (m_importProblem.ImportDefinition.Outputs.Count == 0)
				m_importProblem.ImportDefinition.Outputs.Add(SingleFileImport.CreateOutputImageLocator(m_importProblem));
			
			((ImageLocator)m_importProblem.ImportDefinition.Outputs[0]).ResourcePath = m_targetEditor.GetFilename();
            

            updateIED();
            
			string file = dlg.FileName;
			ImportExportDefinitionWriter writer = new ImportExportDefinitionWriter();

			try
			{
				writer.Save(m_importProblem.ImportDefinition, file);
			}
			catch (Exception ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.ToString());
			}
		}

		private void updateIED()
		{
			// Each call starts from empty mappings, operators and inputs. So a save followed by OK
			// does not keep entries from the first call.
			m_importProblem.ImportDefinition.Root.Mappings.Clear();
			m_importProblem.ImportDefinition.Root.Operators.Clear();
			m_importProblem.ImportDefinition.Inputs.Clear();

			GridTileCalculator calc = new GridTileCalculator();
			// The boxes accept neither decimals nor negative signs. Convert.ToInt32 rounds a
			// decimal to the nearest integer.
			calc.hTiles = Convert.ToInt32(m_hTiles.DecimalValue);
			calc.vTiles = Convert.ToInt32(m_vTiles.DecimalValue);
			calc.hOverlap = Convert.ToInt32(m_hOverlap.DecimalValue);
			calc.vOverlap = Convert.ToInt32(m_vOverlap.DecimalValue);

			calc.gridMode = m_gridModeControl.GridMode;
			calc.importProblem = m_importProblem;
			calc.Run();
		    
			// Blending is wanted when any overlap is positive. For example, with hOverlap 0 and
			// vOverlap 10 blend is true. Alignment also forces it on.
			bool blend = (calc.hOverlap > 0 || calc.vOverlap > 0);

			if (m_alignment.Checked && m_alignmentOperator != null)
			{
				m_importProblem.ImportDefinition.Root.Operators.Add(m_alignmentOperator);
				blend = true;
			}

            // The option is removed first, so it is present after this call only if the current
            // settings ask for it.
            m_importProblem.ImportDefinition.Options.Remove("calnera.browser.importexportcore.blending");            

			if (!m_disableBlending & blend)
				m_importProblem.ImportDefinition.Options.Add("calnera.browser.importexportcore.blending", null);

        }

        protected override void Dispose(bool disposing)
        {
            // Releases the designer's component container along with the form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Builds the layout and wires the OK, direction, alignment checkbox and properties
        /// handlers. Cancel closes through its DialogResult and has no handler of its own.
        /// </summary>
        private void InitializeComponent()
        {
						this.buttonPanel = new BrowserControls.DialogButtonPanel();
						this.cancelButton = new System.Windows.Forms.Button();
						this.m_okButton = new System.Windows.Forms.Button();
						this.m_mainInstruction = new BrowserControls.MainInstruction();
						this.contentPanel = new System.Windows.Forms.TableLayoutPanel();
						this.gridGroupBox = new System.Windows.Forms.GroupBox();
						this.settingsPanel = new System.Windows.Forms.TableLayoutPanel();
						this.hTiles = new System.Windows.Forms.Label();
						this.m_hTiles = new Aga.Controls.NumericTextBox();
						this.vTiles = new System.Windows.Forms.Label();
						this.m_vTiles = new Aga.Controls.NumericTextBox();
						this.hOverlap = new System.Windows.Forms.Label();
						this.vOverlap = new System.Windows.Forms.Label();
						this.m_hOverlap = new Aga.Controls.NumericTextBox();
						this.m_vOverlap = new Aga.Controls.NumericTextBox();
						this.direction = new System.Windows.Forms.Label();
						this.m_direction = new System.Windows.Forms.Button();
						this.m_alignmentGroup = new System.Windows.Forms.GroupBox();
						this.alignmentPanel = new System.Windows.Forms.FlowLayoutPanel();
						this.m_alignment = new System.Windows.Forms.CheckBox();
						this.m_alignmentProperties = new System.Windows.Forms.Button();
						this.m_fileGroup = new System.Windows.Forms.GroupBox();
						this.buttonPanel.SuspendLayout();
						this.contentPanel.SuspendLayout();
						this.gridGroupBox.SuspendLayout();
						this.settingsPanel.SuspendLayout();
						this.m_alignmentGroup.SuspendLayout();
						this.alignmentPanel.SuspendLayout();
						this.SuspendLayout();
						// 
						// buttonPanel
						// 
						this.buttonPanel.Controls.Add(this.cancelButton);
						this.buttonPanel.Controls.Add(this.m_okButton);
						this.buttonPanel.Location = new System.Drawing.Point(0, 424);
						this.buttonPanel.Name = "buttonPanel";
						this.buttonPanel.Size = new System.Drawing.Size(491, 43);
						this.buttonPanel.TabIndex = 0;
						// 
						// cancelButton
						// 
						this.cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
						this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
						this.cancelButton.Location = new System.Drawing.Point(393, 10);
						this.cancelButton.Margin = new System.Windows.Forms.Padding(8, 3, 8, 3);
						this.cancelButton.Name = "cancelButton";
						this.cancelButton.Size = new System.Drawing.Size(75, 23);
						this.cancelButton.TabIndex = 1;
						this.cancelButton.Text = "Cancel";
						this.cancelButton.UseVisualStyleBackColor = true;
						// 
						// m_okButton
						// 
						this.m_okButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
						this.m_okButton.Location = new System.Drawing.Point(310, 10);
						this.m_okButton.Margin = new System.Windows.Forms.Padding(8, 3, 8, 3);
						this.m_okButton.Name = "m_okButton";
						this.m_okButton.Size = new System.Drawing.Size(75, 23);
						this.m_okButton.TabIndex = 0;
						this.m_okButton.Text = "OK";
						this.m_okButton.UseVisualStyleBackColor = true;
						this.m_okButton.Click += new System.EventHandler(this.handleOKClick);
						// 
						// m_mainInstruction
						// 
						this.m_mainInstruction.AutoSize = true;
						this.m_mainInstruction.Dock = System.Windows.Forms.DockStyle.Top;
						this.m_mainInstruction.Location = new System.Drawing.Point(23, 20);
						this.m_mainInstruction.Name = "m_mainInstruction";
						this.m_mainInstruction.Padding = new System.Windows.Forms.Padding(0, 0, 0, 10);
						this.m_mainInstruction.Size = new System.Drawing.Size(445, 31);
						this.m_mainInstruction.TabIndex = 0;
						this.m_mainInstruction.Text = "Do you want to import the selected file(s)?";
						// 
						// contentPanel
						// 
						this.contentPanel.ColumnCount = 1;
						this.contentPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
						this.contentPanel.Controls.Add(this.m_mainInstruction, 0, 0);
						this.contentPanel.Controls.Add(this.gridGroupBox, 0, 1);
						this.contentPanel.Controls.Add(this.m_alignmentGroup, 0, 2);
						this.contentPanel.Controls.Add(this.m_fileGroup, 0, 3);
						this.contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
						this.contentPanel.Location = new System.Drawing.Point(0, 0);
						this.contentPanel.Name = "contentPanel";
						this.contentPanel.Padding = new System.Windows.Forms.Padding(20);
						this.contentPanel.RowCount = 4;
						this.contentPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
						this.contentPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
						this.contentPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
						this.contentPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
						this.contentPanel.Size = new System.Drawing.Size(491, 424);
						this.contentPanel.TabIndex = 1;
						// 
						// gridGroupBox
						// 
						this.gridGroupBox.AutoSize = true;
						this.gridGroupBox.Controls.Add(this.settingsPanel);
						this.gridGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
						this.gridGroupBox.Location = new System.Drawing.Point(23, 54);
						this.gridGroupBox.Name = "gridGroupBox";
						this.gridGroupBox.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
						this.gridGroupBox.Size = new System.Drawing.Size(445, 113);
						this.gridGroupBox.TabIndex = 0;
						this.gridGroupBox.TabStop = false;
						this.gridGroupBox.Text = "Grid settings";
						// 
						// settingsPanel
						// 
						this.settingsPanel.AutoSize = true;
						this.settingsPanel.ColumnCount = 4;
						this.settingsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
						this.settingsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
						this.settingsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
						this.settingsPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
						this.settingsPanel.Controls.Add(this.hTiles, 0, 0);
						this.settingsPanel.Controls.Add(this.m_hTiles, 1, 0);
						this.settingsPanel.Controls.Add(this.vTiles, 2, 0);
						this.settingsPanel.Controls.Add(this.m_vTiles, 3, 0);
						this.settingsPanel.Controls.Add(this.hOverlap, 0, 2);
						this.settingsPanel.Controls.Add(this.vOverlap, 2, 2);
						this.settingsPanel.Controls.Add(this.m_hOverlap, 1, 2);
						this.settingsPanel.Controls.Add(this.m_vOverlap, 3, 2);
						this.settingsPanel.Controls.Add(this.direction, 0, 3);
						this.settingsPanel.Controls.Add(this.m_direction, 1, 3);
						this.settingsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
						this.settingsPanel.Location = new System.Drawing.Point(8, 16);
						this.settingsPanel.Name = "settingsPanel";
						this.settingsPanel.RowCount = 5;
						this.settingsPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
						this.settingsPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
						this.settingsPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
						this.settingsPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
						this.settingsPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
						this.settingsPanel.Size = new System.Drawing.Size(429, 89);
						this.settingsPanel.TabIndex = 5;
						// 
						// hTiles
						// 
						this.hTiles.Anchor = System.Windows.Forms.AnchorStyles.Left;
						this.hTiles.AutoSize = true;
						this.hTiles.Location = new System.Drawing.Point(3, 6);
						this.hTiles.Name = "hTiles";
						this.hTiles.Size = new System.Drawing.Size(78, 13);
						this.hTiles.TabIndex = 0;
						this.hTiles.Text = "Horizontal tiles:";
						// 
						// m_hTiles
						// 
						this.m_hTiles.AllowDecimalSeparator = false;
						this.m_hTiles.AllowNegativeSign = false;
						this.m_hTiles.Location = new System.Drawing.Point(106, 3);
						this.m_hTiles.Name = "m_hTiles";
						this.m_hTiles.Size = new System.Drawing.Size(100, 20);
						this.m_hTiles.TabIndex = 1;
						this.m_hTiles.Text = "3";
						this.m_hTiles.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
						// 
						// vTiles
						// 
						this.vTiles.Anchor = System.Windows.Forms.AnchorStyles.Left;
						this.vTiles.AutoSize = true;
						this.vTiles.Location = new System.Drawing.Point(223, 6);
						this.vTiles.Name = "vTiles";
						this.vTiles.Size = new System.Drawing.Size(66, 13);
						this.vTiles.TabIndex = 0;
						this.vTiles.Text = "Vertical tiles:";
						// 
						// m_vTiles
						// 
						this.m_vTiles.AllowDecimalSeparator = false;
						this.m_vTiles.AllowNegativeSign = false;
						this.m_vTiles.Location = new System.Drawing.Point(314, 3);
						this.m_vTiles.Name = "m_vTiles";
						this.m_vTiles.Size = new System.Drawing.Size(100, 20);
						this.m_vTiles.TabIndex = 1;
						this.m_vTiles.Text = "3";
						this.m_vTiles.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
						// 
						// hOverlap
						// 
						this.hOverlap.Anchor = System.Windows.Forms.AnchorStyles.Left;
						this.hOverlap.AutoSize = true;
						this.hOverlap.Location = new System.Drawing.Point(3, 32);
						this.hOverlap.Name = "hOverlap";
						this.hOverlap.Size = new System.Drawing.Size(97, 13);
						this.hOverlap.TabIndex = 9;
						this.hOverlap.Text = "Horizontal Overlap:";
						// 
						// vOverlap
						// 
						this.vOverlap.Anchor = System.Windows.Forms.AnchorStyles.Left;
						this.vOverlap.AutoSize = true;
						this.vOverlap.Location = new System.Drawing.Point(223, 32);
						this.vOverlap.Name = "vOverlap";
						this.vOverlap.Size = new System.Drawing.Size(85, 13);
						this.vOverlap.TabIndex = 13;
						this.vOverlap.Text = "Vertical Overlap:";
						// 
						// m_hOverlap
						// 
						this.m_hOverlap.AllowDecimalSeparator = false;
						this.m_hOverlap.AllowNegativeSign = false;
						this.m_hOverlap.Location = new System.Drawing.Point(106, 29);
						this.m_hOverlap.Name = "m_hOverlap";
						this.m_hOverlap.Size = new System.Drawing.Size(100, 20);
						this.m_hOverlap.TabIndex = 11;
						this.m_hOverlap.Text = "0";
						this.m_hOverlap.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
						// 
						// m_vOverlap
						// 
						this.m_vOverlap.AllowDecimalSeparator = false;
						this.m_vOverlap.AllowNegativeSign = false;
						this.m_vOverlap.Location = new System.Drawing.Point(314, 29);
						this.m_vOverlap.Name = "m_vOverlap";
						this.m_vOverlap.Size = new System.Drawing.Size(100, 20);
						this.m_vOverlap.TabIndex = 12;
						this.m_vOverlap.Text = "0";
						this.m_vOverlap.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
						// 
						// direction
						// 
						this.direction.Anchor = System.Windows.Forms.AnchorStyles.Left;
						this.direction.AutoSize = true;
						this.direction.Location = new System.Drawing.Point(3, 64);
						this.direction.Name = "direction";
						this.direction.Size = new System.Drawing.Size(52, 13);
						this.direction.TabIndex = 14;
						this.direction.Text = "Direction:";
						// 
						// m_direction
						// 
						this.m_direction.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
						this.m_direction.Location = new System.Drawing.Point(106, 55);
						this.m_direction.Name = "m_direction";
						this.m_direction.Size = new System.Drawing.Size(75, 31);
						this.m_direction.TabIndex = 15;
						this.m_direction.Text = "button1";
						this.m_direction.UseVisualStyleBackColor = true;
						this.m_direction.Click += new System.EventHandler(this.handleDirectionClick);
						// 
						// m_alignmentGroup
						// 
						this.m_alignmentGroup.AutoSize = true;
						this.m_alignmentGroup.Controls.Add(this.alignmentPanel);
						this.m_alignmentGroup.Dock = System.Windows.Forms.DockStyle.Fill;
						this.m_alignmentGroup.Location = new System.Drawing.Point(23, 173);
						this.m_alignmentGroup.Name = "m_alignmentGroup";
						this.m_alignmentGroup.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
						this.m_alignmentGroup.Size = new System.Drawing.Size(445, 53);
						this.m_alignmentGroup.TabIndex = 6;
						this.m_alignmentGroup.TabStop = false;
						this.m_alignmentGroup.Text = "Alignment settings";
						// 
						// alignmentPanel
						// 
						this.alignmentPanel.AutoSize = true;
						this.alignmentPanel.Controls.Add(this.m_alignment);
						this.alignmentPanel.Controls.Add(this.m_alignmentProperties);
						this.alignmentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
						this.alignmentPanel.Location = new System.Drawing.Point(8, 16);
						this.alignmentPanel.Name = "alignmentPanel";
						this.alignmentPanel.Size = new System.Drawing.Size(429, 29);
						this.alignmentPanel.TabIndex = 18;
						// 
						// m_alignment
						// 
						this.m_alignment.Anchor = System.Windows.Forms.AnchorStyles.Left;
						this.m_alignment.AutoSize = true;
						this.m_alignment.Location = new System.Drawing.Point(3, 6);
						this.m_alignment.Name = "m_alignment";
						this.m_alignment.Size = new System.Drawing.Size(93, 17);
						this.m_alignment.TabIndex = 16;
						this.m_alignment.Text = "Use alignment";
						this.m_alignment.UseVisualStyleBackColor = true;
						this.m_alignment.CheckedChanged += new System.EventHandler(this.handleUseAlignmentChanged);
						// 
						// m_alignmentProperties
						// 
						this.m_alignmentProperties.Anchor = System.Windows.Forms.AnchorStyles.Left;
						this.m_alignmentProperties.AutoSize = true;
						this.m_alignmentProperties.Location = new System.Drawing.Point(102, 3);
						this.m_alignmentProperties.Name = "m_alignmentProperties";
						this.m_alignmentProperties.Padding = new System.Windows.Forms.Padding(8, 0, 8, 0);
						this.m_alignmentProperties.Size = new System.Drawing.Size(89, 23);
						this.m_alignmentProperties.TabIndex = 17;
						this.m_alignmentProperties.Text = "Properties...";
						this.m_alignmentProperties.UseVisualStyleBackColor = true;
						this.m_alignmentProperties.Click += new System.EventHandler(this.handleAlignmentPropertiesClick);
						// 
						// m_fileGroup
						// 
						this.m_fileGroup.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
						this.m_fileGroup.AutoSize = true;
						this.m_fileGroup.Location = new System.Drawing.Point(23, 232);
						this.m_fileGroup.Name = "m_fileGroup";
						this.m_fileGroup.Padding = new System.Windows.Forms.Padding(8, 3, 8, 8);
						this.m_fileGroup.Size = new System.Drawing.Size(445, 10);
						this.m_fileGroup.TabIndex = 5;
						this.m_fileGroup.TabStop = false;
						this.m_fileGroup.Text = "Import destination";
						// 
						// GridImportDialog
						// 
						this.AcceptButton = this.m_okButton;
						this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
						this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
						this.CancelButton = this.cancelButton;
						this.ClientSize = new System.Drawing.Size(491, 467);
						this.Controls.Add(this.contentPanel);
						this.Controls.Add(this.buttonPanel);
						this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
						this.MaximizeBox = false;
						this.MinimizeBox = false;
						this.Name = "GridImportDialog";
						this.ShowInTaskbar = false;
						this.Text = "Import files";
						this.buttonPanel.ResumeLayout(false);
						this.contentPanel.ResumeLayout(false);
						this.contentPanel.PerformLayout();
						this.gridGroupBox.ResumeLayout(false);
						this.gridGroupBox.PerformLayout();
						this.settingsPanel.ResumeLayout(false);
						this.settingsPanel.PerformLayout();
						this.m_alignmentGroup.ResumeLayout(false);
						this.m_alignmentGroup.PerformLayout();
						this.alignmentPanel.ResumeLayout(false);
						this.alignmentPanel.PerformLayout();
						this.ResumeLayout(false);
						this.PerformLayout();

        }

        #endregion
    }
}
