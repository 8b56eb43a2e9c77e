/*
 * Copies stored feature values (Int32, Int64, Double, String and object-id values) between object
 * stores. The constructor registers every source stored feature in the target document. It then
 * pairs each source value with the target value that has the same feature and value identifiers,
 * and sorts the pairs by type into five maps keyed by source value id. CopyFeatures builds one
 * copy task per map and runs them all for each object pair; object-id values are rewritten to the
 * ids of the copied objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using calnera.analysis;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;

namespace calnera.analysisoperations.util
{
  internal class CopyStoredFeaturesHelper : CopyFeaturesHelperBase
  {
    /// <summary>
    /// Each map goes from a source value's database id to the matching target value, whose
    /// ValueDbId is where the copy is written.
    /// </summary>
    private readonly Dictionary<int, ValueInfo> m_valuesInt32 = new Dictionary<int, ValueInfo>();
    private readonly Dictionary<int, ValueInfo> m_valuesInt64 = new Dictionary<int, ValueInfo>();
    private readonly Dictionary<int, ValueInfo> m_valuesDouble = new Dictionary<int, ValueInfo>();
    private readonly Dictionary<int, ValueInfo> m_valuesString = new Dictionary<int, ValueInfo>();
    private readonly Dictionary<int, ValueInfo> m_valuesId = new Dictionary<int, ValueInfo>();

    public CopyStoredFeaturesHelper(IObjectStore sourceStore, IObjectStoreFactory targetFactory, IObjectStore targetStore, IDocument targetDocument, bool isTargetAnalysis)
      : base(sourceStore, targetStore)
    {
      FindStoredFeatures(targetFactory, targetDocument, isTargetAnalysis);
    }

    private void FindStoredFeatures(IObjectStoreFactory targetFactory, IDocument targetDocument, bool isTargetAnalysis)
    {
      // Materialized because LoadValueInfos is lazy and keeps its commands open only while it is
      // enumerated; the array is also searched once per target value.
      var sourceValues = LoadValueInfos(SourceStore).ToArray();
      var idValues = new List<string>();

      // Distinct because a feature with several values appears once per value.
      foreach (var name in sourceValues.Select(value => value.FeatureIdentifier).Distinct())
      {
        StoredFeatureDescriptor currentDescriptor = FeatureRegistry.Instance.GetFeatureDescriptor(name) as StoredFeatureDescriptor;
        // Identifiers without a stored-feature descriptor are neither registered in the target nor
        // scanned for id values, though their values are still paired if the target already has
        // them.
        if (currentDescriptor != null)
        {
          for (int i = 0; i < currentDescriptor.ValueCount; i++)
          {
            // Id values share type code 2 with plain longs, so their identifiers are collected
            // here to tell the two apart below.
            if (currentDescriptor.GetValueType(i) == ValueDataType.Id)
            {
              idValues.Add(StoredFeatureParameter.GetValueIdentifier(name, i));
            }
          }

          AnalysisCore.Site.AddStoredFeature(targetDocument, targetFactory, currentDescriptor, isTargetAnalysis);
        }
      }

      // Read after registration so that features just added to the target are found.
      var targetValues = LoadValueInfos(TargetStore).ToArray();
      for (int i = 0; i < targetValues.Length; i++)
      {
        var targetValue = targetValues[i];
        // Matching uses feature and value identifiers only, as database ids differ between stores;
        // the first match wins.
        var sourceValue = sourceValues.FirstOrDefault(x => targetValue.IsEqual(x));

        if (sourceValue != null)
        {
          // Codes 1 to 4 feed the Int32, Int64 or id, Double and String tasks; a value with any
          // other code is not copied.
          switch (sourceValue.ValueType)
          {
            case 1: m_valuesInt32[sourceValue.ValueDbId] = targetValue; break;
            case 2:
              if (idValues.Contains(targetValue.ValueIdentifier))
              {
                m_valuesId[sourceValue.ValueDbId] = targetValue;
              }
              else
              {
                m_valuesInt64[sourceValue.ValueDbId] = targetValue;
              }
              break;
            case 3: m_valuesDouble[sourceValue.ValueDbId] = targetValue; break;
            case 4: m_valuesString[sourceValue.ValueDbId] = targetValue; break;
          }
        }
      }
    }

    public override bool HasFeatures => m_valuesInt32.Count > 0 || m_valuesInt64.Count > 0 || m_valuesDouble.Count > 0 || m_valuesString.Count > 0 || m_valuesId.Count > 0;

    public override void CopyFeatures(IDictionary<long, long> objectIds, IProgressMonitor monitor)
    {
      // The id task loads with LoadFeatureInt64 like the long task but maps through objectIds.
      // Example: with objectIds {3→40, 7→41}, source object 7 holding 3 gets 40 written on target
      // object 41, while a held value of 9 is skipped.
      CopyFeatures(objectIds, new CopyTask[]
      {
        new StoredFeatureCopyTask<int?, int>(m_valuesInt32, SourceCommands.LoadFeatureInt32, TargetCommands.SetFeatureInt32, value => value.HasValue, value => value!.Value),
        new StoredFeatureCopyTask<long?, long>(m_valuesInt64, SourceCommands.LoadFeatureInt64, TargetCommands.SetFeatureInt64, value => value.HasValue, value => value!.Value),
        new StoredFeatureCopyTask<double?, double>(m_valuesDouble, SourceCommands.LoadFeatureDouble, TargetCommands.SetFeatureDouble, value => value.HasValue, value => value!.Value),
        new StoredFeatureCopyTask<string?, string?>(m_valuesString, SourceCommands.LoadFeatureString, TargetCommands.SetFeatureString, value => value != null, value => value),
        // ID values name other objects: they point at the copies, and are dropped where the named
        // object was not copied.
        new StoredFeatureCopyTask<long?, long>(m_valuesId, SourceCommands.LoadFeatureInt64, TargetCommands.SetFeatureInt64, value => value.HasValue && objectIds.ContainsKey(value.Value), value => objectIds[value!.Value]),
      }, monitor);
    }

    /// <summary>
    /// Yields one entry per value of every stored feature; the commands are disposed when
    /// enumeration finishes or is abandoned.
    /// </summary>
    private static IEnumerable<ValueInfo> LoadValueInfos(IObjectStore store)
    {
      using (var commands = store.CreateCommands())
      {
        foreach (var feature in commands.GetStoredFeatures())
        {
          foreach (var value in feature.Values)
          {
            yield return new ValueInfo { FeatureIdentifier = feature.Identifier, ValueIdentifier = value.Identifier, ValueDbId = value.Id, ValueType = value.FeatureValueType };
          }
        }
      }
    }

    /// <summary>
    /// Hides the base Dispose and makes the same calls; a call through the base type or IDisposable
    /// reaches the base version instead.
    /// </summary>
    public new void Dispose()
    {
      SourceCommands.Dispose();
      TargetCommands.Dispose();
    }

    private record ValueInfo
    {
      public string FeatureIdentifier { get; init; }
      public string ValueIdentifier { get; init; }
      public int ValueDbId { get; init; }
      public int ValueType { get; init; }

      /// <summary>
      /// Ignores ValueDbId and ValueType, so values match across stores by identifiers alone.
      /// </summary>
      public bool IsEqual(ValueInfo other)
      {
        return FeatureIdentifier == other.FeatureIdentifier && ValueIdentifier == other.ValueIdentifier;
      }
    }

    class StoredFeatureCopyTask<TLoad, TSave> : CopyTask
    {
      private readonly Dictionary<int, ValueInfo> features;
      private readonly Func<long, int, TLoad> load;
      private readonly Action<long, int, TSave> store;
      private readonly Func<TLoad, bool> check;
      private readonly Func<TLoad, TSave> convert;

      public StoredFeatureCopyTask(Dictionary<int, ValueInfo> features, Func<long, int, TLoad> loadValue, Action<long, int, TSave> storeValue, Func<TLoad, bool> check, Func<TLoad, TSave> convert)
      {
        this.features = features;
        this.load = loadValue;
        this.store = storeValue;
        this.check = check;
        this.convert = convert;
      }

      public override int GetFeatureCount()
      {
        return features.Count;
      }

      /// <summary>
      /// Each paired value of the source object is loaded by its source id. If check accepts it, it
      /// is converted and written under the target value's id; a rejected value is not written.
      /// </summary>
      public override void Run(long sourceObjectId, long targetObjectId)
      {
        foreach (var pair in features)
        {
          var sourceValueId = pair.Key;
          var targetValueId = pair.Value.ValueDbId;

          var value = load(sourceObjectId, sourceValueId);
          if (check(value))
          {
            store(targetObjectId, targetValueId, convert(value));
          }
        }
      }
    }
  }
}
