/*
 * Wraps one behavior with its selectable options and puts a null-option entry first to stand for
 * the default.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.analysis;

namespace calnera.analysisui.wpf
{
  internal class BehaviorViewModel
  {
    public BehaviorViewModel(BehaviorInfo info)
    {
      Info = info;

      var options = info.Options.Select(o => new BehaviorOptionViewModel(o)).ToList();
      options.Insert(0, new BehaviorOptionViewModel(null));
      Options = options;
    }

    public BehaviorInfo Info { get; }

    public IReadOnlyList<BehaviorOptionViewModel> Options { get; }

    /// <summary>
    /// Null until something assigns it; BehaviorDialogViewModel.LoadSettings picks one.
    /// </summary>
    public BehaviorOptionViewModel SelectedOption { get; set; }
  }
}
