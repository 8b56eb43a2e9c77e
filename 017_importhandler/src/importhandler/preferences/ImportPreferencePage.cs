/*
 * Presents import preferences as a vertical stack of top-docked controls: GZIP compression,
 * channel color import, blending, saving after import and a three-way restore point choice. Each
 * option is a property that reads or writes its control directly, so the page keeps no state
 * beyond the controls themselves. A caller fills the properties before showing the page and reads
 * them back to apply them. The constructor builds all controls in InitializeComponent, which must
 * run before any property is used.
 */
using calnera.browser;
using calnera.browser.importexport;
using BrowserControls;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace importhandler.preferences
{
	/// <summary>
	/// Additional preference page from the PreferenceService API.
	/// UI for additional import preferences.
	/// </summary>
	public class ImportPreferencePage : UserControl
	{
		/// <summary>
		/// Restore point options group control.
		/// </summary>
		private RadioButton m_askForSnapshotButton;
		private RadioButton m_noSnapshotButton;
		private RadioButton m_createSnapshotButton;

		/// <summary>
		/// Save options group control.
		/// </summary>
		private CheckBox m_saveCheckbox;

		/// <summary>
		/// Blending option.
		/// </summary>
		private CheckBox m_disableBlending;

		/// <summary>
		/// Ignore channel settings option.
		/// </summary>
		private CheckBox m_importChannelColorCheckBox;

		/// <summary>
		/// GZIP option.
		/// </summary>
		private CheckBox m_useGZIP;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components = null;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ImportPreferencePage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Returns true, if color settings from external files are not imported.
		/// </summary>
		public bool IgnoreChannelSettingsOption
		{
			// The checkbox is worded as "import colors", so this property is its inverse: a
			// checked box means false.
			get { return !m_importChannelColorCheckBox.Checked; }

			set { m_importChannelColorCheckBox.Checked = !value; }
		}

		/// <summary>
		/// Blending option.
		/// </summary>
		public bool DisableBlendingOption
		{
			get { return m_disableBlending.Checked; }

			set { m_disableBlending.Checked = value; }
		}

		/// <summary>
		/// GZIP compression option.
		/// </summary>
		public bool UseGZIP
		{
			get { return m_useGZIP.Checked; }

			set { m_useGZIP.Checked = value; }
		}

		/// <summary>
		/// Automatic save.
		/// </summary>
		public bool AutoSave
		{
			get { return m_saveCheckbox.Checked; }

			set { m_saveCheckbox.Checked = value; }
		}

		/// <summary>
		/// Maps the three radio buttons to a TripleState: the create button gives Yes, the
		/// no-snapshot button gives No, and the ask button, or no checked button, gives Unset.
		/// </summary>
		public TripleState RestorePoints
		{
			get
			{
				if (m_createSnapshotButton.Checked)
					return TripleState.Yes;
				if (m_noSnapshotButton.Checked)
					return TripleState.No;
				return TripleState.Unset;
			}
			set
			{
				// Any value other than Yes or No, Unset included, selects the ask button. The
				// buttons share one panel, so checking one clears the others and a single
				// assignment is enough.
				if (value == TripleState.Yes)
				{
					m_createSnapshotButton.Checked = true;
					return;
				}

				if (value == TripleState.No)
				{
					m_noSnapshotButton.Checked = true;
					return;
				}

				m_askForSnapshotButton.Checked = true;
			}
		}

		protected override void OnHelpRequested(HelpEventArgs hevent)
		{
			ContextHelpProvider.ShowHelp(4012);
			// Marking the event handled keeps the help request from passing on to parent controls.
			hevent.Handled = true;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_askForSnapshotButton = new System.Windows.Forms.RadioButton();
			this.m_noSnapshotButton = new System.Windows.Forms.RadioButton();
			this.m_createSnapshotButton = new System.Windows.Forms.RadioButton();
			this.m_saveCheckbox = new System.Windows.Forms.CheckBox();
			this.m_disableBlending = new System.Windows.Forms.CheckBox();
			this.m_importChannelColorCheckBox = new System.Windows.Forms.CheckBox();
			this.m_useGZIP = new System.Windows.Forms.CheckBox();
			System.Windows.Forms.Panel restorePointsGroup = new Panel();
			System.Windows.Forms.Label label1 = new Label();
			System.Windows.Forms.Label label17 = new Label();
			System.Windows.Forms.Label label16 = new Label();
			System.Windows.Forms.Label label18 = new Label();
			BrowserControls.MainInstruction label = new MainInstruction();
			System.Windows.Forms.Label label2 = new Label();
			BrowserControls.MainInstruction label49 = new MainInstruction();
			restorePointsGroup.SuspendLayout();
			this.SuspendLayout();
			// 
			// restorePointsGroup
			// 
			restorePointsGroup.AutoSize = true;
			restorePointsGroup.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			restorePointsGroup.Controls.Add(this.m_askForSnapshotButton);
			restorePointsGroup.Controls.Add(this.m_noSnapshotButton);
			restorePointsGroup.Controls.Add(this.m_createSnapshotButton);
			restorePointsGroup.Dock = System.Windows.Forms.DockStyle.Top;
			restorePointsGroup.Location = new System.Drawing.Point(15, 322);
			restorePointsGroup.Name = "restorePointsGroup";
			restorePointsGroup.Padding = new System.Windows.Forms.Padding(25, 3, 0, 0);
			restorePointsGroup.Size = new System.Drawing.Size(370, 66);
			restorePointsGroup.TabIndex = 21;
			restorePointsGroup.Text = "Automatic restore point creation";
			// 
			// m_askForSnapshotButton
			// 
			this.m_askForSnapshotButton.AutoSize = true;
			this.m_askForSnapshotButton.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_askForSnapshotButton.Location = new System.Drawing.Point(25, 45);
			this.m_askForSnapshotButton.Name = "m_askForSnapshotButton";
			this.m_askForSnapshotButton.Padding = new System.Windows.Forms.Padding(0, 2, 0, 2);
			this.m_askForSnapshotButton.Size = new System.Drawing.Size(345, 21);
			this.m_askForSnapshotButton.TabIndex = 2;
			this.m_askForSnapshotButton.TabStop = true;
			this.m_askForSnapshotButton.Text = "Ask for restore point creation";
			this.m_askForSnapshotButton.UseVisualStyleBackColor = true;
			// 
			// m_noSnapshotButton
			// 
			this.m_noSnapshotButton.AutoSize = true;
			this.m_noSnapshotButton.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_noSnapshotButton.Location = new System.Drawing.Point(25, 24);
			this.m_noSnapshotButton.Name = "m_noSnapshotButton";
			this.m_noSnapshotButton.Padding = new System.Windows.Forms.Padding(0, 2, 0, 2);
			this.m_noSnapshotButton.Size = new System.Drawing.Size(345, 21);
			this.m_noSnapshotButton.TabIndex = 1;
			this.m_noSnapshotButton.TabStop = true;
			this.m_noSnapshotButton.Text = "Don\'t create a restore point after import";
			this.m_noSnapshotButton.UseVisualStyleBackColor = true;
			// 
			// m_createSnapshotButton
			// 
			this.m_createSnapshotButton.AutoSize = true;
			this.m_createSnapshotButton.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_createSnapshotButton.Location = new System.Drawing.Point(25, 3);
			this.m_createSnapshotButton.Name = "m_createSnapshotButton";
			this.m_createSnapshotButton.Padding = new System.Windows.Forms.Padding(0, 2, 0, 2);
			this.m_createSnapshotButton.Size = new System.Drawing.Size(345, 21);
			this.m_createSnapshotButton.TabIndex = 0;
			this.m_createSnapshotButton.TabStop = true;
			this.m_createSnapshotButton.Text = "Create restore point after import";
			this.m_createSnapshotButton.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.Dock = System.Windows.Forms.DockStyle.Top;
			label1.Location = new System.Drawing.Point(15, 309);
			label1.Name = "createRestorePoint";
			label1.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
			label1.Size = new System.Drawing.Size(159, 13);
			label1.TabIndex = 23;
			label1.Text = "Automatic restore point creation";
			// 
			// label17
			// 
			label17.Dock = System.Windows.Forms.DockStyle.Top;
			label17.Location = new System.Drawing.Point(15, 278);
			label17.Name = "textSave";
			label17.Padding = new System.Windows.Forms.Padding(22, 3, 0, 0);
			label17.Size = new System.Drawing.Size(370, 31);
			label17.TabIndex = 22;
			label17.Text = "This will automatically save the file after an import.";
			// 
			// m_saveCheckbox
			// 
			this.m_saveCheckbox.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_saveCheckbox.Location = new System.Drawing.Point(15, 261);
			this.m_saveCheckbox.Name = "m_saveCheckbox";
			this.m_saveCheckbox.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
			this.m_saveCheckbox.Size = new System.Drawing.Size(370, 17);
			this.m_saveCheckbox.TabIndex = 20;
			this.m_saveCheckbox.Text = "Save files after import";
			this.m_saveCheckbox.UseVisualStyleBackColor = true;
			// 
			// label16
			// 
			label16.Dock = System.Windows.Forms.DockStyle.Top;
			label16.Location = new System.Drawing.Point(15, 206);
			label16.Name = "textBlending";
			label16.Padding = new System.Windows.Forms.Padding(22, 3, 0, 0);
			label16.Size = new System.Drawing.Size(370, 55);
			label16.TabIndex = 17;
			label16.Text = "Blending is done automatically for overlapping regions during import to generate a" +
    " smooth transition between such regions.\r\nUse this option to disable automatic" +
    " blending.";
			// 
			// m_disableBlending
			// 
			this.m_disableBlending.AutoSize = true;
			this.m_disableBlending.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_disableBlending.Location = new System.Drawing.Point(15, 189);
			this.m_disableBlending.Name = "m_disableBlending";
			this.m_disableBlending.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
			this.m_disableBlending.Size = new System.Drawing.Size(370, 17);
			this.m_disableBlending.TabIndex = 16;
			this.m_disableBlending.Text = "Disable blending";
			this.m_disableBlending.UseVisualStyleBackColor = true;
			// 
			// label18
			// 
			label18.Dock = System.Windows.Forms.DockStyle.Top;
			label18.Location = new System.Drawing.Point(15, 145);
			label18.Name = "textImportColor";
			label18.Padding = new System.Windows.Forms.Padding(22, 3, 0, 0);
			label18.Size = new System.Drawing.Size(370, 44);
			label18.TabIndex = 15;
			label18.Text = "Color settings are automatically imported from external files.\r\nDeselect this opt" +
    "ion to disable the color settings import.";
			// 
			// m_importChannelColorCheckBox
			// 
			this.m_importChannelColorCheckBox.AutoSize = true;
			this.m_importChannelColorCheckBox.Checked = true;
			this.m_importChannelColorCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_importChannelColorCheckBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_importChannelColorCheckBox.Location = new System.Drawing.Point(15, 128);
			this.m_importChannelColorCheckBox.Name = "m_importChannelColorCheckBox";
			this.m_importChannelColorCheckBox.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
			this.m_importChannelColorCheckBox.Size = new System.Drawing.Size(370, 17);
			this.m_importChannelColorCheckBox.TabIndex = 14;
			this.m_importChannelColorCheckBox.Text = "Import channel colors";
			this.m_importChannelColorCheckBox.UseVisualStyleBackColor = true;
			// 
			// label
			// 
			label.AutoSize = true;
			label.Dock = System.Windows.Forms.DockStyle.Top;
			label.Location = new System.Drawing.Point(15, 102);
			label.Name = "import";
			label.Padding = new System.Windows.Forms.Padding(0, 0, 0, 5);
			label.Size = new System.Drawing.Size(57, 26);
			label.TabIndex = 25;
			label.Text = "Import";
			// 
			// label2
			// 
			label2.Dock = System.Windows.Forms.DockStyle.Top;
			label2.Location = new System.Drawing.Point(15, 58);
			label2.Name = "textGzip";
			label2.Padding = new System.Windows.Forms.Padding(22, 3, 0, 0);
			label2.Size = new System.Drawing.Size(370, 44);
			label2.TabIndex = 19;
			label2.Text = "GZIP compression can reduce the file size. The achieved compression rate depends o" +
    "n the image content.";
			// 
			// m_useGZIP
			// 
			this.m_useGZIP.AutoSize = true;
			this.m_useGZIP.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_useGZIP.Location = new System.Drawing.Point(15, 41);
			this.m_useGZIP.Name = "m_useGZIP";
			this.m_useGZIP.Padding = new System.Windows.Forms.Padding(5, 0, 0, 0);
			this.m_useGZIP.Size = new System.Drawing.Size(370, 17);
			this.m_useGZIP.TabIndex = 18;
			this.m_useGZIP.Text = "Use GZIP compression";
			this.m_useGZIP.UseVisualStyleBackColor = true;
			// 
			// label49
			// 
			label49.AutoSize = true;
			label49.Dock = System.Windows.Forms.DockStyle.Top;
			label49.Location = new System.Drawing.Point(15, 15);
			label49.Name = "newFiles";
			label49.Padding = new System.Windows.Forms.Padding(0, 0, 0, 5);
			label49.Size = new System.Drawing.Size(77, 26);
			label49.TabIndex = 24;
			label49.Text = "New Files";
			// 
			// ImportPreferencePage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(restorePointsGroup);
			this.Controls.Add(label1);
			this.Controls.Add(label17);
			this.Controls.Add(this.m_saveCheckbox);
			this.Controls.Add(label16);
			this.Controls.Add(this.m_disableBlending);
			this.Controls.Add(label18);
			this.Controls.Add(this.m_importChannelColorCheckBox);
			this.Controls.Add(label);
			this.Controls.Add(label2);
			this.Controls.Add(this.m_useGZIP);
			this.Controls.Add(label49);
			this.Name = "ImportPreferencePage";
			this.Padding = new System.Windows.Forms.Padding(15);
			this.Size = new System.Drawing.Size(400, 500);
			restorePointsGroup.ResumeLayout(false);
			restorePointsGroup.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
