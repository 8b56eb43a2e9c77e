/*
 * Combinable bit flags describing how a channel is colored.
 */
namespace Zenlelio.Micro.Imaging.View;

[Flags]
public enum ChannelColorModes
{
    Indeterminate = 0,
    None = 1,
    Color = 2,
    Palette = 4,
    Dye = 8,
    Custom = 16,
    Depth = 32,
    Grayscale = 64,
    MolecularPalette = 128,
    Monochrome = Color | Dye | Custom,
    /// <summary>
    /// Equals 63, so Grayscale (64) and MolecularPalette (128) are not part of All.
    /// </summary>
    All = Monochrome | None | Palette | Custom | Depth,
}
