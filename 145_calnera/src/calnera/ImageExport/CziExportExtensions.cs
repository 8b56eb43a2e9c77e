/*
 * Extends CZI channel settings so a gradient can be applied, passing CziExtensions.ApplyGradient a
 * callback that looks the gradient up in the registry's CZI gradient dictionary and gives its
 * name, or null if absent.
 */
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Czi;
using Zenlelio.Micro.Imaging.View;

namespace calnera.ImageExport;

public static class CziExportExtensions
{
    public static void ApplyGradient(this ChannelSetting cziSetting, ColorGradient gradient) => 
        CziExtensions.ApplyGradient(cziSetting, gradient, () => gradient.IsKnownZenGradient(out var name) ? name : null);

    private static bool IsKnownZenGradient(this ColorGradient gradient, out string name) =>
        Browser.GetApplicationService<calnera.browser.gradients.IGradientRegistry>().GetCziGradientDictionary().TryGetValue(gradient, out name);
}
