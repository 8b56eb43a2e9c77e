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
    /// Automatic threshold parameters; only HistogramBins is validated, and it must lie in
    /// 16..2048.
    /// </summary>
    partial class AutomaticThresholdFilter : core.AbstractImageFilter
    {

        public AutomaticThresholdFilter()
            : base()
        {
        }


        public override bool validateParameters(StringBuilder errors)
        {
            bool valid = true;

            if (this.HistogramBins < 16)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("AutomaticThresholdFilter_HistogramBins_TooSmall_Error"));
            }
            if (this.HistogramBins > 2048)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("AutomaticThresholdFilter_HistogramBins_TooBig_Error"));
            }

            return valid;
        }

        #region Binary property
        private bool m_Binary = false;
        public bool Binary
        {
            get { return m_Binary; }
            set { m_Binary = value; }
        }

        #endregion

        #region Calculator property
        /// <summary>
        /// Calculator is not checked, so a null value passes validation.
        /// </summary>
        private core.ThresholdCalculator m_Calculator;
        public core.ThresholdCalculator Calculator
        {
            get { return m_Calculator; }
            set { m_Calculator = value; }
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

        #region ThresholdBelow property
        private bool m_ThresholdBelow;
        public bool ThresholdBelow
        {
            get { return m_ThresholdBelow; }
            set { m_ThresholdBelow = value; }
        }

        #endregion
    }
}
