/*
 * Wraps one behavior option for display; a null option stands for the default and shows the
 * localized default label.
 */
using calnera.analysis;
using calnera.analysisui.Resources;

namespace calnera.analysisui.wpf
{
  internal class BehaviorOptionViewModel
  {
    public BehaviorOptionViewModel(BehaviorOption option)
    {
      Option = option;
    }

    public BehaviorOption Option { get; }

    public override string ToString()
    {
      return Option?.Value ?? ResourceStrings.BehaviorDialog_DefaultOption;
    }
  }
}
