/*
 * Stores a named acquisition block as a list of integer ids. The XML loader fills it through the
 * mutable list and readers see the same list through a read-only view.
 */
using System.Collections.Generic;
using System.Linq;


namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// acquisition blocks uniformely defined by a list of integer ids
    /// </summary>
    public class MultiBlockGroupingAcquisitionBlock : IMultiBlockGroupingAcquisitionBlock
    {
        public MultiBlockGroupingAcquisitionBlock()
            : this(Enumerable.Empty<int>())
        {

        }

        /// <summary>
        /// Copies the given sequence, so later changes to the caller's collection do not affect
        /// this block.
        /// </summary>
        public MultiBlockGroupingAcquisitionBlock(IEnumerable<int> listOfBlocks)
        {
            this.listOfBlocks = new List<int>(listOfBlocks);
        }

        public IReadOnlyList<int> Blocks => listOfBlocks;

        /// <summary>
        /// Returns the same list instance as Blocks. Additions made here, as the XML loader does,
        /// show up through Blocks.
        /// </summary>
        public List<int> BlocksInternal => listOfBlocks;


        public string Name
        {
            get => name;
            set => name = value;
        }

        private string name;
        private List<int> listOfBlocks;

    }
}
