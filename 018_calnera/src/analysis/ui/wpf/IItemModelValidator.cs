using System.Windows.Controls;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Checks the text of an <see cref="ItemModel"/>.
    /// </summary>
    public interface IItemModelValidator
    {
        ValidationResult IsValid(ItemModel value);
    }
}
