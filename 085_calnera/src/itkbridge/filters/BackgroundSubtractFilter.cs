using System;
using System.Text;
using System.Runtime.InteropServices;

using calnera.browser.filter;

namespace calnera.itkbridge.filters
{
    /// <summary>
    /// Subtractfilter to correct inhomogen illuminated images
    /// Subtract a constant value (background) from the image and rescale the intensity!
    /// </summary>
    internal partial class BackgroundSubtractFilter : core.AbstractImageFilter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public BackgroundSubtractFilter()
        {
        }

        /// <summary>
        /// This is the constant subtracted from the image. It is stored in the field below.
        /// </summary>
        public float BackgroundValue
        {
            get { return m_slopeRadius; }
            set { m_slopeRadius = value; }
        }

        private float m_slopeRadius;

        /// <summary>
        /// The bool is marshalled as a one-byte value for the unmanaged caller.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool validateParameters(StringBuilder errors)
        {
            bool valid = true;

            // Zero and negative backgrounds are rejected, so only positive values pass.
            if (BackgroundValue <= 0)
            {
                errors.Append(ResourceStrings.GetString("BackgroundSubtractFilter_Background_Error"));
                valid = false;
            }
            // Keeps this object reachable until validation has finished.
            GC.KeepAlive( this );
            return valid;
        }
    }
}
