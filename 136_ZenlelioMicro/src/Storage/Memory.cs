using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Called for each chunk of a memory unit with the chunk's address and length.
    /// </summary>
    public delegate void MemoryOperation(object parameter, IntPtr buffer, int bufferSize);

    [Flags]
    public enum MemoryAccessFlags
    {
        None = 0,
        Read = 1,
        Write = 2,
    }

    [Flags]
    public enum MemoryCreationModes
    {
        Default = 0,
        Create = 1,
        OpenExisting = 2,
        Truncate = 4,
        CreatePrivate = 8,
        CreateShared = 16,
        CreateUnnamed = 32,
        /// <summary>The memory is cleared when it is handed out.</summary>
        CleanOnRetrieval = 64,
        MapGlobally = 128,
        SharedReadWrite = 256,
    }

    /// <summary>
    /// A block of memory worked on chunk by chunk.
    /// </summary>
    public interface IMemoryUnit : IDisposable
    {
        long CurrentSize { get; }

        long CurrentPhysicalSize { get; }

        bool CanGrow { get; }

        void Create(string name, long initialSize, int growthSize, string fileName, MemoryCreationModes modes);

        /// <summary>
        /// Calls <paramref name="op"/> for [offset, offset + count) in chunks of at most
        /// <paramref name="chunkSize"/> bytes; true when it ran at least once.
        /// </summary>
        bool DoMemoryOperation(MemoryOperation op, object parameter, long offset, long count, int chunkSize, MemoryAccessFlags accessFlags);

        void Flush();
    }

    /// <summary>
    /// Memory whose address can be held while it is worked on.
    /// </summary>
    public unsafe interface ISupportsUnsafeAccess
    {
        ulong ByteLength { get; }

        void AcquirePointer(ref byte* ptr);

        void ReleasePointer();
    }

    /// <summary>
    /// A memory unit kept in a file.
    /// </summary>
    public interface IDiskBasedMemoryUnit : IMemoryUnit
    {
        string FileName { get; }
    }

    /// <summary>Where the memory of a <see cref="Zenlelio.Micro.BinaryData"/> lives.</summary>
    public enum MemoryKind
    {
        Default,
        Heap,
        Plain,
        ArrayMemory,
        GlobalMemory,
        FileStreamMemory,
        MemoryMappedFile,
        SwappingMemory,
        SharedMemory,
    }

}

namespace Zenlelio.Micro.Interfaces
{
    /// <summary>Marker of the pixel structures (Gray8Pixel, Bgr24Pixel, ...).</summary>
    public interface IPixel : IDeepCloneable
    {
    }

    /// <summary>
    /// The store of swapped-out memory, when the application has one.
    /// </summary>
    public interface IMmfStorageManagerService : IService
    {
        bool Initialized { get; }
    }
}

namespace Zenlelio.Micro.Win32
{
    using Zenlelio.Micro.Interfaces;

    /// <summary>
    /// The chunk walk shared by the memory units over one contiguous address.
    /// </summary>
    public abstract unsafe class ContiguousMemoryUnit : IMemoryUnit, ISupportsUnsafeAccess
    {
        public abstract long CurrentSize { get; }

        public virtual long CurrentPhysicalSize => CurrentSize;

        public virtual bool CanGrow => false;

        public ulong ByteLength => (ulong)CurrentSize;

        public abstract void Create(string name, long initialSize, int growthSize, string fileName, MemoryCreationModes modes);

        protected abstract IntPtr BeginPointer();

        protected abstract void EndPointer();

        public void AcquirePointer(ref byte* ptr)
        {
            ptr = (byte*)BeginPointer();
        }

        public void ReleasePointer() => EndPointer();

        public bool DoMemoryOperation(MemoryOperation op, object parameter, long offset, long count, int chunkSize, MemoryAccessFlags accessFlags)
        {
            bool done = false;
            IntPtr start = BeginPointer();
            try
            {
                long end = Math.Min(CurrentSize, offset + count);
                while (offset < end)
                {
                    int chunk = (int)Math.Min(chunkSize, end - offset);
                    op(parameter, new IntPtr((byte*)start + offset), chunk);
                    done = true;
                    offset += chunk;
                }
            }
            finally
            {
                EndPointer();
            }

            return done;
        }

        public virtual void Flush()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// Memory from the unmanaged process heap.
    /// </summary>
    public sealed class GlobalUnmanagedMemory : ContiguousMemoryUnit
    {
        private IntPtr buffer;
        private long size;

        public GlobalUnmanagedMemory()
        {
        }

        public GlobalUnmanagedMemory(long size)
        {
            Create(null, size, 0, null, MemoryCreationModes.Default);
        }

