/*
 * Double-valued model for a single intensity difference with its own SelectionRange. Because the
 * base pins Minimum to 0, negative values get a Minimum error on Value, while Maximum stays
 * settable.
 */
namespace calnera.analysis.ui.wpf;

using System;

using calnera.browser.util;

[Serializable]
public class IntensityDifferencePropertyModel : IntensityDifferencePropertyModelBase
{
  #region Fields
  double m_value;

  private SelectionRange m_selectionRange;
  #endregion


  #region Properties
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

  public SelectionRange SelectionRange
  {
    get => this.m_selectionRange;
    set => SetProperty(ref m_selectionRange, value);
  }
  #endregion

  #region Protected Methods
  /// <summary>
  /// Value is stored even when invalid; the error is attached to Value so the bound field shows it,
  /// and a later valid value clears it.
  /// </summary>
  protected override void ValidateValue()
  {
    if (Minimum.HasValue && (this.Value < this.Minimum))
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
      // Parsing and formatting go through DoublePropertyModelBase, so ValueAsString follows its
      // number format; unparsable text is ignored.
      if (DoublePropertyModelBase.TryParse(value, out double doubleValue))
      {
        this.Value = doubleValue;
      }
    }
  }
  #endregion
}
