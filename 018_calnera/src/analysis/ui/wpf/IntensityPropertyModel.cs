/*
 * Double model for a single intensity threshold; its SelectionRange and visible range come from
 * the base. HistogramRenderer maps Value onto bins for Above and Below selections. Value is kept
 * even when it breaks the bounds, and only an error is recorded.
 */
namespace calnera.analysis.ui.wpf;

using System;

using calnera.browser.util;


[Serializable]
public class IntensityPropertyModel : IntensityPropertyModelBase
{
  #region Fields
  double m_value;
  #endregion


  #region Public Properties
  public virtual double Value
  {
    get => this.m_value;
    set
    {
      if (value != this.m_value)
      {
        this.m_value = value;
        this.ValidateValue();
        this.OnPropertyChanged("Value");
        this.OnPropertyChanged("ValueAsString");
      }
    }
  }
  #endregion


  #region Protected Methods
  protected override void ValidateValue()
  {
    // Minimum is checked first, so when both bounds are broken only the Minimum message is shown
    // on Value.
    if (this.Minimum.HasValue && (this.Value < this.Minimum))
    {
      this.SetError(nameof(this.Value), $"Value must be greater than or equal to {this.Minimum}");
    }
    else if (Maximum.HasValue && (this.Value > this.Maximum))
    {
      this.SetError(nameof(this.Value), $"Value must be smaller than or equal to {this.Maximum}");
    }
    else
    {
      this.ClearErrors(nameof(this.Value));
    }
  }
  #endregion


  #region IDataErrorInfoModelPropertyProvider Members
  public override string ValueAsString
  {
    get => this.ToString(this.Value);
    set
    {
      // Unparsable text is ignored, leaving Value unchanged.
      if (DoublePropertyModelBase.TryParse(value, out double doubleValue))
      {
        this.Value = doubleValue;
      }
    }
  }
  #endregion
}
