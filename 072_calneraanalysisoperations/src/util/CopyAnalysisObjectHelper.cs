/*
 * Copies analysis objects into a target store. Each object passed to AddToTarget first goes
 * through the optional transform with the target tag, then is inserted through an updater built
 * for the target, and its id is returned. The helper owns that updater, so it must be disposed to
 * release it.
 */
using System;

using calnera.analysis.core;
using calnera.analysisoperations;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.ImageAbstraction;
using calnera.analysis;

using IObjectTransform = calnera.analysis.core.IObjectTransform;

namespace calnera.analysisoperations.util
{
  /// <summary>
  /// Copy an analysis object with the options to transform and manipulate the object.
  /// Features and properties are copied as well.
  /// </summary>
  internal class CopyAnalysisObjectHelper : CopyObjectHelper, IDisposable
  {
    private IObjectTransform m_transform;
    private ObjectStoreUpdater m_targetUpdater;
    private ObjectTagIdentifier m_targetTag;

    public CopyAnalysisObjectHelper(ObjectStorage target, IObjectTransform transform, ObjectTagIdentifier targetTag)
    {
      // The updater is built from the storage's document through the site's object store factory;
      // the cast means the target must be a Storage.
      m_targetUpdater = new ObjectStoreUpdater(AnalysisCore.Site.GetObjectStoreFactory(((Storage)target).Document, true));
      m_transform = transform;
      m_targetTag = targetTag;
    }

    /// <summary>
    /// This constructor leaves the target tag at its default value, so a transform receives that
    /// value.
    /// </summary>
    public CopyAnalysisObjectHelper(IObjectStore targetStore, IObjectStoreCommands targetCommands, IObjectTransform transform)
    {
      m_targetUpdater = new ObjectStoreUpdater(targetStore, targetCommands);
      m_transform = transform;
    }

    public void Dispose()
    {
      m_targetUpdater.Dispose();
    }

    protected override long AddToTarget(StorageObject storageObject)
    {
      if (m_transform != null)
      {
        m_transform.Apply(storageObject, m_targetTag);
      }

      // Insertion comes after the transform, so the target receives the changed object; the
      // returned id is the object's Id as it stands after insertion.
      m_targetUpdater.InsertObject(storageObject);
      return storageObject.Id;
    }
  }
}
