// using calnera.berti.ImageAbstraction; // a namespace this code base lacks; nothing of it is used
// using calnera.berti.ImageAbstraction.Progress; // a namespace this code base lacks; nothing of it is used
using System.Linq;
using System.Text;
using calnera.browser.filter;
using calnera.browser;
using calnera.ImageAbstraction;
// using calnera.ImageAbstraction.Region; // a namespace this code base lacks; nothing of it is used
// using calnera.ImageAbstraction.DataType; // a namespace this code base lacks; nothing of it is used

namespace calnera.itkbridge.filters
{
    /// <summary>
    /// Parameter holder for adaptive background subtraction; validateParameters reports every
    /// out-of-range value, not only the first.
    /// </summary>
    partial class AdaptiveBackgroundSubtractFilter : core.AbstractImageFilter
    {

        public AdaptiveBackgroundSubtractFilter()
            : base()
        {
        }


        public override bool validateParameters(StringBuilder errors)
        {
            bool valid = true;

            // Radius must lie in 1..128 inclusive; zero and negative radii are rejected.
            if (this.Radius <= 0 || this.Radius > 128)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("AdaptiveBackgroundSubtractFilter_SmoothingRadius_Error"));
            }

            // Scale must lie in (0, 1]; zero is rejected and exactly 1.0 is accepted.
            if (this.Scale <= 0.0 || this.Scale > 1.0)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("AdaptiveBackgroundSubtractFilter_Scale_Error"));
            }

            return valid;
        }


        #region Radius property
        private int m_Radius;
        public int Radius
        {
            get { return m_Radius; }
            set { m_Radius = value; }
        }

        #endregion

        #region Scale property
        private double m_Scale;
        public double Scale
        {
            get { return m_Scale; }
            set { m_Scale = value; }
        }

        #endregion
    }

}
