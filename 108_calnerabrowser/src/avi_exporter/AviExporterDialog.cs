/*
 * Collects movie export settings in a wizard-style dialog and exposes them through getters that
 * the caller reads after the dialog closes. The constructor builds the controls and docks a
 * VideoOverlayControl into the overlay tab. It then fills the format list from FFmpegWrapper and
 * selects the first entry, which raises handleVideoCodecSelected to set the frame rate, the file
 * extension and the resolution list. Frame rate and resolution edits are written straight into the
 * selected VideoFormat object, so getSelectedVideoFormat returns a format that already carries
 * them. Radio buttons keep two integer codes for the exported part and the aspect handling, the
 * checkboxes are read live, and onFinish stores the file name through ExporterPath before closing.
 */
namespace calnera.browser.avi_exporter
{

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;

    using System.Drawing;
    using System.Windows.Forms;

    using BrowserControls;
    using MessageBox = System.Windows.Forms.MessageBox;

    partial class AviExporterDialog : WizardDialog
    {
		/// <summary>
		/// Exported part code: 1 whole stack, 2 current plane, 3 selected object region. The three
		/// radio button handlers keep it in step with the checked button, and getSelectedRegion
		/// returns it.
		/// </summary>
		private int m_iselectedImagePart;
		/// <summary>
		/// In the shown code this is used only to list the supported file formats for the save
		/// dialog.
		/// </summary>
		private AviExporter m_exporter;
		/// <summary>
		/// Aspect handling code: 1 adds black to the small side, 2 scales to fit. The two rescale
		/// radio buttons set it.
		/// </summary>
		private int m_selectedRegionAspectMode;
		/// <summary>
		/// Created in the constructor, not in InitializeComponent, and docked into the overlay tab.
		/// getOverlaySettings returns its Settings.
		/// </summary>
		private VideoOverlayControl m_videoOverlayControl;
		private System.Windows.Forms.TextBox textBoxFilename;
		private System.Windows.Forms.RadioButton radioButtonAddBlackSmallSide;
		private System.Windows.Forms.RadioButton radioButtoScaleToFit;
		private System.Windows.Forms.TabPage m_tabOverlay;
		private BrowserControls.SafeComboBox m_videoFormatCombobox;
		private System.Windows.Forms.NumericUpDown numericUpDownFramesPerSecond;
		private BrowserControls.SafeComboBox m_videoResolutionCombobox;
		private BrowserControls.ContextHelpProvider m_contextHelpProvider;
		private System.Windows.Forms.RadioButton radioButtonUseWholeImage;
		private System.Windows.Forms.RadioButton radioButtonUseRegion;
		private System.Windows.Forms.RadioButton radioButtonUseActualPlane;
		private System.Windows.Forms.Label m_restrictions;
		private System.Windows.Forms.TabPage m_channelTab;
		private System.Windows.Forms.CheckBox m_includeAllChannelsCheckBox;
		private System.Windows.Forms.CheckBox m_channelSplitCheckBox;
		private System.Windows.Forms.CheckBox m_drawBorderCheckBox;
		/// <summary>
		/// Created first in InitializeComponent and handed to the context help provider.
		/// releaseComponents disposes it.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public  AviExporterDialog ( AviExporter exporter, string proposedExportName )
		{
			// Stays false until the whole body has run. If any step throws, the finally block
			// disposes the base form before the exception leaves the constructor.
			bool constructed = false;
			try {
				this.InitializeComponent ();
				this.m_videoOverlayControl = new VideoOverlayControl ();
				this.m_videoOverlayControl.Dock = System.Windows.Forms.DockStyle.Fill;
				(this.m_tabOverlay.Controls).Add ( (System.Windows.Forms.Control)this.m_videoOverlayControl);
				this.m_exporter = exporter;
				// Matches radioButtonUseWholeImage, which InitializeComponent checks before
				// attaching its handler, so no handler has set this value yet.
				this.m_iselectedImagePart = 1;
				(this.AcceptButton) = (System.Windows.Forms.IButtonControl)(base.ButtonPanel.FinishButton);
				(base.CancelButton) = (System.Windows.Forms.IButtonControl)(base.ButtonPanel.CancelButton);
				// ExporterPath.Get turns the proposed name into the initial path shown. Selecting
				// a format below can change this text again.
				this.textBoxFilename.Text=global::ExporterPath.Get (proposedExportName);
				// Matches radioButtonAddBlackSmallSide, which InitializeComponent checks before
				// attaching its handler.
				this.m_selectedRegionAspectMode=1;
				var videoFormatList =ffmpegwrapper.FFmpegWrapper.CreateVideoFormatList ();
				// With an empty list nothing is selected and handleVideoCodecSelected never runs.
				// The resolution list then stays empty and getSelectedVideoFormat returns null.
				if (videoFormatList.Count > 0) {
					var videoFormat=videoFormatList.GetEnumerator ();
					while (videoFormat.MoveNext () ) {
						var item= videoFormat.Current;
						(this.m_videoFormatCombobox).Items.Add ( (object)item);
					}
					// Changing the index from -1 to 0 raises SelectedIndexChanged. That runs
					// handleVideoCodecSelected, which fills the frame rate, extension and
					// resolutions for the first format here.
					this.m_videoFormatCombobox.SelectedIndex = 0;
				}
				// GC.KeepAlive keeps the dialog reachable up to this call; most methods below end
				// with the same call.
				System.GC.KeepAlive ( this );
				constructed = true;
			}
			finally {
				if (!constructed) {
					base.Dispose (true);
				}
			}
		}
		public  string getFileName ()
		{
			try 
			{
				// GetFullPath resolves a relative text against the process's current directory, so
				// "clip.avi" becomes a full path in that directory.
				string result = System.IO.Path.GetFullPath (this.textBoxFilename.Text);
				System.GC.KeepAlive ( this );
				return result;
			}
			catch (Exception)
			{
				// Any failure of GetFullPath, such as an empty or malformed text, yields null, so
				// callers must check for null before using the name.
				return null;
			}
		}
		public  ffmpegwrapper.VideoFormat getSelectedVideoFormat ()
		{
			// The list uses DropDownList style, so SelectedItem is either one of the VideoFormat
			// objects added in the constructor or null. The returned object carries the frame rate
			// and resolution written by the handlers below.
			var result = (this.m_videoFormatCombobox).SelectedItem as ffmpegwrapper.VideoFormat;
			System.GC.KeepAlive(this);
			return result;
		}
		public  int getSelectedRegionAspectMode ()
		{
			return (this.m_selectedRegionAspectMode);
		}
		public  int getSelectedRegion ()
		{
			// Returns the code last set by the radio handlers. Before any radio event this is the
			// constructor default of 1.
			return (this.m_iselectedImagePart);
		}
		public  OverlaySettings getOverlaySettings ()
		{
			// Reads the overlay control's Settings at call time, so it reflects the overlay tab's
			// state when called.
			var result= (this.m_videoOverlayControl.Settings);
			System.GC.KeepAlive ( this );
			return result;
		}

