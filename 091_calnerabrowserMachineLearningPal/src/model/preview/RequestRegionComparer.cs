/*
 * Orders preview requests by the left edge of their region, then by the top edge. A null request
 * sorts before any request and two nulls compare equal. Regions with the same left and top edges
 * compare equal whatever their size.
 */
using System.Collections.Generic;

namespace calnera.browser.MachineLearningPalette.model.preview
{
    public class RequestRegionComparer : IComparer<PreviewRequest>
    {
        public int Compare(PreviewRequest reqA, PreviewRequest reqB)
        {
            if(reqB == null && reqA == null)
            {
                return 0;
            }

            if(reqA == null)
            {
                return -1;
            }

            if (reqB == null)
            {
                return 1;
            }

            if (reqA.Region.Left < reqB.Region.Left)
            {
                return -1;
            }

            if (reqA.Region.Left > reqB.Region.Left)
            {
                return 1;
            }

            if (reqA.Region.Top < reqB.Region.Top)
            {
                return -1;
            }

            if (reqA.Region.Top > reqB.Region.Top)
            {
                return 1;
            }

            return 0;
        }
    }
}
