/*
 * Stores the variance and maximum error for discrete Gaussian smoothing and rejects values out of
 * range, appending a message for each one.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace calnera.itkbridge.filters
{
    internal partial class DiscreteGaussianFilter : core.AbstractImageFilter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DiscreteGaussianFilter()
        {
        }

        public float Variance
        {
            get { return m_variance; }
            set { m_variance = value; }
        }

        public float MaxError
        {
            get { return m_maxError; }
            set { m_maxError = value; }
        }

        private float m_variance;
        private float m_maxError;


        [return: MarshalAs(UnmanagedType.U1)]
        public override bool validateParameters(StringBuilder errors)
        {
            bool valid                                              = true;
            // Variance must lie in (0, 32]. Because the descriptor sets it to (2r - 1) / 6, a
            // radius r of 0.5 or less fails, the default r = 2 gives 0.5, and any r up to 96.5
            // passes.
            if ((Variance <= 0.0f) || (Variance > 32.0f))
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("DiscreteGaussianFilter_SmoothingRadius_Error"));
            }
            // The descriptor fixes MaxError at 0.01, which lies inside (0, 1], so this check
            // passes for filters built there.
            if ((MaxError <= 0.0f) || (MaxError > 1.0f))
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("DiscreteGaussianFilter_MaxError_Error"));
            }

            GC.KeepAlive( this );
            return valid;
        }
    }
}
