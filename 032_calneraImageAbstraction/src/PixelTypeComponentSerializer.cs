/*
 * Maps components to and from their ShortName by searching AllComponents with an ordinal,
 * case-sensitive match; a null, empty or unknown name gives null.
 */
using System.Linq;

namespace calnera.ImageAbstraction;

public class PixelTypeComponentSerializer
{
    public static IPixelTypeComponent FromString(string shortName)
    {
        if (string.IsNullOrEmpty(shortName))
            return null;

        return PixelTypeComponent.AllComponents.FirstOrDefault(c => c.ShortName == shortName);
    }

    public static string ToString(IPixelTypeComponent component)
    {
        return component.ShortName;
    }
}
