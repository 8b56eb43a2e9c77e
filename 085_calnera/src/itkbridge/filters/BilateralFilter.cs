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
    /// Bilateral parameters; DomainSigma must lie in (0, 32] and RangeSigma must be positive with
    /// no upper limit.
    /// </summary>
    partial class BilateralFilter : core.AbstractImageFilter
    {

        public BilateralFilter()
            : base()
        {
        }

        public override bool validateParameters(StringBuilder errors)
        {
            bool valid = true;

            if (this.DomainSigma <= 0.0f || this.DomainSigma > 32.0f)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("BilateralFilter_SmoothingRadius_Error"));
            }

            // RangeSigma of 0 is rejected, and the error key refers to an intensity range.
            if (this.RangeSigma <= 0.0)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("BilateralFilter_IntensityRange_Error"));
            }

            return valid;
        }


        #region DomainSigma property
        private float m_DomainSigma;
        public float DomainSigma
        {
            get { return m_DomainSigma; }
            set { m_DomainSigma = value; }
        }

        #endregion

        #region RangeSigma property
        private float m_RangeSigma;
        public float RangeSigma
        {
            get { return m_RangeSigma; }
            set { m_RangeSigma = value; }
        }

        #endregion
    }
}
