/*
 * Drives a dialog panel for fusing two image sets, bound to a RegistrationDescriptor model that
 * every handler reads and writes. Init must run first: it builds the parts, wires their events,
 * adds them in display order, creates the controls, fills them from the model and subscribes to
 * the model's change events. Each user edit is written straight back into the model. Model events
 * redraw the panel through BrowserUI.RunUI(UpdateFromModel). Time points are shown 1-based, while
 * the model stores them 0-based.
 */
using calnera.alignment;
using static calnera.Browser;
using calnera.browser.labelprovider;
using calnera.ImageAbstraction;
using BrowserControls;
using BrowserControls.Dialogs;
using TeltaTec.Resources;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace calnera.browser.scopefusion
{
    /// <summary>
    /// All part fields stay null until Init runs, so no handler or public method here can be used
    /// before that call.
    /// </summary>
    [DesignerCategory("Generic")]
    internal class ScopesEditor : StatusDialogPanel
    {
        ScopeSelectionDialogPart m_baseScopePart;
        NumericUpDownDialogPart m_baseFramePart;
        ScopeSelectionDialogPart m_movingScopePart;
        NumericUpDownDialogPart m_movingFramePart;
        RadioGroupDialogPart m_saveAsOptionsPart;
        TextBoxDialogPart m_newScopePart;
        SaveFileDialogPart m_filePart;
        RadioGroupDialogPart m_channelHandlingPart;
        CheckBoxDialogPart m_gzipPart;
        RegistrationDescriptor m_model;
        /// <summary>
        /// Holds the file path the user had when switching to New Image Set, so that switching back
        /// restores it; it stays empty until the first switch or proposal.
        /// </summary>
        string m_targetFileProposal;

        /// <summary>
        /// These values are indices into the labels given to m_saveAsOptionsPart in Init: 0 is "New
        /// File" and 1 is "New Image Set".
        /// </summary>
        const int Option_NewFile = 0;
        const int Option_NewScope = 1;

        public void Init(RegistrationDescriptor model)
        {
            m_model = model;

            m_baseScopePart = new ScopeSelectionDialogPart();
            m_baseFramePart = new NumericUpDownDialogPart();
            m_movingScopePart = new ScopeSelectionDialogPart();
            m_movingFramePart = new NumericUpDownDialogPart();
            m_saveAsOptionsPart = new RadioGroupDialogPart(new string[] { "New File", "New Image Set" });
            m_newScopePart = new TextBoxDialogPart();
            m_filePart = new SaveFileDialogPart();
            m_channelHandlingPart = new RadioGroupDialogPart(new string[] { "Blend Same Channels", "Create Separate Channels" });
            m_gzipPart = new CheckBoxDialogPart();

            m_baseScopePart.Name = "Base Image Set:";
            m_baseScopePart.ComboBox.SelectedIndexChanged += new EventHandler(baseScopePart_SelectedIndexChanged);

            m_baseFramePart.Name = "Base Time Point:";
            m_baseFramePart.NumericUpDown.ValueChanged += new EventHandler(baseFramePart_ValueChanged);

            m_movingScopePart.Name = "Moving Image Set:";
            m_movingScopePart.ComboBox.SelectedIndexChanged += new EventHandler(movingScopePart_SelectedIndexChanged);

            m_movingFramePart.Name = "Moving Time Point:";
            m_movingFramePart.NumericUpDown.ValueChanged += new EventHandler(movingFramePart_ValueChanged);

            m_saveAsOptionsPart.Name = "Save as:";
            m_saveAsOptionsPart.SelectedIndexChanged += new EventHandler(targetSaveAsOptionChanged);
            // New Image Set is the default; if the container forbids image set changes, New File
            // is forced and the New Image Set button is disabled so it cannot be chosen.
            m_saveAsOptionsPart.SelectedIndex = Option_NewScope;
            bool imageSetsAllowed = model.Document.ImageContainer.IsModificationAllowed(Modifications.ImageSets);
            if (!imageSetsAllowed)
            {
                m_saveAsOptionsPart.SelectedIndex = Option_NewFile;
                m_saveAsOptionsPart.Buttons[Option_NewScope].Enabled = false;
            }

            m_newScopePart.Name = "Image Set Name:";
            m_newScopePart.Validating += new CancelEventHandler(validatingTargetScopeName);
            m_newScopePart.Text = m_model.TargetScopeName;

            m_filePart.RequiredFileSaveCapability = FileSaveCapabilities.CanWriteSISData;
            m_filePart.Name = "File Name:";
            m_filePart.FileDialog.Filter = Strings.sis_fileformat_filter + "|" + Strings.all_fileformat_filter;
            m_filePart.Validating += new CancelEventHandler(validatingTargetFileName);
            // When image sets are allowed the default mode writes into the current document, so
            // its path is shown; otherwise a new fused file name is proposed.
            m_filePart.Path = imageSetsAllowed ? m_model.Document.getFilePath() : createTargetFileNameProposal();

            m_channelHandlingPart.Name = "Channel Handling:";
            m_channelHandlingPart.FlowBreak = true;
            m_channelHandlingPart.LongName = true;
            m_channelHandlingPart.SelectedIndexChanged += OnChannelHandlingChanged;
            // The cast relies on the ChannelHandling values lining up with the order of the two
            // radio labels.
            m_channelHandlingPart.SelectedIndex = (int)m_model.Channels;

            m_gzipPart.Text = "Save with GZIP compression (slower but smaller result file)";
            m_gzipPart.Checked = BrowserSettings.UseGZIP;
            m_gzipPart.CheckBox.Margin = new Padding(0, 18, 0, 0);

            AddPart(m_baseScopePart);
            AddPart(m_baseFramePart);
            AddPart(m_movingScopePart);
            AddPart(m_movingFramePart);
            AddPart(m_saveAsOptionsPart);
            AddPart(m_newScopePart);
            AddPart(m_filePart);
            AddPart(m_channelHandlingPart);
            AddPart(m_gzipPart);

            // Controls are created only after every part is added, and are filled from the model
            // only afterwards.
            CreatePartControls();

            UpdateFromModel();

            // Both model events use one handler, which runs UpdateFromModel through
            // BrowserUI.RunUI.
            m_model.ParameterChanged += OnModelParameterChanged;
            m_model.InputScopeChanged += OnModelParameterChanged;

            // One validation pass sets the initial status message and pushes the seeded name back
            // into TargetScopeName before the user types anything.
            validatingTargetScopeName(m_newScopePart, new CancelEventArgs());
        }

        void OnChannelHandlingChanged(object sender, EventArgs e)
        {
            m_model.Channels = (ChannelHandling)m_channelHandlingPart.SelectedIndex;
        }

        void OnModelParameterChanged(object sender, EventArgs e)
        {
            BrowserUI.RunUI(UpdateFromModel);
        }

        void UpdateFromModel()
        {
            m_baseScopePart.ComboBox.Items.Clear();
            m_baseScopePart.ComboBox.Items.AddRange(m_model.AllScopes);
            m_baseScopePart.ComboBox.SelectedIndex = m_model.BaseScopeIdx;
            m_baseScopePart.ScopeInfoText = GetScopeInfo(m_model.BaseScopeIdx);

            m_movingScopePart.ComboBox.Items.Clear();
            m_movingScopePart.ComboBox.Items.AddRange(m_model.AllScopes);
            m_movingScopePart.ComboBox.SelectedIndex = m_model.MovingScopeIdx;
            m_movingScopePart.ScopeInfoText = GetScopeInfo(m_model.MovingScopeIdx);

            UpdateBaseTimePoint();
            UpdateMovingTimePoint();

            // Any nonzero Channels value selects the second option, "Create Separate Channels".
            m_channelHandlingPart.SelectedIndex = m_model.Channels == 0 ? 0 : 1;

            // The GZIP option only applies when a new file is written, so it is hidden in New
            // Image Set mode.
            m_gzipPart.Label.Visible = m_gzipPart.CheckBox.Visible = m_saveAsOptionsPart.SelectedIndex == Option_NewFile;
        }

        void UpdateBaseTimePoint()
        {
            m_baseFramePart.NumericUpDown.Minimum = 1;
            // With no base scope the range collapses to 1..1.
            m_baseFramePart.NumericUpDown.Maximum = m_model.BaseScope?.Bounds.SizeT ?? 1;
            // The model frame is 0-based and is clamped into the 1-based range; for example,
            // BaseFrame 7 with SizeT 5 gives 8, clamped to 5, and the resulting ValueChanged
            // writes frame 4 back to the model.
            m_baseFramePart.NumericUpDown.Value = Math.Max(m_baseFramePart.NumericUpDown.Minimum, Math.Min(m_baseFramePart.NumericUpDown.Maximum, m_model.BaseFrame + 1));
            // The time point row is hidden when there is only one time point to pick.
            m_baseFramePart.Label.Visible = m_baseFramePart.NumericUpDown.Visible = m_baseFramePart.NumericUpDown.Minimum != m_baseFramePart.NumericUpDown.Maximum;
        }

        void UpdateMovingTimePoint()
        {
            m_movingFramePart.NumericUpDown.Minimum = 1;
            // Same clamping and 0-to-1-based shift as for the base time point.
            m_movingFramePart.NumericUpDown.Maximum = m_model.MovingScope?.Bounds.SizeT ?? 1; ;
            m_movingFramePart.NumericUpDown.Value = Math.Max(m_movingFramePart.NumericUpDown.Minimum, Math.Min(m_movingFramePart.NumericUpDown.Maximum, m_model.MovingFrame + 1));
            m_movingFramePart.Label.Visible = m_movingFramePart.NumericUpDown.Visible = m_movingFramePart.NumericUpDown.Minimum != m_movingFramePart.NumericUpDown.Maximum;
        }

        void targetSaveAsOptionChanged(object sender, EventArgs e)
        {
            // The file path is editable only in New File mode.
            m_filePart.Enabled = m_saveAsOptionsPart.SelectedIndex == Option_NewFile;
            if (m_saveAsOptionsPart.SelectedIndex == Option_NewScope)
            {
                // The current path is stashed, and the document's own path is shown.
                // TargetDocumentPath is cleared, so the model holds no separate output file.
                m_targetFileProposal = m_filePart.Path;
                m_filePart.Path = m_model.Document.getFilePath();
                m_newScopePart.Text = m_model.TargetScopeName;
                m_model.TargetDocumentPath = null;
            }
            else
            {
                // The first switch to New File generates a proposal; later switches restore
                // whatever path was stashed.
                if (String.IsNullOrEmpty(m_targetFileProposal))
                {
                    m_targetFileProposal = createTargetFileNameProposal();
                }
                m_filePart.Path = m_targetFileProposal;
                m_newScopePart.Text = m_model.TargetScopeName;
            }
            m_gzipPart.Label.Visible = m_gzipPart.CheckBox.Visible = m_saveAsOptionsPart.SelectedIndex == Option_NewFile;
        }

        string createTargetFileNameProposal()
        {
            // If parsing the path throws, the catch keeps the document path itself, which is then
            // still passed through CreateUniqueFilename.
            string orgFilePath = m_model.Document.getFilePath();
            string targetFilePath = orgFilePath;
            try
            {
                string origFileName = Path.GetFileNameWithoutExtension(orgFilePath);
                string directory = Path.GetDirectoryName(orgFilePath);
                // For example, "scan.sis" in some folder gives "scan-fused.sis" in that folder; an
                // empty base name gives just "fused.sis".
                string proposal = origFileName + (origFileName.Length > 0 ? "-" : "") + "fused.sis";
                targetFilePath = Path.Combine(directory, proposal);
            }
            catch { }
            targetFilePath = LocationService.CreateUniqueFilename(targetFilePath);
            return targetFilePath;
        }

        void validatingTargetFileName(object sender, CancelEventArgs e)
        {
            // In New Image Set mode the status is cleared, the event is cancelled and
            // TargetDocumentPath is left unchanged.
            if (m_saveAsOptionsPart.SelectedIndex == Option_NewScope)
            {
                m_filePart.UpdateStatus(null);
                e.Cancel = true;
                return;
            }

            string value = m_filePart.Path;

            // validate
            if (String.IsNullOrEmpty(value))
            {
                string message = "Please enter a file name.";
                m_filePart.UpdateStatus(Status.Error(message));
                e.Cancel = true;
                return;
            }

            // Path.GetFullPath and the other calls throw on malformed paths; the catch below turns
            // any exception here into an "invalid name" error.
            try
            {
                string filename = Path.GetFullPath(value);

                if (!Directory.Exists(Path.GetDirectoryName(filename)))
                {
                    string message = "Target directory does not exist.";
                    m_filePart.UpdateStatus(Status.Error(message));
                    e.Cancel = true;
                    return;
                }

                // An existing file shows only a warning, but it still cancels the event and does
                // not store the path.
                if (File.Exists(filename))
                {
                    string message = "Target file already exists.";
                    m_filePart.UpdateStatus(Status.Warning(message));
                    e.Cancel = true;
                    return;
                }

                FileAttributes attributes = new FileInfo(filename).Attributes;
            }
            catch
            {
                string message = "Target file name is invalid.";
                m_filePart.UpdateStatus(Status.Error(message));
                e.Cancel = true;
                return;
            }

            // ok
            m_filePart.UpdateStatus(null);
            // Reached only when every check passes; the text is stored as typed, not the full
            // path.
            m_model.TargetDocumentPath = value;
        }

        void validatingTargetScopeName(object sender, CancelEventArgs e)
        {
            string name = m_newScopePart.Text;
            string message = null;

            // Duplicate names are checked only in New Image Set mode, with case-sensitive Equals.
            if (m_saveAsOptionsPart.SelectedIndex == Option_NewScope && m_model.AllScopes != null)
            {
                foreach (var scope in m_model.AllScopes)
                {
                    if (scope.ScopeName.Equals(name))
                    {
                        message = String.Format("An image set with the name '{0}' already exists. A new image set with the same name will be created.", name);
                        break;
                    }
                }
            }

            // A duplicate is reported as Info only, and the name is still accepted.
            if (message != null)
            {
                m_newScopePart.UpdateStatus(Status.Info(message));
            }
            else
            {
                m_newScopePart.UpdateStatus(null);
            }
            // The name goes to the model whether or not it duplicates an existing one.
            m_model.TargetScopeName = name;
        }

        void baseScopePart_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and GetScopeInfo returns an empty
            // string for that.
            m_model.BaseScopeIdx = m_baseScopePart.ComboBox.SelectedIndex;
            m_baseScopePart.ScopeInfoText = GetScopeInfo(m_model.BaseScopeIdx);
            UpdateBaseTimePoint();
        }

        void baseFramePart_ValueChanged(object sender, EventArgs e)
        {
            // Converts back to the model's 0-based frame; for example, a shown value of 3 stores
            // frame 2.
            m_model.BaseFrame = (int)m_baseFramePart.NumericUpDown.Value - 1;
        }

        void movingScopePart_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_model.MovingScopeIdx = m_movingScopePart.ComboBox.SelectedIndex;
            m_movingScopePart.ScopeInfoText = GetScopeInfo(m_model.MovingScopeIdx);
            UpdateMovingTimePoint();
        }

        void movingFramePart_ValueChanged(object sender, EventArgs e)
        {
            m_model.MovingFrame = (int)m_movingFramePart.NumericUpDown.Value - 1;
        }

        String GetScopeInfo(int scopeIdx)
        {
            if (scopeIdx == -1)
                return String.Empty;
            IImage5D scope = m_model.Document.ImageContainer.GetImageAt(scopeIdx);
            if (scope == null)
                return String.Empty;

            int c = scope.Bounds.SizeC;
            // The plane count is read as GetSizeZ(0).
            int z = scope.GetSizeZ(0);
            System.Drawing.Rectangle rect = scope.Bounds.Bounds2D;

            // For example, this produces "512 x 512 Pixel, 3 Channels, 20 Planes".
            return String.Format("{0} x {1} Pixel, {2} Channels, {3} Planes", rect.Width, rect.Height, c, z);
        }

        /// <summary>
        /// The GZIP choice is saved to BrowserSettings only in New File mode; otherwise the stored
        /// setting is left as it was.
        /// </summary>
        public void UpdateGZIPSetting()
        {
            if (m_saveAsOptionsPart.SelectedIndex == Option_NewFile)
                BrowserSettings.UseGZIP = m_gzipPart.Checked;
        }
    }

    /// <summary>
    /// A combo box part with an extra label row underneath that shows details of the selected image
    /// set.
    /// </summary>
    internal class ScopeSelectionDialogPart : ComboBoxDialogPart
    {
        private Label m_scopeInfo;

        public ScopeSelectionDialogPart()
        {
            m_scopeInfo = new Label();
            m_scopeInfo.AutoSize = true;
            m_scopeInfo.Text = "Image Set info goes here";
            m_scopeInfo.Margin = new Padding(3, 0, 0, 15);
            // DropDownList limits the choice to listed image sets, with no free text.
            ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        }

        public override StatusDialogLayoutInfo LayoutInfo
        {
            get
            {
                StatusDialogLayoutInfo layout = base.LayoutInfo;
                // Reserves one more row for the info label below the combo box.
                layout.Rows++;
                return layout;
            }
        }

        public override void FillTableLayout(TableLayoutPanel parent, int row, StatusDialogLayoutInfo layoutInfo)
        {
            base.FillTableLayout(parent, row, layoutInfo);
            // The info label goes on row + 1, the extra row reserved in LayoutInfo.
            AddFillControl(parent, m_scopeInfo, layoutInfo.StartCenter, row + 1, layoutInfo.StartRight);
        }

        public string ScopeInfoText
        {
            get { return m_scopeInfo.Text; }
            set { m_scopeInfo.Text = value; }
        }
    }
}
