/*
 * Holds a block of bytes for an image attachment in a memory unit chosen by MemoryKind: global
 * unmanaged memory, an array, a file stream, a memory-mapped file, or a service-backed swapping
 * unit. The unit is usually created lazily from the stored capacity, kind, name and file name.
 * Every read, write, fill, copy and stream transfer goes through DoMemoryOperation, which takes
 * the unit under syncObject, raises accessCount and hands the unit a callback that receives the
 * data chunk by chunk. MakeSpace and SafeDispose act only while accessCount is zero, so a unit is
 * not replaced or disposed while an operation holds it. A reference counter, a named global mutex
 * and a named event let several owners, or processes, share one block.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Runtime.Versioning;
using System.Runtime.CompilerServices;
using System.Text;
using System.Buffers;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Diagnostics.Logging;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro {
  /// <summary>
  /// Place for binary data that may be attached to an image.
  /// </summary>
  [DebuggerDisplay("BinaryData: {memoryKind} {capacity} {IsAllocated}  / {Name} {DataFormat}")]
  public class BinaryData : IMakeSpace {
    #region ** variables

    /// <summary>
    /// Chunk size passed to DoMemoryOperation for bulk copies, writes and stream transfers; it is
    /// ten times smaller in a 32-bit process.
    /// </summary>
    private static readonly int ChunkSize = Environment.Is64BitProcess ? 100000000 : 10000000;
    /// <summary>
    /// Upper bound for the pooled buffer in CopyStreamSegment; the rented size is also capped by
    /// the number of bytes to copy.
    /// </summary>
    private static readonly int CopyBufferSize = Environment.Is64BitProcess ? 1000000 : 100000;

    /// <summary>
    /// Counters updated by MakeSpace when it swaps data out. Every use is null-conditional, so a
    /// counter that did not open is simply skipped.
    /// </summary>
    private static readonly LiveInfoItem SwappedOutBytesCounter = LiveInfoItems.Open(LiveInfoCategories.Memory, LiveInfoCategories.MemoryCounters.SwappedOutBytes);
    private static readonly LiveInfoItem NumSwapOutCounter = LiveInfoItems.Open(LiveInfoCategories.Memory, LiveInfoCategories.MemoryCounters.NumSwapOut);
    private static readonly LiveInfoItem SwapOutTicksCounter = LiveInfoItems.Open(LiveInfoCategories.Memory, LiveInfoCategories.MemoryCounters.SwapOutTicks);

    private long capacity;
    private long length;
    /// <summary>
    /// Number of memory operations in progress, counting IncreaseAccessCount calls too; SafeDispose
    /// and MakeSpace leave the unit alone while it is nonzero.
    /// </summary>
    private int accessCount;
    private MemoryCreationModes creationModes;
    private MemoryKind memoryKind;
    private string fileName;
    /// <summary>
    /// Starts at 1 for the creating owner; DecreaseReferenceCount reports true once it reaches 0.
    /// </summary>
    private volatile int referenceCounter = 1;

    [field: NonSerialized]
    private readonly object syncObject = new object();
    /// <summary>
    /// Set only when Initialize sees CreateUnnamed; EndAccess pulses it to wake waiting threads.
    /// </summary>
    private EventWaitHandle eventHandle;

    /// <summary>
    /// Memory object contents of this container.
    /// </summary>
    private IMemoryUnit memory;

    /// <summary>
    /// When true, MakeSpace returns 0 without touching the memory.
    /// </summary>
    private bool preventSwapOut;
    #endregion

    #region ** constructor

    /// <summary>
    /// Constructs an empty BinaryData object.
    /// </summary>
    public BinaryData() {
    }

    /// <summary>
    /// Constructs an empty BinaryData object.
    /// </summary>
    public BinaryData(MemoryKind memoryKind) {
      // Mode 0 carries no Create flag, so no unit is built here; one is created on the first write
      // or EnsureMemoryUnit.
      Initialize(memoryKind, 0, 0, null, null);
    }

    /// <summary>
    /// Constructs a BinaryData oject with the specified capacity.
    /// </summary>
    /// <param name="memoryKind"></param>
    /// <param name="capacity"></param>
    public BinaryData(MemoryKind memoryKind, long capacity) {
      // Only the capacity is recorded; allocation waits until the first access because no Create
      // flag is passed.
      Initialize(memoryKind, capacity, 0, null, null);
    }

    /// <summary>
    /// Constructs a BinaryData oject with the specified creationModes and the given name.
    /// </summary>
    public BinaryData(MemoryKind memoryKind, long capacity, MemoryCreationModes creationModes, string name, string fileName) {
      // Passing Create or CreateUnnamed in creationModes allocates the unit immediately.
      Initialize(memoryKind, capacity, creationModes, name, fileName);
    }

    public BinaryData(IMemoryUnit memory) {
      // Initialize takes capacity and length from the unit's CurrentSize and clears memory, so the
      // given unit is assigned only afterwards.
      Initialize(MemoryKind.Default, memory.CurrentSize, MemoryCreationModes.Default, null, null);
      this.memory = memory;
    }

    #endregion

    #region ** properties

    /// <summary>
    /// The name of this BinaryData.
    /// </summary>
    public string Name { get; set; }


    public EventWaitHandle EventHandle {
      get {
        return this.eventHandle;
      }
    }

    /// <summary>
    /// Returns the size of this BinaryData in bytes.
    /// </summary>
    public long Capacity {
      get {
        return capacity;
      }
    }

    /// <summary>
    /// Returns the length of the data.
    /// </summary>
    public long Length {
      get {
        // Length is set together with capacity, so a length of 0 means an empty payload.
        return length;
      }
      set {
        // The visible length can never exceed capacity: with capacity 100, setting 150 gives 100.
        // The unit itself is not resized.
        length = Math.Min(capacity, value);
      }
    }

    public string DataFormat { get; set; }
    public object UserState { get; set; }
    public Guid Guid { get; set; }

    /// <summary>
    /// Checks if memory is allocated in this binary data instance.
    /// </summary>
    public bool IsAllocated {
      get {
        return memory != null;
      }
    }

    /// <summary>
    /// Returns true if the underlying memory can grow.
    /// </summary>
    public bool CanGrow {
      get {
        return memory != null && memory.CanGrow;
      }
    }

    /// <summary>
    /// Returns true if this binary data is backed by a memory mapped file.
    /// </summary>
    public bool UsesMemoryMappedFile {
      get {
        // True only when the unit's type is, or derives from, MemoryMappedFile.
        return memory is MemoryMappedFile;
      }
    }

    public bool PreventSwapOut {
      get {
        return preventSwapOut;
      }
      set {
        // The lock orders the change with the locked re-check in MakeSpace.
        lock (syncObject) {
          preventSwapOut = value;
        }
      }
    }


    /// <summary>
    /// Returns the associated file name for saving binary data, or a memory mapped file name.
    /// </summary>
    public string FileName {
      get {
        lock (syncObject) {
          string fileUnitName = null;
          if (memory is IDiskBasedMemoryUnit fileUnit) {
            fileUnitName = fileUnit.FileName;
          }

          // A disk-based unit's own file name takes precedence over the name given to Initialize.
          return fileUnitName ?? this.fileName;
        }
      }
    }

    /// <summary>
    /// Approximation of physical memory used by the underlying memory. Does not include the class data and the managed memory overhead.
    /// </summary>
    public long PhysicalMemoryUsageBytes {
      get {
        lock (syncObject) {
          // Reports 0 while no unit is allocated.
          return memory?.CurrentPhysicalSize ?? 0;
        }
      }
    }

    /// <summary>
    /// Access the underlying memory unit.
    /// </summary>
    public IMemoryUnit Memory {
      get {
        return memory;
      }
    }

    private static bool UseSwapping2 {
      get {
        // True only if a service provider exists, offers IMmfStorageManagerService and reports it
        // initialized. This choice decides whether swapping uses MmfServiceMemoryUnit or
        // MemoryMappedFile.
        return ApplicationServiceProvider.Instance?.TryGetService<Zenlelio.Micro.Interfaces.IMmfStorageManagerService>()?.Initialized == true;
      }
    }

    private byte[] DebugData {
      get {
        // Leading bytes for inspection in the debugger.
        return GetBytes(0, 200);
      }
    }
    #endregion

    #region ** methods

    public void IncreaseReferenceCount() {
      Interlocked.Increment(ref referenceCounter);
    }

    /// <summary>
    /// Decrements the reference count. Returns true if the attachment no longer needs to be referenced.
    /// </summary>
    public bool DecreaseReferenceCount() {
      // Interlocked makes exactly one caller see the drop to 0. Created at 1, then one
      // IncreaseReferenceCount gives 2; two decrements return false, then true.
      return Interlocked.Decrement(ref referenceCounter) == 0;
    }
    
    /// <summary>
    /// Allocates binary data memory with the specified capacity.
    /// </summary>
    public void Initialize(MemoryKind memoryKind, long capacity, MemoryCreationModes creationModes, string name, string fileName) {
      this.memoryKind = memoryKind;
      this.creationModes = creationModes;
      Name = name;
      this.fileName = fileName;
      this.capacity = capacity;
      this.length = capacity;
      this.memory = null; // Force recreation

      if ((creationModes & MemoryCreationModes.CreateUnnamed) != 0) {
        // Only the local flags gain Create; the field keeps the caller's modes, and those are what
        // CreateMemoryUnit passes to the unit.
        creationModes |= MemoryCreationModes.Create;
        string eventName = Name + "_Event";
        // A Name of "img" gives the manual-reset event "img_Event".
        eventHandle = new EventWaitHandle(false, EventResetMode.ManualReset, eventName);
      }
      if ((creationModes & MemoryCreationModes.Create) != 0) {
        // Allocation uses the kind, capacity, name and file name stored above.
        CreateMemoryUnit();
      }
    }

    public void AttachTo(Array array) {
      var memory = new ArrayBasedMemoryUnit();
      memory.AttachTo(array);
      // Capacity and length come from the size the array unit reports; kind and name are left
      // unchanged.
      capacity = memory.CurrentSize;
      length = capacity;
      this.memory = memory;
    }

    /// <summary>
    /// Replaces the memory reference with a new unit of this capacity and resets length to the full
    /// capacity.
    /// </summary>
    public void Allocate(long capacity) {
      this.capacity = capacity;
      this.length = capacity;
      CreateMemoryUnit();
    }

    public bool BeginAccess(Mutex mutex, TimeSpan timeout) {
      if (mutex == null) {
        // No mutex means no cross-process locking is wanted, so access is granted at once.
        return true;
      }
      bool result = false;
      try {
        // A timeout returns false. An abandoned mutex returns false.
        result = mutex.WaitOne(timeout, true);
      } catch (AbandonedMutexException) {
      }

      return result;
    }

    public void EndAccess(Mutex mutex, bool raiseEvent) {
      if (mutex != null) {
        // ReleaseMutex throws if the calling thread does not own the mutex, so this must follow a
        // successful BeginAccess on the same thread.
        mutex.ReleaseMutex();
      }

      if (raiseEvent && eventHandle != null) {
        // PulseEvent releases threads that are waiting right now and leaves the manual-reset event
        // non-signaled.
        NativeMethods.PulseEvent(eventHandle.SafeWaitHandle.DangerousGetHandle());
      }
    }

    /// <summary>
    /// Create global distinct mutex on BinaryData::Name
    /// </summary>
    /// <remarks>
    /// See also http://msdn.microsoft.com/en-us/library/system.threading.mutex.aspx (Named System Mutexes)
    /// </remarks>
    public Mutex CreateAccessMutex() {
      // The Global prefix puts the mutex in the machine-wide namespace; Name "img" gives
      // Global\img_Mutex. An existing mutex is opened first, otherwise one is created without
      // taking ownership.
      string mutexName = string.Format(@"Global\{0}_Mutex", Name);
      if (!Mutex.TryOpenExisting(mutexName, out Mutex mutex)) {
        mutex = new Mutex(false, mutexName);
      }

      return mutex;
    }


    /// <summary>
    /// Attempts to dispose of the current memory object, if the object's current access count is zero.
    /// </summary>
	[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    public void SafeDispose() {
      // DoMemoryOperation raises accessCount inside this same lock, so a unit already handed to an
      // operation is never disposed here. A unit that is not IDisposable is just dropped.
      lock (syncObject) {
        if (accessCount == 0 && memory != null) {
          (memory as IDisposable)?.Dispose();
          memory = null;
        }
      }
    }
    
    /// <summary>
    /// The explicit interface member forwards to the public method and widens its result to a
    /// nullable long.
    /// </summary>
    long? IMakeSpace.MakeSpace(int level) => MakeSpace(level);

    public long MakeSpace(int level) {
      // The flag is checked once without the lock and again inside it, because it can change in
      // between.
      if (PreventSwapOut) {
        return 0;
      }

      lock (syncObject) {
        if (PreventSwapOut) {
          return 0;
        }
        // Simple implementation: For memory mapped files we do nothing. We release disk based memory and drop global mem allocations.
        if (accessCount == 0 && memory != null) {
          // Disk-based units are never copied: level 2 and above flushes them and reports their
          // capacity, while levels 0 and 1 free nothing.
          if (memory is IDiskBasedMemoryUnit) {
            if (level > 1) {
              // Level 1 is "closing other document"
              FlushMemory();
              return Capacity;
            }
            return 0;
          }

          // For in-memory units, level 0 frees nothing; level 1 and above moves the data to a
          // swapping unit.
          if (level < 1) {
            return 0;
          }

          Stopwatch sw = Stopwatch.StartNew();

          NumSwapOutCounter?.Increment();
          SwappedOutBytesCounter?.IncrementBy(Length);

          // The Create flag builds the new unit immediately at the same capacity; CopyDataTo then
          // copies only Length bytes into it.
          BinaryData newData = new BinaryData(GetMemoryKindForSwappingMemory(), capacity, MemoryCreationModes.Create, null, null);
          CopyDataTo(newData);

          // The monitor is reentrant, and accessCount is 0 here, so SafeDispose disposes the old
          // unit before the new one is taken over.
          SafeDispose();
          memory = newData.memory;                          // Swap memory manager

          // Above level 1 the new unit is also flushed to its backing store.
          if (level > 1) {
            FlushMemory();
          }

          memoryKind = newData.memoryKind;
          // Clearing fileName makes FileName report the new unit's own file and lets later
          // swapping allocations choose the service unit.
          fileName = null;

          newData.memory = null; // Prevent disposal;
          sw.Stop();

          SwapOutTicksCounter?.IncrementBy(sw.Elapsed.Ticks);
        }

        // Also reached when the block above was skipped because the data was in use or
        // unallocated, so Capacity is reported in those cases too.
        return Capacity;
      }
    }

    /// <summary>
    /// Copies the data from this binary data to the target binary data.
    /// </summary>
    public void CopyDataTo(BinaryData destination) {
      // Copies Length bytes, not Capacity.
      CopyDataTo(0, destination, 0, Length);
    }

    /// <summary>
    /// Copies count bytes from source buffer at offset sourceOffset to destination buffer at offset destinationOffset.
    /// </summary>
    public void CopyDataTo(long sourceOffset, BinaryData destination, long destinationOffset, long count) {
      // Check memory availablity
      EnsureMemoryUnit();

      // With Length 100: sourceOffset 90 and count 50 give 10 bytes, while sourceOffset 120 gives
      // -20 and throws.
      count = Math.Min(count, Length - sourceOffset);
      if (count < 0) {
        throw new ArgumentException("sourceOffset out of range");
      }

#pragma warning disable IDE0039 // Use local function. Less compact.
      // destinationOffset is captured and advanced by each chunk's size, so chunks land back to
      // back in the order the unit delivers them.
      MemoryOperation op = delegate (object parameter, IntPtr data, int byteCount) {
        destination.Write(destinationOffset, data, byteCount);
        destinationOffset += byteCount;
      };
#pragma warning restore IDE0039 

      // A read never allocates in DoMemoryOperation; EnsureMemoryUnit above has already done it.
      DoMemoryOperation(op, null, sourceOffset, count, ChunkSize, MemoryAccessFlags.Read);
    }

    public unsafe void Write(long offsetInMemory, byte[] buffer, int offsetInBuffer, int count) {
      fixed (byte* pBuffer = buffer) {
        IntPtr pCurrent = new IntPtr(pBuffer + offsetInBuffer);

        // The count is clamped to the buffer's remaining space: a 10-byte buffer with
        // offsetInBuffer 4 and count 8 copies 6 bytes.
        count = Math.Min(count, buffer.Length - offsetInBuffer);

        Write(offsetInMemory, pCurrent, count);
      }
    }

    public void Write(long offsetInMemory, IntPtr buffer, int count) {
      // The caller's address is kept as a number; offset advances by each chunk, so successive
      // chunks use successive bytes of the caller's buffer.
      long buf = buffer.ToInt64();
      long offset = 0;

#pragma warning disable IDE0039
      MemoryOperation op = (object parameter, IntPtr data, int byteCount) => {
        CopyPrimitives.Copy(new IntPtr(buf + offset), data, byteCount);

        offset += byteCount;
      };
#pragma warning restore IDE0039

      // A write on an unallocated object makes DoMemoryOperation allocate offsetInMemory plus
      // count bytes first.
      DoMemoryOperation(op, null, offsetInMemory, count, ChunkSize, MemoryAccessFlags.Write);
    }

    public void Fill(int value) {
      EnsureMemoryUnit();

      // Fills the unit's whole CurrentSize, regardless of Length.
      long capacity = memory.CurrentSize;

#pragma warning disable IDE0039
      MemoryOperation op = (object parameter, IntPtr data, int count) => {
        NativeMethods.memset(data, value, count);
      };
#pragma warning restore IDE0039

      DoMemoryOperation(op, null, 0, capacity, ChunkSize, MemoryAccessFlags.Write);
    }

    public unsafe void CopyDataTo(IntPtr buffer, long count) {
      if (memory != null) {
        // The caller's unmanaged buffer is wrapped as a write-only stream of count bytes; at most
        // the smaller of count and Length is written, and nothing when no unit exists.
        using (UnmanagedMemoryStream stream = new UnmanagedMemoryStream((byte*)buffer, count, count, FileAccess.Write)) {
          WriteToStream(0, stream, Math.Min(count, Length));
        }
      }
    }

    public BinaryData Clone() {
      BinaryData clone;
      // A cloneable unit copies itself, and the new object takes its capacity from the copy.
      // Otherwise a default-kind block of the same capacity is allocated and Length bytes are
      // copied; capacity 0 yields an unallocated clone. UserState is shared by reference.
      if ( memory is ICloneable m ) {
        clone = new BinaryData(m.Clone() as IMemoryUnit);
      }
      else {
        clone = new BinaryData();
        if (this.Capacity != 0) {
          clone.Allocate(this.Capacity);
          this.CopyDataTo(clone);
        }
      }

      clone.Name = Name;
      clone.DataFormat = DataFormat;
      clone.Guid = Guid;
      clone.UserState = UserState;

      return clone;
    }

    public void SetData(Stream stream) {
      // The stream must support Length; reading starts at its current position.
      SetData(stream, stream.Length);
    }

    public unsafe void SetData(IntPtr data, long count) {
      // The pointer is wrapped as a read-only stream of count bytes.
      using (UnmanagedMemoryStream stream = new UnmanagedMemoryStream((byte*)data.ToPointer(), count)) {
        SetData(stream, count);
      }
    }

    public void SetData(byte[] data) {
      SetData(data, 0, data.Length);
    }

    public void SetData(byte[] data, long offset, long count) {
      // The stream starts at offset, and count is clamped to the bytes available after it.
      count = Math.Min(data.Length - offset, count);
      // MemoryStream uses the array directly, so no copy is made.
      MemoryStream stream = new MemoryStream(data);
      stream.Seek(offset, SeekOrigin.Begin);
      SetData(stream, count);
    }

    public void SetData(string data) {
      // Encodes as UTF-16 little-endian without a byte-order mark; GetString decodes the same way.
      byte[] buffer = Encoding.Unicode.GetBytes(data);
      SetData(buffer);
    }

    public void SetData(Stream stream, long count) {
      length = capacity;
      ReadFromStream(stream, count);
      // ReadFromStream may allocate and raise capacity, so the clamp in Length sees the new size.
      // An empty object reading 50 bytes gets Length 50; an allocated 100-byte object reading 30
      // gets Length 30.
      Length = count;
    }

    public string GetString() {
      if (memory == null) {
        // With no unit there is nothing to decode; otherwise all Length bytes are decoded.
        return string.Empty;
      }
      byte[] buffer = GetBytes();
      return Encoding.Unicode.GetString(buffer);
    }

    public byte[] GetBytes() {
      // .NET arrays use int indexes, so larger data cannot be returned as one array.
      if (Length > Int32.MaxValue) {
        throw new InvalidOperationException("GetBytes is limited to Int32 Range");
      }

      return GetBytes(0, (int)Length);
    }

    public byte[] GetBytes(int offset, int count) {
      if (memory == null) {
        // With no unit, the result is empty whatever count was asked for.
        return Array.Empty<byte>();
      }

      long base_count = Math.Min(count, Length - offset);
      if (base_count > Int32.MaxValue) {
        throw new InvalidOperationException("GetBytes is limited to Int32 Range");
      }

      byte[] buffer = new byte[count];
      using (MemoryStream stream = new MemoryStream(buffer)) {
        WriteToStream(offset, stream, count);
      }

      return buffer;
    }


    public BitmapSource CreateBitmap() {
      // Fewer than 10 bytes are not decoded. Bytes are never negative, so a sum of 0 means all
      // first 8 bytes are zero.
      if (Length < 10) {
        return null;
      }

      // Abort if first 8 bytes are 0
      byte[] first8 = GetBytes(0, 8);
      int sum = 0;
      for (int i = 0; i < first8.Length; i++) {
        sum += first8[i];
      }

      if (sum == 0) {
        return null;
      }

      using (MemoryStream ms = new MemoryStream()) {
        // All Length bytes are copied into a managed stream, which is rewound before decoding.
        WriteToStream(ms);
        ms.Flush();

        ms.Seek(0, SeekOrigin.Begin);
        try {
          // OnLoad makes the decoder read everything before the stream is disposed. The first
          // frame is converted to Bgr24 and frozen so other threads can use it, and decoder
          // exceptions yield null.
          BitmapDecoder decoder = BitmapDecoder.Create(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
          BitmapFrame bf = decoder.Frames[0];
          BitmapSource bitmapSource = new FormatConvertedBitmap(bf, System.Windows.Media.PixelFormats.Bgr24, null, 0);

          bitmapSource.Freeze();
          return bitmapSource;
        } catch (ApplicationException) {
          // ES-218: Bitmap unknown or invalid. BInary Data does not describe bitmap.
          return null;
        } catch (SystemException ) {
          return null;
        }
      }
    }

    public void WriteToStream(Stream stream) {
      WriteToStream(0, stream, Length);
    }

    public unsafe void WriteToStream(long offsetInMemory, Stream stream, long count) {
      // A zero count returns before EnsureMemoryUnit, so it never allocates.
      if (count == 0) {
        return;
      }

      EnsureMemoryUnit();

      // An IUrbWriterStream receives raw pointers with no chunk limit; any other stream gets
      // ChunkSize pieces copied through an UnmanagedMemoryStream view. The parameter argument is
      // unused by both callbacks.
      if (stream is IUrbWriterStream unbufferedStream) {
        DoMemoryOperation((parameter, data, byteCount) => {
          unbufferedStream.WriteDataBlock(data, byteCount);
        }, 0, offsetInMemory, count, int.MaxValue, MemoryAccessFlags.Read);
        return;
      }

      DoMemoryOperation((parameter, data, byteCount) => {
        using UnmanagedMemoryStream dataStream = new UnmanagedMemoryStream((byte*)data, byteCount);
        dataStream.CopyTo(stream);
      }, 0, offsetInMemory, count, ChunkSize, MemoryAccessFlags.Read);

    }


    public unsafe double ReadDouble(int index) {
      double result = double.NaN;

      // The index counts 8-byte elements, so index 3 reads offset 24; the long cast keeps large
      // indexes from overflowing. NaN is returned when no unit exists, because a read does not
      // allocate and the callback never runs.
      long offset = (long)index * 8;
      DoMemoryOperation((parameter, data, count) => {
        using (UnmanagedMemoryStream dataStream = new UnmanagedMemoryStream((byte*)data, count)) {
          byte[] val = new byte[8];
          dataStream.Read(val, 0, 8);
          // BitConverter uses the machine's byte order.
          result = BitConverter.ToDouble(val, 0);
        }
      }, null, offset, 8, 8, MemoryAccessFlags.Read);

      return result;
    }

    public unsafe long ReadInt64(int index) {
      // Returns -1 when no unit exists, because the callback never runs; the index counts 8-byte
      // elements.
      long result = -1;

      long offset = (long)index * 8;
      DoMemoryOperation((parameter, data, count) => {
        using (UnmanagedMemoryStream dataStream = new UnmanagedMemoryStream((byte*)data, count)) {
          byte[] val = new byte[8];
          dataStream.Read(val, 0, 8);
          result = BitConverter.ToInt64(val, 0);
        }
      }, null, offset, 8, 8, MemoryAccessFlags.Read);

      return result;
    }

    public unsafe int ReadInt32(int index) {
      // Returns -1 when no unit exists; the index counts 4-byte elements, so index 5 reads offset
      // 20.
      int result = -1;

      long offset = (long)index * 4;
      DoMemoryOperation((parameter, data, count) => {
        using (UnmanagedMemoryStream dataStream = new UnmanagedMemoryStream((byte*)data, count)) {
          byte[] val = new byte[4];
          dataStream.Read(val, 0, 4);
          result = BitConverter.ToInt32(val, 0);
        }
      }, null, offset, 4, 4, MemoryAccessFlags.Read);

      return result;
    }

    /// <summary>
    /// Returns false when no unit exists, which only happens on a read; otherwise returns the
    /// unit's own result.
    /// </summary>
    public bool DoMemoryOperation(MemoryOperation op, object parameter, long offset, long count, int chunkSize, MemoryAccessFlags access) {
      var returnValue = false;

      IMemoryUnit unit;
      lock (syncObject) {
        // A write on empty storage allocates enough bytes to cover offset plus count.
        if (memory == null && (access & MemoryAccessFlags.Write) != 0) {
          // Offset 100 with count 50 gives capacity 150; creating the unit also resets length to
          // that value.
          this.capacity = offset + count;
          EnsureMemoryUnit();
        }
        unit = memory;
        if (unit != null) {
          // The count is raised while still holding the lock, so SafeDispose and MakeSpace cannot
          // remove the unit once it has been taken.
          Interlocked.Increment(ref accessCount);
        }
      }

      if (unit != null) {
        try {
          // Runs outside the lock, so long transfers do not block other callers. The finally
          // releases the hold even if the callback throws.
          returnValue = unit.DoMemoryOperation(op, parameter, offset, count, chunkSize, access);
        } finally {
          Interlocked.Decrement(ref accessCount);
        }
      }

      return returnValue;
    }

    public unsafe void Read(long offsetInMemory, byte[] buffer, int offsetInBuffer, int count) {
      fixed (byte* pBuffer = buffer) {
        // The count is clamped to the buffer's remaining space, as in Write.
        count = Math.Min(count, buffer.Length - offsetInBuffer);

        IntPtr pCurrent = new IntPtr(pBuffer + offsetInBuffer);

        Read(offsetInMemory, pCurrent, count);
      }
    }

    public void Read(long offsetInMemory, IntPtr buffer, int count) {
      long buf = buffer.ToInt64();

      long offset = 0;

#pragma warning disable IDE0039
      MemoryOperation op = (object parameter, IntPtr data, int byteCount) => {
        // Copies each chunk out of the memory unit into the caller's buffer at the running offset.
        CopyPrimitives.Copy(data, new IntPtr(buf + offset), byteCount);

        offset += byteCount;
      };
#pragma warning restore IDE0039

      DoMemoryOperation(op, null, offsetInMemory, count, ChunkSize, MemoryAccessFlags.Read);
    }

    public void ReadFromStream(Stream stream, long count) {
      ReadFromStream(0, stream, count);
    }

    public unsafe void ReadFromStream(long offsetInMemory, Stream stream, long count) {
      if (count == 0) {
        return;
      }

      // Serializes with other code locking the same stream object, so stream positions do not
      // interleave.
      lock (stream) {
        if (stream.CanSeek) {
          // Seekable streams clamp to their remaining bytes: Length 100, Position 40 and count 80
          // read 60. A non-seekable stream keeps the count, and CopyStreamSegment stops at end of
          // stream.
          count = Math.Min(stream.Length - stream.Position, count);
        }

        if (count <= 0) {
          return;
        }

        if (memory == null) {
          // With capacity 0, offset 10 and count 60, 70 bytes are allocated; Allocate also resets
          // length to capacity.
          Allocate(Math.Max(capacity, count+offsetInMemory));
        }

        DoMemoryOperation((parameter, data, byteCount) => {
          using UnmanagedMemoryStream dataStream = new UnmanagedMemoryStream((byte*)data, byteCount, byteCount, FileAccess.Write);
          // Each chunk is wrapped as a write-only view and filled from the stream's current
          // position, so chunks are consumed in sequence.
          CopyStreamSegment(stream, dataStream, byteCount);
        }, 0, offsetInMemory, count, ChunkSize, MemoryAccessFlags.Write);

      }
    }

    /// <summary>
    /// Both do nothing when no unit exists.
    /// </summary>
    internal void IncreaseAccessCount() {
      if (memory != null) {
        Interlocked.Increment(ref accessCount);
      }
    }
    internal void DecreaseAccessCount() {
      if (memory != null) {
        Interlocked.Decrement(ref accessCount);
      }
    }


    #endregion

    #region ** helper

    private static void CopyStreamSegment(Stream source, Stream target, long count) {
      // An unreadable source copies nothing.
      if (!source.CanRead)
        return;

      // Simple buffer copy
      Stopwatch sw = Stopwatch.StartNew();


      // Rent a shared buffer
      var pool = ArrayPool<byte>.Shared;
      // The pool may hand back a larger array, so each read size uses buffer.Length capped by the
      // bytes still owed.
      var buffer = pool.Rent((int)Math.Min(count, CopyBufferSize));

      try {
        while (count > 0) {
          
          var copyCount = Math.Min(buffer.Length, count);
          int readCount = source.Read(buffer, 0, (int)copyCount);
          // A read returning 0 means end of stream, which ends the copy early.
          if (readCount <= 0) {
            break;
          }
          target.Write(buffer, 0, readCount);
          
          count -= readCount;
        }
      } finally {
        pool.Return(buffer, clearArray: false);
      }

      sw.Stop();
    }

    /// <summary >
    /// Create the memory if it's not already existing.
    /// </summary>
    private void EnsureMemoryUnit() {
      if (memory == null) {
        CreateMemoryUnit();
      }
    }

    /// <summary>
    ///   Creation of the memory unit for the current capacity.
    /// </summary >
    private void CreateMemoryUnit() {
      // A negative capacity is rejected before any unit is built.
      if (capacity < 0) {
        throw new ArgumentException("Invalid capacity: " + capacity.ToString(CultureInfo.CurrentCulture));
      }

      IMemoryUnit newMemUnit;
      switch (memoryKind) {
        case MemoryKind.MemoryMappedFile:
          newMemUnit = new MemoryMappedFile();
          break;

        case MemoryKind.GlobalMemory:
          newMemUnit = new GlobalUnmanagedMemory();
          break;

        case MemoryKind.ArrayMemory:
          newMemUnit = new ArrayBasedMemoryUnit();
          break;

        case MemoryKind.FileStreamMemory:
          newMemUnit = new FileStreamMemoryUnit();
          break;

        case MemoryKind.SwappingMemory:
          newMemUnit = CreateSwappingMemoryUnit();
          break;

        case MemoryKind.Default:
        default:
          // For the default kind, MemoryManager decides from the capacity between a swapping unit
          // and plain global memory.
          if (MemoryManager.ShouldUseMemoryMappedFile(capacity))
            newMemUnit = CreateSwappingMemoryUnit();
          else                                    // intermediat buffer, normal memory
            newMemUnit = new GlobalUnmanagedMemory();
          break;
      }
      length = capacity;
      // The unit is stored only after Create returns, so a failing Create leaves memory unchanged.
      newMemUnit.Create(Name, capacity, 4096, fileName, creationModes);
      memory = newMemUnit;

    }

    private void FlushMemory() {
      if (memory != null) {
        memory.Flush();
      }
    }

    private IMemoryUnit CreateSwappingMemoryUnit() {
      // The service-backed unit is used only when the service is initialized and no file name was
      // given; a named file always gets a MemoryMappedFile.
      if (UseSwapping2 && string.IsNullOrEmpty(fileName)) {
        return new MmfServiceMemoryUnit();
      }

      return new MemoryMappedFile();
    }

    private MemoryKind GetMemoryKindForSwappingMemory() {
      // MakeSpace uses this kind, so SwappingMemory goes through CreateSwappingMemoryUnit and can
      // still yield a MemoryMappedFile.
      return UseSwapping2 ? MemoryKind.SwappingMemory : MemoryKind.MemoryMappedFile;
    }

    #endregion


  }
}
