/*
 * Holds a color mode together with the color it applies to.
 */
using System.Drawing;

namespace calnera.analysis.core
{
    public class ColorSettings
    {
        public ColorMode ColorMode;
        public Color Color;
    }
}
