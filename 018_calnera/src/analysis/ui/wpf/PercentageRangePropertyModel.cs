// using calnera.analysis.utils.xml.model; (not in this code base; nothing of it is used here)

namespace calnera.analysis.ui.wpf
{
    public class PercentageRangePropertyModel : DoubleRangePropertyModel
    {
        public override double LowerValue
        {
            get
            {
                return base.LowerValue;
            }
            set
            {
                // A real change goes to the base and also announces PercentageLowerValue, which is
                // derived from it; UpperValue does the same for PercentageUpperValue.
                if (value != LowerValue)
                {
                    base.LowerValue = value;
                    OnPropertyChanged(nameof(PercentageLowerValue));
                }
            }
        }

        /// <summary>
        /// Fraction view of LowerValue: LowerValue 10 reads as 0.1, and writing 0.25 sets
        /// LowerValue to 25; PercentageUpperValue maps UpperValue the same way.
        /// </summary>
        public double PercentageLowerValue
        {
            get
            {
                return LowerValue / 100;
            }
            set
            {
                LowerValue = value * 100;
            }
        }

        public override double UpperValue
        {
            get
            {
                return base.UpperValue;
            }
            set
            {
                if (value != UpperValue)
                {
                    base.UpperValue = value;
                    OnPropertyChanged(nameof(PercentageUpperValue));
                }
            }
        }

        public double PercentageUpperValue
        {
            get
            {
                return UpperValue / 100;
            }
            set
            {
                UpperValue = value * 100;
            }
        }

        public override string ValueAsString
        {
            get
            {
                // Both bounds as formatted by the base, joined with " - ".
                return LowerValueAsString + " - " + UpperValueAsString;
            }
            set
            {
                // A string that TryParseRange rejects leaves both bounds unchanged; on success the
                // lower bound is assigned before the upper.
                if (TryParseRange(value, out double lower, out double upper))
                {
                    LowerValue = lower;
                    UpperValue = upper;
                }
            }
        }

        public PercentageRangePropertyModel()
        {
            // Values are held on a 0 to 100 scale with a % unit, while the Percentage properties
            // give the matching 0 to 1 fraction.
            Minimum = 0.0;
            Maximum = 100.0;
            Unit = "%";
        }
    }
}
