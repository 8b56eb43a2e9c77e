namespace calnera.data.transformation.control.interaction;

using calnera.data.transformation.util;
using calnera.geometry.transformation;
using calnera.ImageAbstraction;
using calnera.shareui.controls;
using calnera.units;
using BrowserControls;
using System;
using System.Windows.Forms;
using Properties = calnera.data.transformation.Properties;

public partial class CompactResizeControl : UserControl
{
  /// <summary>
  /// Starts at 1 so a target-size ratio never divides by zero before a scope is given.
  /// </summary>
  private double m_originalFileSize = 1;
  private double m_customFileSize = double.NaN;
  private bool m_isUpdating = false;

  /// <summary>
  /// Central interpolation mode for resampling the new image.
  /// </summary>
  public InterpolationMode Interpolation
  {
    get => (InterpolationMode)m_interpolationComboBox.SelectedItem;
    set
    {
      if (Interpolation == value) return;
      // Suppresses InterpolationChanged so the host is not notified of a value it set itself.
      m_isUpdating = true;
      m_interpolationComboBox.SelectedItem = value;
      m_isUpdating = false;
    }
  }

  /// <summary>
  /// Final x dimension expressed as percentage of the original image.
  /// </summary>
  public double XPercentage
  {
    get => (double)m_xAxisPercentage.Value / 100;
    set
    {
      if (XPercentage == value) return;
      // Host-set percentages raise no change event, and the size display is not recomputed here.
      m_isUpdating = true;
      m_xAxisPercentage.Value = (decimal)(value * 100);
      m_isUpdating = false;
    }
  }

  /// <summary>
  /// Final y dimension expressed as percentage of the original image.
  /// </summary>
  public double YPercentage
  {
    get => (double)m_yAxisPercentage.Value / 100;
    set
    {
      if (YPercentage == value) return;
      m_isUpdating = true;
      m_yAxisPercentage.Value = (decimal)(value * 100);
      m_isUpdating = false;
    }
  }

  /// <summary>
  /// Final plane dimension expressed as percentage of the original image.
  /// </summary>
  public double PlanesPercentage
  {
    get => (double)m_planesPercentage.Value / 100;
    set
    {
      if (PlanesPercentage == value) return;
      m_isUpdating = true;
      m_planesPercentage.Value = (decimal)(value * 100);
      m_isUpdating = false;
    }
  }

  /// <summary>
  /// Called when the interpolation mode changes.
  /// </summary>
  public event EventHandler InterpolationChanged;

  /// <summary>
  /// Called when the x percentage changes.
  /// </summary>
  public event EventHandler XPercentageChanged;

  /// <summary>
  /// Called when the y percentage changes.
  /// </summary>
  public event EventHandler YPercentageChanged;

  /// <summary>
  /// Called when the z percentage changes.
  /// </summary>
  public event EventHandler PlanesPercentageChanged;

  /// <summary>
  /// Called when the percentages change via resetting the axes percentages.
  /// </summary>
  public event EventHandler PercentagesChanged;

  /// <summary>
  /// Prevents invoke of unintended callback events.
  /// </summary>
  private void InvokeEvent(EventHandler change)
  {
    if (change == null) return;
    change.Invoke(this, EventArgs.Empty);
  }

  public CompactResizeControl()
  {
    InitializeComponent();
    initializeInterpolationComboBox();
  }

  private void initializeInterpolationComboBox()
  {
    InterpolationModeEnumConverter interpolationModes = new InterpolationModeEnumConverter();
    foreach (object interpolationMode in interpolationModes.GetStandardValues())
    {
      m_interpolationComboBox.Items.Add(interpolationMode);
    }
    // Selects the first mode so the Interpolation getter never unboxes a null item.
    m_interpolationComboBox.SelectedIndex = 0;
  }

  public void updateFileSize(ScopeDescription scope)
  {
    // Uncompressed size in bytes; fields are multiplied as double to avoid integer overflow on
    // large stacks.
    double size = (double)scope.Bounds.Width * (double)scope.Bounds.Height * scope.Planes * scope.Frames * scope.Channels * scope.PixelType.Info().SizeInBytes;

    m_originalFileSize = size;
    m_isUpdating = true;
    // Keeps a user-entered target across scope changes: the percentages are re-derived from the
    // new original size instead of the shown size being recomputed.
    updateFileSize(fromCustomFileSize: !double.IsNaN(m_customFileSize));
    m_isUpdating = false;

    // Percentages only move when a target size is set, so the host is told only then.
    if (!double.IsNaN(m_customFileSize))
    {
      InvokeEvent(PercentagesChanged);
    }
  }

