using System.Collections.Generic;

namespace Zenlelio.Micro.Imaging;

/// <summary>
/// Encapsulates all information provides about a complete MultiBlockImageDocument (CZMBI).
/// </summary>
public class MultiBlockImageDocumentMetadata : IMultiBlockImageMetadata
{
    private List<MultiBlockGrouping> grouping;

    /// <summary>
    /// Creates a new and empty object to hold the grouping of the blocks
    /// in this MultiBlockImage.
    /// </summary>
    public MultiBlockImageDocumentMetadata()
    {
        grouping = [];
    }

    public IReadOnlyList<IMultiBlockGroupingBase> Groupings => grouping;

    /// <summary>
    /// Exposes the mutable list itself; changes made through it also show up in Groupings.
    /// </summary>
    public IList<MultiBlockGrouping> GroupingsInternal => grouping;

    /// <summary>
    /// Gets the data about the block grouping of type TGrouping
    /// from the Object or null if Object contains no Information
    /// of Type TGrouping.
    /// </summary>
    /// <typeparam name="TGrouping">
    /// Type of the Grouping information to check for.
    /// </typeparam>
    /// <returns>
    /// Grouping of Type TGrouping or null if no such Grouping Information exists.
    /// </returns>
    public TGrouping? GetGroupingInformation<TGrouping>()
    where TGrouping : MultiBlockGrouping
    {
        // Returns the first grouping assignable to TGrouping, so when several match, the order in
        // the list decides which one is returned.
        foreach (MultiBlockGrouping grouping in grouping)
        {
            TGrouping? varGroup = grouping as TGrouping;
            if (varGroup != null)
            {
                return varGroup;
            }
        }
        return default;
    }

    /// <summary>
    /// Gets a value indicating whether the object contains
    /// grouping information of type TGrouping.
    /// </summary>
    /// <typeparam name="TGrouping">
    /// Type of the Grouping information to check for.
    /// </typeparam>
    /// <returns>
    /// True - if Grouping Information of Type TGrouping is available within this object, false otherwise.
    /// </returns>
    public bool DoesGroupingInformationExist<TGrouping>()
    where TGrouping : MultiBlockGrouping
    {
        return GetGroupingInformation<TGrouping>() != null;
    }
}
