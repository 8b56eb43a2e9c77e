/*
 * Double model for a lower and upper intensity difference range, with lower values held to Minimum
 * 0 by the base. Validation sets or clears separate errors on LowerValue and UpperValue.
 * ValueAsString joins the two formatted values with ' - ' and parses them back through
 * DoublePropertyModelBase.TryParseRange.
 */
namespace calnera.analysis.ui.wpf;

using System;

using calnera.browser.util;

[Serializable]
public class IntensityDifferenceRangePropertyModel : IntensityDifferencePropertyModelBase
{
  #region Fields
  private double m_lowerValue;
  private double m_upperValue;
  #endregion


  /// <summary>
  /// Switching the format re-raises the two per-bound strings so bound text fields redraw with the
  /// new formatting.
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
    // Minimum is always 0 here, so any negative LowerValue gets this message.
    if (this.Minimum.HasValue && (this.LowerValue < this.Minimum))
    {
      lowerMessage = $"Lower value must be greater than or equal to {this.Minimum}";

    }
    if (this.Maximum.HasValue && (this.UpperValue > this.Maximum))
    {
      upperMessage = $"Upper value must be smaller than or equal to {this.Maximum}";
    }

    // The ordering error applies only if LowerValue passed its bound, and it is reported on
    // LowerValue. With Maximum 5, lower 3 and upper 6, only UpperValue is flagged; with lower 3
    // and upper 2, only LowerValue is flagged.
    if (String.IsNullOrEmpty(lowerMessage) && this.UpperValue < this.LowerValue)
    {
      lowerMessage = "Lower value must be smaller than or equal to upper value.";
    }

    // Each pass sets or clears both properties, so fixing either value removes stale messages.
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
      if (DoublePropertyModelBase.TryParseRange(value, out double lowerValue, out double upperValue))
      {
        // Lower is assigned first and each assignment validates, so shifting 1 - 2 to 3 - 4 passes
        // through 3 - 2 and briefly flags an ordering error.
        this.LowerValue = lowerValue;
        this.UpperValue = upperValue;
      }
    }
  }
  #endregion
}