        /// <summary>New memory of the size; it is zeroed in either case.</summary>
        public GlobalUnmanagedMemory(long size, bool clear)
            : this(size)
        {
        }

        public override long CurrentSize => size;

        /// <summary>The size in bytes.</summary>
        public int Size => (int)size;

        /// <summary>Sets every byte to the value.</summary>
        public unsafe void Fill(byte value)
        {
            new Span<byte>((void*)buffer, (int)Math.Min(size, int.MaxValue)).Fill(value);
        }

        public override void Create(string name, long initialSize, int growthSize, string fileName, MemoryCreationModes modes)
        {
            Free();
            buffer = Marshal.AllocHGlobal(new IntPtr(Math.Max(initialSize, 1)));
            size = initialSize;
            unsafe
            {
                new Span<byte>((void*)buffer, (int)Math.Min(initialSize, int.MaxValue)).Clear();
            }
        }

        protected override IntPtr BeginPointer() => buffer;

        protected override void EndPointer()
        {
        }

        /// <summary>The address of the memory; it stays valid until the memory is disposed.</summary>
        public IntPtr GetPtr() => buffer;

        private void Free()
        {
            if (buffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(buffer);
                buffer = IntPtr.Zero;
                size = 0;
            }
        }

        protected override void Dispose(bool disposing) => Free();

        ~GlobalUnmanagedMemory()
        {
            Free();
        }
    }

    /// <summary>
    /// Memory of a managed array, pinned while it is worked on.
    /// </summary>
    public class ArrayBasedMemoryUnit : ContiguousMemoryUnit
    {
        private Array array;
        private GCHandle handle;
        private int pinCount;

        public override long CurrentSize => array == null ? 0 : (long)Buffer.ByteLength(array);

        public override void Create(string name, long initialSize, int growthSize, string fileName, MemoryCreationModes modes)
        {
            array = new byte[initialSize];
        }

        public void AttachTo(Array array)
        {
            this.array = array;
        }

        protected override IntPtr BeginPointer()
        {
            lock (this)
            {
                if (pinCount++ == 0)
                {
                    handle = GCHandle.Alloc(array, GCHandleType.Pinned);
                }

                return handle.AddrOfPinnedObject();
            }
        }

        protected override void EndPointer()
        {
            lock (this)
            {
                if (--pinCount == 0)
                {
                    handle.Free();
                }
            }
        }
    }

    /// <summary>
    /// A pinned byte array of a fixed size.
    /// </summary>
    public sealed class ArrayAccessor : ArrayBasedMemoryUnit
    {
        public ArrayAccessor(int size)
        {
            Create(null, size, 0, null, MemoryCreationModes.Default);
        }
    }

    /// <summary>
    /// Memory of a file mapped into the address space.
    /// </summary>
    /// <summary>A range of a mapped file used as the memory of data (for example the pixels of a sub-block in a CZI file).</summary>
    public class FileMappingMemoryUnit : ContiguousMemoryUnit
    {
        private readonly System.IO.MemoryMappedFiles.MemoryMappedFile file;
        private readonly long offset;
        private readonly long size;
        private MemoryMappedViewAccessor view;
        private int pointerCount;

        public FileMappingMemoryUnit(System.IO.MemoryMappedFiles.MemoryMappedFile file, long offset, long size)
        {
            this.file = file ?? throw new ArgumentNullException(nameof(file));
            this.offset = offset;
            this.size = size;
        }

        public override long CurrentSize => size;

        public override void Create(string name, long initialSize, int growthSize, string fileName, MemoryCreationModes modes)
        {
            throw new NotSupportedException("A file mapping range has the size of the range.");
        }

        protected override unsafe IntPtr BeginPointer()
        {
            lock (this)
            {
                if (view == null)
                {
                    view = file.CreateViewAccessor(offset, size);
                }

                byte* ptr = null;
                view.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr);
                pointerCount++;
                return (IntPtr)(ptr + view.PointerOffset);
            }
        }

        protected override void EndPointer()
        {
            lock (this)
            {
                view.SafeMemoryMappedViewHandle.ReleasePointer();
                pointerCount--;
            }
        }

        public override void Flush() => view?.Flush();

        protected override void Dispose(bool disposing)
        {
            view?.Dispose();
            view = null;
        }
    }

    /// <summary>A range of a <see cref="MemoryMappedFile"/> used as the memory of data.</summary>
    public sealed class MemoryMappedFileSection : FileMappingMemoryUnit
    {
        public MemoryMappedFileSection(MemoryMappedFile mappedFile, long offset, long size)
            : base(mappedFile.MappedFile, offset, size)
        {
        }
    }

