using System.Drawing;
using System.Windows.Forms;
using BrowserControls;

namespace calnera.browser;

internal unsafe partial class MultiformatExporterDialog
{
  /// <summary>The extension of the chosen format ("jpg", "tif", "bmp", "png"); empty without a choice.</summary>
  public string getFileExtension()
  {
    int index = comboBoxFormat.SelectedIndex;
    return index >= 0 && index < m_supprotedFileFormats.Count ? m_supprotedFileFormats[index] : string.Empty;
  }

  /// <summary>
  /// The designer half: a settings page (region, colour mode, file and format) and the overlay
  /// page, which the constructor fills with the overlay control.
  /// </summary>
  private void InitializeComponent()
  {
    components                 = new System.ComponentModel.Container();
    m_tabControl               = new TabControl();
    m_overlayTab               = new TabPage();
    textBoxFilename            = new TextBox();
    comboBoxFormat             = new SafeComboBox();
    radioButtonUseWholeImage   = new RadioButton();
    radioButtonUseActualPlane  = new RadioButton();
    radioButtonUseRegion       = new RadioButton();
    radioButtonBGR             = new RadioButton();
    radioButtonChannelwise     = new RadioButton();
    m_contextHelpProvider      = new ContextHelpProvider(components);
    var contentPanel           = new Panel();
    var tabPageSettings        = new TabPage();
    var groupBoxRegion         = new GroupBox();
    var groupBoxColor          = new GroupBox();
    var groupBoxFile           = new GroupBox();
    var labelFormat            = new Label();

    SuspendLayout();

    radioButtonUseWholeImage.Text       = "Whole Image Set";
    radioButtonUseWholeImage.Name       = "radioButtonUseWholeImage";
    radioButtonUseWholeImage.Checked    = true;
    radioButtonUseWholeImage.Location   = new Point(12, 20);
    radioButtonUseWholeImage.AutoSize   = true;
    radioButtonUseWholeImage.CheckedChanged += radioButtonUseWholeImage_CheckedChanged;
    radioButtonUseActualPlane.Text      = "Current Plane";
    radioButtonUseActualPlane.Name      = "radioButtonUseActualPlane";
    radioButtonUseActualPlane.Location  = new Point(12, 43);
    radioButtonUseActualPlane.AutoSize  = true;
    radioButtonUseActualPlane.CheckedChanged += radioButtonUseActualPlane_CheckedChanged;
    radioButtonUseRegion.Text           = "Selected Region";
    radioButtonUseRegion.Name           = "radioButtonUseRegion";
    radioButtonUseRegion.Location       = new Point(12, 66);
    radioButtonUseRegion.AutoSize       = true;
    radioButtonUseRegion.CheckedChanged += radioButtonUseRegion_CheckedChanged;
    groupBoxRegion.Text                 = "Export Region";
    groupBoxRegion.Location             = new Point(8, 8);
    groupBoxRegion.Size                 = new Size(450, 92);
    groupBoxRegion.Controls.AddRange(new Control[] { radioButtonUseWholeImage, radioButtonUseActualPlane, radioButtonUseRegion });

    radioButtonBGR.Text                 = "Color Image (RGB)";
    radioButtonBGR.Name                 = "radioButtonBGR";
    radioButtonBGR.Checked              = true;
    radioButtonBGR.Location             = new Point(12, 20);
    radioButtonBGR.AutoSize             = true;
    radioButtonBGR.CheckedChanged      += radioButtonBGRA_CheckedChanged;
    radioButtonChannelwise.Text         = "One Image per Channel";
    radioButtonChannelwise.Name         = "radioButtonChannelwise";
    radioButtonChannelwise.Location     = new Point(12, 43);
    radioButtonChannelwise.AutoSize     = true;
    radioButtonChannelwise.CheckedChanged += radioButtonChannelwise_CheckedChanged;
    groupBoxColor.Text                  = "Channels";
    groupBoxColor.Location              = new Point(8, 106);
    groupBoxColor.Size                  = new Size(450, 70);
    groupBoxColor.Controls.AddRange(new Control[] { radioButtonBGR, radioButtonChannelwise });

    textBoxFilename.Name                = "textBoxFilename";
    textBoxFilename.Location            = new Point(12, 20);
    textBoxFilename.Size                = new Size(426, 20);
    textBoxFilename.Anchor              = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
    labelFormat.Text                    = "Format:";
    labelFormat.Location                = new Point(12, 51);
    labelFormat.AutoSize                = true;
    comboBoxFormat.Name                 = "comboBoxFormat";
    comboBoxFormat.DropDownStyle        = ComboBoxStyle.DropDownList;
    comboBoxFormat.Location             = new Point(70, 48);
    comboBoxFormat.Size                 = new Size(220, 21);
    groupBoxFile.Text                   = "File";
    groupBoxFile.Location               = new Point(8, 182);
    groupBoxFile.Size                   = new Size(450, 80);
    groupBoxFile.Controls.AddRange(new Control[] { textBoxFilename, labelFormat, comboBoxFormat });

    tabPageSettings.Text                = "Settings";
    tabPageSettings.Controls.AddRange(new Control[] { groupBoxRegion, groupBoxColor, groupBoxFile });
    m_overlayTab.Text                   = "Overlay";
    m_tabControl.Dock                   = DockStyle.Fill;
    m_tabControl.TabPages.Add(tabPageSettings);
    m_tabControl.TabPages.Add(m_overlayTab);
    contentPanel.Dock                   = DockStyle.Fill;
    contentPanel.Padding                = new Padding(8);
    contentPanel.Controls.Add(m_tabControl);

    AutoScaleMode                       = AutoScaleMode.Font;
    ClientSize                          = new Size(490, 440);
    Controls.Add(contentPanel);
    Controls.SetChildIndex(contentPanel, 0);
    FinishButtonText                    = "OK";
    CancelButtonText                    = "Cancel";
    FormBorderStyle                     = FormBorderStyle.FixedDialog;
    InfoHeader                          = "Multiformat Exporter";
    InfoMessage                         = "This exporter exports the image set to JPG, TIFF, BMP or PNG files.";
    Name                                = "MultiformatExporterDialog";
    Text                                = "Multiformat Exporter Settings";
    FinishClicked                      += onFinish;
    CancelClicked                      += onCancel;

    ResumeLayout(false);
    PerformLayout();
  }
}
