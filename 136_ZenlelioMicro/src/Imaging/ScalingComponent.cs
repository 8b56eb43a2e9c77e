namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// Pairs a name with a magnification factor; both stay settable after construction.
    /// </summary>
    public class ScalingComponent
    {
        /// <summary>
        /// Creates a new ScalingComponent with given name and a default value of <c>1.0</c> for magnification.  
        /// </summary>
        public ScalingComponent(string name)
        {
            Name = name;
            Magnification = 1.0;
        }

        /// <summary>
        /// The magnification is stored as given, with no range check.
        /// </summary>
        public ScalingComponent(string name, double magnification)
        {
            Name = name;
            Magnification = magnification;
        }

        public string Name { get; set; }

        public double Magnification { get; set; }
    }
}
