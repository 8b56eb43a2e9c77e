/*
 * Double model for a lower and upper intensity range, checked against optional bounds and against
 * each other. HistogramRenderer maps both values onto bins and, for an Outside SelectionRange,
 * draws the bins between them gray instead of colored. ValueAsString joins the formatted bounds
 * with ' - ' and parses them back with DoublePropertyModelBase.TryParseRange.
 */
namespace calnera.analysis.ui.wpf;

using System;

using calnera.browser.util;

[Serializable]
public class IntensityRangePropertyModel : IntensityPropertyModelBase
{
  #region Fields
  double m_lowerValue;

  double m_upperValue;
  #endregion

  /// <summary>
  /// A format switch re-raises the per-bound strings so their bound fields redraw.
  /// </summary>
  public override bool UseG3Formatting
  {
    get => base.UseG3Formatting;
    set
    {
      if (value != base.UseG3Formatting)
      {
        base.UseG3Formatting = value;
        this.OnPropertyChanged($"{nameof(LowerValueAsString)}");
        this.OnPropertyChanged($"{nameof(UpperValueAsString)}");
      }
    }
  }

  #region Public Properties
  public virtual double LowerValue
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

  public virtual double UpperValue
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


  #region Protected Methods
  protected override void ValidateValue()
  {
    string lowerMessage = String.Empty;
    string upperMessage = String.Empty;
    // Minimum is settable on this model, so a null Minimum skips this check.
    if (this.Minimum.HasValue && (this.LowerValue < this.Minimum))
    {
      lowerMessage = $"Lower value must be greater than or equal to {this.Minimum}";

    }
    if (this.Maximum.HasValue && (this.UpperValue > this.Maximum))
    {
      upperMessage = $"Upper value must be smaller than or equal to {this.Maximum}";
    }

    // Ordering is checked only when LowerValue passed its bound, and the message goes on
    // LowerValue. With Minimum 0, lower -2 and upper -5, only the minimum error is shown.
    if (String.IsNullOrEmpty(lowerMessage) && this.UpperValue < this.LowerValue)
    {
      lowerMessage = "Lower value must be smaller than or equal to upper value.";
    }

    // Every pass sets or clears both properties, so correcting one value drops stale errors.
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


  #region Member properties for WPF Binding Support
  public string LowerValueAsString
  {
    get => this.ToString(this.LowerValue);
    set
    {
      if (DoublePropertyModelBase.TryParse(value, out double doubleValue))
      {
        this.LowerValue = doubleValue;
      }
    }
  }

  public string UpperValueAsString
  {
    get => this.ToString(this.UpperValue);
    set
    {
      if (DoublePropertyModelBase.TryParse(value, out double doubleValue))
      {
        this.UpperValue = doubleValue;
      }
    }
  }
  #endregion

  #region IDataErrorInfoModelPropertyProvider Members
  public override string ValueAsString
  {
    get => this.LowerValueAsString + " - " + this.UpperValueAsString;
    set
    {
      // Lower is assigned first and each assignment validates. Moving from 0.1 - 0.2 to 0.5 - 0.9
      // therefore briefly flags an ordering error until the upper value lands.
      if (DoublePropertyModelBase.TryParseRange(value, out double lowerValue, out double upperValue))
      {
        this.LowerValue = lowerValue;
        this.UpperValue = upperValue;
      }
    }
  }
  #endregion
}