    /// <summary>Unmanaged memory held through a <see cref="SafeBuffer"/>.</summary>
    public sealed class GlobalUnmanagedMemorySafeBuffer : ContiguousMemoryUnit
    {
        private readonly GlobalUnmanagedMemory memory;

        public GlobalUnmanagedMemorySafeBuffer(long size)
        {
            memory = new GlobalUnmanagedMemory(size);
        }

        public override long CurrentSize => memory.CurrentSize;

        public override void Create(string name, long initialSize, int growthSize, string fileName, MemoryCreationModes modes)
        {
            memory.Create(name, initialSize, growthSize, fileName, modes);
        }

        protected override IntPtr BeginPointer() => memory.GetPtr();

        protected override void EndPointer()
        {
        }

        protected override void Dispose(bool disposing) => memory.Dispose();
    }

    public class MemoryMappedFile : ContiguousMemoryUnit, IDiskBasedMemoryUnit
    {
        private System.IO.MemoryMappedFiles.MemoryMappedFile file;
        private MemoryMappedViewAccessor view;
        private string tempFileName;
        private long size;
        private FileStream stream;

        /// <summary>The handle of the mapped file.</summary>
        public Microsoft.Win32.SafeHandles.SafeFileHandle FileHandle => stream?.SafeFileHandle;

        /// <summary>The mapping the views are made from.</summary>
        public System.IO.MemoryMappedFiles.MemoryMappedFile MappedFile => file;

        /// <summary>Maps the file again when it grew beyond the mapped size (another writer appended to it).</summary>
        public void Adjust()
        {
            if (stream == null || stream.Length <= size)
            {
                return;
            }

            view?.Dispose();
            view = null;
            file?.Dispose();
            size = stream.Length;
            file = System.IO.MemoryMappedFiles.MemoryMappedFile.CreateFromFile(stream, null, size, MemoryMappedFileAccess.ReadWrite, HandleInheritability.None, true);
        }

        public override long CurrentSize => size;

        public string FileName { get; private set; }

        public override void Create(string name, long initialSize, int growthSize, string fileName, MemoryCreationModes modes)
        {
            size = initialSize;
            if (string.IsNullOrEmpty(fileName))
            {
                tempFileName = Path.GetTempFileName();
                fileName = tempFileName;
            }

            FileMode mode = (modes & MemoryCreationModes.OpenExisting) != 0 ? FileMode.OpenOrCreate : FileMode.Create;
            if ((modes & MemoryCreationModes.Truncate) != 0)
            {
                mode = FileMode.Create;
            }

            FileName = fileName;
            stream = new FileStream(fileName, mode, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
            if (size <= 0)
            {
                size = stream.Length;
            }

            if (stream.Length < size)
            {
                stream.SetLength(size);
            }

            file = System.IO.MemoryMappedFiles.MemoryMappedFile.CreateFromFile(stream, null, size, MemoryMappedFileAccess.ReadWrite, HandleInheritability.None, true);
        }

        /// <summary>A stream over [offset, offset + size) of the mapping.</summary>
        public Stream CreateStream(long offset, long size) => file.CreateViewStream(offset, size);

        /// <summary>A read stream over the mapping from offset on.</summary>
        public Stream CreateReadStreamOfUnknownLength(long offset, long size) => file.CreateViewStream(offset, size, MemoryMappedFileAccess.Read);

        protected override unsafe IntPtr BeginPointer()
        {
            if (view == null)
            {
                view = file.CreateViewAccessor(0, size);
            }

            byte* ptr = null;
            view.SafeMemoryMappedViewHandle.AcquirePointer(ref ptr);
            return (IntPtr)(ptr + view.PointerOffset);
        }

        protected override void EndPointer() => view.SafeMemoryMappedViewHandle.ReleasePointer();

        public override void Flush() => view?.Flush();

        protected override void Dispose(bool disposing)
        {
            view?.Dispose();
            view = null;
            file?.Dispose();
            file = null;
            stream?.Dispose();
            stream = null;
            if (tempFileName != null)
            {
                File.Delete(tempFileName);
                tempFileName = null;
            }
        }
    }

    /// <summary>
    /// Memory swapped out to a file of the swap store.
    /// </summary>
    public sealed class MmfServiceMemoryUnit : MemoryMappedFile
    {
    }

    /// <summary>
    /// Memory in a temporary file, read and written through a stream.
    /// </summary>
    public sealed class FileStreamMemoryUnit : MemoryMappedFile
    {
    }

    public static class MemoryManager
    {
        /// <summary>Buffers from this size on go to a mapped file instead of the heap.</summary>
        public static long MemoryMappedFileThreshold { get; set; } = 256L * 1024 * 1024;

        public static bool ShouldUseMemoryMappedFile(long capacity) => capacity >= MemoryMappedFileThreshold;
    }
}
