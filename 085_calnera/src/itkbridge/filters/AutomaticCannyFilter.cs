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
    partial class AutomaticCannyFilter : core.AbstractImageFilter
    {

        public AutomaticCannyFilter()
            : base()
        {
        }

        /// <summary>
        /// Checks every rule instead of stopping at the first failure, so errors gets one resource
        /// message for each broken rule. It returns false if any rule fails.
        /// </summary>
        public override bool validateParameters(StringBuilder errors)
        {
            bool valid = true;

            // Variance must be in (0, 32]: exactly 32 passes, and 0 or below fails.
            if (this.GaussianVariance <= 0.0f || this.GaussianVariance > 32.0f)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("AutomaticCannyFilter_SmoothingRadius_Error"));
            }

            if (this.LowerThresholdScale <= 0.0)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("AutomaticCannyFilter_LowerThresholdScale_Error"));
            }
            if (this.UpperThresholdScale <= 0.0 )
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("AutomaticCannyFilter_UpperThresholdScale_Error"));
            }
            // Upper must be strictly above lower. With lower 0.5 and upper 0, both the positivity
            // check and this check fail, so two messages are appended.
            if (this.UpperThresholdScale <= this.LowerThresholdScale)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("AutomaticCannyFilter_UpperThresholdScale_ComparisonError"));
            }

            // Bins must be from 16 to 2048 inclusive; the two bounds cannot both fail, so at most
            // one bin message is appended.
            if (this.HistogramBins < 16)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("AutomaticCannyFilter_HistogramBins_TooSmall_Error"));
            }
            if (this.HistogramBins > 2048)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("AutomaticCannyFilter_HistogramBins_TooBig_Error"));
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
        /// validateParameters checks neither GaussianError nor UseMedian, so any value passes.
        /// </summary>
        private float m_GaussianError;
        public float GaussianError
        {
            get { return m_GaussianError; }
            set { m_GaussianError = value; }
        }

        #endregion

        #region UseMedian property
        /// <summary>
        /// Defaults to false. The other fields start at zero, so a new filter fails validation
        /// until variance, both scales and bins are set.
        /// </summary>
        private bool m_useMedian = false;
        public bool UseMedian
        {
            get { return m_useMedian; }
            set { m_useMedian = value; }
        }

        #endregion

        #region UpperThresholdScale property
        private float m_UpperThresholdScale;
        public float UpperThresholdScale
        {
            get { return m_UpperThresholdScale; }
            set { m_UpperThresholdScale = value; }
        }

        #endregion

        #region LowerThresholdScale property
        private float m_LowerThresholdScale;
        public float LowerThresholdScale
        {
            get { return m_LowerThresholdScale; }
            set { m_LowerThresholdScale = value; }
        }

        #endregion

        #region HistogramBins property
        private int m_HistogramBins;
        public int HistogramBins
        {
            get { return m_HistogramBins; }
            set { m_HistogramBins = value; }
        }

        #endregion
    }
}
