/*
 * Copies persistent feature values, held as byte arrays, from one store to another. On
 * construction it reads every persistent feature definition in the source, gets or creates a
 * matching one in the target and records the pairing. CopyFeatures then copies each paired value
 * that is not null for every object pair.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;

namespace calnera.analysisoperations.util
{
  internal class CopyPersistentFeaturesHelper : CopyFeaturesHelperBase
  {
    private readonly DefaultPersistentFeatureCommands persistentFeatureSourceCommands;
    private readonly DefaultPersistentFeatureCommands persistentFeatureTargetCommands;

    /// <summary>
    /// Keyed by the target definition id; each entry holds the source definition with its source
    /// id.
    /// </summary>
    private readonly Dictionary<long, PersistentFeatureDefinition> valuesByte = new Dictionary<long, PersistentFeatureDefinition>();

    public CopyPersistentFeaturesHelper(IObjectStore sourceStore, IObjectStore targetStore)
    : base(sourceStore, targetStore)
    {
      persistentFeatureSourceCommands = new DefaultPersistentFeatureCommands(SourceCommands);
      persistentFeatureTargetCommands = new DefaultPersistentFeatureCommands(TargetCommands);

      // Runs in the constructor, so target definitions exist even if CopyFeatures is never called,
      // and HasFeatures is valid at once.
      FindPersistentFeatures();
    }

    public override bool HasFeatures => valuesByte.Count > 0;

    public override void CopyFeatures(IDictionary<long, long> objectIds, IProgressMonitor monitor)
    {
      // The task reads with the key and writes with the definition's id: re-keyed by the source
      // id, with the target id in the definition.
      var features = valuesByte.ToDictionary(pair => pair.Value.Id, pair => pair.Value with { Id = pair.Key });
      // Example: source definition 5 paired with target id 12 is held as valuesByte[12] =
      // definition with Id 5 and becomes features[5] = definition with Id 12. Run then loads value
      // 5 of the source object and saves it as value 12 of the target object.
      CopyFeatures(objectIds, [new PersistentFeatureCopyTask(features, persistentFeatureSourceCommands.GetPersistentValue, persistentFeatureTargetCommands.SavePersistentValue, value => value != null)], monitor);
    }

    private void FindPersistentFeatures()
    {
      foreach (var value in persistentFeatureSourceCommands.GetPersistentFeatureDefinitions())
      {
        var targetValueId = persistentFeatureTargetCommands.GetOrCreatePersistentFeature(value);
        // Add throws if two source definitions resolve to the same target id.
        valuesByte.Add(targetValueId, value);
      }
    }

    private class PersistentFeatureCopyTask : CopyTask
    {
      private readonly Dictionary<long, PersistentFeatureDefinition> features;
      private readonly Func<long, long, byte[]> load;
      private readonly Action<long, long, byte[]> store;
      private readonly Func<byte[], bool> check;

      public PersistentFeatureCopyTask(Dictionary<long, PersistentFeatureDefinition> features, Func<long, long, byte[]> loadValue, Action<long, long, byte[]> storeValue, Func<byte[], bool> check)
      {
        this.features = features;
        this.load = loadValue;
        this.store = storeValue;
        this.check = check;
      }

      public override int GetFeatureCount()
      {
        return features.Count;
      }

      public override void Run(long sourceObjectId, long targetObjectId)
      {
        foreach (var pair in features)
        {
          var sourceValueId = pair.Key;
          var targetValueId = pair.Value.Id;

          var value = load(sourceObjectId, sourceValueId);
          // Null values are skipped, so nothing is written for that value on the target object.
          if (check(value))
          {
            store(targetObjectId, targetValueId, value);
          }
        }
      }
    }
  }
}
