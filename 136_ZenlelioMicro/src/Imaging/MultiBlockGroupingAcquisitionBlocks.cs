using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.Imaging;

/// <summary>
/// Implement information about all acquisition blocks within an acquisition.
/// </summary>
public class MultiBlockGroupingAcquisitionBlocks : MultiBlockGrouping, IMultiBlockGroupingAcquisitionBlocks
{
    private List<MultiBlockGroupingAcquisitionBlock> listOfAcqBlocks;

    /// <summary>
    /// Initializes empty instance of the <see cref="MultiBlockGroupingAcquisitionBlocks"/> class.
    /// </summary>
    public MultiBlockGroupingAcquisitionBlocks()
        : this(Enumerable.Empty<MultiBlockGroupingAcquisitionBlock>())
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MultiBlockGroupingAcquisitionBlocks"/> class.
    /// </summary>
    /// <param name="listOfAcqBlocks">
    /// The acquisition blocks that are copied into the new instance.
    /// </param>
    public MultiBlockGroupingAcquisitionBlocks(IEnumerable<MultiBlockGroupingAcquisitionBlock> listOfAcqBlocks)
    {
        // The input is copied into a new list, so later changes to the caller's sequence don't
        // affect this instance.
        this.listOfAcqBlocks = new List<MultiBlockGroupingAcquisitionBlock>(listOfAcqBlocks);
    }

    public IReadOnlyList<IMultiBlockGroupingAcquisitionBlock> AcqBlocks => listOfAcqBlocks;

    /// <summary>
    /// List of all acquisition blocks
    /// </summary>
    public List<MultiBlockGroupingAcquisitionBlock> AcqBlocksInternal
    {
        get => listOfAcqBlocks;
        private set => listOfAcqBlocks = value;
    }

    public void EnsureExistenceOfAtLeastThatManyAcquisitionBlocks(int numberOfAcquisitionBlocks)
    {
        // Makes index numberOfAcquisitionBlocks valid, so the list ends up with at least n+1
        // entries. Example: count 2, n 4 adds 3 blocks.
        if (listOfAcqBlocks.Count <= numberOfAcquisitionBlocks)
        {
            var elementsToAdd = numberOfAcquisitionBlocks - listOfAcqBlocks.Count + 1;
            for (int i = 0; i < elementsToAdd; ++i)
            {
                AcqBlocksInternal.Add(new MultiBlockGroupingAcquisitionBlock());
            }
        }
    }
}
