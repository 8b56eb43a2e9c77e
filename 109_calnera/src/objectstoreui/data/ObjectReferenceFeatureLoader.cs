/*
 * Builds lists of ObjectReference for a source, optionally attaching a precomputed sort feature
 * value to each. LoadFeatures creates a FeatureLoaderInstance for each call. Its constructor
 * decides which object parts to query; LoadObjects then opens one feature context, queries object
 * infos and turns them into references. In hierarchy mode, each parent reference gets its children
 * from a further store query for that parent. Exceptions are logged rather than passed to the
 * caller.
 */
using calnera.browser.image;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using Microsoft.Extensions.Logging;
using System.Collections;

namespace calnera.objectstoreui.data;

internal static class ObjectReferenceFeatureLoader
{
  static ILogger s_logger = LogManager.GetLogger(typeof(FeatureLoader));

  public static void LoadFeatures(ObjectDataContentMode contentMode, 
    ObjectReferenceSource source,
    List<ObjectReference> result,
    GridViewDescription sortDescription,
    ICancelMonitor monitor
    )
  {
    var loaderInstance = new FeatureLoaderInstance(source, sortDescription, contentMode, monitor);
    try
    {
      loaderInstance.LoadObjects(result);
    }
    catch (Exception e)
    {
      s_logger.Error("Error loading features", e);
    }
  }

  class FeatureLoaderInstance
  {
    readonly ObjectReferenceSource m_source;
    readonly ObjectDataContentMode m_contentMode;
    readonly ICancelMonitor m_monitor;

    /// <summary>
    /// Taken from the view description; when null, references carry no sort value.
    /// </summary>
    readonly IFeatureDescriptor<IFeature> m_sortFeature;

    /// <summary>
    /// Parts requested with each object info; stays empty when there is no sort feature.
    /// </summary>
    readonly ObjectParts m_objectParts;
    /// <summary>
    /// When set, outlines and regions are left out of the query, and no current object is set
    /// before sort values are computed.
    /// </summary>
    readonly bool m_hasComplexParts;
    IFeatureContext? m_context;

    private const ObjectParts DefaultFeatureParts =
      ObjectParts.RelatedObjects
      | ObjectParts.MetaData
      | ObjectParts.Tags;

    public FeatureLoaderInstance(ObjectReferenceSource source, GridViewDescription viewDescription, ObjectDataContentMode contentMode, ICancelMonitor monitor)
    {
      m_source = source;
      m_sortFeature = viewDescription.SortFeature;
      m_contentMode = contentMode;
      m_monitor = monitor;

      if (m_sortFeature != null)
      {
        // Example: a sort feature requiring Outlines gives RelatedObjects|MetaData|Tags|Outlines,
        // which the masking below reduces to RelatedObjects|MetaData|Tags and sets
        // m_hasComplexParts.
        m_objectParts = DefaultFeatureParts | m_sortFeature.GetRequiredParts();
      }

      //LineAndPolygon parts possibly contains a call to MorphologyAnalysis, which might be extremely slow and cause lockups.
      //-> only load these parts, when either outlines or regions are displayed.
      var objectPart = ObjectParts.Outlines | ObjectParts.Regions;
      m_hasComplexParts = (m_objectParts & objectPart) != 0;
      if (m_hasComplexParts)
      {
        m_hasComplexParts = true;
        m_objectParts = m_objectParts & ~objectPart;
      }
    }

    public void LoadObjects(List<ObjectReference> result)
    {
      // The context lives only inside this block; every lazy sequence built from it is fully
      // enumerated, by AddRange or the List constructor, before it is disposed.
      using (m_context = FeatureContextFactory.ForDocument(
        m_source.Document,
        m_source.StorageType == DocumentStorageType.AnalysisStorage,
        new[] { m_sortFeature }))
      {
        // The as cast gives a null scope when the image is not an IImage5D.
        m_context.SetScope(m_source.Image as IImage5D);
        var query = m_source.QueryObjectInfo(m_contentMode, m_objectParts, m_monitor.Token);
        switch (m_contentMode)
        {
          case ObjectDataContentMode.Objects:
          case ObjectDataContentMode.Parents:
          case ObjectDataContentMode.Children:
            LoadObjects(result, query);
            break;
          case ObjectDataContentMode.Hierarchy:
            LoadHierarchy(result, query);
            break;
        }
      }
    }

    private void LoadObjects(List<ObjectReference> results, IEnumerable<ObjectInfo> query)
    {
      results.AddRange(CreateObjectReference<ObjectReference>(query));
    }

    void LoadHierarchy(List<ObjectReference> results, IEnumerable<ObjectInfo> query)
    {
      // Parents are materialised first so the loop below can query the children of each one.
      results.AddRange(CreateObjectReference<ParentObjectReference>(query));
      var sel = new Selection();
      sel.SetParts(m_objectParts);
      foreach (ParentObjectReference parent in results)
      {
        // The same Selection is reused for every parent; only ParentIds changes, and parts stay
        // m_objectParts.
        sel.ParentIds = new long[] { parent.Id };
        var children = ObjectStoreHelper.LoadObjects(m_context!.Store!, sel);
        var childInstances = CreateObjectReference<ObjectReference>(children);
        parent.Children = new List<ObjectReference>(childInstances);
      }
    }

    /// <summary>
    /// Returns a lazy sequence; sort values are computed during enumeration, so the context must
    /// still be open then.
    /// </summary>
    IEnumerable<TResult> CreateObjectReference<TResult>(IEnumerable<ObjectInfo> query)
      where TResult : ObjectReference, new()
    {
      if (m_sortFeature == null)
      {
        return query.Select(info => new TResult
        {
          Id = info.Id,
        });
      }
      else if (m_hasComplexParts)
      {
        //avoid the call to StorageObjectFromInfo
        return query.Select(info => new TResult
        {
          Id = info.Id,
          SortValue = m_sortFeature.CreateInstance(m_context!, info.Id, m_monitor.Token)
        });
      }
      else
      {
        return query.Select(info =>
        {
          // The context holds a single current object, so each sort value is computed right after
          // its own object is set from the already fetched parts.
          m_context!.SetCurrentObject(info.ToStorageObject());
          return new TResult
          {
            Id = info.Id,
            SortValue = m_sortFeature.CreateInstance(m_context!, info.Id, m_monitor.Token)
          };
        });
      }
    }
  }

  /// <summary>
  /// Returns the IComparer<typeparamref name="IFeature"/> instance for the provided feature if it supports sorting
  /// by value
  /// </summary>
  /// <param name="featureDescriptor">The feature to find the comparer for</param>
  /// <param name="valueIndex">vlaue index</param>
  /// <returns>Return IComparer instance or null if the feature cannot be sorted by value</returns>
  public static IComparer<IFeature>? FindComparer(IFeatureDescriptor<IFeature> featureDescriptor, int valueIndex)
  {
    var sortable = featureDescriptor as ISortableFeatureDescriptor;
    if (sortable == null)
    {
      return null;
    }
    return sortable.GetComparer(valueIndex);
  }
}
