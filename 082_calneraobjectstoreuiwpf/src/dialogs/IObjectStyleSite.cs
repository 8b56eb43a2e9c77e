using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using calnera.browser.gradients;

namespace calnera.objectstoreui.wpf.dialogs;

/// <summary>
/// Contract for a page that edits object styles; property changes are reported through
/// INotifyPropertyChanged.
/// </summary>
internal interface IObjectStyleSite : INotifyPropertyChanged
{
    bool IsEnabled { get;}

    ICollection<string> AvailableTags { get; }
    List<FeatureValueItem> FeatureList { get; }
    List<GradientDescriptor> GradientList { get; }
    List<StyleRuleWithState> StyleRules { get; }
    bool OutOfOrderMerge { get; }

    /// <summary>
    /// The command to calculate the attribute range for a feature and StyleObjectType.
    /// </summary>
    ICommand AutoFeatureRangeCommnd { get; }

    event System.EventHandler PreviewDisabled;

    /// <summary>
    /// The preview shows the given styles; committing them is left to ApplyChanged.
    /// </summary>
    void UpdatePreview(ICollection<ObjectStyleModel> styles);
    void ApplyChanged(ICollection<ObjectStyleModel> styles);

    /// <summary>
    /// Returns the ids of the selected items.
    /// </summary>
    long[] GetSelection();
}

/// <summary>
/// Object kinds a style or feature range applies to.
/// </summary>
enum StyleObjectTypes
{
    All,
    Tracks,
    Traces,
    Objects = All // neither tracks nor traces
}
