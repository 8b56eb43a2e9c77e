/*
 * Describes how a grid view is sorted and which content mode it shows, with a copy constructor and
 * static comparisons that decide whether two descriptions match. The comparisons count two nulls
 * as equal and a single null as different, and they compare sort features by descriptor Id only.
 */
using System.Collections.Generic;
using calnera.objectstore;
using calnera.objectstore.features;

namespace calnera.objectstoreui.data
{
  class GridViewDescription
  {
    public GridViewDescription()
    {
      this.SortComparer = null;
      this.SortDirection = objectstoreui.data.SortDirection.Ascending;
      this.SortFeature = null;
      this.SortValueIndex = -1;
      this.DataViewType = ObjectDataContentMode.Objects;
    }

    /// <summary>
    /// A shallow copy: the comparer and the feature descriptor references are shared with other,
    /// not cloned.
    /// </summary>
    public GridViewDescription(GridViewDescription other)
    {
      this.SortComparer = other.SortComparer;
      this.SortDirection = other.SortDirection;
      this.SortFeature = other.SortFeature;
      this.SortValueIndex = other.SortValueIndex;
      this.DataViewType = other.DataViewType;
    }

    #region Sorting
    public IComparer<IFeature> SortComparer { get; set; }
    public SortDirection SortDirection { get; set; }
    public IFeatureDescriptor<IFeature> SortFeature { get; set; }
    public int SortValueIndex { get; set; }
    public ObjectDataContentMode DataViewType { get; set; }
    #endregion

    #region comparing
    /// <summary>
    /// True only when the sort feature, the value index and the content mode all match; for
    /// example, two null descriptions pass and one null fails.
    /// </summary>
    public static bool SameGroupAndSort(GridViewDescription a, GridViewDescription b)
    {
      return SameSort(a, b) && SameViewType(a, b);
    }

    /// <summary>
    /// SortComparer and SortDirection are not compared, so two descriptions that differ only in
    /// direction count as the same sort.
    /// </summary>
    public static bool SameSort(GridViewDescription a, GridViewDescription b)
    {
      if (a == null || b == null)
      {
        return a == null && b == null;
      }
      return
        AreEqual(a.SortFeature, b.SortFeature) &&
        a.SortValueIndex == b.SortValueIndex;
    }

    public static bool SameViewType(GridViewDescription a, GridViewDescription b)
    {
      if (a == null || b == null)
      {
        return a == null && b == null;
      }
      return a.DataViewType == b.DataViewType;
    }


    private static bool AreEqual(IFeatureDescriptor<IFeature> a, IFeatureDescriptor<IFeature> b)
    {
      if (a == null || b == null)
      {
        return a == null && b == null;
      }
      // Distinct descriptor instances that share an Id count as equal.
      return a.Id == b.Id;
    }
    #endregion
  }
}
