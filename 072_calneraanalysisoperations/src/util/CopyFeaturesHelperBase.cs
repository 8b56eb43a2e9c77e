/*
 * Base for helpers that copy feature values between two object stores. It opens a command set on
 * each store for subclasses to build copy tasks with, and runs those tasks for every
 * source-to-target object id pair while reporting progress. Disposing closes both command sets.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;

namespace calnera.analysisoperations.util
{
  internal abstract class CopyFeaturesHelperBase : IDisposable
  {
    public abstract bool HasFeatures { get; }
    public abstract void CopyFeatures(IDictionary<long, long> objectIds, IProgressMonitor monitor);

    protected CopyFeaturesHelperBase(IObjectStore sourceStore, IObjectStore targetStore)
    {
      SourceStore = sourceStore;
      TargetStore = targetStore;

      SourceCommands = SourceStore.CreateCommands();
      TargetCommands = TargetStore.CreateCommands();
    }

    protected IObjectStore SourceStore { get; }
    protected IObjectStore TargetStore { get; }
    protected IObjectStoreCommands SourceCommands { get; }
    protected IObjectStoreCommands TargetCommands { get; }

    public void Dispose()
    {
      SourceCommands.Dispose();
      TargetCommands.Dispose();
    }

    /// <summary>
    /// The monitor counts one unit per object pair, not per task; every task runs for a pair before
    /// the next pair starts.
    /// </summary>
    protected static void CopyFeatures(IDictionary<long, long> objectIds, IReadOnlyList<CopyTask> tasks, IProgressMonitor monitor)
    {
      monitor.BeginTask(objectIds.Count);
      foreach (var pair in objectIds)
      {
        // Cancellation is checked only between pairs and returns without calling Done, leaving
        // pairs already copied in place.
        if (monitor.IsCanceled)
          return;

        foreach (var task in tasks)
        {
          task.Run(pair.Key, pair.Value);
        }

        monitor.Worked();
      }
      monitor.Done();
    }
  }
}
