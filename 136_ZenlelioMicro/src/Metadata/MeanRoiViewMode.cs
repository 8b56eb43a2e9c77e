/*
 * View-mode options kept as named entries in the base store: a mode string that reads as empty
 * when unset and several toggles that read as true when unset, each paired with a Has check.
 * ViewsVisibility is the exception, exposing a child storage element instead of a typed value.
 */
namespace Zenlelio.Micro.Metadata;

public class MeanRoiViewMode : MetadataStore
{
    public bool HasMode => HasValue(nameof(Mode));

    public string Mode
    {
        get => GetValue(nameof(Mode), string.Empty);
        set => SetValue(nameof(Mode), value);
    }

    public bool HasFollowAcquisition => HasValue(nameof(FollowAcquisition));

    public bool FollowAcquisition
    {
        get => GetValue(nameof(FollowAcquisition), true);
        set => SetValue(nameof(FollowAcquisition), value);
    }

    public bool HasShowTimeLineView => HasValue(nameof(ShowTimeLineView));

    public bool ShowTimeLineView
    {
        get => GetValue(nameof(ShowTimeLineView), true);
        set => SetValue(nameof(ShowTimeLineView), value);
    }

    public bool HasShowRatioView => HasValue(nameof(ShowRatioView));

    public bool ShowRatioView
    {
        get => GetValue(nameof(ShowRatioView), true);
        set => SetValue(nameof(ShowRatioView), value);
    }

    public bool HasShowMarkerSwitch => HasValue(nameof(ShowMarkerSwitch));

    public bool ShowMarkerSwitch
    {
        get => GetValue(nameof(ShowMarkerSwitch), true);
        set => SetValue(nameof(ShowMarkerSwitch), value);
    }

    public bool HasShowViewCaptions => HasValue(nameof(ShowViewCaptions));

    public bool ShowViewCaptions
    {
        get => GetValue(nameof(ShowViewCaptions), true);
        set => SetValue(nameof(ShowViewCaptions), value);
    }

    public bool HasViewsVisibility => HasValue(nameof(ViewsVisibility));

    /// <summary>
    /// Each read calls OpenChildElement again and returns raw storage, so callers read and write
    /// that element directly rather than through typed properties.
    /// </summary>
    public IXStorage ViewsVisibility => OpenChildElement(nameof(ViewsVisibility));

    public MeanRoiViewMode Clone()
    {
        var result = new MeanRoiViewMode();

        // Nothing here lives outside the base store, so the base copy is the whole clone.
        AddClonedItems(result);

        return result;
    }
}
