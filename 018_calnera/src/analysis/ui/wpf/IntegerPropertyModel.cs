/*
 * Integer model holding a single Value plus a selection range, validated against the optional
 * Minimum and Maximum from the base class. Out-of-range values are still stored; validation only
 * records an error on Value for the bound view.
 */
namespace calnera.analysis.ui.wpf;

using System;

public class IntegerPropertyModel : IntegerPropertyModelBase
{
  #region Fields
  private int m_value;

  private SelectionRange m_selectionRange;
  #endregion


  #region Public Properties
  public int Value
  {
    get => this.m_value;
    set
    {
      // Validation runs before the notifications, so listeners see the error state that matches
      // the new value.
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
  protected override void ValidateValue()
  {
    if (this.Minimum.HasValue && (this.Value < this.Minimum.Value))
    {
      this.SetError(nameof(this.Value), $"Value must be greater than or equal to {this.Minimum.Value}");
    }
    else if (this.Maximum.HasValue && (this.Value > this.Maximum.Value))
    {
      this.SetError(nameof(this.Value), $"Value must be smaller than or equal to {this.Maximum.Value}");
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
    get => this.Value.ToString();
    set
    {
      // Text that does not parse as Int32 is ignored, leaving Value and its errors unchanged.
      if (Int32.TryParse(value, out int intValue))
      {
        this.Value = intValue;
      }
    }
  }
  #endregion
}
