/*
 * Convolution filter holding a kernel that the constructor sets to 5 by 5, filled with 1.0.
 * validateParameters rejects a null or empty kernel with one message, then checks for at least one
 * column and one row.
 */
using System.Linq;
using System.Text;
using calnera.browser.filter;
using calnera.browser;
using calnera.ImageAbstraction;

namespace calnera.itkbridge.filters
{
    partial class ConvolutionFilter : core.AbstractImageFilter
    {

        public ConvolutionFilter()
            : base()
        {
            Kernel = new core.ConvolutionKernel(5, 5);
            Kernel.Fill(1.0);
        }

        public override bool validateParameters(StringBuilder errors)
        {
            // Returns early so the count checks below never read a null kernel.
            if (this.Kernel == null || this.Kernel.Empty)
            {
                errors.Append(ResourceStrings.GetString("ConvolutionFilter_Kernel_Error"));
                return false;
            }

            bool valid = true;

            if (this.Kernel.ColumnCount < 1)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("ConvolutionFilter_Kernel_ColumnCount_Error"));
            }
            if (this.Kernel.RowCount < 1)
            {
                valid = false;
                errors.Append(ResourceStrings.GetString("ConvolutionFilter_Kernel_RowCount_Error"));
            }

            return valid;
        }


        #region Kernel property
        private core.ConvolutionKernel m_Kernel;
        public core.ConvolutionKernel Kernel
        {
            get { return m_Kernel; }
            set { m_Kernel = value; }
        }

        #endregion
    }
}
