using System.Linq;
using System.Text;
using calnera.browser;
using calnera.browser.filter;
using calnera.ImageAbstraction;
// using calnera.berti.ImageAbstraction; // a namespace this code base lacks; nothing of it is used
// using calnera.berti.ImageAbstraction.Progress; // a namespace this code base lacks; nothing of it is used
// using calnera.ImageAbstraction.Region; // a namespace this code base lacks; nothing of it is used
// using calnera.ImageAbstraction.DataType; // a namespace this code base lacks; nothing of it is used

namespace calnera.itkbridge.filters
{
    /// <summary>
    /// Parameter holder for adaptive histogram equalization; Alpha and Beta are both limited to [0,
    /// 1] and Radius to 1..64.
    /// </summary>
    partial class AdaptiveHistogramEqualizationFilter : core.AbstractImageFilter
    {
        private int m_radius;
        private float m_alpha, m_beta;

        /// <summary>
        /// Both arrays start null in the constructor and are not set anywhere in this class.
        /// </summary>
        private double[] m_minValues;
        private double[] m_maxValues;


        public AdaptiveHistogramEqualizationFilter()
            : base()
        {
            m_minValues = null;
            m_maxValues = null;
        }


        public override bool validateParameters(StringBuilder errors)
        {
            bool valid = true;

            // Alpha accepts both ends of the range, so 0.0 and 1.0 are valid.
            if (this.Alpha < 0.0 || this.Alpha > 1.0)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("AdaptiveHistogramEqualizationFilter_Alpha_Error"));
            }

            if (this.Beta < 0.0 || this.Beta > 1.0)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("AdaptiveHistogramEqualizationFilter_Beta_Error"));
            }

            // Radius 0 is rejected, and 64 is the largest accepted value.
            if (this.Radius <= 0 || this.Radius > 64)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("AdaptiveHistogramEqualizationFilter_Radius_Error"));
            }

            return valid;
        }


        #region Radius property

        public int Radius
        {
            get { return m_radius; }
            set { m_radius = value; }
        }

        #endregion

        #region Alpha property
        public float Alpha
        {
            get { return m_alpha; }
            set { m_alpha = value; }
        }

        #endregion

        #region Beta property
        public float Beta
        {
            get { return m_beta; }
            set { m_beta = value; }
        }
        #endregion
    }
}
