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
    /// Canny parameters with absolute thresholds, which must both be positive and strictly
    /// increasing.
    /// </summary>
    partial class CannyFilter : core.AbstractImageFilter
    {

        public CannyFilter()
            : base()
        {
        }

        public override bool validateParameters(StringBuilder errors)
        {
            bool valid = true;

            if (this.GaussianVariance <= 0.0f || this.GaussianVariance > 32.0f)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("CannyFilter_SmoothingRadius_Error"));
            }

            if (this.LowerThreshold <= 0.0)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("CannyFilter_LowerThreshold_Error"));
            }
            if (this.UpperThreshold <= 0.0 )
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("CannyFilter_UpperThreshold_Error"));
            }
            // Equal thresholds are rejected, so Lower must be strictly below Upper.
            if (this.LowerThreshold >= this.UpperThreshold)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("CannyFilter_Threshold_ComparisonError"));
            }

            return valid;
        }


        #region GaussianVariance property
        private float m_GaussianVariance;
        public float GaussianVariance
        {
            get { return m_GaussianVariance; }
            set { m_GaussianVariance = value; }
        }

        #endregion

        #region GaussianError property
        /// <summary>
        /// GaussianError is stored but not checked by validateParameters.
        /// </summary>
        private float m_GaussianError;
        public float GaussianError
        {
            get { return m_GaussianError; }
            set { m_GaussianError = value; }
        }

        #endregion

        #region LowerThreshold property
        private float m_LowerThreshold;
        public float LowerThreshold
        {
            get { return m_LowerThreshold; }
            set { m_LowerThreshold = value; }
        }

        #endregion

        #region UpperThreshold property
        private float m_UpperThreshold;
        public float UpperThreshold
        {
            get { return m_UpperThreshold; }
            set { m_UpperThreshold = value; }
        }

        #endregion
    }
}
