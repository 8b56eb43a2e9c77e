/*
 * Lets the user choose where imported data goes: a new file, a new image set appended to the open
 * document, or a new channel in an existing image set. Assigning ImportProblem fills the controls
 * from its TargetFile, fills the folder and image-set lists, and checks New File. The radio
 * buttons' CheckedChanged events set Mode, which shows the matching control group and rewrites the
 * TargetFile's scopes, write mode, filename and default scope. Later edits write back into the
 * same TargetFile, and SetError reports validation by showing a red label and enabling or
 * disabling OkButton. The Mode setter reads m_importProblem without a null check, so ImportProblem
 * is expected to be set first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.browser.importexport;
using calnera.browser.labelprovider;
using calnera.browser.runtime;
using static calnera.Browser;
using calnera.ImageAbstraction;
using calnera.MediaHandler;
using BrowserControls;
using TeltaTec.Resources;
using importexportcore.util;
using PixelType = calnera.MediaHandler.PixelType;

namespace importhandler.controls;

/// <summary>
/// An "import as ..." editor.
/// </summary>
internal class ImportTargetControl : UserControl
{
	/// <summary>
	/// The problem being edited. Every handler below writes the user's choices into its TargetFile.
	/// </summary>
	private importexportcore.util.ImportProblem m_importProblem;
	/// <summary>
	/// Starts at the enum's default value. The Mode setter only acts when a new value differs from
	/// this one.
	/// </summary>
	private TargetFileScopeEditorMode          m_mode;

	/// <summary>
	/// Parent of the pixel-type submenu. updatePixelTypeMenuitems expects every drop-down item to
	/// be a ToolStripMenuItem whose Tag holds a PixelType.
	/// </summary>
	private ToolStripMenuItem m_pixelTypeMenuItem;
	/// <summary>
	/// Control groups that are shown or hidden as a unit by SetControlsVisible. The ImportProblem
	/// setter may replace m_scopeModeControls with an empty array.
	/// </summary>
	private Control[]         m_fileModeControls;
	private Control[]         m_scopeModeControls;
	private Control[]         m_channelModeControls;

	private IContainer        components;
	private CheckBox          m_gzip;
	private RadioButton       m_newFile;
	private RadioButton       m_newImageSet;
	private RadioButton       m_newChannel;
	private FilenameComboBox  m_folder;
	private TextBox           m_file;
	private SafeComboBox      m_existingScope;
	private TextBox           m_newScopeName;
	private Label             m_errorLabel;
	private Label             m_folderLabel;
	private Label             m_fileLabel;
	private Label             m_existingScopeLabel;
	private Label             m_newScopeNameLabel;
	private Button            m_browseButton;
	private ToolTip           m_errorTooltip;
	private TableLayoutPanel  m_layout;
	
    /// <summary>
    /// Constructor.
    /// </summary>
    public ImportTargetControl() {
        InitializeComponent();

        // The groups are built after InitializeComponent because the referenced fields are null
        // until it runs.
        m_fileModeControls    = new Control[] { m_folderLabel,          m_folder, m_fileLabel, m_file, m_browseButton, m_gzip };
        m_channelModeControls = new Control[] { m_existingScopeLabel,   m_existingScope };
        m_scopeModeControls   = new Control[] { m_newScopeNameLabel, m_newScopeName };

        // Save With menu
        m_pixelTypeMenuItem = new ToolStripMenuItem() { Text = "Target Pixel Type" };
	    // The submenu lists the items in the order of these calls.
	    addPixelTypeMenuItem(calnera.MediaHandler.PixelType.PixelType_32BitReal);  
	    addPixelTypeMenuItem(calnera.MediaHandler.PixelType.PixelType_8Bit);
	    addPixelTypeMenuItem(calnera.MediaHandler.PixelType.PixelType_16Bit);
	    addPixelTypeMenuItem(calnera.MediaHandler.PixelType.PixelType_32Bit);

        // set icon
        m_errorLabel.BackgroundImageLayout = ImageLayout.None;
        // The 16-pixel icon is drawn as an unscaled background. The label's 19-pixel left padding
        // keeps the message text clear of it.
        m_errorLabel.BackgroundImage       = Images.cancel_icon_16;

        // context menu with save-with options
        MoreOptionsContextMenu = new ContextMenuStrip();
        MoreOptionsContextMenu.Items.Add(m_pixelTypeMenuItem);
    }

    /// <summary>
    /// Gets or sets the current mode of the control.
    /// </summary>
    public TargetFileScopeEditorMode Mode {
        get => m_mode;
        set {
            // All three radio buttons share one CheckedChanged handler, which runs for both the
            // unchecked and the newly checked button. This early return stops a repeated
            // assignment from resetting the TargetFile again.
            if (value == m_mode)
                return;
            m_mode = value;

            // Clearing the error also re-enables OkButton. The Init method below may set a new
            // error.
            SetError(null);
            
            // suspend layout to reduce edable artifacts when switching main modes
            m_layout.SuspendLayout();

            // set visibility of controls according to main mode but preserve control visiblilty, if not in main mode
            SetControlsVisible(m_fileModeControls, TargetFileScopeEditorMode.FileMode);

            // set visibility of controls according to main mode but preserve control visiblilty, if not in main mode
            // disable and hide new imageset control when otherScopes, which indicates an already existing imageset
            if (m_importProblem.oneScope)
                SetControlsVisible(m_scopeModeControls, TargetFileScopeEditorMode.ScopeMode);
            else
                SetControlsVisible(m_scopeModeControls, TargetFileScopeEditorMode.Uninitialized);

            SetControlsVisible(m_channelModeControls, TargetFileScopeEditorMode.ChannelMode);

            // performLayout is true so the table recomputes its rows after the visibility changes.
            m_layout.ResumeLayout(performLayout:true);

            // Each Init method rewrites the TargetFile for its mode. Any other mode value leaves
            // the TargetFile unchanged.
            switch (m_mode) {
                case TargetFileScopeEditorMode.FileMode:
                    // update pixel type menu
                    m_pixelTypeMenuItem.Enabled = true;
                    // reset scope info
                    InitFileImportUI();
                    break;

                case TargetFileScopeEditorMode.ScopeMode:
                    // update pixel type menu
                    m_pixelTypeMenuItem.Enabled = true;
                    // set default scope info
                    InitImageSetImportUI();
                    break;

                case TargetFileScopeEditorMode.ChannelMode:
                    // disable pixel type item, new channels inherit pixel type from target imageset
                    m_pixelTypeMenuItem.Enabled = false;
                    // reset scope info
                    InitChannelImportUI();
                    break;
            }
        }
    }
    
    /// <summary>
    /// Gets or sets the ImportProblem which can be altered by the user in the interface of this control.
    /// </summary>
    public importexportcore.util.ImportProblem ImportProblem {
        get => m_importProblem;
        set {
            m_importProblem = value;

            // A null problem is stored, but the controls keep their current contents.
            if (m_importProblem == null)
                return;

            // add other scopes
            if (m_importProblem is ImportProblemWithContext problem) {
                // With no context or no document, mayModify is false, and both document-based
                // choices are disabled.
                var document = problem.ImportContext?.GetDocument();
                bool mayModify = document != null && document.ImageContainer.IsModificationAllowed(Modifications.AddImageSet | Modifications.ModifySourceImages);
                // For example, a modifiable document with 0 images enables New Image Set but not
                // New Channel. Channel mode needs an existing image to target.
                m_newChannel.Enabled  =  mayModify && document.ImageContainer.ImageCount > 0;
                m_newImageSet.Enabled =  mayModify;
                
                // The image-set combo is refilled only when the document may be modified.
                // Otherwise it keeps its previous items.
                if (mayModify)
                    UpdateImageSetList(document);
            }
            
            // scopes present
            try {
                // The default name is the first scope's identifier, or else the target file name
                // without its extension. For example, "data/cells.tif" gives "cells".
                var name = "";
                if (m_importProblem.TargetFile.Scopes.Count > 0)
                    name = m_importProblem.TargetFile.Scopes[0].Identifier;
                else
                    name = System.IO.Path.GetFileNameWithoutExtension(m_importProblem.TargetFile.Filename);
                // Setting the text fires OnImageSetName_Changed, which copies the name back into
                // the first scope.
                SetImageSetName(name);
            }
            catch (System.Exception) {
                SetImageSetName(string.Empty);
            }

            // When several scopes are imported and the control is already in ScopeMode, the name
            // controls leave their group for good. Later mode switches then no longer change their
            // visibility.
            if (!m_importProblem.oneScope && m_mode == TargetFileScopeEditorMode.ScopeMode)
                m_scopeModeControls = new Control[] {};

            // SetFilename splits the path into folder and file. The change events on those
            // controls run OnFilename_Changed, which validates and writes the recombined name
            // back.
            SetFilename(m_importProblem.TargetFile.Filename);
            string directory = string.Empty;
            // The top folder entry comes from the first import entry, or is an empty string when
            // there are none.
            if (m_importProblem.ImportInfoList.Count > 0)
                directory = m_importProblem.ImportInfoList[0].Directory;
            UpdateKnownDirectories(directory);

            updatePixelTypeMenuitems(m_importProblem.TargetFile.PixelType);

            // choose selected target mode
            m_newFile.Checked = true;
        }
    }
    
    /// <summary>
    /// Gets a context menu with save-with options.
    /// </summary>
    public ContextMenuStrip MoreOptionsContextMenu { get; private set; }

    /// <summary>
    /// Gets or sets the OkButton which is enabled/disabled based on validation.
    /// </summary>
    public Button OkButton { get; set; }

    /// <summary>
    /// Gets the target filename.
    /// </summary>
    public string GetFilename() {
        // Combines the folder combo and the file text box into one path.
        var path = m_folder.Filename;
        var name = m_file.Text;

        if (name == null)
            name = string.Empty;

        // With no folder, the bare file name is returned.
        if (string.IsNullOrEmpty(path))
            return name;

        // If name is itself rooted, Combine returns it unchanged. On an exception, the two parts
        // are joined by hand with the platform separator.
        try {
	        return System.IO.Path.Combine(path, name);
        } catch (System.Exception) {
            return path + System.IO.Path.DirectorySeparatorChar + name;
        }
    }
    
    /// <summary>
    /// assigns filename elements
    /// </summary>
    /// <param name="value"></param>
    public void SetFilename(string value) {
        // The inverse of GetFilename. For example, "out/a.sis" gives file "a.sis" and folder
        // "out".
        var filename  = string.Empty;
        var path      = string.Empty;

        if (value == null)
            value = string.Empty;

	    // On an exception, the whole value goes into the file box and the folder is cleared.
	    try {
		    filename = System.IO.Path.GetFileName(value);
		    path     = System.IO.Path.GetDirectoryName(value);
	    } catch (Exception) {
		    filename = value;
		    path     = string.Empty;
	    }

        // Each assignment fires OnFilename_Changed. Validation therefore runs first with the new
        // file name and the old folder, then with both new parts.
        m_file.Text      = filename;
        m_folder.Filename = path;
    }

    /// <summary>
    /// Gets the current name of the imageset.
    /// </summary>
    /// <returns></returns>
    public string GetImageSet() {
        return m_existingScope.Text;
    }

    public int GetImageSetIndex() {
	    // Returns -1 when no image set is selected.
	    return m_existingScope.SelectedIndex;
    }
    
    /// <summary>
    /// Set the name of the imageset in "new imageset" mode.
    /// </summary>
    /// <param name="name"></param>
    public void SetImageSetName(string name) {
        // Fires OnImageSetName_Changed.
        m_newScopeName.Text = name;
    }
    
    /// <summary>
    /// Gets the name for the new imageset in "new imageset" mode.
    /// </summary>
    public string GetImageSetName() {
        return m_newScopeName.Text;
    }

    /// <summary>
    /// Gets or sets if the file is compressed with GZIP.
    /// </summary>
    public bool UseGZIP {
        get => m_gzip.Checked;
        set => m_gzip.Checked = value;
    }
    
    /// <summary>
    /// hides the compression checkbox
    /// </summary>
    public void HideGZIPCheckbox() {
        m_gzip.Visible = false;
    }

    /// <summary>
    /// validates the import in terns of datametrics
    /// </summary>
    /// <returns> true if compatible</returns>
    public bool ValidateImportAsChannelScenario() {
        // The checks run in this order: scenario match, non-null dry run, single scope, exactly
        // one channel, then target geometry. The first failure sets an error, which disables
        // OkButton.
        if (!m_importProblem.MatchesScenario()) {
            SetError("Invalid import scenario.");
            return false;
        }
        
        // A null dry-run result is reported as a custom scenario.
        ImportScopeInfo info = m_importProblem.ImportScenario.DryRun(m_importProblem);
        if (info == null) {
            SetError("Invalid import scenario", "Import as New Channel does not work with custom import scenarios.");
            return false;
        }

        if (info.multiscope) {
            SetError("Invalid import scenario", "Import as New Channel does not work when importing multiple imagesets.");
            return false;
        }

        // For example, a file with three channels is rejected here.
        if (info.channels != 1)
        {
            SetError("Invalid import files", "Only files with one channel can be imported as a new channel.");
            return false;
        }
        
        // The target is looked up by comparing each image's Name with the combo text. The first
        // match decides the result.
        IImageContainer container = (m_importProblem as ImportProblemWithContext).ImportContext.GetDocument().ImageContainer;
        for (int index = 0; index < container.ImageCount; ++index) {
            IImage5D image = container.GetImageAt(index);
            if (image.Name != GetImageSet())
                continue;
            
            PixelBounds bounds = image.Bounds;

            // All six values must match. For example, a 512x512 target with 10 frames rejects an
            // import of 9 frames.
            if (bounds.X != info.x || bounds.Y != info.y || bounds.SizeX != info.width || bounds.SizeY != info.height || bounds.SizeZ != info.planes || bounds.SizeT != info.frames) {
                SetError("Invalid target imageset.");
                return false;
            }
            // Success clears the error, which re-enables OkButton.
            SetError(null);
            return true;
        }

        // Reached when no image has the selected name.
        SetError("Target imageset not found.");
        return false;
    }

    /// <summary>
    /// disables the menu item
    /// </summary>
    public void DisablePixelTypeMenuItem()
    {
        m_pixelTypeMenuItem.Enabled = false;
    }
    
    /// <summary>
    /// enabled the menu item
    /// </summary>
    public void EnablePixelTypeMenuItem()
    {
        m_pixelTypeMenuItem.Enabled = true;

    }

    /// <summary>
    /// selects a mode
    /// </summary>
    /// <param name="mode"></param>
    public void SelectMode(TargetFileScopeEditorMode mode)
    {
        // Checking a radio button fires OnImportAs_Selected, which sets Mode. Any other mode value
        // does nothing.
        switch (mode) {
            case TargetFileScopeEditorMode.FileMode:
                m_newFile.Checked = true;
                break;
            case TargetFileScopeEditorMode.ScopeMode:
                m_newImageSet.Checked = true;
                break;
            case TargetFileScopeEditorMode.ChannelMode:
                m_newChannel.Checked = true;
                break;    
        }
    }
    
    /// <summary>
    /// Show SaveAs dialog in new file mode.
    /// </summary>
    private void OnBrowseClick(object sender, EventArgs e) {
        var currentFilename = GetFilename();

        // OverwritePrompt is off, so the dialog does not ask before an existing file is picked.
        var dialog = new SaveFileDialog() { Filter = Strings.sis_fileformat_filter + "|" + Strings.all_fileformat_filter, OverwritePrompt = false };
        try {
            // The dialog starts at the current folder and name. If the path cannot be split, the
            // whole name is used instead.
            dialog.InitialDirectory = System.IO.Path.GetDirectoryName(currentFilename);
            dialog.FileName         = System.IO.Path.GetFileName(currentFilename);
        } catch (System.Exception) {
            dialog.FileName=currentFilename;
        }

        // Only an OK result changes the folder and file controls.
        if (dialog.ShowDialog() == DialogResult.OK)
            SetFilename(dialog.FileName);
    }
    
    /// <summary>
    /// helper
    /// </summary>
    /// <param name="pixelType"></param>
    private void addPixelTypeMenuItem(PixelType pixelType)
    {
	    // The Tag stores the enum value for the click handler and for the check-mark update.
	    var menuItem = new ToolStripMenuItem(PixelTypeConverter.GetPixelTypeName(pixelType));
	    menuItem.Tag = pixelType;
	    menuItem.Click += OnPixelType_Click;
	    m_pixelTypeMenuItem.DropDown.Items.Add(menuItem);
    }

    /// <summary>
    /// handle pixeltype changes
    /// </summary>
    private void OnPixelType_Click(object sender, EventArgs e)
    {
	    var menuItem = sender as ToolStripMenuItem;
	    if (menuItem == null)
		    return;

	    // Unboxes the PixelType stored by addPixelTypeMenuItem.
	    var pixelType = (PixelType) menuItem.Tag;

	    // The check mark moves even when no problem is set.
	    updatePixelTypeMenuitems(pixelType);

	    if (m_importProblem == null)
		    return;

	    // The chosen type goes to the target file and to every non-null scope.
	    m_importProblem.TargetFile.PixelType = pixelType;

	    foreach (var scopeInfo in m_importProblem.TargetFile.Scopes) {
		    if (scopeInfo == null) continue;

		    scopeInfo.PixelType = pixelType;
	    }
    }
    
    /// <summary>
    /// helper
    /// </summary>
    /// <param name="pixelType"></param>
    private void updatePixelTypeMenuitems(PixelType pixelType)
    {
	    // Exactly the item whose tag equals pixelType is checked. If the type is not one of the
	    // four listed, no item is checked.
	    foreach (ToolStripMenuItem item in m_pixelTypeMenuItem.DropDown.Items) {
		    var menuItemPixelType = (PixelType) item.Tag;
		    item.Checked = menuItemPixelType == pixelType;
	    }
    }
    
    /// <summary>
    /// update the target with the filename. 
    /// </summary>
    private void OnFilename_Changed(object sender, EventArgs e) {
        // Runs for both folder and file edits, and on entering FileMode.
        var filename = GetFilename();
        var result   = SaveFilenameValidator.Validate(filename);
        
        if (!SaveFilenameValidator.IsError(result))
            SetError(null);
        else
            SetError("Invalid filename", SaveFilenameValidator.GetMessage(result, filename));
        
        // The filename is written back even when validation fails.
        if (m_importProblem != null)
            m_importProblem.TargetFile.Filename = filename;
    }
    /// <summary>
    /// update the target with the new scope name
    /// </summary>
    private void OnImageSetName_Changed(object sender, EventArgs e) {
        // Only the first scope is renamed, and its Identifier and Name are kept equal. When there
        // are no scopes, for example after FileMode cleared them, nothing happens.
        if (m_importProblem != null && m_importProblem.TargetFile.Scopes.Count > 0) {
	        var scope = m_importProblem.TargetFile.Scopes[0];
	        if (scope != null) {
		        scope.Identifier = GetImageSetName();
		        scope.Name       = scope.Identifier;
	        }
        }
    }
    
    /// <summary>
    /// update the target with the existing scope
    /// </summary>
    private void OnImageSet_Selected(object sender, EventArgs e) {
	    // Acts only when the target file already has a scope, such as the one InitChannelImportUI
	    // adds.
	    if (m_importProblem != null && m_importProblem.TargetFile.Scopes.Count > 0) {
		    var container = (m_importProblem as ImportProblemWithContext).ImportContext.GetDocument().ImageContainer;
		    var scope     = m_importProblem.TargetFile.Scopes[0];

		    if (scope != null) {
			    // The scope's index and id follow the combo selection, and DefaultTargetScope
			    // follows the index.
			    scope.Index      = GetImageSetIndex();
			    scope.Identifier = container.GetImageAt(GetImageSetIndex()).Id;
			    scope.Name       = scope.Identifier;

			    m_importProblem.TargetFile.DefaultTargetScope = scope.Index;
		    }

		    // A new selection is rechecked, so OkButton reflects the new target.
		    ValidateImportAsChannelScenario();
	    }
    }

    private void SetError(string message) {
        // Uses "Import Error" as the default tooltip title.
        SetError("Import Error", message);
    }

    private void SetError(string title, string message) {
        // A null or empty message clears the error display.
        bool noError = string.IsNullOrEmpty(message);

        if (noError) {
            m_errorLabel.Visible = false;
            m_errorTooltip.SetToolTip(m_errorLabel, null);
        }
        else {
            m_errorLabel.Visible = true;
            m_errorLabel.Text = message;
            m_errorTooltip.ToolTipTitle = title;
            m_errorTooltip.SetToolTip(m_errorLabel, message);
        }

        // OkButton is enabled exactly when the latest call had no message. The most recent call
        // therefore decides, whatever earlier checks reported.
        if (OkButton != null)
            OkButton.Enabled = noError;
    }

    /// <summary>
    /// Initializes the control to import as a new imageset into a document.
    /// </summary>
    private void InitImageSetImportUI() {
    	// Acts only for problems with an import context. Otherwise the TargetFile is left as it
    	// is.
    	var problem = m_importProblem as ImportProblemWithContext;
        if (problem != null) {
            problem.TargetFile.Scopes.Clear();

            TargetScopeInfo information = new TargetScopeInfo();
            // The new scope's index is one past the last existing image. For example, a document
            // with 3 image sets gives index 3.
            information.Index = problem.ImportContext.GetDocument().ImageContainer.ImageCount;
            information.Identifier = GetImageSetName();
            information.Name = information.Identifier;

            information.PixelType = problem.TargetFile.PixelType;

            // Without oneScope, the scope list stays empty, but DefaultTargetScope is still set
            // below.
            if (m_importProblem.oneScope)
	            problem.TargetFile.Scopes.Add(information);

            // import as imageset, e.g. imageset is appended to same document and channels are also appended
            problem.TargetFile.WriteMode = WriteModes.WriteMode_Stack;
            // The target becomes the document's own path, so the folder and file boxes are not
            // used in this mode.
            problem.TargetFile.Filename = problem.ImportContext.GetDocument().getFilePath();
            problem.TargetFile.DefaultTargetScope = information.Index;
            m_importProblem.asOneChannel = false;

        }

    }

    /// <summary>
    /// Initializes the control to import as a new file.
    /// </summary>
    private void InitFileImportUI() {
        // Clears the scopes and takes the filename from the folder and file boxes.
        if (m_importProblem != null) {
            m_importProblem.TargetFile.Scopes.Clear();
            m_importProblem.TargetFile.WriteMode = WriteModes.SingeFile;
            m_importProblem.TargetFile.Filename = GetFilename();
            m_importProblem.TargetFile.DefaultTargetScope = 0;
            m_importProblem.asOneChannel = false;

            // Update the OkButton and error messages.
            OnFilename_Changed(null, null);
        }
    }

    /// <summary>
    /// Initializes the control to import as a new channel of an existing document.
    /// </summary>
    private void InitChannelImportUI() {
    	var importProblem = m_importProblem as ImportProblemWithContext;
        if (importProblem != null) {
            IImageContainer container = importProblem.ImportContext.GetDocument().ImageContainer;
            var mayModify = container.IsModificationAllowed(Modifications.AddImageSet | Modifications.ModifySourceImages);

            importProblem.TargetFile.Scopes.Clear();

            TargetScopeInfo information = new TargetScopeInfo();
            // A selection of -1 is clamped to the first image.
            information.Index = Math.Max(0, GetImageSetIndex());
            // The scope points to the image set selected in the combo box, and m_newChannel is only
            // enabled when ImageCount > 0. Selecting another image set in the combo box then replaces this scope.
            information.Identifier = container.GetImageAt(information.Index).Id;
            information.Name = information.Identifier;

            information.PixelType = importProblem.TargetFile.PixelType;

            importProblem.TargetFile.Scopes.Add(information);
            // importing as channel: import into an existing imageset.
            importProblem.TargetFile.WriteMode = WriteModes.WriteMode_Channels;
            importProblem.TargetFile.Filename = importProblem.ImportContext.GetDocument().getFilePath();
            importProblem.TargetFile.DefaultTargetScope = information.Index;
            // Channel mode is the only mode that sets asOneChannel to true.
            m_importProblem.asOneChannel = true;
            
            // Validation decides whether OkButton is enabled in this mode.
            ValidateImportAsChannelScenario();
        }
    }

    /// <summary>
    /// Update the directory combobox with the list of import target path
    /// </summary>
    /// <param name="directory"></param>
    private void UpdateKnownDirectories(string directory) {
        // The final order is: the given directory, then the working path, then the remaining known
        // paths. For example, known [A, W, B] with working path W and directory B gives [B, W, A].
        List<string> directories = new List<string>(LocationService.GetAllKnownPath(KnownPaths.ImportTargetPath));

        // Working directory comes before the other known paths.
        if (directories.Contains(LocationService.WorkingPath))
            directories.Remove(LocationService.WorkingPath);
        directories.Insert(0,LocationService.WorkingPath);

        // The given directory is always at the top.
        if (directories.Contains(directory))
            directories.Remove(directory);
        directories.Insert(0,directory);

        m_folder.Items.Clear();
        m_folder.Items.AddRange(directories.ToArray());
    }
	
	/// <summary>
	/// Update combobox items from Document
	/// </summary>
	private void UpdateImageSetList(Document document) {
		m_existingScope.Items.Clear();
		// The false argument is passed through to ScopeLabelProvider unchanged.
		var names = ScopeLabelProvider.GetAllScopeNames(document, false);
		m_existingScope.Items.AddRange(names);
		// The handler is detached while the initial selection is set, so filling the list does not
		// rewrite the scope or run validation.
		m_existingScope.SelectedIndexChanged -= OnImageSet_Selected;
		// Selects the first name, or -1 when the list is empty. For example, 3 names give 0 and no
		// names give -1.
		m_existingScope.SelectedIndex         = Math.Min(0, names.Length - 1);
		m_existingScope.SelectedIndexChanged += OnImageSet_Selected;

	}

    /// <summary>
    /// Switch modes when chaning the radio button selection.
    /// </summary>
    private void OnImportAs_Selected(object sender, EventArgs e) {
	    // At most one of the first two modes is chosen. New Channel is tested separately, so when
	    // it is checked it decides the mode. If no button is checked, the mode is unchanged.
	    if (m_newFile.Checked)
		    Mode = TargetFileScopeEditorMode.FileMode;
	    else if (m_newImageSet.Checked)
		    Mode = TargetFileScopeEditorMode.ScopeMode;
	
	    if (m_newChannel.Checked)
		    Mode = TargetFileScopeEditorMode.ChannelMode;
    }

    private void SetControlsVisible(Control[] controls, TargetFileScopeEditorMode mode) {
        // A group is visible only when the current mode equals mode.
        bool visible = (m_mode == mode);
        foreach (Control control in controls)
            control.Visible = visible;
    }

    /// <summary>
    /// properly disposes all resources
    /// </summary>
    protected override void Dispose(bool disposing) {
        // components owns the error tooltip, so disposing it releases the tooltip too.
        if (disposing && (components != null)) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Table rows are: 0 import-as, 1 an 8-pixel spacer, 2 folder, 3 file and browse, 4 existing
    /// image set, 5 new name, 6 a 32-pixel error row, 7 gzip. The event hookups made here also fire
    /// on later programmatic changes to these controls.
    /// </summary>
    private void InitializeComponent() {
        components           = new Container();
        m_newFile            = new RadioButton();
        m_newImageSet        = new RadioButton();
        m_newChannel         = new RadioButton();
        m_layout             = new TableLayoutPanel();
        m_folderLabel        = new Label();
        m_folder             = new FilenameComboBox();
        m_fileLabel          = new Label();
        m_file               = new TextBox();
        m_browseButton       = new Button();
        m_existingScopeLabel = new Label();
        m_existingScope      = new SafeComboBox();
        m_newScopeNameLabel  = new Label();
        m_newScopeName       = new TextBox();
        m_gzip               = new CheckBox();
        m_errorLabel         = new Label();
        m_errorTooltip       = new ToolTip(components);
        var importAsLabel    = new Label();
        var importAsPanel    = new FlowLayoutPanel();
        importAsPanel.SuspendLayout();
        m_layout.SuspendLayout();
        SuspendLayout();

        // importAsLabel
        importAsLabel.Anchor   = AnchorStyles.Left;
        importAsLabel.AutoSize = true;
        importAsLabel.Location = new Point(3, 5);
        importAsLabel.Name     = "importAsLabel";
        importAsLabel.Size     = new Size(53, 13);
        importAsLabel.TabIndex = 0;
        importAsLabel.Text     = "Import as:";

        // importAsPanel
        importAsPanel.Anchor       = AnchorStyles.Left | AnchorStyles.Right;
        importAsPanel.AutoSize     = true;
        importAsPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        importAsPanel.Controls.Add(m_newFile);
        importAsPanel.Controls.Add(m_newImageSet);
        importAsPanel.Controls.Add(m_newChannel);
        importAsPanel.Location     = new Point(70, 0);
        importAsPanel.Margin       = new Padding(0);
        importAsPanel.Name         = "importAsPanel";
        importAsPanel.Size         = new Size(298, 23);
        importAsPanel.TabIndex     = 3;

        // m_newFile
        m_newFile.AutoSize                = true;
        m_newFile.Location                = new Point(3, 3);
        m_newFile.Name                    = "m_newFile";
        m_newFile.Size                    = new Size(66, 17);
        m_newFile.TabIndex                = 2;
        m_newFile.TabStop                 = true;
        m_newFile.Text                    = "New File";
        m_newFile.UseVisualStyleBackColor = true;
        m_newFile.CheckedChanged         += OnImportAs_Selected;

        // m_newImageSet
        m_newImageSet.AutoSize                = true;
        m_newImageSet.Location                = new Point(75, 3);
        m_newImageSet.Name                    = "m_newImageSet";
        m_newImageSet.Size                    = new Size(98, 17);
        m_newImageSet.TabIndex                = 3;
        m_newImageSet.TabStop                 = true;
        m_newImageSet.Text                    = "New Image Set";
        m_newImageSet.UseVisualStyleBackColor = true;
        m_newImageSet.CheckedChanged         += OnImportAs_Selected;

        // m_newChannel
        m_newChannel.AutoSize                = true;
        m_newChannel.Location                = new Point(179, 3);
        m_newChannel.Name                    = "m_newChannel";
        m_newChannel.Size                    = new Size(89, 17);
        m_newChannel.TabIndex                = 4;
        m_newChannel.TabStop                 = true;
        m_newChannel.Text                    = "New Channel";
        m_newChannel.UseVisualStyleBackColor = true;
        m_newChannel.CheckedChanged         += OnImportAs_Selected;

        // m_layout
        m_layout.AutoSize     = true;
        m_layout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        m_layout.ColumnCount  = 3;
        m_layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 70f));
        m_layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        m_layout.ColumnStyles.Add(new ColumnStyle());
        m_layout.Controls.Add(importAsLabel,        0, 0);
        m_layout.Controls.Add(importAsPanel,        1, 0);
        m_layout.Controls.Add(m_folderLabel,        0, 2);
        m_layout.Controls.Add(m_folder,             1, 2);
        m_layout.Controls.Add(m_fileLabel,          0, 3);
        m_layout.Controls.Add(m_file,               1, 3);
        m_layout.Controls.Add(m_browseButton,       2, 3);
        m_layout.Controls.Add(m_existingScopeLabel, 0, 4);
        m_layout.Controls.Add(m_existingScope,      1, 4);
        m_layout.Controls.Add(m_newScopeNameLabel,  0, 5);
        m_layout.Controls.Add(m_newScopeName,       1, 5);
        m_layout.Controls.Add(m_gzip,               0, 7);
        m_layout.Controls.Add(m_errorLabel,         0, 6);
        m_layout.Dock         = DockStyle.Fill;
        m_layout.Location     = new Point(0, 0);
        m_layout.Margin       = new Padding(0);
        m_layout.Name         = "m_layout";
        m_layout.RowCount     = 8;
        m_layout.RowStyles.Add(new RowStyle());
        m_layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 8f));
        m_layout.RowStyles.Add(new RowStyle());
        m_layout.RowStyles.Add(new RowStyle());
        m_layout.RowStyles.Add(new RowStyle());
        m_layout.RowStyles.Add(new RowStyle());
        m_layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 32f));
        m_layout.RowStyles.Add(new RowStyle());
        m_layout.Size         = new Size(449, 202);
        m_layout.TabIndex     = 0;

        // m_folderLabel
        m_folderLabel.Anchor   = AnchorStyles.Left;
        m_folderLabel.AutoSize = true;
        m_folderLabel.Location = new Point(3, 39);
        m_folderLabel.Name     = "m_folderLabel";
        m_folderLabel.Size     = new Size(39, 13);
        m_folderLabel.TabIndex = 0;
        m_folderLabel.Text     = "Folder:";

        // m_folder
        m_folder.Anchor            = AnchorStyles.Left | AnchorStyles.Right;
        m_folder.FormattingEnabled = true;
        m_folder.Location          = new Point(74, 35);
        m_folder.Margin            = new Padding(4);
        m_folder.Name              = "m_folder";
        m_folder.Size              = new Size(290, 21);
        m_folder.TabIndex          = 4;
        m_folder.FilenameChanged  += OnFilename_Changed;

        // m_fileLabel
        m_fileLabel.Anchor   = AnchorStyles.Left;
        m_fileLabel.AutoSize = true;
        m_fileLabel.Location = new Point(3, 68);
        m_fileLabel.Name     = "m_fileLabel";
        m_fileLabel.Size     = new Size(57, 13);
        m_fileLabel.TabIndex = 0;
        m_fileLabel.Text     = "File Name:";

        // m_file
        m_file.Anchor       = AnchorStyles.Left | AnchorStyles.Right;
        m_file.Location     = new Point(74, 64);
        m_file.Margin       = new Padding(4, 4, 4, 5);
        m_file.Name         = "m_file";
        m_file.Size         = new Size(290, 20);
        m_file.TabIndex     = 5;
        m_file.TextChanged += OnFilename_Changed;

        // m_browseButton
        m_browseButton.Anchor                  = AnchorStyles.Left | AnchorStyles.Right;
        m_browseButton.Location                = new Point(371, 63);
        m_browseButton.Name                    = "m_browseButton";
        m_browseButton.Size                    = new Size(75, 22);
        m_browseButton.TabIndex                = 6;
        m_browseButton.Text                    = "Browse...";
        m_browseButton.UseVisualStyleBackColor = true;
        m_browseButton.Click                  += OnBrowseClick;

        // m_existingScopeLabel
        m_existingScopeLabel.Anchor   = AnchorStyles.Left;
        m_existingScopeLabel.AutoSize = true;
        m_existingScopeLabel.Location = new Point(3, 97);
        m_existingScopeLabel.Name     = "m_existingScopeLabel";
        m_existingScopeLabel.Size     = new Size(58, 13);
        m_existingScopeLabel.TabIndex = 0;
        m_existingScopeLabel.Text     = "Image Set:";

        // m_existingScope
        m_existingScope.Anchor                = AnchorStyles.Left | AnchorStyles.Right;
        m_existingScope.DropDownStyle         = ComboBoxStyle.DropDownList;
        m_existingScope.FormattingEnabled     = true;
        m_existingScope.Location              = new Point(74, 93);
        m_existingScope.Margin                = new Padding(4);
        m_existingScope.Name                  = "m_existingScope";
        m_existingScope.Size                  = new Size(290, 21);
        m_existingScope.TabIndex              = 7;
        m_existingScope.SelectedIndexChanged += OnImageSet_Selected;

        // m_newScopeNameLabel
        m_newScopeNameLabel.Anchor   = AnchorStyles.Left;
        m_newScopeNameLabel.AutoSize = true;
        m_newScopeNameLabel.Location = new Point(3, 126);
        m_newScopeNameLabel.Name     = "m_newScopeNameLabel";
        m_newScopeNameLabel.Size     = new Size(58, 13);
        m_newScopeNameLabel.TabIndex = 0;
        m_newScopeNameLabel.Text     = "Image Set:";

        // m_newScopeName
        m_newScopeName.Anchor       = AnchorStyles.Left | AnchorStyles.Right;
        m_newScopeName.Location     = new Point(74, 122);
        m_newScopeName.Margin       = new Padding(4, 4, 4, 5);
        m_newScopeName.Name         = "m_newScopeName";
        m_newScopeName.Size         = new Size(290, 20);
        m_newScopeName.TabIndex     = 8;
        m_newScopeName.TextChanged += OnImageSetName_Changed;

        // m_gzip
        m_gzip.AutoSize = true;
        m_layout.SetColumnSpan(m_gzip, 2);
        m_gzip.Location                = new Point(3, 182);
        m_gzip.Name                    = "m_gzip";
        m_gzip.Size                    = new Size(163, 17);
        m_gzip.TabIndex                = 1;
        m_gzip.Text                    = "Save with GZIP compression";
        m_gzip.UseVisualStyleBackColor = true;

        // m_errorLabel
        m_errorLabel.AutoEllipsis = true;
        m_layout.SetColumnSpan(m_errorLabel, 3);
        m_errorLabel.Dock       = DockStyle.Fill;
        m_errorLabel.ForeColor  = Color.Red;
        m_errorLabel.ImageAlign = ContentAlignment.TopLeft;
        m_errorLabel.Location   = new Point(3, 150);
        m_errorLabel.Margin     = new Padding(3);
        m_errorLabel.Name       = "m_errorLabel";
        m_errorLabel.Padding    = new Padding(19, 0, 0, 0);
        m_errorLabel.Size       = new Size(443, 26);
        m_errorLabel.TabIndex   = 9;

        // m_errorTooltip
        m_errorTooltip.AutomaticDelay = 0;
        m_errorTooltip.ToolTipIcon    = ToolTipIcon.Error;
        m_errorTooltip.UseAnimation   = false;
        m_errorTooltip.UseFading      = false;

        // ImportTargetControl
        AutoScaleDimensions = new SizeF(6f, 13f);
        AutoScaleMode       = AutoScaleMode.Font;
        AutoSize            = true;
        AutoSizeMode        = AutoSizeMode.GrowAndShrink;
        Controls.Add(m_layout);
        Margin              = new Padding(0);
        Name                = "ImportTargetControl";
        Size                = new Size(449, 202);

        importAsPanel.ResumeLayout(false);
        importAsPanel.PerformLayout();
        m_layout.ResumeLayout(false);
        m_layout.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
