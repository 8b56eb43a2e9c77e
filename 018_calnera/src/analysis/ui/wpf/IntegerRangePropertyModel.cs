/*
 * Integer model for a lower and upper pair, checked against the optional bounds and against each
 * other. Each validation pass sets or clears errors on LowerValue and UpperValue separately. The
 * combined ValueAsString text round-trips through RangeFromInvariantString.
 */
namespace calnera.analysis.ui.wpf;

using System;

public class IntegerRangePropertyModel : IntegerPropertyModelBase
{
  #region Fields
  private int m_lowerValue;
  private int m_upperValue;

  #endregion


  #region Protected Methods
  protected override void ValidateValue()
  {
    string lowerMessage = String.Empty;
    string upperMessage = String.Empty;
    if (this.Minimum.HasValue && (this.LowerValue < this.Minimum.Value))
    {
      lowerMessage = $"Lower value must be greater than or equal to {this.Minimum.Value}";

    }
    if (this.Maximum.HasValue && (this.UpperValue > this.Maximum.Value))
    {
      upperMessage = $"Upper value must be smaller than or equal to {this.Maximum.Value}";
    }

    // The ordering check runs only when the lower bound check passed, and its message goes on
    // LowerValue. With Minimum 0, lower -5 and upper -10, only the minimum error is reported.
    if (String.IsNullOrEmpty(lowerMessage) && this.UpperValue < this.LowerValue)
    {
      lowerMessage = "Lower value must be smaller than or equal to upper value.";
    }

    // Both properties are set or cleared on every call, so an error left from an earlier pass
    // disappears once the values become valid.
    if (String.IsNullOrEmpty(lowerMessage))
    {
      this.ClearErrors(nameof(this.LowerValue));
    }
    else
    {
      this.SetError(nameof(this.LowerValue), lowerMessage);
    }

    if (String.IsNullOrEmpty(upperMessage))
    {
      this.ClearErrors(nameof(this.UpperValue));
    }
    else
    {
      this.SetError(nameof(this.UpperValue), upperMessage);
    }
  }
  #endregion


  #region Public Properties
  public int LowerValue
  {
    get => this.m_lowerValue;
    set
    {
      if (value != this.m_lowerValue)
      {
        this.m_lowerValue = value;
        this.ValidateValue();
        this.OnPropertyChanged("LowerValue");
        this.OnPropertyChanged("LowerValueAsString");
        this.OnPropertyChanged("ValueAsString");
      }
    }
  }

  public int UpperValue
  {
    get => this.m_upperValue;
    set
    {
      if (value != this.m_upperValue)
      {
        this.m_upperValue = value;
        this.ValidateValue();
        this.OnPropertyChanged("UpperValue");
        this.OnPropertyChanged("UpperValueAsString");
        this.OnPropertyChanged("ValueAsString");
      }
    }
  }
  #endregion


  #region Member properties for WPF Binding Support
  public string LowerValueAsString
  {
    get => this.LowerValue.ToString();
    set
    {
      if (Int32.TryParse(value, out int intValue))
      {
        this.LowerValue = intValue;
      }
    }
  }

  public string UpperValueAsString
  {
    get => this.UpperValue.ToString();
    set
    {
      if (Int32.TryParse(value, out int intValue))
      {
        this.UpperValue = intValue;
      }
    }
  }
  #endregion

  #region IDataErrorInfoModelPropertyProvider Members
  public override string ValueAsString
  {
    // Yields text such as '-3 - 7', which the setter splits back at the first '-' after index 0.
    get => $"{this.LowerValue} - {this.UpperValue}";
    set
    {
      if (RangeFromInvariantString(value, out int lowerValue, out int upperValue))
      {
        // Lower is assigned before upper and each assignment validates. Moving from 10 - 20 to 30
        // - 40 therefore briefly flags lower above upper, until UpperValue = 40 clears it.
        this.LowerValue = lowerValue;
        this.UpperValue = upperValue;
      }
    }
  }
  #endregion
}
