namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// An entry of an options list, shown by its name.
    /// </summary>
    public interface IOptionItem
    {
        string Name { get; }
    }
}
