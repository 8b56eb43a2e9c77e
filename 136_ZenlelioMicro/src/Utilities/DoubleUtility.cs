using System;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Comparisons of doubles that allow for rounding errors.
    /// </summary>
    public static class DoubleUtility
    {
        /// <summary>A small multiple of the double epsilon, relative to the size of the values.</summary>
        private const double RelativeEpsilon = 2.2204460492503131e-016 * 10.0;

        /// <summary>True when the values differ only by rounding (relative to their size).</summary>
        public static bool AreClose(double value1, double value2)
        {
            if (value1 == value2)
            {
                return true;
            }

            double eps = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * RelativeEpsilon;
            double delta = value1 - value2;
            return -eps < delta && eps > delta;
        }

        /// <summary>True when the values differ by at most <paramref name="tolerance"/>.</summary>
        public static bool AreClose(double value1, double value2, double tolerance)
        {
            return Math.Abs(value1 - value2) <= tolerance;
        }

        public static bool IsZero(double value) => Math.Abs(value) < 10.0 * 2.2204460492503131e-016;

        /// <summary>
        /// The position of the first non-zero digit after the decimal sign (0.05 gives 2); 0 for
        /// zero and for values of 1 and more.
        /// </summary>
        public static int GetFirstSignificantDigitIndexAfterDecimalSign(double value)
        {
            value = Math.Abs(value);
            if (value == 0 || value >= 1 || double.IsNaN(value) || double.IsInfinity(value))
            {
                return 0;
            }

            return (int)Math.Floor(-Math.Log10(value)) + 1;
        }
    }

    /// <summary>The folders <see cref="Interfaces.IEnvironmentService"/> knows.</summary>
    public enum SpecialFolder
    {
        ApplicationData = Environment.SpecialFolder.ApplicationData,
        CommonApplicationData = Environment.SpecialFolder.CommonApplicationData,
    }

    /// <summary>
    /// A duration, kept in seconds.
    /// </summary>
    public class TimeSpanUnitItem : UnitItem
    {
        public override string Unit => "s";

        internal override string XmlName => "TimeSpan";

        public double TotalSeconds => Value;

        public static TimeSpanUnitItem FromTimeSpan(TimeSpan timeSpan) => new TimeSpanUnitItem { Value = timeSpan.TotalSeconds };

        protected override double ConvertTo(string unit)
        {
            switch (unit)
            {
                case "ms":
                    return Value * 1e3;
                case "min":
                    return Value / 60;
                case "h":
                    return Value / 3600;
                case "d":
                    return Value / 86400;
                default:
                    return Value;
            }
        }

        public override UnitItem Clone() => new TimeSpanUnitItem { Id = Id, Value = Value, Direction = Direction, Origin = Origin, IsReciprocal = IsReciprocal, DefaultUnitFormat = DefaultUnitFormat };
    }
}

namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// The environment of the application (its folders).
    /// </summary>
    public interface IEnvironmentService : IService
    {
        string GetFolderPath(SpecialFolder folder);
    }
}
