using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calnera.browser;
using calnera.browser.preferences;
using calnera.browser.runtime;
using calnera.browser.ui;
using calnera.ImageExport;
using calnera.ObjectLabelImageConversion;
using BrowserControls;
using BrowserControls.Dialogs;

namespace calnera.objectstoreui.actions
{
    /// <summary>
    /// Dialog which allows to set parameters for labeled image export
    /// </summary>
    /// <remarks>
    /// The class encapsulates all complex logic of the parameter dialog as well as all direct references to objects from the UI layer.
    /// The class provides simple properties to have a clear API and disconnects the other layers of complexity.
    /// </remarks>
    [System.ComponentModel.DesignerCategory("Generic")]
    class ExportLabelImagesDialog : StatusDialog
    {
        #region fields

        /// <summary>
        /// Export modes
        /// </summary>
        static readonly string[] Modes = [
            "Labeled image",
            "Masked image"];

        /// <summary>
        /// Part for file format
        /// </summary>
        ComboBoxDialogPart m_formatPart;

        /// <summary>
        /// Part for save file dilog
        /// </summary>
        SaveDialogPart m_saveDialogPart;

        /// <summary>
        /// Part for export mode
        /// </summary>
        RadioGroupDialogPart m_modePart;

        /// <summary>
        /// Part for associated file export
        /// </summary>
        RadioGroupDialogPart m_regionExportPart;

        /// <summary>
        /// flag, on change of format recommend Skip parts
        /// </summary>
        bool m_wasExportModeChanged;

        /// <summary>
        /// Export regions
        /// </summary>
        static readonly string[] ExportRegions = [
            "Complete image set",
            "Smallest continuous region",
            "Skip parts without objects"];
        #endregion

        #region constants

        /// <summary>
        /// Preferences root id
        /// </summary>
        const string PrefRootId = "objectstoreui";

        /// <summary>
        /// Preferences id
        /// </summary>
        const string PrefId = "ExportLabelImage";

        /// <summary>
        /// Preferences id for export mode
        /// </summary>
        const string PrefMode = "Mode";

        /// <summary>
        /// Preferences id for export regions
        /// </summary>
        const string PrefExportRegion = "ExportRegion";

        /// <summary>
        /// Preferences id for file format
        /// </summary>
        const string PrefFormat = "FileFormat";
        #endregion

        #region properties

        /// <summary>
        /// Gets the preferences node
        /// </summary>
        IPreferencesNode Preferences
        {
            get
            {
                // Looked up on every access, so each read and write resolves the node afresh from
                // the preferences service.
                return Browser.PreferencesService
                    .getPreferencesRootNode(PrefRootId)
                    .GetFirstChild(PrefId);
            }
        }
        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ExportLabelImagesDialog"/> class
        /// </summary>
        /// <param name="document">The source document</param>
        /// <param name="formats">List of available file format</param>
        public ExportLabelImagesDialog(Document document, IEnumerable<FileFormat> formats)
        {
            m_formatPart = new ComboBoxDialogPart
            {
                Name = "File format:"
            };
            m_formatPart.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            m_formatPart.ComboBox.Items.AddRange(formats.ToArray());
            // FindIndex gives -1 when no format has the stored id, including the empty default, so
            // the first format is selected instead.
            m_formatPart.ComboBox.SelectedIndex = Math.Max(0,
                formats.ToList().FindIndex(item => item.Id == Preferences.getString(PrefFormat, ""))
            );
            // Subscribed only after the initial selection, so the handler does not run during
            // construction.
            m_formatPart.ComboBox.SelectedIndexChanged += HandleFileFormatIndexChanged;

            m_saveDialogPart = new SaveDialogPart()
            {
                PathIdentifier = KnownPaths.Results,
                DialogOptions = SaveDialogOption.ShowFileName,
                SourceDocument = document
            };
            // Uses the extension of the format selected above, so the selection has to be set
            // first.
            m_saveDialogPart.GenerateTargetFileName("." + FileFormat.Extension, "-objects");
            m_saveDialogPart.MakeTargetFileUnique();

            m_modePart = new RadioGroupDialogPart(Modes)
            {
                Name = "Mode:",
                SelectedIndex = Preferences.getInt32(PrefMode, 0)
            };
            m_regionExportPart = new RadioGroupDialogPart(ExportRegions)
            {
                Name = "Region:",
                SelectedIndex = Preferences.getInt32(PrefExportRegion, 2)
            };

            AddPart(m_formatPart);
            AddPart(m_saveDialogPart);
            AddPart(m_modePart);
            AddPart(m_regionExportPart);

            CreatePartControls();

            FinishButtonText = "Export";

            Text = "Export Segments to Labeled Images";
            ActivePanel.Header = "Export Segments";
            ActivePanel.DefaultMessage = "Export segments as labeled images or mask";

            OnActivePanelChanged();

            ClientSize = ApplyAutoScaleDimensions(new Size(640, 290));
            // Taken after the scaled client size is applied, so the dialog cannot shrink below its
            // initial size.
            MinimumSize = Size;
            StartPosition = FormStartPosition.CenterParent;

            // Applies the constraints and filter for the initial format, because the change
            // handler was not yet hooked up when that format was chosen.
            UpdateUiConstraints();
        }
        #endregion

        #region methods

