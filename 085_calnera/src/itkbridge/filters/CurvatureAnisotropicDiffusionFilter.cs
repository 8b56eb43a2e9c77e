/*
 * Holds the time step and iteration count for curvature anisotropic diffusion and checks them
 * before use. validateParameters runs every check, appends one message per failure to the shared
 * builder, and returns false if any check failed.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

using calnera.browser.filter;

namespace calnera.itkbridge.filters
{
    internal partial class CurvatureAnisotropicDiffusionFilter : core.AbstractImageFilter
    {
        public CurvatureAnisotropicDiffusionFilter()
        {
        }

        public double TimeStep
        {
            get { return m_timeStep; }
            set { m_timeStep = value; }
        }

        public int Iterations
        {
            get { return m_iterations; }
            set { m_iterations = value; }
        }

        private double m_timeStep;
        private int m_iterations;


        [return: MarshalAs(UnmanagedType.U1)]
        public override bool validateParameters(StringBuilder errors)
        {
            bool valid                                              = true;
            // Accepts only 0 < TimeStep < 0.125. The descriptor's default of 0.1 passes, 0.125
            // itself is rejected, and the bound is formatted into the error message.
            if ((TimeStep <= 0.0) || (TimeStep >= 0.125))
            {
                valid = false;
                errors.Append(string.Format(ResourceStrings.GetString("CurvatureAnisotropicDiffusionFilter_TimeStep_Error"), 0.125));
            }
            // Iterations must lie between 1 and 100, and at most one of these two checks can fail
            // for a given value.
            if (Iterations <= 0)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("CurvatureAnisotropicDiffusionFilter_NumIterations_TooSmall_Error"));
            }
            if (Iterations > 100)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("CurvatureAnisotropicDiffusionFilter_NumIterations_TooBig_Error"));
            }

            GC.KeepAlive( this );
            return valid;
        }
    }
}
