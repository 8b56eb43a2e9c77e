/*
 * Holds the ordered list of operation adapters that forms an analysis pipeline, together with the
 * active operation, per-operation layout data, and events that report list, activation and storage
 * changes. Structural edits (Insert, Remove, Move, Replace, Clear) take the lock on m_syncRoot and
 * silently do nothing if it cannot be taken. Insert, Remove and Move raise Changed only after the
 * lock is released. Setting ActiveOperation marks earlier operations Finished and resets later
 * ones, so list position defines run order. ConfigureAll and the insert-range queries both start
 * from the active index. Close resets, clears and then nulls the list, after which IsClosed is
 * true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using calnera.analysis.runner;
using calnera.ImageAbstraction;

namespace calnera.analysis.core
{
  public class Pipeline
  {
    /// <summary>
    /// Guards structural edits of m_operationList and is exposed through SyncRoot so callers can
    /// hold the same lock.
    /// </summary>
    private readonly ILockable m_syncRoot = new ThreadLock();
    private OperationAdapter m_activeOperation = null;
    /// <summary>
    /// List order gives run order and category grouping. Close sets this to null, which is what
    /// IsClosed tests.
    /// </summary>
    private List<OperationAdapter> m_operationList = new List<OperationAdapter>();
    /// <summary>
    /// Keyed by operation Identifier; an entry is dropped when its operation is removed or
    /// replaced.
    /// </summary>
    private Dictionary<string, string> m_layoutData = new Dictionary<string, string>();

    public string Id { get; set; }

    public DateTime Created { get; set; }

    public DateTime Modified { get; set; }

    public string Description { get; set; } = string.Empty;

    public string Url { get; set; }

    public Dictionary<string, string> CompatibilitySettings { get; set; } = new Dictionary<string, string>();

    public IPipelineMetric Metric { get; set; }

    public Pipeline(IErrorHandler errorHandler)
    {
      Created = DateTime.UtcNow;
      Modified = Created;
      // Falls back to a NullErrorHandler, so ErrorHandler is never null.
      ErrorHandler = errorHandler ?? new NullErrorHandler();
    }

    public event ListChangedEventHandler Changed;

    public event EventHandler ActiveOperationChanged;

    public event EventHandler OperationSettingsChanged;

    public event EventHandler<StorageEventArgs> StorageChanged;

    public event EventHandler OperationRenamed;

    public event EventHandler ConnectionChanged;

    public event EventHandler OperationsConfigured;

    public IList<IDocument> ActiveDocuments
    {
      get
      {
        // Walks from the active operation back to the first, so documents of later operations are
        // left out and closer operations come first. With no active operation the index is -1, the
        // loop never runs and the list is empty.
        List<IDocument> r = new List<IDocument>(ActiveOperationIndex + 1);
        for (int i = ActiveOperationIndex; i >= 0; --i)
        {
          var outputs = m_operationList[i].Operation.OutputPorts;
          foreach (var output in outputs)
          {
            if (output.Storage != null)
            {
              var document = output.Storage.Document;
              // A document shared by several ports or operations is listed only once.
              if (!r.Contains(document))
                r.Add(output.Storage.Document);
            }
          }
        }

        return r;
      }
    }

    public void Add(OperationAdapter operationAdapter)
    {
      // Index -1 is out of range, so Insert appends at the end.
      this.Insert(-1, operationAdapter);
    }

    internal void InternalAdd(OperationAdapter operation)
    {
      // Unlike Insert, this keeps an unused identifier as it is. It also skips the lock, name
      // generation and the Changed event.
      if (this.GetOperation(operation.Identifier) != null)
      {
        operation.Identifier = this.GenerateOperationIdentifier(operation);
      }

      this.m_operationList.Add(operation);
      operation.Pipeline = this;
    }

    public OperationAdapter GetOperation(string identifier)
    {
      return this.m_operationList.FirstOrDefault(x => x.Identifier == identifier);
    }

    public bool IsClosed => m_operationList == null;

    public void Insert(int index, OperationAdapter operationAdapter)
    {
      using (Lock @lock = new Lock(m_syncRoot))
      {
        // If the lock cannot be taken, the insert is dropped with no event and no error.
        if (@lock.Failed) return;
        // Identifier and name are regenerated against the current list even when already set; for
        // example, a second "Threshold" becomes "Threshold 2".
        operationAdapter.Identifier = this.GenerateOperationIdentifier(operationAdapter);
        operationAdapter.Name = this.GenerateOperationName(operationAdapter);
        // An out-of-range index, including the -1 from Add, is clamped so the operation is
        // appended. Changed reports this clamped index.
        if (index < 0 || index > m_operationList.Count)
        {
          index = m_operationList.Count;
        }
        m_operationList.Insert(index, operationAdapter);
        operationAdapter.Pipeline = this;
      }
      // The handler is copied to a local so it cannot become null between the check and the call;
      // it runs outside the lock.
      ListChangedEventHandler handler = Changed;
      if (handler != null)
        handler(this, new ListChangedEventArgs(ListChangedType.ItemAdded, index));
    }

    public int IndexOf(OperationAdapter operation)
    {
      return m_operationList.IndexOf(operation);
    }

    public void Remove(OperationAdapter operation)
    {
      int oldIndex = -1;
      using (Lock @lock = new Lock(m_syncRoot))
      {
        if (@lock.Failed) return;
        // Read before removal, because afterwards the removed operation's index would be -1.
        int currentActiveIndex = this.ActiveOperationIndex;

        oldIndex = m_operationList.IndexOf(operation);
        if (oldIndex != -1)
        {
          m_operationList.RemoveAt(oldIndex);
          m_layoutData.Remove(operation.Identifier);

          // Removing the operation whose descriptor identifier is
          // calnera.analysis.store.AggregateFeatures also clears HcaSetup.
          if (operation.OperationDescriptor.Identifier == "calnera.analysis.store.AggregateFeatures")
            this.HcaSetup = null;
        }

        // If the active operation itself was removed, activation passes to the operation that
        // moved into its slot, or to none if it was last. For example, removing the active
        // operation at index 2 of 3 leaves Count at 2, so ActiveOperation becomes null.
        if (oldIndex != -1 && currentActiveIndex == oldIndex)
        {
          if (oldIndex >= this.Count)
            this.ActiveOperation = null;
          else
          {
            ActiveOperationIndex = oldIndex;
          }
        }
      }
      if (oldIndex != -1)
      {
        // Removed() and the event run outside the lock, and only if the operation was found.
        operation.Removed();
        ListChangedEventHandler handler = Changed;
        if (handler != null)
          handler(this, new ListChangedEventArgs(ListChangedType.ItemDeleted, oldIndex));
      }
    }

    public void Move(OperationAdapter operation, int newIndex)
    {
      bool changed = false;
      int oldIndex = -1;
      using (Lock @lock = new Lock(m_syncRoot))
      {
        if (@lock.Failed) return;
        oldIndex = m_operationList.IndexOf(operation);
        // newIndex is a position in the list after the operation has been taken out, and unlike in
        // Insert it is not clamped.
        if (oldIndex != -1 && newIndex != oldIndex)
        {
          m_operationList.RemoveAt(oldIndex);
          m_operationList.Insert(newIndex, operation);
          changed = true;
        }
      }
      if (changed)
      {
        ListChangedEventHandler handler = Changed;
        if (handler != null)
          handler(this, new ListChangedEventArgs(ListChangedType.ItemMoved, newIndex, oldIndex));
      }
    }

    public void Replace(OperationAdapter first, OperationAdapter second, bool fireChangeEvent)
    {
      bool changed = false;
      int oldIndex = -1;
      using (Lock @lock = new Lock(m_syncRoot))
      {
        if (@lock.Failed) return;
        oldIndex = m_operationList.IndexOf(first);
        if (oldIndex != -1)
        {
          // The replacement inherits the identifier and name, so lookups by identifier keep
          // resolving; the layout data for that identifier is still discarded.
          second.Identifier = first.Identifier;
          second.Name = first.Name;
          m_operationList.RemoveAt(oldIndex);
          m_layoutData.Remove(first.Identifier);
          first.Removed();
          m_operationList.Insert(oldIndex, second);
          second.Pipeline = this;
          // Going through the setter carries over active status; it also recomputes states and
          // raises ActiveOperationChanged while the lock is still held.
          if (m_activeOperation == first)
            this.ActiveOperation = second;
          changed = fireChangeEvent;
        }
      }
      if (changed)
      {
        ListChangedEventHandler handler = Changed;
        if (handler != null)
          handler(this, new ListChangedEventArgs(ListChangedType.Reset, oldIndex));
      }
    }

    public void Clear()
    {
      using (Lock @lock = new Lock(m_syncRoot))
      {
        if (@lock.Failed) return;
        // A fresh list is swapped in first, so the pipeline is already empty while each old
        // operation's Removed() runs.
        List<OperationAdapter> operations = m_operationList;
        m_operationList = new List<OperationAdapter>();
        foreach (OperationAdapter operation in operations)
        {
          operation.Removed();
        }
        m_layoutData = new Dictionary<string, string>();

        this.HcaSetup = null;
      }
      // Runs outside the lock. With null, the setter only clears m_activeOperation and raises
      // ActiveOperationChanged.
      ActiveOperation = null;
      ListChangedEventHandler handler = Changed;
      if (handler != null)
        handler(this, new ListChangedEventArgs(ListChangedType.Reset, 0));
    }

    public OutputPort FindOutputPort(string operationId, int index)
    {
      OperationAdapter adapter = this.GetOperation(operationId);
      // Returns null for an unknown identifier or for an index outside the operation's output
      // ports.
      if (adapter != null && index >= 0 && index < adapter.Operation.OutputPorts.Count)
      {
        return adapter.Operation.OutputPorts[index];
      }
      return null;
    }

    public OutputPort FindObjectOutputPort(InputId objectTag)
    {
      if (objectTag == null)
        return null;

      foreach (var adapter in m_operationList)
      {
        foreach (var output in adapter.Operation.OutputPorts)
        {
          if (output.Extent?.ObjectTags == null)
            continue;

          // Matches on the tag Id and scans the operations in list order, returning the first port
          // whose extent carries that tag.
          if(output.Extent.ObjectTags.Any(tag => tag.Id == objectTag.Id))
            return output;
        }
      }

      return null;
    }

    public OperationAdapter ActiveOperation
    {
      get
      {
        return m_activeOperation;
      }
      set
      {
        // Any adapter is accepted. One that is not in the list gives index -1, so every operation
        // is marked inactive and reset to None.
        m_activeOperation = value;
        if (m_activeOperation != null)
        {
          int index = ActiveOperationIndex;
          for (int i = 0; i < m_operationList.Count; ++i)
          {
            OperationAdapter operation = m_operationList[i];
            if (i == index)
            {
              operation.Active = true;
            }
            else
            {
              operation.Active = false;
            }
            // Earlier operations become Finished and later ones None. The active operation is also
            // reset to None unless it is in Error. For example, with five operations and active
            // index 2 in Error, 0 and 1 become Finished, 2 stays Error, and 3 and 4 become None.
            if (i < index)
            {
              operation.State = OperationState.Finished;
            }
            else if (i != index || m_activeOperation.State != OperationState.Error)
            {
              operation.State = OperationState.None;
            }
          }
        }
        ActiveOperationChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public int ActiveOperationIndex
    {
      get
      {
        // Returns -1 when nothing is active.
        return m_operationList.IndexOf(m_activeOperation);
      }
      set
      {
        // An index outside the list throws from the list indexer.
        ActiveOperation = m_operationList[value];
      }
    }

    public IErrorHandler ErrorHandler { get; }

    public OperationAdapter ActivateFirstOperation()
    {
      if (m_operationList.Count == 0)
      {
        ActiveOperation = null;
      }
      else
      {
        ActiveOperation = m_operationList[0];
      }
      return m_activeOperation;
    }

    /// <summary>
    /// From the last operation this steps to null, and from null it starts again at the first. An
    /// active operation that is not in the list gives index -1, so the next one is the first.
    /// </summary>
    public OperationAdapter ActivateNextOperation()
    {
      if (m_activeOperation == null)
      {
        return ActivateFirstOperation();
      }
      int currentIndex = this.m_operationList.IndexOf(m_activeOperation);
      int newIndex = currentIndex + 1;
      if (newIndex == m_operationList.Count)
      {
        ActiveOperation = null;
      }
      else
      {
        ActiveOperation = m_operationList[newIndex];
      }
      return ActiveOperation;
    }

    public OperationAdapter this[int index]
    {
      get
      {
        return m_operationList[index];
      }
    }

    public ReadOnlyCollection<OperationAdapter> Items
    {
      // Wraps the list held at the time of the call. Clear and Close replace that list, so an
      // older wrapper keeps showing the discarded operations.
      get { return m_operationList.AsReadOnly(); }
    }

    public int Count
    {
      get { return m_operationList.Count; }
    }

    public Dictionary<string, string> LayoutData
    {
      get { return m_layoutData; }
    }

    public string HcaSetup { get; set; }

    public bool ConfigureAll()
    {
      return ConfigureAll(0);
    }

    public bool ConfigureAll(int index)
    {
      using (Lock @lock = new Lock(m_syncRoot))
      {
        if (@lock.Failed)
        {
          return false;
        }
        bool success = true;
        // Starts at the later of index and the active index, so operations before the active one
        // are not reconfigured. Every remaining operation is configured even after a failure, and
        // success stays true only if each result IsOk, with warnings counting as ok.
        for (int i = Math.Max(index, ActiveOperationIndex); i < m_operationList.Count; ++i)
        {
          OperationResult result = m_operationList[i].Configure();
          success &= result.IsOk;
        }
        // Raised inside the lock, even when some configurations failed.
        OperationsConfigured?.Invoke(this, EventArgs.Empty);
        return success;
      }
    }

    public string GenerateOperationIdentifier(OperationAdapter operationAdapter)
    {
      int i = 0;
      string result;
      string operationName = operationAdapter.OperationDescriptor.Identifier;
      // Counts up from 1 until the descriptor identifier plus the number is unused; for example,
      // with "Blur1" taken the result is "Blur2". An adapter already in the list does not get its
      // own identifier back.
      do
      {
        i++;
        result = String.Format("{0}{1}", operationName, i);
      }
      while (GetOperation(result) != null);
      return result;
    }

    public string GenerateOperationName(OperationAdapter operationAdapter)
    {
      int i = 1;
      bool unique;
      string result = operationAdapter.Name;
      // The first candidate is the adapter's own name. On a clash the suffix starts at 2 and the
      // scan restarts from the beginning, so with "Filter" and "Filter 2" taken the result is
      // "Filter 3".
      do
      {
        unique = true;
        foreach (OperationAdapter o in m_operationList)
        {
          if (o.Name == result)
          {
            i++;
            unique = false;
            result = String.Format("{0} {1}", operationAdapter.Name, i);
            break;
          }
        }
      }
      while (!unique);
      return result;
    }

    public PipelineInsertRange GetInsertRange(OperationDescriptor descriptor)
    {
      if (descriptor == null)
        return PipelineInsertRange.Invalid;

      // A category singleton is refused if any operation of its category exists. A descriptor
      // without AllowMultiple is refused only if that same descriptor is already present.
      // Otherwise the range comes from the category order.
      bool isSingleton = descriptor.IsCategorySingleton;
      bool isNonMultiple = !descriptor.AllowMultiple;
      if (isSingleton || isNonMultiple)
      {
        foreach (OperationAdapter o in m_operationList)
        {
          if (o.OperationDescriptor.Category == descriptor.Category)
          {
            if (isSingleton)
            {
              return PipelineInsertRange.Invalid;
            }
            if (isNonMultiple)
            {
              if (o.OperationDescriptor == descriptor)
              {
                return PipelineInsertRange.Invalid;
              }
            }
          }
        }
      }
      return this.GetInsertRange(descriptor.Category);
    }

    public PipelineInsertRange GetInsertRange(OperationCategory category)
    {
      if (category == null)
      {
        return PipelineInsertRange.Invalid;
      }
      return GetInsertRange(category.OrderedIndex);
    }

    public PipelineInsertRange GetInsertRange(int categoryOrderIndex)
    {
      // The range covers the run of operations whose category OrderedIndex equals
      // categoryOrderIndex. For example, indices [1,2,2,4] with categoryOrderIndex 2 give start 1
      // and end 3; with 3, start and end are both 3.
      int startInsertIndex = 0;
      for (; startInsertIndex < m_operationList.Count; ++startInsertIndex)
      {
        if (m_operationList[startInsertIndex].OperationDescriptor.Category.OrderedIndex >= categoryOrderIndex)
        {
          break;
        }
      }
      int endInsertIndex = startInsertIndex;
      for (; endInsertIndex < m_operationList.Count; ++endInsertIndex)
      {
        if (m_operationList[endInsertIndex].OperationDescriptor.Category.OrderedIndex > categoryOrderIndex)
        {
          break;
        }
      }
      // Nothing may be inserted before the active operation: start is raised to the active index,
      // and a range lying wholly before it is Invalid. With nothing active the index is -1 and the
      // range is left unchanged.
      int activeIndex = ActiveOperationIndex;
      if (startInsertIndex < activeIndex)
      {
        startInsertIndex = activeIndex;
      }
      if (endInsertIndex < activeIndex)
      {
        return PipelineInsertRange.Invalid;
      }
      return new PipelineInsertRange(startInsertIndex, endInsertIndex);
    }

    public void Reset(bool revertChanges, bool saveChanges, IProgressMonitor monitor)
    {
      // Each operation gets 100 units of the monitor's total. Resets run from the last operation
      // back to the first, and then the first is reactivated.
      monitor.BeginTask("Reverting changes", m_operationList.Count * 100);
      for (int i = m_operationList.Count - 1; i >= 0; --i)
      {
        m_operationList[i].Reset(revertChanges, saveChanges, new SubProgressMonitor(monitor, 100));
      }
      ActivateFirstOperation();
      monitor.Done();
    }

    public ILockable SyncRoot
    {
      get
      {
        return m_syncRoot;
      }
    }

    public IEnumerable<OutputPort> FindCompatibleOutputs(InputPort input, bool considerSecondaryOutputs = false)
    {
      if (input == null)
      {
        yield break;
      }
      // Only operations before the input's owner are searched, so an input can connect only to
      // upstream outputs. If the owner's adapter is not in the list, the index is -1 and nothing
      // is returned.
      int operationIndex = IndexOf(input.Owner.Adapter);
      for (int i = 0; i < operationIndex; ++i)
      {
        var adapter = m_operationList[i];
        // Operations without output ports are skipped before the primary port is requested.
        if (adapter.Operation.OutputPorts.Count <= 0)
          continue;
        if (considerSecondaryOutputs)
        {
          foreach (var output in adapter.Operation.OutputPorts)
          {
            // In secondary mode every port with a matching storage type and an extent is yielded;
            // otherwise only the primary port is checked.
            if (input.StorageType != output.StorageType || output.Extent == null) 
              continue;
            yield return output;
          }

          continue;
        }

        var primaryOutput = adapter.Operation.GetPrimaryOutputPort();
        if (input.StorageType != primaryOutput.StorageType || primaryOutput.Extent == null) 
          continue;
        yield return primaryOutput;
      }
    }

    public void Close(IProgressMonitor monitor)
    {
      try
      {
        Reset(false, false, monitor);
      }
      finally
      {
        // Clear runs even if Reset throws. The list is nulled afterwards, which makes IsClosed
        // true.
        Clear();
        m_operationList = null;
      }
    }

    public void NotifyOperationsChanged()
    {
      // Index -1 signals a whole-list refresh with no specific position.
      Changed?.Invoke(this, new ListChangedEventArgs(ListChangedType.Reset, -1));
    }

    public void NotifyConnectionChanged(OperationAdapter operationAdapter)
    {
      // The adapter is the sender here, as in the other operation-level notifications, unlike
      // StorageChanged whose sender is the pipeline.
      ConnectionChanged?.Invoke(operationAdapter, EventArgs.Empty);
    }

    public void NotifyOperationOutputsChanged(OperationAdapter operationAdapter)
    {
      // The index is the adapter's current position, or -1 if it is not in the list.
      Changed?.Invoke(operationAdapter, new ListChangedEventArgs(ListChangedType.ItemChanged, IndexOf(operationAdapter)));
    }

    internal void NotifyStorageCreated(OperationAdapter operationAdapter, Storage storage)
    {
      // The args carry the adapter, the new storage and true; a disposal passes null storage and
      // false.
      StorageChanged?.Invoke(this, new StorageEventArgs(operationAdapter, storage, true));
    }

    internal void NotifyStorageDisposed(OperationAdapter operationAdapter)
    {
      StorageChanged?.Invoke(this, new StorageEventArgs(operationAdapter, null, false));
    }

    internal void NotifyOperationSettingsChanged(OperationAdapter operationAdapter)
    {
      OperationSettingsChanged?.Invoke(operationAdapter, EventArgs.Empty);
    }

    internal void NotifyOperationRenamed(OperationAdapter operationAdapter)
    {
      OperationRenamed?.Invoke(operationAdapter, EventArgs.Empty);
    }
  }
}
