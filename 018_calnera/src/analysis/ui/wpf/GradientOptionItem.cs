using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.analysis.utils;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Interface for option items with a color gradient.
    /// </summary>
    public interface IGradientOptionItem : IOptionItem
    {
        /// <summary>
        /// Gets or sets the selected gradient.
        /// </summary>
        ColorGradient Gradient { get; set; }
    }

    /// <summary>
    /// An input option item with an associated color gradient.
    /// </summary>
    public record GradientInputOptionItem : OptionItem<InputIdentifier>, IGradientOptionItem
    {
        /// <inheritdoc/>
        public ColorGradient Gradient { get; set; } = new ColorGradient();
    }
}
