/*
 * Builds the settings dialog for exporting surfaces to OBJ files: a target file picker, a
 * per-time-point split option and, unless the dialog is surface-only, a surface quality list and a
 * smoothing slider. The caller constructs the dialog, passes the source document to SetProperties
 * so a default file name is generated, shows it, and afterwards reads the public properties.
 * Pressing the finish button saves the target folder, quality and smoothing so the next export
 * starts from them.
 */
using calnera.browser;
using calnera.browser.jobs;
using calnera.browser.runtime;
using calnera.browser.ui;
using calnera.core;
using calnera.eve;
using calnera.eveviewer.core;
using calnera.eveviewer.geometry.Objects.Farming;
using calnera.eveviewer.geometry.Objects.Jobs;
using calnera.eveviewer.geometry.Objects.Storage;
using calnera.eveviewer.palettes.Models;
using calnera.objectstore;
using calnera.objectstore.meshing;
using calnera.objectstore.meshing.extension;
using calnera.objectstore.meshing.preferences;
using calnera.scripting;
using BrowserControls;
using BrowserControls.Dialogs;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using eveobject = calnera.objectstore.StorageObject;

namespace calnera.eveviewer.palettes;


[DesignerCategory("Generic")]
internal sealed class ExportObjFileDialog : StatusDialog
{
    private SaveDialogPart m_saveFilePart;
    private CheckBoxDialogPart m_splitTimepoint;
    private SliderDialogPart m_smoothingPart;
    private ComboBoxDialogPart m_qualityPart;
    private SeparatorDialogPart m_separatorPart1;
    private SeparatorDialogPart m_separatorPart2;

    public string FileName => this.m_saveFilePart.TargetPath;
    public int SmoothingIterations => this.m_smoothingPart.Slider.Value;
    /// <summary>
    /// The list index is one less than the enum value, so index 0 ("Very Low") maps to enum value
    /// 1.
    /// </summary>
    public SurfaceQuality SurfaceQuality => (SurfaceQuality)this.m_qualityPart.ComboBox.SelectedIndex + 1;
    public bool SplitByTimepoint => this.m_splitTimepoint.Checked;

    public ExportObjFileDialog(bool surfaceOnly = false)
    {
        var toolTip = new ToolTip();

        this.m_saveFilePart = new SaveDialogPart(SaveDialogOption.CreateTargetFolderButton)
        {
            Filter = "OBJ Files (*.obj)|*.obj"
        };

        this.m_splitTimepoint = new CheckBoxDialogPart();
        this.m_splitTimepoint.Text = "Create separate files per time point";
        this.m_splitTimepoint.Checked = false;

        this.m_smoothingPart = new SliderDialogPart();
        this.m_smoothingPart.Name = "Smoothing:";
        // Range is 0 to 50 iterations, starting from the value saved by the last export.
        this.m_smoothingPart.SetSliderValue(0, 50, MeshingPreferences.ExportSurfaceSmoothing);
        this.m_smoothingPart.Slider.TickFrequency = 5;

        this.m_qualityPart = new ComboBoxDialogPart();
        this.m_qualityPart.Name = "Surface Quality:";
        this.m_qualityPart.ComboBox.Items.AddRange(["Very Low", "Low", "Medium", "High", "Very High", "Native"]);
        // Subtracting one turns the enum value into the matching list index, the inverse of the
        // SurfaceQuality property.
        this.m_qualityPart.ComboBox.SelectedIndex = (int)SurfaceQuality.High - 1;
        this.m_qualityPart.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

        this.m_separatorPart1 = new SeparatorDialogPart();
        this.m_separatorPart1.Label.Text = "General Settings";

        this.m_separatorPart2 = new SeparatorDialogPart();
        this.m_separatorPart2.Label.Text = "Segment Settings";

        // add dialog parts
        this.AddPart(this.m_separatorPart1);
        this.AddPart(this.m_saveFilePart);
        this.AddPart(this.m_splitTimepoint);
        // A surface-only dialog never shows the quality and smoothing parts, so their properties
        // keep the defaults set above.
        if (!surfaceOnly)
        {
            this.AddPart(this.m_separatorPart2);
            this.AddPart(this.m_qualityPart);
            this.AddPart(this.m_smoothingPart);
        }
        // Runs only after every part has been added, so it covers the full set chosen above.
        this.CreatePartControls();

        // configure dialog
        this.FormBorderStyle = FormBorderStyle.FixedSingle;
        this.ClientSize = this.ApplyAutoScaleDimensions(new Size(460, 395));
        // Taken after the scaled client size is applied, so the window cannot shrink below its
        // initial layout.
        this.MinimumSize = this.Size;
        this.Text = "Export Surfaces";
        this.InfoHeader = $"Export {ObjectHandlerUtilities.GetObjectsName(surfaceOnly)} as surface in .obj-file format.";
        this.InfoMessage = "You can specify a filename as well as certain export parameters for your obj-file export.";
        this.FinishButtonText = "Export";

        this.FinishClicked += new EventHandler(this.ExportObjFileDialog_FinishClicked);
    }

    protected override void OnHelpRequested(HelpEventArgs hevent)
    {
        ContextHelpProvider.ShowHelp(5029);
        // Marking the event handled stops the default help handling from running as well.
        hevent.Handled = true;
    }

    private void ExportObjFileDialog_FinishClicked(object? sender, EventArgs e)
    {
        this.m_saveFilePart.RememberLastUsedTargetFolder();
        // Uses the same index-plus-one mapping as the SurfaceQuality property.
        MeshingPreferences.ExportSurfaceQuality = (SurfaceQuality)m_qualityPart.ComboBox.SelectedIndex + 1;
        MeshingPreferences.ExportSurfaceSmoothing = this.m_smoothingPart.Slider.Value;
    }

    public void SetProperties(Document doc)
    {
        // With no document the target path is left unset and no default name is generated.
        if (doc is null) return;

        this.m_saveFilePart.SourceDocument = doc;
        this.m_saveFilePart.PathIdentifier = KnownPaths.Results;
        this.m_saveFilePart.GenerateTargetFileName(".obj", "-objects", null);
        // Runs after the name is generated so the proposed file does not collide with an existing
        // one.
        this.m_saveFilePart.MakeTargetFileUnique();
    }

    private void InitializeComponent()
    {
        this.SuspendLayout();
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.ClientSize = new Size(442, 403);
        this.MinimumSize = new Size(458, 442);
        this.Name = "ExportObjFileDialog";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