  /// <summary>
  /// Updates the percentages based on the file size and vice versa.
  /// </summary>
  private void updateFileSize(bool fromCustomFileSize)
  {
    if (fromCustomFileSize)
    {
      // A target size scales volume, so the cube root spreads the ratio evenly over three axes: 8
      // MB target from 64 MB original gives 0.125, cube root 0.5, so 50 % per axis.
      double newFactor = m_customFileSize / m_originalFileSize;
      newFactor = Math.Pow(newFactor, 1.0 / 3.0) * 100;
      // Clamped to the x box's range so the Value assignments below cannot throw; y and planes use
      // the same factor, which assumes they share that range.
      newFactor = Math.Max((double)m_xAxisPercentage.Minimum, Math.Min((double)m_xAxisPercentage.Maximum, newFactor));
      m_xAxisPercentage.Value = (decimal)newFactor;
      m_yAxisPercentage.Value = (decimal)newFactor;
      m_planesPercentage.Value = (decimal)newFactor;
      return;
    }

    // Any percentage change drops the custom target, so later scope updates recompute the size
    // from the percentages instead of rescaling again.
    m_customFileSize = double.NaN;

    // Percentages are fractions here, so 50 % x, 50 % y and 100 % planes on 64 MB shows 16 MB.
    double size = m_originalFileSize * XPercentage * YPercentage * PlanesPercentage;
    m_sizeUnitTextBox.UnitValue = new UnitValue(size, FileSizeUnit.FileSizeMeasureInfo);
  }

  private void m_interpolationComboBox_SelectedIndexChanged(object sender, EventArgs e)
  {
    if (m_isUpdating) return;

    InvokeEvent(InterpolationChanged);
  }

  private void numericLeft(object sender, EventArgs e)
  {
    var numBox = (NumericUpDown)sender;
    // An emptied box is refilled with its last value so the text never stays blank.
    if (string.IsNullOrWhiteSpace(numBox.Text))
    {
      numBox.Text = $"{numBox.Value:0.00}";
    }
  }

  private void numericEnter(object sender, EventArgs e)
  {
    var numBox = (NumericUpDown)sender;
    numBox.Select(0, numBox.Text.Length);
  }

  private void m_xAxisPercentage_ValueChanged(object sender, EventArgs e)
  {
    if (m_isUpdating) return;

    m_isUpdating = true;
    updateFileSize(fromCustomFileSize: false);
    m_isUpdating = false;

    InvokeEvent(XPercentageChanged);
  }

  private void m_yAxisPercentage_ValueChanged(object sender, EventArgs e)
  {
    if (m_isUpdating) return;

    m_isUpdating = true;
    updateFileSize(fromCustomFileSize: false);
    m_isUpdating = false;

    InvokeEvent(YPercentageChanged);
  }

  private void m_planesPercentage_ValueChanged(object sender, EventArgs e)
  {
    if (m_isUpdating) return;

    m_isUpdating = true;
    updateFileSize(fromCustomFileSize: false);
    m_isUpdating = false;

    InvokeEvent(PlanesPercentageChanged);
  }

  private void resetClicked(object sender, EventArgs e)
  {
    // Flag is held over all three assignments so their ValueChanged handlers do not each fire a
    // per-axis event; one PercentagesChanged follows instead.
    m_isUpdating = true;

    m_xAxisPercentage.Value = 100;
    m_yAxisPercentage.Value = 100;
    m_planesPercentage.Value = 100;

    updateFileSize(fromCustomFileSize: false);
    m_isUpdating = false;

    InvokeEvent(PercentagesChanged);
  }

  private void m_sizeUnitTextBox_Leave(object sender, EventArgs e)
  {
    // On leaving, the box is rewritten with the active target, or the size from the percentages
    // when none is set.
    double size = double.IsNaN(m_customFileSize) ? m_originalFileSize * XPercentage * YPercentage * PlanesPercentage : m_customFileSize;
    m_isUpdating = true;
    m_sizeUnitTextBox.UnitValue = new UnitValue(size, FileSizeUnit.FileSizeMeasureInfo);
    m_isUpdating = false;
  }

  private void m_sizeUnitTextBox_UnitValuePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
  {
    if (m_isUpdating) return;

    // Stored before updating so the recalculation below reads the new target.
    m_customFileSize = m_sizeUnitTextBox.UnitValue.NumericBaseValue;

    m_isUpdating = true;
    updateFileSize(fromCustomFileSize: true);
    m_isUpdating = false;

    InvokeEvent(PercentagesChanged);
  }
}
