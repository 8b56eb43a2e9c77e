/*
 * Abstract base for integer models that keeps optional Minimum and Maximum bounds. It re-runs the
 * subclass's ValidateValue whenever a bound changes, so values already entered are rechecked. It
 * also parses 'lower - upper' text into two integers for range models.
 */
namespace calnera.analysis.ui.wpf;

using System;

public abstract class IntegerPropertyModelBase : PropertyModelBase
{
  #region Fields
  private int? m_minimum;
  private int? m_maximum;
  #endregion


  protected abstract void ValidateValue();


  #region Public Properties
  public int? Minimum
  {
    get => this.m_minimum;
    set
    {
      int? num = value;
      int? oldMinimum = this.m_minimum;
      // Counts a change when either the number or its presence differs, so going from null to 0 is
      // a change.
      if (!(num.GetValueOrDefault() == oldMinimum.GetValueOrDefault() & num.HasValue == oldMinimum.HasValue))
      {
        this.m_minimum = value;
        this.ValidateValue();
        this.OnPropertyChanged("Minimum");
        this.OnPropertyChanged("HasFullRange");
      }
    }
  }


  public int? Maximum
  {
    get => this.m_maximum;
    set
    {
      int? num = value;
      int? oldMaximum = this.m_maximum;
      if (!(num.GetValueOrDefault() == oldMaximum.GetValueOrDefault() & num.HasValue == oldMaximum.HasValue))
      {
        this.m_maximum = value;
        this.ValidateValue();
        this.OnPropertyChanged("Maximum");
        this.OnPropertyChanged("HasFullRange");
      }
    }
  }


  public bool HasFullRange { get => this.Minimum.HasValue && this.Maximum.HasValue; }
  #endregion


  #region Static methods
  public static bool RangeFromInvariantString(string invariantString, out int lowerValue, out int upperValue)
  {
    lowerValue = upperValue = 0;
    if (String.IsNullOrWhiteSpace(invariantString))
    {
      return false;
    }

    invariantString = invariantString.Trim();
    // Searching from index 1 skips a leading minus sign. For example, '-5 - 10' splits at index 3
    // into -5 and 10, and '5--3' splits into 5 and -3. A lone '-5' has no separator and fails.
    int separator = invariantString.IndexOf('-', 1);
    if (separator < 1)
    {
      return false;
    }
    if (!Int32.TryParse(invariantString.Substring(0, separator).Trim(), out lowerValue))
    {
      return false;
    }
    if (!Int32.TryParse(invariantString.Substring(separator + 1).Trim(), out upperValue))
    {
      return false;
    }
    return true;
  }
  #endregion
}
