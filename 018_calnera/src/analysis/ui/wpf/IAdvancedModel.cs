namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// A settings entry that can be shown among the advanced settings only.
    /// </summary>
    public interface IAdvancedModel
    {
        bool IsAdvanced { get; }
    }
}
