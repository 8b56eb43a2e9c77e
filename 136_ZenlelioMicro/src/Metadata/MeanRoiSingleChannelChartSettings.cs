/*
 * Chart settings for one channel, stored as key/value entries in the base store under each
 * property's name, so renaming a property changes its stored key. Each getter falls back to a
 * fixed default when nothing is stored, and each Has property lets callers tell an unset value
 * from a stored one equal to the default; Clone relies only on the base copying.
 */
namespace Zenlelio.Micro.Metadata;

public class MeanRoiSingleChannelChartSettings : MetadataStore
{
    public bool HasChannelIndex => HasValue(nameof(ChannelIndex));

    public int ChannelIndex
    {
        // With no stored entry the channel index reads as -1, e.g. a fresh instance gives
        // ChannelIndex == -1 while HasChannelIndex is false.
        get => GetValue(nameof(ChannelIndex), -1);
        set => SetValue(nameof(ChannelIndex), value);
    }

    public bool HasYAxisScalingType => HasValue(nameof(YAxisScalingType));

    public string YAxisScalingType
    {
        get => GetValue(nameof(YAxisScalingType), string.Empty);
        set => SetValue(nameof(YAxisScalingType), value);
    }

    public bool HasYAxisMinValue => HasValue(nameof(YAxisMinValue));

    public double YAxisMinValue
    {
        get => GetValue(nameof(YAxisMinValue), 0d);
        set => SetValue(nameof(YAxisMinValue), value);
    }

    public bool HasYAxisMaxValue => HasValue(nameof(YAxisMaxValue));

    public double YAxisMaxValue
    {
        get => GetValue(nameof(YAxisMaxValue), 0d);
        set => SetValue(nameof(YAxisMaxValue), value);
    }

    public bool HasSelectedMarkTypeForm => HasValue(nameof(SelectedMarkTypeForm));

    public bool HasMarkTypeSize => HasValue(nameof(MarkTypeSize));

    public int MarkTypeSize
    {
        // The defaults differ by property: mark size 4, mark form 0, axis bounds 0 and every Show
        // toggle true.
        get => GetValue(nameof(MarkTypeSize), 4);
        set => SetValue(nameof(MarkTypeSize), value);
    }

    public int SelectedMarkTypeForm
    {
        get => GetValue(nameof(SelectedMarkTypeForm), 0);
        set => SetValue(nameof(SelectedMarkTypeForm), value);
    }

    public bool HasShowLegend => HasValue(nameof(ShowLegend));

    public bool ShowLegend
    {
        get => GetValue(nameof(ShowLegend), true);
        set => SetValue(nameof(ShowLegend), value);
    }

    public bool HasShowMarker => HasValue(nameof(ShowMarker));

    public bool ShowMarker
    {
        get => GetValue(nameof(ShowMarker), true);
        set => SetValue(nameof(ShowMarker), value);
    }

    public bool HasShowAxisCaptions => HasValue(nameof(ShowAxisCaptions));

    public bool ShowAxisCaptions
    {
        get => GetValue(nameof(ShowAxisCaptions), true);
        set => SetValue(nameof(ShowAxisCaptions), value);
    }

    public MeanRoiSingleChannelChartSettings Clone()
    {
        var result = new MeanRoiSingleChannelChartSettings();

        AddClonedItems(result);
        
        return result;
    }
}
