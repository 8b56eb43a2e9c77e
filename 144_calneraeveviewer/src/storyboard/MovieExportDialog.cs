/*
 * Collects movie export options (target file, video format, resolution, frame rate, data
 * resolution, UI scaling and timestamp overlay) and writes them into one static
 * MovieExportSettings instance. The constructor builds the dialog parts and adds them to the base
 * StatusDialog. InitUI then loads each control from the shared settings, and only after that are
 * the change handlers attached. While the dialog is open, the handlers keep the controls
 * consistent: a 360 resolution locks the format to H264 and disables overlay options, a format
 * change rebuilds the resolution list and file extension, and the scaling preset drives the custom
 * scaling value. OnFinishClicked copies the control values back into the settings, which the
 * Settings property exposes.
 */
using calnera.browser.runtime;
using calnera.browser.ui;
using calnera.eve.data;
using calnera.eveviewer.highres;
using calnera.eveviewer.preferences;
using BrowserControls;
using BrowserControls.Dialogs;
using ffmpegwrapper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace calnera.eveviewer.storyboard
{
  [DesignerCategory("Generic")]
  internal class MovieExportDialog : StatusDialog
  {
    /// <summary>
    /// Wraps a frame rate so the combo box shows text like "30 FPS" through ToString. Equals and
    /// GetHashCode compare only Value, which lets InitUI select an entry by building a fresh
    /// FpsItem with the saved rate.
    /// </summary>
    private class FpsItem
    {
      public int Value;

      public override string ToString()
      {
        return string.Format("{0} FPS", Value);
      }

      public override bool Equals(object obj)
      {
        FpsItem other = obj as FpsItem;
        return other != null && other.Value == Value;
      }

      public override int GetHashCode()
      {
        return -1937169414 + Value.GetHashCode();
      }
    }

    /// <summary>
    /// Static, so every dialog instance reads and writes the same settings object. Choices written
    /// by one export become the starting values the next time the dialog is built in the same
    /// process.
    /// </summary>
    private static MovieExportSettings m_settings = new MovieExportSettings();

    private SaveDialogPart m_saveFilePart;

    private ComboBoxDialogPart m_formatPart;

    private ComboBoxDialogPart m_resolutionPart;

    private ButtonDialogPart m_overlayColorPart;

    private ComboBoxDialogPart m_overlayPositionPart;

    private ButtonDialogPart m_overlayFontPart;

    private ComboBoxDialogPart m_frameratePart;

    private DataResolutionDialogPart m_dataResolutionPart;

    private ComboBoxDialogPart m_uiScalingPart;

    private CustomUIScalingDialogPart m_customUIScalingPart;

    /// <summary>
    /// Holds the chosen timestamp font between clicks of the font button; OnFinishClicked reads its
    /// Font.
    /// </summary>
    private FontDialog m_fontDialog;

    // LOD override
    private CheckBoxDialogPart m_lodPart;

    private ComboBoxDialogPart m_lodLevelOverride;

    // Channel override
    private ComboBoxDialogPart m_channelSelection;

    private NumericUpDownDialogPart m_qhPart;
    private NumericUpDownDialogPart m_qvPart;



    public MovieExportDialog(EveViewerModel model)
    {
      // The source document and the Results path seed the file name that InitFilename generates.
      m_saveFilePart = new SaveDialogPart(SaveDialogOption.General)
      {
        PathIdentifier = KnownPaths.Results,
        SourceDocument = model.getDocument(),
        FileTypeName = "Movie"
      };
      m_formatPart = new ComboBoxDialogPart();
      m_formatPart.Name = "Video Format:";
      m_formatPart.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      // Hooked to Validating rather than SelectedIndexChanged. handleFormatSelected therefore runs
      // when focus leaves the format box, not on the programmatic selections made in
      // InitVideoFormat or resolution_SelectedIndexChanged.
      m_formatPart.Validating += new System.ComponentModel.CancelEventHandler(handleFormatSelected);
      m_resolutionPart = new ComboBoxDialogPart();
      m_resolutionPart.Name = "Video Resolution:";
      m_resolutionPart.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      m_overlayColorPart = new ButtonDialogPart();
      m_overlayColorPart.Name = "Timestamp Color:";
      m_overlayColorPart.Button.BackColor = Color.White;
      m_fontDialog = new FontDialog();
      m_overlayFontPart = new ButtonDialogPart();
      m_overlayFontPart.Name = "Timestamp Font:";
      m_overlayFontPart.Button.Text = "Set Font...";
      m_overlayPositionPart = new ComboBoxDialogPart();
      m_overlayPositionPart.Name = "Timestamp Position:";
      m_overlayPositionPart.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      m_frameratePart = new ComboBoxDialogPart();
      m_frameratePart.Name = "Framerate:";
      m_frameratePart.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      m_dataResolutionPart = new DataResolutionDialogPart();
      m_dataResolutionPart.Name = "Data Resolution:";
      m_uiScalingPart = new ComboBoxDialogPart();
      m_uiScalingPart.Name = "UI and Font Scaling:";
      m_uiScalingPart.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      // Populate standard scaling options
      m_uiScalingPart.ComboBox.Items.AddRange(new object[]
      {
        "Regular",
        "Large",
        "Custom"
      });
      m_customUIScalingPart = new CustomUIScalingDialogPart();
      m_customUIScalingPart.SetValue(50, 1000, 100); // Default values

      m_lodPart = new CheckBoxDialogPart();
      m_lodPart.Name = "Use Lod:";
      m_lodPart.SeparateLabel = true;
      m_lodPart.Checked = false;
      m_lodLevelOverride = new ComboBoxDialogPart();
      m_lodLevelOverride.Name = "Lod Level Override:";
      m_lodLevelOverride.ComboBox.Items.AddRange(new object[]
      {
        "None",
        "Level 0 (native)",
        "Level 1",
        "Level 2",
        "Level 3",
        "Level 4"
      });
      // Index 0 is "None", so the combo index is the override value plus one; InitUI adds the one
      // and OnFinishClicked subtracts it.
      m_lodLevelOverride.ComboBox.SelectedIndex = 0;
      m_channelSelection = new ComboBoxDialogPart();
      m_channelSelection.Name = "Channel Override:";
      m_channelSelection.ComboBox.Items.AddRange(new object[]
      {
        "None",
        "1",
        "2",
        "3",
        "4",
        "5"
      });
      m_channelSelection.ComboBox.SelectedIndex = 0;

      // QH/QV quadrant
      m_qhPart = new NumericUpDownDialogPart();
      m_qhPart.Name = "# hor. Quadrants:";
      // Quadrant counts range from 1 to 40 and start at 1 until InitUI loads the saved QH and QV.
      m_qhPart.NumericUpDown.Minimum = 1;
      m_qhPart.NumericUpDown.Maximum = 40;
      m_qhPart.NumericUpDown.Value = 1;
      m_qvPart = new NumericUpDownDialogPart();
      m_qvPart.Name = "# vert. Quadrants:";
      m_qvPart.NumericUpDown.Minimum = 1;
      m_qvPart.NumericUpDown.Maximum = 40;
      m_qvPart.NumericUpDown.Value = 1;


      base.ActivePanel.Header = "Advanced Movie Export";
      base.ActivePanel.DefaultMessage = "Specify the file name, video format and overlay options for the movie";
      base.FinishButtonText = "&Export";
      // CreatePartControls comes after all AddPart calls so that each added part gets its
      // controls, laid out in this order.
      base.AddPart(m_saveFilePart);
      base.AddPart(m_formatPart);
      base.AddPart(m_resolutionPart);
      base.AddPart(m_frameratePart);
      base.AddPart(m_dataResolutionPart);
      base.AddPart(m_uiScalingPart);
      base.AddPart(m_customUIScalingPart);
      base.AddPart(m_overlayColorPart);
      base.AddPart(m_overlayFontPart);
      base.AddPart(m_overlayPositionPart);
      base.CreatePartControls();
      // The design size of 460 by 532 is scaled for the current display. MinimumSize copies the
      // resulting Size, so the user cannot shrink the dialog below its initial size.
      ClientSize = ApplyAutoScaleDimensions(new System.Drawing.Size(460, 532));
      MinimumSize = Size;
      Text = "Advanced Movie Export";
      StartPosition = FormStartPosition.CenterParent;
      // InitUI runs before the SelectedIndexChanged handlers below are attached, so its initial
      // selections do not trigger OnUIScalingSelected or the 360 constraint logic.
      InitUI();

      // For when UI scaling is set to 'Custom'
      m_uiScalingPart.ComboBox.SelectedIndexChanged += OnUIScalingSelected;

      // Constrain certain options on certain resolutions
      m_resolutionPart.ComboBox.SelectedIndexChanged += resolution_SelectedIndexChanged;

      m_overlayFontPart.Button.Click += new System.EventHandler(handleFontButtonClick);
      m_overlayColorPart.Button.Click += new System.EventHandler(handleColorButtonClick);
    }

    /// <summary>
    /// Format index saved when a 360 resolution forces H264. It is restored and reset when a
    /// non-360 resolution is picked; -1 means nothing is saved.
    /// </summary>
    private int m_backupFormatSelection = -1;
    /// <summary>
    /// Format must be initialised before resolution, because InitVideoResolution checks whether a
    /// format item is selected before filling the resolution list.
    /// </summary>
    private void InitUI()
    {
      InitFilename();
      InitVideoFormat();
      InitVideoResolution();
      int[] array = new int[]
        {
          10,
          25,
          30,
          50,
          60,
          120
        };
      int[] array2 = array;
      foreach (int num in array2)
      {
        m_frameratePart.ComboBox.Items.Add(new FpsItem()
        {
          Value = num
        });
      }
      // A new FpsItem matches the list entry through FpsItem.Equals; for example, a saved rate of
      // 60 selects the "60 FPS" entry.
      m_frameratePart.ComboBox.SelectedItem = new FpsItem() { Value = m_settings.Framerate };
      InitScaling();
      m_overlayColorPart.Button.BackColor = m_settings.OverlayColor;
      m_fontDialog.Font = m_settings.Font;
      m_overlayPositionPart.ComboBox.Items.AddRange(new object[]
      {
        "Disable",
        "Top-Left ",
        "Top-Right",
        "Bottom-Left",
        "Bottom-Right"
      });
      // The enum value is used directly as the index, so the item order here must follow the
      // OverlayPosition enum order.
      m_overlayPositionPart.ComboBox.SelectedIndex = (int)m_settings.OverlayPosition;
      // Starts with a null render size and a zero limit; SetDateSize later supplies the real items
      // and selects again.
      m_dataResolutionPart.SelectItem(null, 0L, false);
      m_lodPart.Checked = m_settings.UseLod;
      // A stored LodLevelOverride of 2 selects index 3, "Level 2"; a stored -1 selects "None".
      m_lodLevelOverride.ComboBox.SelectedIndex = (int)m_settings.LodLevelOverride + 1;
      m_channelSelection.ComboBox.SelectedIndex = (int)m_settings.ChannelOverride + 1;
      m_qhPart.Value = (decimal)m_settings.QH;
      m_qvPart.Value = (decimal)m_settings.QV;
    }

    /// <summary>
    /// The name is generated with an .mp4 extension first. The extension is then switched to the
    /// saved format's, and only after that is the name made unique, so the uniqueness check uses
    /// the final extension.
    /// </summary>
    private void InitFilename()
    {
      m_saveFilePart.GenerateTargetFileName(".mp4", "-movie");

      m_saveFilePart.DefaultTargetExtension = GetVideoFormatExtension(m_settings.VideoFormat);
      m_saveFilePart.MakeTargetFileUnique();
    }

    /// <summary>
    /// Only PNG and AVI differ; both MP4 variants and any other value give "mp4".
    /// </summary>
    public static string GetVideoFormatExtension(VideoFormat videoFormat)
    {
      string result = null;
      switch (videoFormat)
      {
        case VideoFormat.PNG:
          result = "png";
          break;
        case VideoFormat.AVI:
          result = "avi";
          break;
        case VideoFormat.MP4:
          result = "mp4";
          break;
        case VideoFormat.MP4_h264:
          result = "mp4";
          break;
        default:
          result = "mp4";
          break;
      }
      return result;
    }

    /// <summary>
    /// The returned name is compared with ffmpeg codec names in InitVideoFormat; for example,
    /// MP4_h264 gives "H264".
    /// </summary>
    public static string GetVideoFormatName(VideoFormat videoFormat)
    {
      string result = null;
      switch (videoFormat)
      {
        case VideoFormat.PNG:
          result = "PNG";
          break;
        case VideoFormat.AVI:
          result = "AVI (MPEG4)";
          break;
        case VideoFormat.MP4:
          result = "MPEG4";
          break;
        case VideoFormat.MP4_h264:
          result = "H264";
          break;
        default:
          result = "mp4";
          break;
      }
      return result;
    }

    private void InitVideoFormat()
    {
      List<ffmpegwrapper.VideoFormat> list = FFmpegWrapper.CreateVideoFormatList();
      m_formatPart.ComboBox.Items.AddRange(list.ToArray());
      // Picks the codec whose name matches the saved format, such as "H264" for MP4_h264; with no
      // match, the last list entry is selected.
      ffmpegwrapper.VideoFormat test = list.Where(i => i.Codec.Name == GetVideoFormatName(m_settings.VideoFormat)).FirstOrDefault();
      m_formatPart.ComboBox.SelectedItem = test != null ? test : list.Last();
    }

    /// <summary>
    /// PNG and H264 offer the MovieExportResolution.PNG list and other formats offer All. The saved
    /// VideoResolution is used as an index into whichever array is loaded, so its numeric value
    /// must lie within that array.
    /// </summary>
    private void InitVideoResolution()
    {
      if (m_formatPart.ComboBox.SelectedItem is ffmpegwrapper.VideoFormat)
      {
        // PNG, MP4
        if (m_settings.VideoFormat == VideoFormat.PNG || m_settings.VideoFormat == VideoFormat.MP4_h264)
        {
          m_resolutionPart.ComboBox.Items.AddRange(MovieExportResolution.PNG);
          m_resolutionPart.ComboBox.SelectedItem = MovieExportResolution.PNG[(int)m_settings.VideoResolution];
          // The restriction text comes from the PNG codec entry and is shown as a warning only
          // when PNG is the saved format.
          string restriction = FFmpegWrapper.CreateVideoFormatList().Where(f => f.Codec.Name == "PNG")?.FirstOrDefault()?.Codec?.Restriction;
          if (m_settings.VideoFormat == VideoFormat.PNG)
          {
            m_formatPart.UpdateStatus(Status.Warning("Video Format: " + restriction));
          }
        }
        // All
        else
        {
          m_resolutionPart.ComboBox.Items.AddRange(MovieExportResolution.All);
          m_resolutionPart.ComboBox.SelectedItem = MovieExportResolution.All[(int)m_settings.VideoResolution];
        }
      }
      else
      {
        m_resolutionPart.ComboBox.SelectedItem = MovieExportResolution.PNG[(int)m_settings.VideoResolution];
      }
    }

    private void InitScaling()
    {
      // The scale is stored as a factor and shown as a percent: 1.5 becomes 150, within the 50 to
      // 1000 range.
      m_customUIScalingPart.SetValue(50, 1000, (int)(m_settings.UIScaling * 100));

      // Set current value
      if (m_settings.UIScaling == 1)
      {
        m_uiScalingPart.ComboBox.SelectedIndex = 0;
      }
      else if (m_settings.UIScaling == 1.5)
      {
        m_uiScalingPart.ComboBox.SelectedIndex = 1;
      }
      else
      {
        m_uiScalingPart.ComboBox.SelectedIndex = 2;
      }

      // The custom percent field is editable only while Custom is selected.
      m_customUIScalingPart.Enabled = m_uiScalingPart.ComboBox.SelectedIndex == 2;
    }

    /// <summary>
    /// The ArgumentException from ShowDialog is caught and reported in a warning box, so the export
    /// dialog stays open.
    /// </summary>
    private void handleFontButtonClick(object sender, EventArgs e)
    {
      try
      {
        m_fontDialog.ShowDialog();
      }
      catch (System.ArgumentException)
      {
        System.Windows.Forms.MessageBox.Show("The selected font is not a TrueType font and thus not supported. The default font will be used instead.", Browser.Product.GetApplicationName(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
      }
    }

    /// <summary>
    /// A 360 resolution disables the format and overlay controls and forces the H264 format. If no
    /// H264 codec is listed, the controls stay disabled and the format is left as is.
    /// </summary>
    private void resolution_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      if (((MovieExportResolution)m_resolutionPart.ComboBox.SelectedItem).Is360)
      {
        m_formatPart.Enabled = false;
        m_overlayPositionPart.Enabled = false;
        m_overlayColorPart.Enabled = false;
        var videoFormats = FFmpegWrapper.CreateVideoFormatList();
        var h264Format = videoFormats.FirstOrDefault(f => f.Codec.Name == "H264");
        if (h264Format == null)
          return; // no suitable video target format available
        int h264Index = videoFormats.IndexOf(h264Format);
        if (h264Index < 0)
          return; // no suitable video target format available
        // The current index is saved before the override so that leaving 360 can restore it.
        m_backupFormatSelection = m_formatPart.ComboBox.SelectedIndex;
        m_formatPart.ComboBox.SelectedIndex = h264Index;
      }
      else
      {
        m_formatPart.Enabled = true;
        m_overlayPositionPart.Enabled = true;
        m_overlayColorPart.Enabled = true;
        
        // Restores the format picked before the 360 override, then clears the saved index so it is
        // applied only once.
        if (m_backupFormatSelection > -1)
        {
          m_formatPart.ComboBox.SelectedIndex = m_backupFormatSelection;
          m_backupFormatSelection = -1;
        }
      }
    }

    /// <summary>
    /// Returns the shared static settings, so values written by OnFinishClicked are visible to the
    /// caller after the dialog closes.
    /// </summary>
    public MovieExportSettings Settings
    {
      get
      {
        return m_settings;
      }
    }

    /// <summary>
    /// roiSize must hold at least three entries, which are read as the three extents passed to
    /// HighResDataSize.GetItems. The render limit is the scaled video memory capped by the voxel
    /// cache maximum. For example, a video limit of 4000 with a factor of 0.5 gives 2000, unless
    /// the cache maximum is smaller.
    /// </summary>
    public void SetDateSize(int[] roiSize, int[] renderSize, int channelCount, int border, long videoMemoryLimit)
    {
      HighResDataSize[] items = HighResDataSize.GetItems(roiSize[0], roiSize[1], roiSize[2], channelCount, border);
      m_dataResolutionPart.SetItems(items);
      long num = GlobalVoxelCache.Instance.GetMaxCacheSize();
      long renderMemoryLimit = (long)Math.Min(videoMemoryLimit * EvePreferences.VideoMemoryAdjustmentFactor, num);
      long cacheMemoryLimit = num;
      m_dataResolutionPart.SetLimit(renderMemoryLimit, cacheMemoryLimit);
      m_dataResolutionPart.SelectItem(renderSize, renderMemoryLimit, false);
    }

    /// <summary>
    /// Reselects a data size against a new memory limit without a render size, passing true where
    /// SetDateSize passes false.
    /// </summary>
    public void SelectDataSize(long videoMemoryLimit)
    {
      m_dataResolutionPart.SelectItem(null, videoMemoryLimit, true);
    }

    /// <summary>
    /// Handled is set so the help request is not passed on after the context help is shown.
    /// </summary>
    protected override void OnHelpRequested(HelpEventArgs hevent)
    {
      ContextHelpProvider.ShowHelp(2024);
      hevent.Handled = true;
    }

    /// <summary>
    /// The base handler runs first, then every control value is copied into the shared settings.
    /// </summary>
    protected override void OnFinishClicked(object sender, System.EventArgs e)
    {
      base.OnFinishClicked(sender, e);
      m_saveFilePart.RememberLastUsedTargetFolder();
      m_settings.Filename = m_saveFilePart.TargetPath;
      m_settings.Framerate = ((FpsItem)m_frameratePart.ComboBox.SelectedItem).Value;
      MovieExportResolution movieResolution = (MovieExportResolution)m_resolutionPart.ComboBox.SelectedItem;
      m_settings.Is360 = movieResolution.Is360;
      // The resolution enum is recovered from the item's width through GetResolution rather than
      // from its index.
      m_settings.VideoResolution = GetResolution(movieResolution.Width);
      m_settings.OverlayColor = m_overlayColorPart.Button.BackColor;
      // Percent is a fraction, so 0.5 is stored as 50; with no item selected 0 is stored.
      m_settings.DataResolution = (int)((m_dataResolutionPart.SelectedItem?.Percent ?? 0) * 100.0);

      // The combo index is cast straight to VideoFormat, so the order from CreateVideoFormatList
      // must match the enum order.
      m_settings.VideoFormat = (VideoFormat)m_formatPart.ComboBox.SelectedIndex;
      m_settings.OverlayPosition = (OverlayPosition)m_overlayPositionPart.ComboBox.SelectedIndex;
      // The percent field is converted back to a factor, so 150 becomes 1.5.
      m_settings.UIScaling = m_customUIScalingPart.GetValue() / 100.0f;
      m_settings.Font = m_fontDialog.Font;
      // The overlay is forced off after the position is read, because 360 output keeps the overlay
      // controls disabled.
      if (m_settings.Is360)
      {
        m_settings.OverlayPosition = OverlayPosition.Disabled;
      }
      m_settings.UseLod = m_lodPart.Checked;
      // Index 0 ("None") becomes -1; index 3 becomes level 2. The channel line below follows the
      // same scheme.
      m_settings.LodLevelOverride = m_lodLevelOverride.ComboBox.SelectedIndex - 1;
      m_settings.ChannelOverride = m_channelSelection.ComboBox.SelectedIndex - 1;
      m_settings.QH = (int)m_qhPart.Value;
      m_settings.QV = (int)m_qvPart.Value;
    }

    /// <summary>
    /// Maps a pixel width to the resolution enum. For example, 1920 gives FullHD, 4320 gives
    /// VR_360_4K, and any unlisted width also falls back to FullHD.
    /// </summary>
    private VideoResolution GetResolution(int width)
    {
      switch (width)
      {
        case 640:
          return VideoResolution.SD;
        case 800:
          return VideoResolution.SVGA;
        case 1024:
          return VideoResolution.XGA;
        case 1280:
          return VideoResolution.HD;
        case 1920:
          return VideoResolution.FullHD;
        case 2160:
          return VideoResolution.VR_360_2K;
        case 2560:
          return VideoResolution.QHD;
        case 3840:
          return VideoResolution.UHD;
        case 4320:
          return VideoResolution.VR_360_4K;
        case 6480:
          return VideoResolution.VR_360_6K;
        default:
          return VideoResolution.FullHD;
      }
    }

    /// <summary>
    /// The button's BackColor stores the chosen color; the dialog starts from it, and
    /// OnFinishClicked reads it back.
    /// </summary>
    private void handleColorButtonClick(object sender, EventArgs e)
    {
      var colorDialog = new ColorDialog();
      colorDialog.FullOpen = true;
      colorDialog.Color = m_overlayColorPart.Button.BackColor;
      if (colorDialog.ShowDialog(this) == DialogResult.OK)
      {
        m_overlayColorPart.Button.BackColor = colorDialog.Color;
      }
    }   

    /// <summary>
    /// With no format selected, an error status is shown and the default extension is cleared.
    /// Otherwise the filter, the extension and the PNG warning are updated, and the resolution list
    /// is rebuilt for non-360 resolutions.
    /// </summary>
    private void handleFormatSelected(object sender, System.ComponentModel.CancelEventArgs e)
    {
      ffmpegwrapper.VideoFormat test = m_formatPart.ComboBox.SelectedItem as ffmpegwrapper.VideoFormat;
      if (test == null)
      {
        m_formatPart.UpdateStatus(Status.Error("No video format selected."));
        m_saveFilePart.DefaultTargetExtension = null;
        return;
      }
      // For example, a codec named H264 with extension mp4 gives "H264 files (*.mp4)|*.mp4|All
      // files (*.*)|*.*".
      m_saveFilePart.Filter = string.Format("{0} files (*.{1})|*.{1}|All files (*.*)|*.*", test.Codec.Name, test.Codec.Extension);
      try
      {
        m_saveFilePart.DefaultTargetExtension = test.Codec.Extension;
        m_saveFilePart.MakeTargetFileUnique();
      } catch (Exception) { }
      if (test.Codec.Name == "PNG" && test.Codec.HasRestriction)
      {
        m_formatPart.UpdateStatus(Status.Warning("Video Format: " + test.Codec.Restriction));
      }
      else
      {
        m_formatPart.UpdateStatus(null);
      }
      // A 360 resolution keeps its list untouched, since resolution_SelectedIndexChanged already
      // fixed the format.
      MovieExportResolution resolution = m_resolutionPart?.ComboBox.SelectedItem as MovieExportResolution;
      if (resolution != null && !resolution.Is360)
      {
        if (test.Codec.Name == "PNG" || test.Codec.Name == "H264")
        {
          // The handler is detached while the items are cleared and refilled. Otherwise it would
          // run with no selected item or with a transient selection.
          m_resolutionPart.ComboBox.SelectedIndexChanged -= resolution_SelectedIndexChanged;
          m_resolutionPart.ComboBox.Items.Clear();
          m_resolutionPart.ComboBox.Items.AddRange(MovieExportResolution.PNG);
          // Matching by Name keeps the user's resolution when the new list also contains it.
          var result = m_resolutionPart.ComboBox.Items.OfType<MovieExportResolution>().FirstOrDefault(res => res.Name == resolution.Name);
          if (result != null)
          {
            m_resolutionPart.ComboBox.SelectedItem = result;
          }
          // The handler is reattached before the fallback below, so the fallback selection does go
          // through the 360 check.
          m_resolutionPart.ComboBox.SelectedIndexChanged += resolution_SelectedIndexChanged;
          if (result == null)
          {
            // With no name match, the fifth entry of the new list is selected.
            m_resolutionPart.ComboBox.SelectedIndex = 4;
          }
        }
        else
        {
          m_resolutionPart.ComboBox.SelectedIndexChanged -= resolution_SelectedIndexChanged;
          m_resolutionPart.ComboBox.Items.Clear();
          m_resolutionPart.ComboBox.Items.AddRange(MovieExportResolution.All);
          var result = m_resolutionPart.ComboBox.Items.OfType<MovieExportResolution>().FirstOrDefault(res => res.Name == resolution.Name);
          if (result != null)
          {
            m_resolutionPart.ComboBox.SelectedItem = result;
          }
          m_resolutionPart.ComboBox.SelectedIndexChanged += resolution_SelectedIndexChanged;
          if (result == null)
          {
            m_resolutionPart.ComboBox.SelectedIndex = 4;
          }
        }

      }
    }

    /// <summary>
    /// Regular and Large write fixed percents of 100 and 150 into the custom field. Custom leaves
    /// the current percent in place and only enables the field for editing.
    /// </summary>
    private void OnUIScalingSelected(object sender, EventArgs e)
    {
      int index = m_uiScalingPart.ComboBox.SelectedIndex;
      switch (index)
      {
        // Regular
        case 0:
          m_customUIScalingPart.SetValue(100);
          break;
        // Large
        case 1:
          m_customUIScalingPart.SetValue(150);
          break;
      }
      m_customUIScalingPart.Enabled = index == 2;
    }
  }
}
