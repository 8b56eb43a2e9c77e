/*
 * Fills grid pages with feature values for the objects in their rows, reading the document while
 * holding a shared reader lock. The object source's Changed event swaps in a new lock wrapper, and
 * each LoadPage call takes a reference on the current wrapper, so the old document stays locked
 * until in-flight pages finish. A page is filled in two passes. First, a fixed set of quick
 * features is loaded for every row in one sequential sweep; then the remaining features are
 * computed row by row in parallel, each worker thread with its own feature context. UpdateRow
 * turns each loaded feature into cell content for every column that shows it.
 */
using calnera.gridview;
using calnera.gridview.cache;
using calnera.objectstore.features;
using calnera.objectstoreui.dialog;
using calnera.objectstoreui.preferences;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace calnera.objectstoreui.data;

internal class ObjectPageLoader : AsyncPageLoader
{
  /// <summary>
  /// Its Document and Factory decide which lock wrapper is current; the handler stays subscribed
  /// for this loader's lifetime.
  /// </summary>
  private readonly ObjectSource m_objectSource;
  /// <summary>
  /// Null when the source has no document; replaced only while m_documentLockSync is held.
  /// </summary>
  private ObjectPageLoaderDocumentLock? m_documentLock;
  /// <summary>
  /// Guards the read-and-increment in LoadPage against the swap, so a wrapper cannot be released
  /// between being read and having its reference taken.
  /// </summary>
  private readonly object m_documentLockSync = new object();

  public ObjectPageLoader(ObjectSource objectSource)
  {
    m_objectSource = objectSource;
    m_objectSource.Changed += OnObjectSource_Changed;
    // Runs the handler once, so a document already present is locked before the first page loads.
    OnObjectSource_Changed(m_objectSource, EventArgs.Empty);
  }

  /// <summary>
  /// Features with these ids are loaded in the first, sequential pass; every other feature on the
  /// page is deferred to the parallel pass.
  /// </summary>
  static string[] synchronousFeatureIds =
  [
    "id",
    "calnera.analysis.features.type",
    "calnera.analysis.features.name",
    "calnera.analysis.features.tags",
    "calnera.analysis.features.frame",
    "calnera.analysis.features.plane",
    "calnera.analysis.features.childcount",
    "calnera.analysis.features.children-ids",
    "calnera.analysis.features.children-names",
    "calnera.analysis.features.parent-ids",
    "calnera.analysis.features.parent-names",
    "calnera.analysis.features.bounding-rect",
    "calnera.analysis.features.trail-bounding-rect",
  ];

  /// <summary>
  /// Per-column plan: which feature and which of its values the column shows, plus the feature's
  /// position in the page's distinct descriptor array.
  /// </summary>
  private class ColumnInfo
  {
    public string Id = null!;
    public IFeatureDescriptor<IFeature> FeatureDescriptor = null!;
    public int ValueIndex;
    public int FeatureIndex;
    public ValueDataType ValueType;
  }

  private void OnObjectSource_Changed(object? sender, EventArgs e)
  {
    // The wrapper is built before taking the lock; its constructor acquires the document lock,
    // which keeps the locked section short.
    var newPageLoader = (m_objectSource.Document != null)
      ? new ObjectPageLoaderDocumentLock(m_objectSource.Document, m_objectSource.Factory)
      : null;
    ObjectPageLoaderDocumentLock? oldLock;
    lock (m_documentLockSync)
    {
      oldLock = Interlocked.Exchange(ref m_documentLock, newPageLoader);
    }
    // Called outside the sync. The old wrapper releases at once if no page holds it, otherwise
    // when its last DecrementRef runs.
    oldLock?.RequestRelease();
  }

