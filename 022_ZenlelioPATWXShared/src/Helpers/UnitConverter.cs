using System;
using System.Globalization;
using UnitsNet;
using UnitsNet.Units;
using NLog;

namespace Zenlelio.PA.TWX.Shared.Helpers
{
    public class UnitConverter : IUnitConverter
    {
        private static readonly ILogger Log = LogManager.GetLogger("UnitConverter");
        /// <summary>
        /// US culture fixes the decimal separator, so "1.5 bar" parses and "1,5 bar" does not.
        /// </summary>
        static CultureInfo cultureUs = new CultureInfo("en-US");
        /// <summary>
        /// Adds ASCII "u" aliases beside "µ" so micro units typed without the micro sign still
        /// parse; the mapping goes into the shared default cache and is repeated for each instance
        /// created.
        /// </summary>
        public UnitConverter()
        {
            UnitAbbreviationsCache.Default.MapUnitToAbbreviation(
                ElectricCurrentUnit.Microampere,
                cultureUs, new[] { "µA", "uA" }
                );

            UnitAbbreviationsCache.Default.MapUnitToAbbreviation(
                LengthUnit.Micrometer,
                cultureUs, new[] { "µm", "um" }
                );

            UnitAbbreviationsCache.Default.MapUnitToAbbreviation(
                ElectricPotentialUnit.Microvolt,
                cultureUs, new[] { "µV", "uV" }
                );

            UnitAbbreviationsCache.Default.MapUnitToAbbreviation(
                PressureUnit.Microbar,
                cultureUs, new[] { "µbar", "ubar" }
                );
        }

        /// <summary>
        /// Tries pressure, voltage, current and length in that order; the first quantity that
        /// parses decides which unit family targetUnit must belong to. Example: "2 bar" to "mbar"
        /// returns 2000.
        /// </summary>
        public double Convert(string value, string targetUnit)
        {
            Log.Debug("Trying to convert '" + value + "' to '" + targetUnit + "'");

            if (UnitsNet.Quantity.TryParse(cultureUs, typeof(Pressure), value, out IQuantity quantity))
            {
                if (UnitParser.Default.TryParse(targetUnit, typeof(PressureUnit), out Enum parsedUnit))
                {
                    return (double)quantity.ToUnit(parsedUnit).Value;
                }
                else
                {
                    // A parsed value with a target from another family, such as pressure to "V",
                    // throws rather than falling through to the next quantity.
                    throw new NotImplementedException("Conversion of '" + value + "' to '" + targetUnit + "' is not implemented");
                }
            }
            else if (UnitsNet.Quantity.TryParse(cultureUs, typeof(ElectricPotential), value, out quantity))
            {
                if (UnitParser.Default.TryParse(targetUnit, typeof(ElectricPotentialUnit), out Enum parsedUnit))
                {
                    return (double)quantity.ToUnit(parsedUnit).Value;
                }
                else
                {
                    throw new NotImplementedException("Conversion of '" + value + "' to '" + targetUnit + "' is not implemented");
                }
            }
            else if (UnitsNet.Quantity.TryParse(cultureUs, typeof(ElectricCurrent), value, out quantity))
            {
                if (UnitParser.Default.TryParse(targetUnit, typeof(ElectricCurrentUnit), out Enum parsedUnit))
                {
                    return (double)quantity.ToUnit(parsedUnit).Value;
                }
                else
                {
                    throw new NotImplementedException("Conversion of '" + value + "' to '" + targetUnit + "' is not implemented");
                }
            }
            else if (UnitsNet.Quantity.TryParse(cultureUs, typeof(Length), value, out quantity))
            {
                if (UnitParser.Default.TryParse(targetUnit, typeof(LengthUnit), out Enum parsedUnit))
                {
                    return (double)quantity.ToUnit(parsedUnit).Value;
                }
                else
                {
                    throw new NotImplementedException("Conversion of '" + value + "' to '" + targetUnit + "' is not implemented");
                }
            }

            throw new NotImplementedException("Conversion of '" + value + "' to '" + targetUnit + "' is not implemented");

        }
    }
}
