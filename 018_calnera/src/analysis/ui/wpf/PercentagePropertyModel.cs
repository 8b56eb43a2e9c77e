// using calnera.analysis.utils.xml.model; (not in this code base; nothing of it is used here)

namespace calnera.analysis.ui.wpf
{
    public class PercentagePropertyModel : DoublePropertyModel
    {
        public override double Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                // Only a real change reaches the base, and PercentageValue is announced as well
                // because it is derived from Value.
                if (value != Value)
                {
                    base.Value = value;
                    OnPropertyChanged(nameof(PercentageValue));
                }
            }
        }

        /// <summary>
        /// Fraction view of Value: Value 25 reads as 0.25, and writing 0.5 sets Value to 50.
        /// </summary>
        public double PercentageValue
        {
            get
            {
                return Value / 100;
            }
            set
            {
                Value = value * 100;
            }
        }

        public PercentagePropertyModel()
        {
            Minimum = 0;
            Maximum = 100;
            Unit = "%";
        }
    }
}
