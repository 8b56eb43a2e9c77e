/*
 * Wizard dialog that collects the export choices: file name, file format, which part of the image
 * to write, BGRA versus channelwise output, and overlay settings. The constructor asks the
 * exporter's native writer for its formats. It fills two parallel collections and shows only the
 * descriptions in the format combo box. Radio button handlers keep m_bSingleChannel and
 * m_iselectedImagePart current, and the getters read them once ShowDialog has returned. Choosing
 * channelwise output removes the overlay tab, and choosing BGRA restores it.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Forms;
using BrowserControls;
using calnera.ImageAbstraction;

namespace calnera.browser;

internal unsafe partial class MultiformatExporterDialog : WizardDialog
{
  private VideoOverlayControl m_overlayControl;

  /// <summary>
  /// Borrowed from MultiformatExporter, which frees it; Dispose here never touches the writer.
  /// </summary>
  private WriteMultiformatFile* m_multiformatwriter;

  private StringCollection      m_supprotedFileFormats;
  private StringCollection      m_supportedFileFormatsDescription;
  private bool                  m_bSingleChannel;
  /// <summary>
  /// Image part code read by getSelectedRegion: whole image 1, current plane 2, selected region 3.
  /// </summary>
  private int                   m_iselectedImagePart;
  private TabPage               m_overlayTab;
  private TextBox               textBoxFilename;
  private ContextHelpProvider   m_contextHelpProvider;
  private SafeComboBox          comboBoxFormat;
  private RadioButton           radioButtonUseWholeImage;
  private RadioButton           radioButtonUseRegion;
  private RadioButton           radioButtonUseActualPlane;
  private RadioButton           radioButtonChannelwise;
  private RadioButton           radioButtonBGR;
  private TabControl            m_tabControl;
  private IContainer            components;

  public MultiformatExporterDialog(WriteMultiformatFile* multiformatwriter)
  {
    bool constructed = false;

    // If any step below throws, the finally block disposes the half-built form before the
    // exception leaves the constructor.
    try
    {
      InitializeComponent();

      m_overlayControl = new VideoOverlayControl();
      m_overlayControl.Dock = DockStyle.Fill;
      VideoOverlayControl overlayControl = m_overlayControl;
      m_overlayTab.Controls.Add(overlayControl);
      m_multiformatwriter  = multiformatwriter;
      m_bSingleChannel     = false;
      m_iselectedImagePart = 1;
      AcceptButton         = ButtonPanel.FinishButton;
      CancelButton         = ButtonPanel.CancelButton;
      m_supprotedFileFormats            = new StringCollection();
      m_supportedFileFormatsDescription = new StringCollection();

      // The file name starts from the path ExporterPath holds, with "export.tif" passed in.
      textBoxFilename.Text = ExporterPath.Get("export.tif");

      // The writer fills both collections; the descriptions become the combo items, in the same
      // order as the format list.
      WriteMultiformatFile.Io(m_multiformatwriter, m_supprotedFileFormats, m_supportedFileFormatsDescription);
      comboBoxFormat.Items.Clear();

      foreach (string supportedFileFormats in m_supportedFileFormatsDescription)
      {
        comboBoxFormat.Items.Add(supportedFileFormats);
      }

      // With no formats the combo box keeps no selection instead of setting index 0 on an empty
      // list.
      if (m_supportedFileFormatsDescription.Count > 0)
      {
        comboBoxFormat.SelectedIndex = 0;
      }

      GC.KeepAlive(this);
      constructed = true;
    }
    finally
    {
      if (!constructed)
      {
        base.Dispose(true);
      }
    }
  }

  public global::OverlaySettings getOverlaySettings()
  {
    global::OverlaySettings settings = m_overlayControl.Settings;
    GC.KeepAlive(this);
    return settings;
  }

  public string getFileName()
  {
    string text = textBoxFilename.Text;
    GC.KeepAlive(this);
    return text;
  }

  public void setSelectionAvailable(bool isSelectionAvailable)
  {
    radioButtonUseRegion.Enabled = isSelectionAvailable;
    GC.KeepAlive(this);
  }

  public void setPixeltype(PixelType pt)
  {
    // Any pixel type other than UInt8 gets a warning about the 8-bit conversion; UInt8 leaves the
    // info panel unchanged.
    if (pt != PixelType.UInt8)
    {
      MessageStyle = InfoPanelMessageStyle.Warning;
      InfoMessage  = "This exporter writes 8-Bit images.\nThe data get converted to 8-Bit.";
    }
  }

  public bool useSingleChannel() => m_bSingleChannel;

  public int getSelectedRegion() => m_iselectedImagePart;

  private void DisposeComponents()
  {
    components?.Dispose();
    GC.KeepAlive(this);
  }

  private void onCancel(object sender,
                        EventArgs e)
  {
    DialogResult = DialogResult.Cancel;
    Close();
  }

  private void onFinish(object sender,
                        EventArgs e)
  {
    // The path is stored only on Finish, so cancelling leaves the saved path unchanged.
    ExporterPath.Set(textBoxFilename.Text);
    DialogResult = DialogResult.OK;
    Close();
  }

  private void radioButtonBGRA_CheckedChanged(object sender,
                                              EventArgs e)
  {
    TabPage overlayTab = m_overlayTab;

    // The check stops the overlay tab from being added twice when BGRA is selected again.
    if (!m_tabControl.TabPages.Contains(overlayTab))
    {
      TabPage overlayTab2 = m_overlayTab;
      m_tabControl.TabPages.Add(overlayTab2);
    }

    m_bSingleChannel = false;
  }

  private void radioButtonChannelwise_CheckedChanged(object sender,
                                                     EventArgs e)
  {
    TabPage overlayTab = m_overlayTab;
    // Overlays apply only to BGRA output, so the tab is hidden while channelwise export is chosen.
    m_tabControl.TabPages.Remove(overlayTab);
    m_bSingleChannel = true;
  }

  /// <summary>
  /// All three handlers recompute the code from whichever button is checked. The unchecking event
  /// of the old button and the checking event of the new one therefore give the same result in
  /// either order.
  /// </summary>
  private void radioButtonUseRegion_CheckedChanged(object sender,
                                                   EventArgs e)
  {
    if (radioButtonUseRegion.Checked)
    {
      m_iselectedImagePart = 3;
    }

    if (radioButtonUseWholeImage.Checked)
    {
      m_iselectedImagePart = 1;
    }

    if (radioButtonUseActualPlane.Checked)
    {
      m_iselectedImagePart = 2;
    }
  }

  private void radioButtonUseWholeImage_CheckedChanged(object sender,
                                                       EventArgs e)
  {
    if (radioButtonUseRegion.Checked)
    {
      m_iselectedImagePart = 3;
    }

    if (radioButtonUseWholeImage.Checked)
    {
      m_iselectedImagePart = 1;
    }

    if (radioButtonUseActualPlane.Checked)
    {
      m_iselectedImagePart = 2;
    }
  }

  private void radioButtonUseActualPlane_CheckedChanged(object sender,
                                                        EventArgs e)
  {
    if (radioButtonUseRegion.Checked)
    {
      m_iselectedImagePart = 3;
    }

    if (radioButtonUseWholeImage.Checked)
    {
      m_iselectedImagePart = 1;
    }

    if (radioButtonUseActualPlane.Checked)
    {
      m_iselectedImagePart = 2;
    }
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing)
    {
      // The finally block lets the base form dispose even if disposing the designer components
      // throws.
      try
      {
        DisposeComponents();
      }
      finally
      {
        base.Dispose(true);
      }
    }
    else
    {
      base.Dispose(false);
    }
  }
}
