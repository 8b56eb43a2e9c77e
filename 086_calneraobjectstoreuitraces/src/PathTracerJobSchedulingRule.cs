/*
 * Decides which trace jobs may not run together: two rules conflict when they share any buffer
 * reference or the same non-null image, and a rule never conflicts with a rule of another type.
 */
using System.Linq;

using calnera.browser.jobs;
using calnera.ipl;

namespace calnera.objectstoreui.traces
{
    class PathTracerJobSchedulingRule : ISchedulingRule
    {
        public PathTracerBuffer[] Buffers { get; }

        public Image Image { get; }

        public PathTracerJobSchedulingRule(Image image, params PathTracerBuffer[] buffers)
        {
            Image = image;
            Buffers = buffers;
        }

        public bool isConflicting(ISchedulingRule rule)
        {
            if (rule is PathTracerJobSchedulingRule other)
            {
                if (other.Buffers.Any(buffer => Buffers.Contains(buffer)))
                {
                    return true;
                }

                if (Image != null && other.Image == Image)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