  protected override void LoadPage(GridViewPage page)
  {
    ObjectPageLoaderDocumentLock? documentLock;
    lock (m_documentLockSync)
    {
      documentLock = m_documentLock;
      if (documentLock == null)
      {
        return;
      }
      // Taking the reference inside the same lock as the read means a concurrent swap cannot
      // release this wrapper before the page is done.
      documentLock.IncrementRef();
    }
    try
    {
      if (documentLock.Factory == null)
      {
        return;
      }
      // Only FeatureColumn columns are filled; other column kinds are left untouched.
      var columnInfos = page.Columns.OfType<FeatureColumn>().Select(col => new ColumnInfo
      {
        Id = col.Id,
        FeatureDescriptor = col.Feature,
        ValueIndex = col.ValueIndex,
        ValueType = col.Feature.GetValueType(col.ValueIndex),
      }).ToArray();
      // Example: columns A (feature F, value 0), B (F, value 1) and C (G, value 0) give
      // descriptors [F, G], so A and B get FeatureIndex 0 and C gets 1; F is loaded once per row
      // although two columns show it.
      IFeatureDescriptor<IFeature>[] featureDescriptors = 
        columnInfos.Select(x => x.FeatureDescriptor).Distinct().ToArray();
      foreach (var columnInfo in columnInfos)
      {
        columnInfo.FeatureIndex = Array.IndexOf(featureDescriptors, columnInfo.FeatureDescriptor);
      }
      // Split by descriptor id into features loaded up front and features computed later in
      // parallel.
      var synchroenousFeatures = featureDescriptors
        .Where(feature => Array.Exists(synchronousFeatureIds, id => id == feature.Id))
        .ToArray();
      var asyncFeatures = featureDescriptors.Except(synchroenousFeatures).ToArray();


      // This context serves only the sequential pass; the parallel workers create their own below.
      using (IFeatureContext featureContext = FeatureContextFactory.ForDocument(
               documentLock.Document, documentLock.Factory.UseAnalysis, featureDescriptors))
      {
        var rows = page.Rows;

        foreach (var row in rows)
        {
          if (page.IsCanceled)
          { return; }
          LoadRow(featureContext, row, columnInfos, synchroenousFeatures);
          // With nothing deferred, a row is complete after the first pass.
          if (asyncFeatures.Length == 0)
          {
            row.Finished = true;
          }
        }
        if (asyncFeatures.Length == 0)
        {
          return;
        }

        ParallelOptions options = new ParallelOptions
        {
          MaxDegreeOfParallelism = ObjectPreferences.ParallelFeatureCalculations
        };
        // Workers pull rows from a shared partition of the same row list the first pass used.
        var partitioner = System.Collections.Concurrent.Partitioner.Create(rows);
        // The localInit delegate gives each worker its own feature context, which it reuses for
        // all its rows; the localFinally delegate disposes it. No context is shared across
        // threads.
        Parallel.ForEach(partitioner, options, () =>
        {
          return FeatureContextFactory.ForDocument(documentLock.Document,
            documentLock.Factory.UseAnalysis, featureDescriptors);
        },
        (row, state, featureContext) =>
        {
          LoadRowIncremental(featureContext, page, row, columnInfos, asyncFeatures);
          row.Finished = true;
          // Stop keeps new rows from starting; rows already running on other workers continue,
          // though LoadRowIncremental checks the same flags between features.
          if (page.IsCanceled || !m_running)
          {
            state.Stop();
          }
          return featureContext;
        },
        (context) => context.Dispose());
      }
    }
    catch (Exception e)
    {
      // Errors are logged, not rethrown.
      LogManager.GetLogger(typeof(ObjectPageLoader)).Error("Error while loading page", e);
    }
    finally
    {
      // Also runs on the early returns, so a release requested while this page loaded can
      // complete.
      documentLock.DecrementRef();
    }
  }

  /// <summary>
  /// Loads one feature at a time, so each cell fills as soon as its value is ready and cancellation
  /// is noticed between features, not only after the whole row.
  /// </summary>
  private void LoadRowIncremental(IFeatureContext featureContext, GridViewPage page, GridViewRow row,
    ColumnInfo[] columnInfos, IFeatureDescriptor<IFeature>[] featureDescriptors)
  {
    if (row.RowItem is not ObjectReference objectReference)
    {
      return;
    }
    foreach (var featureDescriptor in featureDescriptors)
    {
      if (page.IsCanceled || !m_running)
      {
        return;
      }
      // Load returns one entry per descriptor; with a single descriptor, First is that feature's
      // result.
      var feature = FeatureLoader.Load(featureContext, objectReference.Id, [featureDescriptor],
        CancellationToken.None).First();
      UpdateRow(row, columnInfos, featureDescriptor, feature);
    }
  }

  private void UpdateRow(GridViewRow row, ColumnInfo[] columnInfos,
    IFeatureDescriptor<IFeature> featureDescriptor, IFeature? feature)
  {
    if (row.RowItem is not ObjectReference objectRef)
    {
      return;
    }
    // A feature shown in several columns, each with a different value index, yields several
    // entries here, matched by descriptor Id.
    ColumnInfo[] columns =
      columnInfos.Where(column => column.FeatureDescriptor.Id == featureDescriptor.Id).ToArray();
    if (columns == null)
    {
      throw new NullReferenceException("Could not find column with Id " + featureDescriptor.Id);
    }
    // The identifier column shows the object's own id, not a feature value.
    if (columns.Length == 1 && columns[0].Id == "id")
    {
      row.SetContent(columns[0].Id, objectRef.Id);
      return;
    }
    foreach (ColumnInfo column in columns)
    {
      if (column.FeatureIndex < 0)
      {
        continue;
      }
      // Object type features are stored whole in the cell instead of being reduced to one value.
      if (feature is ObjectTypeFeature)
      {
        row.SetContent(column.Id, feature);
        continue;
      }
      // A missing feature leaves the cell as it was.
      if (feature == null)
      {
        continue;
      }
      // Int32, Int64 and ObjectType values are all stored as 64-bit integers; any unlisted type
      // falls back to its string form.
      switch (column.ValueType)
      {
        case ValueDataType.Double:
          {
            row.SetContent(column.Id, feature.GetDoubleValue(column.ValueIndex));
            continue;
          }
        case ValueDataType.Int32:
        case ValueDataType.Int64:
        case ValueDataType.ObjectType:
          {
            row.SetContent(column.Id, feature.GetInt64Value(column.ValueIndex));
            continue;
          }
        default:
          row.SetContent(column.Id, feature.GetStringValue(column.ValueIndex));
          continue;
      }
    }
  }

  private void LoadRow(IFeatureContext featureContext, GridViewRow row,
    ColumnInfo[] columnInfos, IFeatureDescriptor<IFeature>[] featureDescriptors)
  {
    if (row.RowItem is not ObjectReference objectReference)
    {
      return;
    }
    // One call loads all quick features; the result array lines up with the descriptors by index,
    // which the loop below relies on.
    IFeature?[] features = FeatureLoader.Load(
      featureContext, objectReference.Id, featureDescriptors, CancellationToken.None);
    for (int i = 0; i < featureDescriptors.Length; i++)
    {
      UpdateRow(row, columnInfos, featureDescriptors[i], features[i]);
    }
  }
}
