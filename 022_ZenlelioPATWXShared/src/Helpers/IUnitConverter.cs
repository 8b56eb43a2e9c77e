/*
 * Converts a value given as text into the named target unit.
 */
using System;

namespace Zenlelio.PA.TWX.Shared.Helpers
{
    public interface IUnitConverter
    {
        double Convert(String value, String targetUnit);
    }
}
