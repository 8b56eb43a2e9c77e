/*
 * Copies image data for a crop, region by region, without changing pixel values. The crop itself
 * lives in the input range, which the crop descriptor reshapes, so this transformation holds no
 * parameters of its own. Each region is read from the input at the source plane, frame and channel
 * that the target indices map to, and is written to the output at the target indices.
 */
using calnera.data.transformation.control.interaction;
using calnera.ImageAbstraction;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Text;
using imagecore.interop;
using calnera.browser;
using calnera.browser.filter;


namespace calnera.data.transformation.general
{
    class CropTransformation : TiledDataTransformation
    {
        public CropTransformation()
        {
            this.Description = "Cropping Data";
        }


        /// <summary>
        /// Any two crop transformations count as equal, since neither carries parameters.
        /// </summary>
        public override bool equalsTransformation(DataTransformation transformation)
        {
            if (transformation == null)
            {
                return false;
            }
            if (!(transformation is CropTransformation))
            {
                return false;
            }
            return true;
        }

        public override bool validateParameters(StringBuilder error)
        {
            return true;
        }

        public override void fillAuditTrailEntry(imagecore.interop.AuditTrailEntry entry)
        {
        }

        /// <summary>
        /// Target indices map to source indices through the input's plane, frame and channel lists;
        /// target plane 0 reads the first listed plane.
        /// </summary>
        protected override void copyRegion(IProgressMonitor monitor, Rectangle bounds, int targetFrame,int targetPlane, int targetChannel)
        {
            int sourcePlane = m_input.Planes[targetPlane];
            int sourceFrame = m_input.Frames[targetFrame];
            int sourceChannel = m_input.Channels[targetChannel];

            // The buffer is sized to one channel of the region, so a 64 by 32 region holds 2048
            // elements of the image's pixel type.
            Array sourceRegion = m_sourceRange.Image.PixelType.Info().CreateArray(bounds.Width * bounds.Height);
            m_input.ReadChannelData(bounds, sourceRegion, sourcePlane, sourceFrame, sourceChannel);
            m_output.WriteChannelData(sourceRegion, bounds, targetPlane, targetFrame, targetChannel);
        }
    }
}
