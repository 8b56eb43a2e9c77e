namespace Vision.Wpf.Controls
{
    /// <summary>
    /// A settings entry that may belong to the advanced settings, shown only when a view shows
    /// those.
    /// </summary>
    public interface IAdvancedModel
    {
        bool IsAdvanced { get; }
    }
}
