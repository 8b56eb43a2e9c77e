/*
 * Maps comparison modes to display symbols and builds threshold comparators that decide whether a
 * feature value passes. GetComparator picks a comparator subclass by mode and stores both
 * thresholds on it, and callers then call IsValid once per value. Each comparator except the
 * disabled one uses a tolerance of 1e-10 times the larger magnitude of the value and the first
 * threshold, so rounding noise right at a boundary does not flip the result.
 */
namespace calnera.analysisoperations.filter
{
    static public class ComparisonModeConverter
    {
        /// <summary>
        /// Returns a short symbol for each mode. Ranges are shown as "[a,b]", with "¬" for the
        /// negated range, and an unlisted value yields an empty string rather than throwing.
        /// </summary>
        static public string ConvertToString(this ComparisonMode mode)
        {
            switch (mode)
            {
                case ComparisonMode.None:
                    return "None";
                case ComparisonMode.LessThan:
                    return "<";
                case ComparisonMode.LessEqualThan:
                    return "<=";
                case ComparisonMode.EqualTo:
                    return "=";
                case ComparisonMode.GreaterEqualThan:
                    return ">=";
                case ComparisonMode.GreatherThan:
                    return ">";
                case ComparisonMode.InRange:
                    return "[a,b]";
                case ComparisonMode.NotInRange:
                    return "¬[a,b]";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Lazily maps each mode through the single-value overload, so nothing is converted until
        /// the sequence is enumerated.
        /// </summary>
        static public IEnumerable<string> ConvertToString(IEnumerable<ComparisonMode> modes)
        {
            foreach (var mode in modes)
            {
                yield return ConvertToString(mode);
            }
        }


    }

    /// <summary>
    /// Base for the threshold tests. CompareValue is the single threshold or the lower range bound,
    /// and CompareValue2 is the upper bound, read only by the two range comparators.
    /// </summary>
    internal abstract class FeatureComparator
    {
        public double CompareValue;
        public double CompareValue2;
        public abstract bool IsValid(double featureValue);

        /// <summary>
        /// Both values are stored whatever the mode, and the single-threshold comparators ignore
        /// the second. None and any unlisted mode produce a comparator that accepts everything, so
        /// comp is never null when the fields are set.
        /// </summary>
        public static FeatureComparator GetComparator(double compareValue, double compareValue2, ComparisonMode mode)
        {
            FeatureComparator comp = null;

            switch (mode)
            {
                case ComparisonMode.LessThan:
                    comp = new LessThanFeatureConverter();
                    break;
                case ComparisonMode.LessEqualThan:
                    comp = new LessEqualThanFeatureConverter();
                    break;
                case ComparisonMode.EqualTo:
                    comp = new EqualToFeatureConverter();
                    break;
                case ComparisonMode.GreaterEqualThan:
                    comp = new GreaterEqualThanFeatureConverter();
                    break;
                case ComparisonMode.GreatherThan:
                    comp = new GreaterThanFeatureConverter();
                    break;
                case ComparisonMode.InRange:
                    comp = new InRangeFeatureConverter();
                    break;
                case ComparisonMode.NotInRange:
                    comp = new NotInRangeFeatureConverter();
                    break;
                default:
                    comp = new DisabledFeatureConverter();
                    break;
            }
            comp.CompareValue = compareValue;
            comp.CompareValue2 = compareValue2;

            return comp;
        }
    }

    // There should be some subtracting of values to ensure that floating point rounding errors are not interpreted as exceeded thresholds (BT71867)

    internal class DisabledFeatureConverter : FeatureComparator
    {
        public override bool IsValid(double featureValue)
        {
            return true;
        }
    }

    internal class LessThanFeatureConverter : FeatureComparator
    {
        public override bool IsValid(double featureValue)
        {
            // Tolerance example: a threshold of 100 and a value of 99.99999999999 give an epsilon
            // of about 1e-8. The strict test then needs a value below about 99.99999999, so this
            // near-equal value is rejected. If both numbers are zero the tolerance is zero and the
            // test is exact. A NaN value makes every comparison false, so NaN never passes.
            double epsilon = (Math.Max(Math.Abs(featureValue), Math.Abs(CompareValue))) * 1e-10;
            return featureValue < (CompareValue - epsilon);
        }
    }

    internal class LessEqualThanFeatureConverter : FeatureComparator
    {
        public override bool IsValid(double featureValue)
        {
            double epsilon = (Math.Max(Math.Abs(featureValue), Math.Abs(CompareValue))) * 1e-10;
            // Raising the bound by epsilon lets a value such as 100.00000000001 pass a threshold
            // of 100.
            return featureValue <= (CompareValue + epsilon);
        }
    }

    internal class EqualToFeatureConverter : FeatureComparator
    {
        public override bool IsValid(double featureValue)
        {
            double epsilon = (Math.Max(Math.Abs(featureValue), Math.Abs(CompareValue))) * 1e-10;
            // Equality holds when the difference is within the relative tolerance. For example,
            // 1e6 and 1e6 + 1e-5 count as equal, because epsilon is about 1e-4.
            return Math.Abs(featureValue - CompareValue) <= epsilon;
        }
    }

    internal class GreaterEqualThanFeatureConverter : FeatureComparator
    {
        public override bool IsValid(double featureValue)
        {
            double epsilon = (Math.Max(Math.Abs(featureValue), Math.Abs(CompareValue))) * 1e-10;
            // Lowering the bound by epsilon accepts values that fall just short of the threshold
            // through rounding.
            return featureValue >= (CompareValue - epsilon);
        }
    }

    internal class GreaterThanFeatureConverter : FeatureComparator
    {
        public override bool IsValid(double featureValue)
        {
            double epsilon = (Math.Max(Math.Abs(featureValue), Math.Abs(CompareValue))) * 1e-10;
            // The value must exceed the threshold by more than the tolerance, so a value that
            // equals it after rounding is rejected.
            return featureValue > (CompareValue + epsilon);
        }
    }

    internal class InRangeFeatureConverter : FeatureComparator
    {
        public override bool IsValid(double featureValue)
        {
            // The tolerance comes from the value and the lower bound only, and it is applied to
            // both bounds. Both bounds are inclusive, so with [10,20] both 10 and 20 pass.
            double epsilon = (Math.Max(Math.Abs(featureValue), Math.Abs(CompareValue))) * 1e-10;
            return featureValue >= (CompareValue - epsilon) && featureValue <= (CompareValue2 + epsilon);
        }
    }

    internal class NotInRangeFeatureConverter : FeatureComparator
    {
        public override bool IsValid(double featureValue)
        {
            double epsilon = (Math.Max(Math.Abs(featureValue), Math.Abs(CompareValue))) * 1e-10;
            // For finite values this is the exact complement of the inclusive range above: with
            // [10,20], 9 and 21 pass while 10 and 20 fail. NaN fails here too, because both
            // comparisons are false.
            return (featureValue < (CompareValue - epsilon)) || (featureValue > (CompareValue2 + epsilon));
        }
    }
}
