namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Checks the current value of a property model; false with the reason to show when the value
    /// can't be used.
    /// </summary>
    public interface IPropertyValidator<TProperty>
    {
        bool IsValid(TProperty property, out string reason);
    }
}
