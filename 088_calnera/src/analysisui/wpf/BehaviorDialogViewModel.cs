/*
 * Builds one BehaviorViewModel per behavior that the analysis site reports. It copies a
 * name-to-value settings map into their selections and turns the selections back into such a map.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.analysis;

namespace calnera.analysisui.wpf
{
  internal class BehaviorDialogViewModel
  {
    public BehaviorDialogViewModel()
    {
      Behaviors = AnalysisCore.Site.GetBehaviors()
        .Select(info => new BehaviorViewModel(info))
        .ToList();
    }

    public void LoadSettings(IDictionary<string, string> settings)
    {
      foreach(var behavior in Behaviors)
      {
        settings.TryGetValue(behavior.Info.Name, out var binding);
        // A missing key leaves binding null, which matches the first entry, whose Option is null
        // (the default); a value that no option has also falls back to that first entry.
        behavior.SelectedOption = behavior.Options.FirstOrDefault(o => o.Option?.Value == binding) ?? behavior.Options.FirstOrDefault();
      }
    }

    public Dictionary<string, string> GetSelectedSettings()
    {
      var result = new Dictionary<string, string>();
      foreach (var info in Behaviors)
      {
        var value = info.SelectedOption?.Option?.Value;
        // The default choice writes no key, so it reads back as missing and the default is
        // selected again.
        if (value != null)
          result[info.Info.Name] = value;
      }
      return result;
    }

    public IReadOnlyList<BehaviorViewModel> Behaviors { get; }
  }
}
