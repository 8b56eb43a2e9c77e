/*
 * Option item over a channel identifier with component that also carries a color gradient; each
 * instance starts with its own new ColorGradient.
 */
namespace calnera.analysis.ui.wpf;

using calnera.ImageAbstraction;
using calnera.analysis.core;
using calnera.analysis.utils;

using Vision.Wpf.Controls;

public record GradientChannelComponentOptionItem : OptionItem<ChannelIdentifierWithComponent>, IGradientOptionItem
{
  private ColorGradient m_gradient = new ColorGradient();


  public ColorGradient Gradient
  {
    get => m_gradient;
    set => m_gradient = value;
  }
}
