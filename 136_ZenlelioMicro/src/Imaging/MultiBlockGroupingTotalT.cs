/*
 * Keeps an ordered list of T-blocks, each with a size and a start index equal to the sum of the
 * sizes before it. For example, sizes 5, 3, 4 give starts 0, 5, 8. Both the constructor and AddT
 * extend the list with this rule.
 */
using System.Collections.Generic;
using System.Linq;


namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// defines the start index and index count of a T-Block
    /// </summary>
    public class MultiBlockGroupingTotalT : MultiBlockGrouping, IMultiBlockGroupingTotalT
    {
        public MultiBlockGroupingTotalT()
            : this(Enumerable.Empty<int>())
        {

        }

        /// <summary>
        /// The running start is accumulated from the sizes as given. Sizes are not validated, so
        /// zero or negative values shift later starts accordingly.
        /// </summary>
        public MultiBlockGroupingTotalT(IEnumerable<int> listOfTSizes)
        {
            listOfTotalTitems = new List<MbGrpTotalTInfoItem>();
            int curStart = 0;
            foreach (int tSize in listOfTSizes)
            {
                MbGrpTotalTInfoItem item = new MbGrpTotalTInfoItem() { StartT =curStart, SizeT=tSize };
                listOfTotalTitems.Add(item);
                curStart = curStart + tSize;
            }
        }

        public IReadOnlyList<MbGrpTotalTInfoItem> TotalTInformation => listOfTotalTitems;

        /// <summary>
        /// Derives the start from the last item's StartT plus SizeT, matching the constructor. The
        /// first item keeps the default StartT of a new MbGrpTotalTInfoItem.
        /// </summary>
        public void AddT(int sizeT)
        {
            MbGrpTotalTInfoItem item = new MbGrpTotalTInfoItem();
            int ttl = listOfTotalTitems.Count;
            if (ttl > 0)
            {
                item.StartT = listOfTotalTitems[ttl-1].StartT+listOfTotalTitems[ttl-1].SizeT;
            }
            item.SizeT = sizeT;
            listOfTotalTitems.Add(item);
        }

        private List<MbGrpTotalTInfoItem> listOfTotalTitems;
    }
}
