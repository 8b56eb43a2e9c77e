namespace Zenlelio.Micro.Utilities
{
    /// <summary>The display colour of a light wavelength (nm), by the piecewise linear visible spectrum (380 nm to 780 nm) with gamma 0.8.</summary>
    public static class WavelengthToRgb
    {
        private const double Gamma = 0.8;

        /// <param name="wavelength">The wavelength in nm; outside 380 to 780 nm the colour is black.</param>
        /// <param name="attenuateAtLimits">When set, the intensity falls off towards the limits of vision (below 420 nm and above 700 nm).</param>
        public static void Calculate(double wavelength, out byte red, out byte green, out byte blue, bool attenuateAtLimits)
        {
            double r = 0, g = 0, b = 0;
            if (wavelength >= 380 && wavelength < 440)
            {
                r = -(wavelength - 440) / (440 - 380);
                b = 1;
            }
            else if (wavelength >= 440 && wavelength < 490)
            {
                g = (wavelength - 440) / (490 - 440);
                b = 1;
            }
            else if (wavelength >= 490 && wavelength < 510)
            {
                g = 1;
                b = -(wavelength - 510) / (510 - 490);
            }
            else if (wavelength >= 510 && wavelength < 580)
            {
                r = (wavelength - 510) / (580 - 510);
                g = 1;
            }
            else if (wavelength >= 580 && wavelength < 645)
            {
                r = 1;
                g = -(wavelength - 645) / (645 - 580);
            }
            else if (wavelength >= 645 && wavelength <= 780)
            {
                r = 1;
            }

            double factor = 1;
            if (attenuateAtLimits)
            {
                if (wavelength >= 380 && wavelength < 420)
                {
                    factor = 0.3 + (0.7 * (wavelength - 380) / (420 - 380));
                }
                else if (wavelength > 700 && wavelength <= 780)
                {
                    factor = 0.3 + (0.7 * (780 - wavelength) / (780 - 700));
                }
            }

            red = ToByte(r, factor);
            green = ToByte(g, factor);
            blue = ToByte(b, factor);
        }

        private static byte ToByte(double value, double factor)
        {
            return value <= 0 ? (byte)0 : (byte)Math.Round(255 * Math.Pow(value * factor, Gamma));
        }
    }
}
