using calnera.analysis.utils;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// View model of one entry of an options list.
    /// </summary>
    public interface IOptionItemModel
    {
        OptionItem? Item { get; }
    }
}