		public  bool UseChannelSplit
		{
			// The attribute only matters when the value is marshaled to native code as a one-byte
			// bool; managed callers get a plain bool.
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// Read at call time from the checkbox. This option starts unchecked, while the
				// other two channel options start checked.
				bool result = this.m_channelSplitCheckBox.Checked;
				System.GC.KeepAlive ( this );
				return result;
			}
		}
		public  bool IncludeAllChannelsInChannelSplit
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool result= this.m_includeAllChannelsCheckBox.Checked;
				System.GC.KeepAlive ( this );
				return result;
			}
		}
		public  bool DrawChannelSplitBorder
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool result = this.m_drawBorderCheckBox.Checked;
				System.GC.KeepAlive ( this );
				return result;
			}
		}
		void releaseComponents ()
		{
			// Disposing the container also disposes the components registered in it, which include
			// the context help provider.
			IDisposable container = this.components ;
			if (container != null) {
				container.Dispose ();
			}
			System.GC.KeepAlive( this );
		}
		void onCancel (object sender, EventArgs e)
		{
			// Setting DialogResult before Close makes ShowDialog return Cancel to the caller.
			this.DialogResult = DialogResult.Cancel;
			(this).Close ();
		}
		void onFinish (object sender, EventArgs e)
		{
			// Stores the raw text, not the full path that getFileName computes, and then closes
			// with OK.
			global::ExporterPath.Set (this.textBoxFilename.Text);
			this.DialogResult = DialogResult.OK;
			this.Close ();
		}
		void radioButtonUseRegion_CheckedChanged (object sender, EventArgs e)
		{
			// Reads all three buttons rather than the sender, so the code always ends on the
			// checked button whichever one raised the event. If none is checked mid-switch, the
			// value is left unchanged. Example: choosing the current plane sets 2.
			if (this.radioButtonUseRegion.Checked == true) {
				this.m_iselectedImagePart = 3;
			}
			if (this.radioButtonUseWholeImage.Checked == true) {
				this.m_iselectedImagePart = 1;
			}
			if (this.radioButtonUseActualPlane.Checked == true) {
				this.m_iselectedImagePart = 2;
			}
		}
		/// <summary>
		/// Same mapping as radioButtonUseRegion_CheckedChanged; each of the three buttons has its
		/// own copy wired in InitializeComponent.
		/// </summary>
		void radioButtonUseWholeImage_CheckedChanged (object sender, EventArgs e)
		{
			{
				if (this.radioButtonUseRegion.Checked == true) {
					this.m_iselectedImagePart = 3;
				}
				if (this.radioButtonUseWholeImage.Checked == true) {
					this.m_iselectedImagePart = 1;
				}
				if (this.radioButtonUseActualPlane.Checked == true) {
					this.m_iselectedImagePart = 2;
				}
			}
		}
		/// <summary>
		/// Same mapping again, wired to radioButtonUseActualPlane.
		/// </summary>
		void radioButtonUseActualPlane_CheckedChanged (object sender, EventArgs e)
		{
			{
				if (this.radioButtonUseRegion.Checked == true) {
					this.m_iselectedImagePart = 3;
				}
				if (this.radioButtonUseWholeImage.Checked == true) {
					this.m_iselectedImagePart = 1;
				}
				if (this.radioButtonUseActualPlane.Checked == true) {
					this.m_iselectedImagePart = 2;
				}
			}
		}
		void buttonSelectFile_Click (object sender, EventArgs e)
		{
			var fileFormats = new List<string> ();
			var fileFormatDescriptions= new List<string> ();
			// GetSupportedFormats fills both lists. When it returns false the user sees an error
			// and no save dialog opens.
			if (false == this.m_exporter.GetSupportedFormats (fileFormats, fileFormatDescriptions)) {
				MessageBox.Show ("Can not get supported file formats!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				GC.KeepAlive (this);
				return;
			}
			else {
				// A count mismatch is only logged; the filter is built from the descriptions
				// alone.
				if (fileFormats.Count != fileFormatDescriptions.Count) {
					Microsoft.Extensions.Logging.Log4NetCompatibility.Error(Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(AviExporterDialog)), "Not all fileformats have descriptions!");
				}
				string filter = string.Empty;
				int index = 0;
				// Each description is appended with a trailing "|", so each must already be a
				// complete "label|pattern" pair. Example: "A (*.a)|*.a" and "B (*.b)|*.b" give "A
				// (*.a)|*.a|B (*.b)|*.b|" before the catch-all entry. With no descriptions the
				// filter is just the catch-all.
				if (index < fileFormatDescriptions.Count) {
					do {
						{
							string seperator = "|";
							{
								string description = (fileFormatDescriptions [index]);
								filter = (filter) + (description + seperator);
							}
						}
						index = index + 1;
					} while (index < fileFormatDescriptions.Count);
				}
				filter = filter + "All files (*.*)|*.*";
				SaveFileDialog saveFileDialog= new System.Windows.Forms.SaveFileDialog ();
				
				saveFileDialog.Filter = filter;
				saveFileDialog.FilterIndex = 0;
				saveFileDialog.RestoreDirectory = true;
				// Existing files may be chosen and are not followed by an overwrite prompt, but
				// the chosen folder must exist.
				saveFileDialog.CheckFileExists = false;
				saveFileDialog.CheckPathExists = true;
				saveFileDialog.OverwritePrompt = false;
				// Cancelling the save dialog leaves the current file name in place.
				if (DialogResult.OK == saveFileDialog.ShowDialog ()) {
					this.textBoxFilename.Text = saveFileDialog.FileName;
				}
				System.GC.KeepAlive ( this );
			}
		}
		void radioButtonAddBlackSmallSide_CheckedChanged (object sender, EventArgs e)
		{
			// Runs on every CheckedChanged of this button, unchecking included, and sets 1
			// whatever the button's state is.
			this.m_selectedRegionAspectMode = 1;
		}
		void radioButtoScaleToFit_CheckedChanged (object sender, EventArgs e)
		{
			// Likewise sets 2 whenever this button raises CheckedChanged, whether it was checked
			// or unchecked.
			this.m_selectedRegionAspectMode = 2;
		}
		void handleVideoCodecSelected (object sender, EventArgs e)
		{
			{
				var selectedVideoFormat = (this.m_videoFormatCombobox).SelectedItem as ffmpegwrapper.VideoFormat;
				// With nothing selected, the frame rate, file name and resolution controls are
				// left as they are.
				if (null == selectedVideoFormat) {
					GC.KeepAlive (this);
					return;
				}
				else {
					// For codecs without a custom frame rate the spin box is disabled, but it
					// still shows the format's rate set on the next line.
					this.numericUpDownFramesPerSecond.Enabled = selectedVideoFormat.Codec.SupportsCustomFrameRate;
				}
				{
					// The rate must lie in the spin box's range of 1 to 50, or NumericUpDown
					// throws. A changed value raises handleFramesPerSecondChanged, which writes it
					// back into this same format.
					this.numericUpDownFramesPerSecond.Value = (decimal) (int) selectedVideoFormat.FrameRate;
					{
						// Swaps the file extension for the codec's, e.g. "clip.avi" with extension
						// "mp4" becomes "clip.mp4". The result then passes through
						// CreateUniqueFilename.
						string newFileName = System.IO.Path.ChangeExtension (this.textBoxFilename.Text, selectedVideoFormat.Codec.Extension);
						this.textBoxFilename.Text = calnera.Browser.LocationService.CreateUniqueFilename (newFileName);
						(this.m_videoResolutionCombobox).Items.Clear ();
						// Stays at the first resolution when none matches the format's current
						// one.
						var selectedIndex = 0;
						var index = 0;
						IEnumerator<ffmpegwrapper.VideoResolution> resolutionEnumerator = selectedVideoFormat.AvailableResolutions.GetEnumerator ();
						try {
							while (resolutionEnumerator.MoveNext ()) {
								var current = resolutionEnumerator.Current;
								(this.m_videoResolutionCombobox).Items.Add ( current);
								int nextSelectedIndex;
								// Matches by ToString text, not by reference, and when several
								// entries match, the last one wins. Example: three entries where
								// only the second matches leave selectedIndex at 1.
								if (selectedVideoFormat.Resolution.ToString ().Equals (current.ToString ()) == true) {
									nextSelectedIndex = index;
								}
								else {
									nextSelectedIndex = selectedIndex;
								}
								selectedIndex = nextSelectedIndex;
								index = index + 1;
							}
						}
						finally {
							// Disposed in finally so the enumerator is released even if adding an
							// item throws.
							if (null != resolutionEnumerator) {
								resolutionEnumerator.Dispose ();
							}
						}
						(this.m_videoResolutionCombobox).SelectedIndex = selectedIndex;
						// With a single resolution there is nothing to choose, so the list is
						// disabled.
						this.m_videoResolutionCombobox.Enabled = (this.m_videoResolutionCombobox).Items.Count > 1;
						// The restriction label is shown only for codecs that report one.
						// Otherwise it is hidden, so switching formats also clears a message left
						// from the previous format.
						if (selectedVideoFormat.Codec.HasRestriction == true) {
							string prefix = "Restriction for selected video format: ";
							(this.m_restrictions).Text = prefix + selectedVideoFormat.Codec.Restriction;
							(this.m_restrictions).Visible = true;
						}
						else {
							(this.m_restrictions).Visible = false;
						}
					}
					System.GC.KeepAlive ( this );
				}
			}
		}
		void handleFramesPerSecondChanged (object sender, EventArgs e)
		{
			{
				// Writes into the VideoFormat object held in the combobox, so switching back to a
				// format later shows the rate last set for it.
				var selectedVideoFormat = this.getSelectedVideoFormat ();
				decimal framesPerSecond = this.numericUpDownFramesPerSecond.Value;
				if (null != selectedVideoFormat) {
					// Decimal.ToUInt32 drops any fraction. The spin box has no decimal places
					// configured, so its values are whole numbers from 1 to 50.
					selectedVideoFormat.FrameRate = Decimal.ToUInt32 (framesPerSecond);
				}
			}
			System.GC.KeepAlive ( this );
		}
		void handleVideoResolutionSelected (object sender, EventArgs e)
		{
			{
				// SelectedItem is null when the list has been cleared or has no selection, and
				// then nothing is written. Otherwise the resolution is assigned into the selected
				// format object.
				var selectedResolution = (this.m_videoResolutionCombobox).SelectedItem as ffmpegwrapper.VideoResolution;
				if (null != selectedResolution) {
					(this.getSelectedVideoFormat ()).Resolution = selectedResolution;
				}
			}
			System.GC.KeepAlive ( this );
		}
		/// <summary>
		/// Builds the control tree: a Fill-docked content panel holding a tab control with general
		/// settings, overlay and channel split tabs. Layout is suspended on every container while
		/// properties are set and resumed at the end.
		/// </summary>
		void InitializeComponent ()
		{
			this.components = new System.ComponentModel.Container ();
			this.radioButtonUseActualPlane = new System.Windows.Forms.RadioButton ();
			this.radioButtonUseWholeImage = new System.Windows.Forms.RadioButton ();
			this.radioButtonUseRegion = new System.Windows.Forms.RadioButton ();
			this.radioButtonAddBlackSmallSide = new System.Windows.Forms.RadioButton ();
			this.radioButtoScaleToFit = new System.Windows.Forms.RadioButton ();
			this.textBoxFilename = new System.Windows.Forms.TextBox ();
			this.m_restrictions = new System.Windows.Forms.Label ();
			this.m_videoFormatCombobox = new BrowserControls.SafeComboBox ();
			this.m_videoResolutionCombobox = new BrowserControls.SafeComboBox ();
			this.numericUpDownFramesPerSecond = new System.Windows.Forms.NumericUpDown ();
			this.m_tabOverlay = new System.Windows.Forms.TabPage ();
			this.m_channelTab = new System.Windows.Forms.TabPage ();
			this.m_drawBorderCheckBox = new System.Windows.Forms.CheckBox ();
			this.m_includeAllChannelsCheckBox = new System.Windows.Forms.CheckBox ();
			this.m_channelSplitCheckBox = new System.Windows.Forms.CheckBox ();
			this.m_contextHelpProvider = new BrowserControls.ContextHelpProvider (this.components);
			// These locals are owned only through their parent controls, so they are disposed
			// along with the form's control tree.
			System.Windows.Forms.GroupBox groupBoxExportRegion = new System.Windows.Forms.GroupBox ();
			System.Windows.Forms.Panel contentPanel = new System.Windows.Forms.Panel ();
			System.Windows.Forms.TabControl tabControl = new System.Windows.Forms.TabControl ();
			System.Windows.Forms.TabPage tabPageSettings = new System.Windows.Forms.TabPage ();
			System.Windows.Forms.TableLayoutPanel settingsPanel = new System.Windows.Forms.TableLayoutPanel ();
			System.Windows.Forms.GroupBox groupBoxScale = new System.Windows.Forms.GroupBox ();
			System.Windows.Forms.GroupBox groupBoxFilename = new System.Windows.Forms.GroupBox ();
			System.Windows.Forms.Button browseFileButton = new System.Windows.Forms.Button ();
			System.Windows.Forms.GroupBox groupBoxVideoSettings = new System.Windows.Forms.GroupBox ();
			System.Windows.Forms.Label labelCodec = new System.Windows.Forms.Label ();
			System.Windows.Forms.Label labelResolution = new System.Windows.Forms.Label ();
			System.Windows.Forms.Label labelFramesPerSecond = new System.Windows.Forms.Label ();
			System.Windows.Forms.GroupBox channelSplitGroupBox = new System.Windows.Forms.GroupBox ();
			groupBoxExportRegion.SuspendLayout ();
			contentPanel.SuspendLayout ();
			tabControl.SuspendLayout ();
			tabPageSettings.SuspendLayout ();
			settingsPanel.SuspendLayout ();
			groupBoxScale.SuspendLayout ();
			groupBoxFilename.SuspendLayout ();
			groupBoxVideoSettings.SuspendLayout ();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownFramesPerSecond)).BeginInit ();
			this.m_channelTab.SuspendLayout ();
			channelSplitGroupBox.SuspendLayout ();
			this.SuspendLayout ();
			// groupBoxExportRegion
			groupBoxExportRegion.Controls.Add (this.radioButtonUseActualPlane);
			groupBoxExportRegion.Controls.Add (this.radioButtonUseWholeImage);
			groupBoxExportRegion.Controls.Add (this.radioButtonUseRegion);
			groupBoxExportRegion.Dock = System.Windows.Forms.DockStyle.Fill;
			groupBoxExportRegion.Location = new System.Drawing.Point (3, 3);
			groupBoxExportRegion.Name = "groupBoxExportRegion";
			groupBoxExportRegion.Padding = new System.Windows.Forms.Padding (9);
			groupBoxExportRegion.Size = new System.Drawing.Size (469, 96);
			groupBoxExportRegion.TabIndex = 4;
			groupBoxExportRegion.TabStop = false;
			groupBoxExportRegion.Text = "Export selection";
			// radioButtonUseActualPlane
			this.radioButtonUseActualPlane.AutoSize = true;
			this.radioButtonUseActualPlane.Location = new System.Drawing.Point (12, 46);
			this.radioButtonUseActualPlane.Name = "radioButtonUseActualPlane";
			this.radioButtonUseActualPlane.Size = new System.Drawing.Size (109, 17);
			this.radioButtonUseActualPlane.TabIndex = 2;
			this.radioButtonUseActualPlane.TabStop = true;
			this.radioButtonUseActualPlane.Text = "Use current plane";
			this.radioButtonUseActualPlane.UseVisualStyleBackColor = true;
			this.radioButtonUseActualPlane.CheckedChanged += new System.EventHandler (this.radioButtonUseActualPlane_CheckedChanged);
			// radioButtonUseWholeImage
			this.radioButtonUseWholeImage.AutoSize = true;
			// Checked before the handler is attached below, so no CheckedChanged runs here; the
			// constructor sets the matching code itself.
			this.radioButtonUseWholeImage.Checked = true;
			this.radioButtonUseWholeImage.Location = new System.Drawing.Point (12, 23);
			this.radioButtonUseWholeImage.Name = "radioButtonUseWholeImage";
			this.radioButtonUseWholeImage.Size = new System.Drawing.Size (122, 17);
			this.radioButtonUseWholeImage.TabIndex = 1;
			this.radioButtonUseWholeImage.TabStop = true;
			this.radioButtonUseWholeImage.Text = "Use the whole stack";
			this.radioButtonUseWholeImage.UseVisualStyleBackColor = true;
			this.radioButtonUseWholeImage.CheckedChanged += new System.EventHandler (this.radioButtonUseWholeImage_CheckedChanged);
			// radioButtonUseRegion
			this.radioButtonUseRegion.AutoSize = true;
			this.radioButtonUseRegion.Location = new System.Drawing.Point (12, 69);
			this.radioButtonUseRegion.Name = "radioButtonUseRegion";
			this.radioButtonUseRegion.Size = new System.Drawing.Size (312, 17);
			this.radioButtonUseRegion.TabIndex = 0;
			this.radioButtonUseRegion.Text = "Export selected object region";
			this.radioButtonUseRegion.UseVisualStyleBackColor = true;
			this.radioButtonUseRegion.CheckedChanged += new System.EventHandler (this.radioButtonUseRegion_CheckedChanged);
			// contentPanel
			contentPanel.Controls.Add (tabControl);
			contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			contentPanel.Location = new System.Drawing.Point (0, 67);
			contentPanel.Name = "contentPanel";
			contentPanel.Padding = new System.Windows.Forms.Padding (8);
			contentPanel.Size = new System.Drawing.Size (505, 431);
			contentPanel.TabIndex = 5;
			// tabControl
			tabControl.Controls.Add (tabPageSettings);
			tabControl.Controls.Add (this.m_tabOverlay);
			tabControl.Controls.Add (this.m_channelTab);
			tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			tabControl.Location = new System.Drawing.Point (8, 8);
			tabControl.Name = "tabControl";
			tabControl.SelectedIndex = 0;
			tabControl.Size = new System.Drawing.Size (489, 415);
			tabControl.TabIndex = 9;
			// tabPageSettings
			tabPageSettings.Controls.Add (settingsPanel);
			tabPageSettings.Location = new System.Drawing.Point (4, 22);
			tabPageSettings.Name = "tabPageSettings";
			tabPageSettings.Padding = new System.Windows.Forms.Padding (3);
			tabPageSettings.Size = new System.Drawing.Size (481, 389);
			tabPageSettings.TabIndex = 0;
			tabPageSettings.Text = "General settings";
			tabPageSettings.UseVisualStyleBackColor = true;
			// settingsPanel
			settingsPanel.ColumnCount = 1;
			settingsPanel.ColumnStyles.Add (new System.Windows.Forms.ColumnStyle (System.Windows.Forms.SizeType.Percent, 100F));
			settingsPanel.Controls.Add (groupBoxExportRegion, 0, 0);
			settingsPanel.Controls.Add (groupBoxScale, 0, 1);
			settingsPanel.Controls.Add (groupBoxFilename, 0, 2);
			settingsPanel.Controls.Add (groupBoxVideoSettings, 0, 3);
			settingsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			settingsPanel.Location = new System.Drawing.Point (3, 3);
			settingsPanel.Name = "settingsPanel";
			settingsPanel.RowCount = 4;
			settingsPanel.RowStyles.Add (new System.Windows.Forms.RowStyle ());
			settingsPanel.RowStyles.Add (new System.Windows.Forms.RowStyle ());
			settingsPanel.RowStyles.Add (new System.Windows.Forms.RowStyle ());
			settingsPanel.RowStyles.Add (new System.Windows.Forms.RowStyle ());
			settingsPanel.RowStyles.Add (new System.Windows.Forms.RowStyle (System.Windows.Forms.SizeType.Absolute, 20F));
			settingsPanel.Size = new System.Drawing.Size (475, 383);
			settingsPanel.TabIndex = 8;
			// groupBoxScale
			groupBoxScale.Controls.Add (this.radioButtonAddBlackSmallSide);
			groupBoxScale.Controls.Add (this.radioButtoScaleToFit);
			groupBoxScale.Dock = System.Windows.Forms.DockStyle.Fill;
			groupBoxScale.Location = new System.Drawing.Point (3, 105);
			groupBoxScale.Name = "groupBoxScale";
			groupBoxScale.Padding = new System.Windows.Forms.Padding (9);
			groupBoxScale.Size = new System.Drawing.Size (469, 67);
			groupBoxScale.TabIndex = 8;
			groupBoxScale.TabStop = false;
			groupBoxScale.Text = "Rescale settings";
			// radioButtonAddBlackSmallSide
			this.radioButtonAddBlackSmallSide.AutoSize = true;
			this.radioButtonAddBlackSmallSide.Checked = true;
			this.radioButtonAddBlackSmallSide.Location = new System.Drawing.Point (12, 18);
			this.radioButtonAddBlackSmallSide.Name = "radioButtonAddBlackSmallSide";
			this.radioButtonAddBlackSmallSide.Size = new System.Drawing.Size (191, 17);
			this.radioButtonAddBlackSmallSide.TabIndex = 0;
			this.radioButtonAddBlackSmallSide.TabStop = true;
			this.radioButtonAddBlackSmallSide.Text = "Aspect ratio add black to small side";
			this.radioButtonAddBlackSmallSide.UseVisualStyleBackColor = true;
			this.radioButtonAddBlackSmallSide.CheckedChanged += new System.EventHandler (this.radioButtonAddBlackSmallSide_CheckedChanged);
			// radioButtoScaleToFit
			this.radioButtoScaleToFit.AutoSize = true;
			this.radioButtoScaleToFit.Location = new System.Drawing.Point (12, 41);
			this.radioButtoScaleToFit.Name = "radioButtoScaleToFit";
			this.radioButtoScaleToFit.Size = new System.Drawing.Size (75, 17);
			this.radioButtoScaleToFit.TabIndex = 1;
			this.radioButtoScaleToFit.Text = "Scale to fit";
			this.radioButtoScaleToFit.UseVisualStyleBackColor = true;
			this.radioButtoScaleToFit.CheckedChanged += new System.EventHandler (this.radioButtoScaleToFit_CheckedChanged);
			// groupBoxFilename
			groupBoxFilename.Controls.Add (this.textBoxFilename);
			groupBoxFilename.Controls.Add (browseFileButton);
			groupBoxFilename.Dock = System.Windows.Forms.DockStyle.Fill;
			groupBoxFilename.Location = new System.Drawing.Point (3, 178);
			groupBoxFilename.Name = "groupBoxFilename";
			groupBoxFilename.Padding = new System.Windows.Forms.Padding (9);
			groupBoxFilename.Size = new System.Drawing.Size (469, 51);
			groupBoxFilename.TabIndex = 5;
			groupBoxFilename.TabStop = false;
			groupBoxFilename.Text = "Export file name";
			// textBoxFilename
			this.textBoxFilename.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.textBoxFilename.Location = new System.Drawing.Point (12, 19);
			this.textBoxFilename.Name = "textBoxFilename";
			this.textBoxFilename.Size = new System.Drawing.Size (409, 20);
			this.textBoxFilename.TabIndex = 1;
			this.textBoxFilename.TextChanged += new System.EventHandler (this.textBoxFilename_TextChanged);
			// browseFileButton
			browseFileButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			browseFileButton.Location = new System.Drawing.Point (427, 17);
			browseFileButton.Name = "browseFileButton";
			browseFileButton.Size = new System.Drawing.Size (30, 23);
			browseFileButton.TabIndex = 0;
			browseFileButton.Text = "...";
			browseFileButton.UseVisualStyleBackColor = true;
			browseFileButton.Click += new System.EventHandler (this.buttonSelectFile_Click);
			// groupBoxVideoSettings
			groupBoxVideoSettings.Controls.Add (this.m_restrictions);
			groupBoxVideoSettings.Controls.Add (labelCodec);
			groupBoxVideoSettings.Controls.Add (this.m_videoFormatCombobox);
			groupBoxVideoSettings.Controls.Add (labelResolution);
			groupBoxVideoSettings.Controls.Add (this.m_videoResolutionCombobox);
			groupBoxVideoSettings.Controls.Add (labelFramesPerSecond);
			groupBoxVideoSettings.Controls.Add (this.numericUpDownFramesPerSecond);
			groupBoxVideoSettings.Dock = System.Windows.Forms.DockStyle.Fill;
			groupBoxVideoSettings.Location = new System.Drawing.Point (3, 235);
			groupBoxVideoSettings.Name = "groupBoxVideoSettings";
			groupBoxVideoSettings.Padding = new System.Windows.Forms.Padding (9);
			groupBoxVideoSettings.Size = new System.Drawing.Size (469, 145);
			groupBoxVideoSettings.TabIndex = 7;
			groupBoxVideoSettings.TabStop = false;
			groupBoxVideoSettings.Text = "Video settings";
			// m_restrictions
			this.m_restrictions.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.m_restrictions.BackColor = System.Drawing.Color.LightYellow;
			this.m_restrictions.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.m_restrictions.Location = new System.Drawing.Point (12, 108);
			this.m_restrictions.Name = "m_restrictions";
			this.m_restrictions.Size = new System.Drawing.Size (445, 28);
			this.m_restrictions.TabIndex = 6;
			// Stays hidden until handleVideoCodecSelected finds a codec with a restriction.
			this.m_restrictions.Visible = false;
			// labelCodec
			labelCodec.AutoSize = true;
			labelCodec.Location = new System.Drawing.Point (12, 25);
			labelCodec.Name = "labelCodec";
			labelCodec.Size = new System.Drawing.Size (72, 13);
			labelCodec.TabIndex = 3;
			labelCodec.Text = "Video Format:";
			// m_videoFormatCombobox
			this.m_videoFormatCombobox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_videoFormatCombobox.FormattingEnabled = true;
			this.m_videoFormatCombobox.Location = new System.Drawing.Point (118, 22);
			this.m_videoFormatCombobox.Name = "m_videoFormatCombobox";
			this.m_videoFormatCombobox.Size = new System.Drawing.Size (144, 21);
			this.m_videoFormatCombobox.TabIndex = 0;
			this.m_videoFormatCombobox.SelectedIndexChanged += new System.EventHandler (this.handleVideoCodecSelected);
			// labelResolution
			labelResolution.AutoSize = true;
			labelResolution.Location = new System.Drawing.Point (12, 52);
			labelResolution.Name = "labelResolution";
			labelResolution.Size = new System.Drawing.Size (90, 13);
			labelResolution.TabIndex = 5;
			labelResolution.Text = "Video Resolution:";
			// m_videoResolutionCombobox
			this.m_videoResolutionCombobox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.m_videoResolutionCombobox.FormattingEnabled = true;
			this.m_videoResolutionCombobox.Location = new System.Drawing.Point (118, 49);
			this.m_videoResolutionCombobox.Name = "m_videoResolutionCombobox";
			this.m_videoResolutionCombobox.Size = new System.Drawing.Size (144, 21);
			this.m_videoResolutionCombobox.TabIndex = 4;
			this.m_videoResolutionCombobox.SelectedIndexChanged += new System.EventHandler (this.handleVideoResolutionSelected);
			// labelFramesPerSecond
			labelFramesPerSecond.AutoSize = true;
			labelFramesPerSecond.Location = new System.Drawing.Point (12, 78);
			labelFramesPerSecond.Name = "labelFramesPerSecond";
			labelFramesPerSecond.Size = new System.Drawing.Size (100, 13);
			labelFramesPerSecond.TabIndex = 1;
			labelFramesPerSecond.Text = "Frames per second:";
			// numericUpDownFramesPerSecond
			this.numericUpDownFramesPerSecond.Location = new System.Drawing.Point (118, 76);
			// The decimal(int[]) constructor takes lo, mid, hi and flags words, so {50,0,0,0} is
			// 50; the minimum and default lines below follow the same pattern.
			this.numericUpDownFramesPerSecond.Maximum = new decimal (new int[] { 50, 0, 0, 0 });
			this.numericUpDownFramesPerSecond.Minimum = new decimal (new int[] { 1, 0, 0, 0 });
			this.numericUpDownFramesPerSecond.Name = "numericUpDownFramesPerSecond";
			this.numericUpDownFramesPerSecond.Size = new System.Drawing.Size (144, 20);
			this.numericUpDownFramesPerSecond.TabIndex = 2;
			// The default of 25 is set before the ValueChanged handler is attached, so no handler
			// runs here. It is replaced by the format's rate once a format is selected.
			this.numericUpDownFramesPerSecond.Value = new decimal (new int[] { 25, 0, 0, 0 });
			this.numericUpDownFramesPerSecond.ValueChanged += new System.EventHandler (this.handleFramesPerSecondChanged);
			// m_tabOverlay
			this.m_tabOverlay.Location = new System.Drawing.Point (4, 22);
			this.m_tabOverlay.Name = "m_tabOverlay";
			this.m_tabOverlay.Padding = new System.Windows.Forms.Padding (3);
			this.m_tabOverlay.Size = new System.Drawing.Size (481, 389);
			this.m_tabOverlay.TabIndex = 1;
			this.m_tabOverlay.Text = "Video overlay";
			this.m_tabOverlay.UseVisualStyleBackColor = true;
			// m_channelTab
			this.m_channelTab.Controls.Add (channelSplitGroupBox);
			this.m_channelTab.Location = new System.Drawing.Point (4, 22);
			this.m_channelTab.Name = "m_channelTab";
			this.m_channelTab.Size = new System.Drawing.Size (481, 389);
			this.m_channelTab.TabIndex = 2;
			this.m_channelTab.Text = "Channel Split";
			this.m_channelTab.UseVisualStyleBackColor = true;
			// channelSplitGroupBox
			channelSplitGroupBox.Controls.Add (this.m_drawBorderCheckBox);
			channelSplitGroupBox.Controls.Add (this.m_includeAllChannelsCheckBox);
			channelSplitGroupBox.Controls.Add (this.m_channelSplitCheckBox);
			channelSplitGroupBox.Location = new System.Drawing.Point (3, 3);
			channelSplitGroupBox.Name = "channelSplitGroupBox";
			channelSplitGroupBox.Size = new System.Drawing.Size (475, 118);
			channelSplitGroupBox.TabIndex = 5;
			channelSplitGroupBox.TabStop = false;
			channelSplitGroupBox.Text = "Channel Split Options";
			// m_drawBorderCheckBox
			this.m_drawBorderCheckBox.AutoSize = true;
			// Checked by default, like the include-all option, while the channel split checkbox
			// itself starts unchecked.
			this.m_drawBorderCheckBox.Checked = true;
			this.m_drawBorderCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_drawBorderCheckBox.Location = new System.Drawing.Point (17, 89);
			this.m_drawBorderCheckBox.Name = "m_drawBorderCheckBox";
			this.m_drawBorderCheckBox.Size = new System.Drawing.Size (85, 17);
			this.m_drawBorderCheckBox.TabIndex = 6;
			this.m_drawBorderCheckBox.Text = "Draw Border";
			this.m_drawBorderCheckBox.UseVisualStyleBackColor = true;
			// m_includeAllChannelsCheckBox
			this.m_includeAllChannelsCheckBox.AutoSize = true;
			this.m_includeAllChannelsCheckBox.Checked= true;
			this.m_includeAllChannelsCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_includeAllChannelsCheckBox.Location = new System.Drawing.Point (17, 49);
			this.m_includeAllChannelsCheckBox.Name = "m_includeAllChannelsCheckBox";
			this.m_includeAllChannelsCheckBox.Size = new System.Drawing.Size (170, 17);
			this.m_includeAllChannelsCheckBox.TabIndex = 5;
			this.m_includeAllChannelsCheckBox.Text = "Include \"All Channels\" Version";
			this.m_includeAllChannelsCheckBox.UseVisualStyleBackColor = true;
			// m_channelSplitCheckBox
			this.m_channelSplitCheckBox.AutoSize = true;
			this.m_channelSplitCheckBox.Location = new System.Drawing.Point (17, 26);
			this.m_channelSplitCheckBox.Name = "m_channelSplitCheckBox";
			this.m_channelSplitCheckBox.Size = new System.Drawing.Size (110, 17);
			this.m_channelSplitCheckBox.TabIndex = 4;
			this.m_channelSplitCheckBox.Text = "Use Channel Split";
			this.m_channelSplitCheckBox.UseVisualStyleBackColor = true;
			// AviExporterDialog
			this.AutoScaleDimensions = new System.Drawing.SizeF (6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			(this).CancelButtonText = "Cancel";
			this.ClientSize = new System.Drawing.Size (505, 541);
			(this.Controls).Add ( contentPanel);
			(this).FinishButtonText = "OK";
			(this).FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			// Attaches a help ID to the whole dialog through the context help provider.
			this.m_contextHelpProvider.SetHelpID ((System.Windows.Forms.Control)this, 8001);
			(this).InfoHeader = "Movie Exporter";
			(this).InfoMessage = "This exporter exports a data set to a movie file";
			(this).Name = "AviExporterDialog";
			this.Text = "Movie Exporter Settings";
			(this).FinishClicked += new System.EventHandler (this.onFinish);
			(this).CancelClicked += new System.EventHandler (this.onCancel);
			(this.Controls).SetChildIndex ( contentPanel, 0);
			// Each group box resumes without an immediate pass, then PerformLayout sizes its
			// AutoSize children.
			groupBoxExportRegion.ResumeLayout (false);
			groupBoxExportRegion.PerformLayout ();
			contentPanel.ResumeLayout (false);
			tabControl.ResumeLayout (false);
			tabPageSettings.ResumeLayout (false);
			settingsPanel.ResumeLayout (false);
			groupBoxScale.ResumeLayout (false);
			groupBoxScale.PerformLayout ();
			groupBoxFilename.ResumeLayout (false);
			groupBoxFilename.PerformLayout ();
			groupBoxVideoSettings.ResumeLayout (false);
			groupBoxVideoSettings.PerformLayout ();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownFramesPerSecond)).EndInit ();
			this.m_channelTab.ResumeLayout (false);
			channelSplitGroupBox.ResumeLayout (false);
			channelSplitGroupBox.PerformLayout ();
			// Resuming the form last lays out all children in one pass with docking applied.
			this.ResumeLayout (false);
			this.PerformLayout ();
		}
		protected override void Dispose ( [MarshalAs(UnmanagedType.U1)] bool disposing )
		{
			// With disposing true, the components container is released first. base.Dispose(true)
			// then runs in finally even if that release throws. The false path only calls the
			// base.
			if (disposing) {
				try {
					this.releaseComponents ();
				}
				finally {
					base.Dispose (true);
				}
			}
			else {
				base.Dispose (false);
			}
		}
	}
}