        /// <summary>
        /// Called when ObjectLabelImageFileFormat is selected
        /// </summary>
        /// <param name="sender">Gets the sender object</param>
        /// <param name="e">Data of the event</param>
        void HandleFileFormatIndexChanged(object sender, EventArgs e)
        {
            UpdateTargetFormat();
            UpdateUiConstraints();
        }

        /// <summary>
        /// Update the target file format
        /// </summary>
        void UpdateTargetFormat()
        {
            if (FileFormat is null)
            {
                // it silly but seems to be possible
                return;
            }
            // update filter and target path
            m_saveDialogPart.Filter = $"{FileFormat!.Name} (*.{FileFormat!.Extension})|*.{FileFormat!.Extension}|All files (*.*)|*.*";
            if (string.IsNullOrEmpty(m_saveDialogPart.TargetFile))
            {
                // no file, no name... accept the FileFormat extension
                return;
            }

            // find the biggest known extension which is a tail on the path
            var oldExt = ((ComboBox)m_formatPart.ComboBox).Items
                            .Cast<FileFormat>()
                            .Select(ff => "." + ff.Extension)
                            .OrderByDescending(e => e.Length)
                            .FirstOrDefault(e => m_saveDialogPart.TargetFile.EndsWith(e));
            var newExt = "." + FileFormat.Extension;
            // Also reached when only the letter case differs, since EndsWith compares
            // case-sensitively; ChangeExtension replaces the text after the last dot, or appends
            // when there is none.
            if (oldExt is null)
            {
                // no existing extension... just change the file extension
                m_saveDialogPart.TargetFile = System.IO.Path.ChangeExtension(m_saveDialogPart.TargetFile, newExt);
            }
            else
            {
                // Cuts exactly the matched tail: "cells.ome.tif" with ".ome.tif" matched and new
                // extension ".png" gives "cells.png", where ChangeExtension would give
                // "cells.ome.png".
                var newPath = m_saveDialogPart.TargetFile.Remove(m_saveDialogPart.TargetFile.Length - oldExt.Length);
                m_saveDialogPart.TargetFile = newPath + newExt;
            }
        }

        /// <summary>
        /// Sets the ui constraints from the file format state
        /// </summary>
        void UpdateUiConstraints()
        {
            if (FileFormat.IsStructured)
            {
                // "Skip parts" (index 2) is not offered for structured formats; a forced switch to
                // the complete image set is remembered so it can be undone.
                if (m_regionExportPart.Buttons[2].Checked)
                {
                    m_regionExportPart.Buttons[0].Checked = true;
                    m_wasExportModeChanged = true;
                }
                m_regionExportPart.Buttons[2].Enabled = false;
            }
            else
            {
                m_regionExportPart.Buttons[2].Enabled = true;
                // Restores "Skip parts" only after a forced switch above; the flag is then cleared
                // so this happens once.
                if (m_wasExportModeChanged)
                {
                    m_regionExportPart.Buttons[2].Checked = true;
                    m_wasExportModeChanged = false;
                }
            }

            // The filter holds description|pattern pairs; a format named TIFF with extension tif
            // gives "TIFF (*.tif)|*.tif|All files (*.*)|*.*".
            m_saveDialogPart.Filter = $"{FileFormat!.Name} (*.{FileFormat!.Extension})|*.{FileFormat!.Extension}|All files (*.*)|*.*";
        }
        #endregion

        #region public properties

        /// <summary>
        /// Gets the export format
        /// </summary>
        public FileFormat FileFormat => (FileFormat)m_formatPart.ComboBox.SelectedItem;

        /// <summary>
        /// Gets the target path
        /// </summary>
        public string TargetPath => m_saveDialogPart.TargetPath;

        /// <summary>
        /// Gets the conversion mode
        /// </summary>
        public ConversionMode Conversion
        {
            get
            {
                // Index 0 is the labeled image; any other index means masked.
                if (m_modePart.SelectedIndex != 0)
                {
                    return ConversionMode.Masked;
                }
                else
                {
                    return ConversionMode.Labeled;
                }
            }
        }

        /// <summary>
        /// Gets the region export mode
        /// </summary>
        public RegionExportMode RegionMode => (RegionExportMode)m_regionExportPart.SelectedIndex;
        #endregion

        #region overrides

        /// <summary>
        /// Called when the finish button is clicked
        /// </summary>
        /// <param name="sender">The sender object</param>
        /// <param name="e">Data of the event</param>
        protected override void OnFinishClicked(object? sender, EventArgs e)
        {
            // Saved only on Finish, so cancelling keeps the stored choices. Mode and region are
            // stored as indexes, so reordering Modes or ExportRegions changes what stored values
            // mean.
            Preferences.setInt32(PrefMode, m_modePart.SelectedIndex);
            Preferences.setInt32(PrefExportRegion, m_regionExportPart.SelectedIndex);
            // The format is stored by id, so it still matches after the format list changes order.
            Preferences.setString(PrefFormat, FileFormat.Id);
            base.OnFinishClicked(sender, e);
        }

        /// <summary>
        /// Handles the help requested
        /// </summary>
        /// <param name="hevent">Help evvent args</param>
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            ContextHelpProvider.ShowHelp(5033);
            // Marked handled so the help request is not passed on to the parent.
            hevent.Handled = true;
        }
        #endregion
    }
}
