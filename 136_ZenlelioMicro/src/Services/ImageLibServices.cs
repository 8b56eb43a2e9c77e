using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Native.Interfaces;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Storage;

namespace Zenlelio.Micro.Interfaces
{
    /// <summary>Decides where the image memory goes (heap or memory-mapped swap file) and when memory is low.</summary>
    public interface IMemoryManagerService : IService
    {
        long CriticalMemoryLowThreshold { get; }

        bool IsCriticalMemoryLow { get; }

        bool IsMemoryLow { get; }

        bool IsMemoryLowForSwapping { get; }

        long MemoryLowForSwappingThreshold { get; }

        long MemoryLowThreshold { get; }

        long MemoryMappedFileCreationThreshold { get; }

        bool UseMemoryMappedFilesOnly { get; set; }

        long GetProcessingMemorySize();

        string GetSwapFileName(string prefix, string extension);

        string GetSwapFolder();

        string GetSwapFolder(int counter);

        bool ShouldUseMemoryMappedFile(long capacity);
    }

    /// <summary>Turns a URI or file name into the storage item of the document.</summary>
    public interface IUriResolverService : IService
    {
        IStorageItem Resolve(string uriString);
    }

    /// <summary>Tells how much memory the process's heap holds.</summary>
    public interface IHeapInfoProvider : IService
    {
        long GetTotalMemory();
    }
}

namespace Zenlelio.Micro
{
    /// <summary>
    /// The memory manager of the image library: memory is low when the free physical memory falls
    /// under the thresholds; large buffers go to memory-mapped files in the swap folder (the
    /// temporary folder).
    /// </summary>
    public class MemoryManagerService : IMemoryManagerService
    {
        private static int swapFileCounter;

        public long CriticalMemoryLowThreshold { get; set; } = 256L * 1024 * 1024;

        public long MemoryLowThreshold { get; set; } = 1024L * 1024 * 1024;

        public long MemoryLowForSwappingThreshold { get; set; } = 2048L * 1024 * 1024;

        public long MemoryMappedFileCreationThreshold => Zenlelio.Micro.Win32.MemoryManager.MemoryMappedFileThreshold;

        public bool UseMemoryMappedFilesOnly { get; set; }

        public bool IsCriticalMemoryLow => GetAvailableMemory() < CriticalMemoryLowThreshold;

        public bool IsMemoryLow => GetAvailableMemory() < MemoryLowThreshold;

        public bool IsMemoryLowForSwapping => GetAvailableMemory() < MemoryLowForSwappingThreshold;

        /// <summary>The memory processing may use: what is free now.</summary>
        public long GetProcessingMemorySize()
        {
            return GetAvailableMemory();
        }

        public string GetSwapFolder()
        {
            return Path.GetTempPath();
        }

        public string GetSwapFolder(int counter)
        {
            return GetSwapFolder();
        }

        /// <summary>A new file name in the swap folder (prefix, process, a counter and the extension).</summary>
        public string GetSwapFileName(string prefix, string extension)
        {
            int counter = Interlocked.Increment(ref swapFileCounter);
            string name = string.Format(CultureInfo.InvariantCulture, "{0}{1}_{2}{3}", prefix, System.Diagnostics.Process.GetCurrentProcess().Id, counter, extension);
            return Path.Combine(GetSwapFolder(counter), name);
        }

        public bool ShouldUseMemoryMappedFile(long capacity)
        {
            return UseMemoryMappedFilesOnly || capacity >= MemoryMappedFileCreationThreshold;
        }

        /// <summary>The free physical memory; where the system does not tell, the memory the runtime may still take.</summary>
        private static long GetAvailableMemory()
        {
            try
            {
                using (var counter = new System.Diagnostics.PerformanceCounter("Memory", "Available Bytes"))
                {
                    return (long)counter.NextValue();
                }
            }
            catch (Exception)
            {
                return long.MaxValue;
            }
        }
    }

    /// <summary>Resolves plain file names and file URIs to file storage items.</summary>
    public class UriResolverService : IUriResolverService
    {
        public UriResolverService(IPlugInProvider plugInProvider)
        {
            PlugInProvider = plugInProvider;
        }

        public IPlugInProvider PlugInProvider { get; }

        public IStorageItem Resolve(string uriString)
        {
            if (string.IsNullOrEmpty(uriString))
            {
                throw new ArgumentException("No URI given.", nameof(uriString));
            }

            if (Uri.TryCreate(uriString, UriKind.Absolute, out Uri uri) && uri.IsFile)
            {
                return new FileStorageItem(uri.LocalPath);
            }

            return new FileStorageItem(uriString);
        }
    }

    /// <summary>The heap size as the garbage collector counts it.</summary>
    public class HeapInfoProvider : IHeapInfoProvider
    {
        public long GetTotalMemory()
        {
            return GC.GetTotalMemory(false);
        }
    }
}

namespace Zenlelio.Micro.Imaging.Utilities
{
    /// <summary>Creates the native helpers of <see cref="IClassFactoryService"/> through the native library's factory.</summary>
    public abstract class ClassFactoryServiceBase : IClassFactoryService
    {
        public virtual ILSMImporter CreateLsmImporter(string fileName, bool delayLoad)
        {
            return Factory.CreateLSMImportFactory().CreateLSMImporter(fileName, delayLoad, out ILSMImporter importer) ? importer : null;
        }

        public virtual ICracksToPolygon CreateCracksToPolygon() => Factory.CreateCracksToPolygon();

        public virtual IMovieWriterEnumerator CreateMovieWriterEnumerator() => Factory.CreateMovieWriterEnumerator();

        public virtual IOpenLibTiff CreateLibTiff() => Factory.CreateLibTiff();

        public virtual IOpenGpsExporter CreateOpenGpsExporter() => Factory.CreateOpenGpsExporter();

        public virtual IImagingFunctions CreateImagingFunctions() => Factory.CreateImagingFunctions();

        public virtual IMiscUtilities CreateMiscUtilities() => Factory.CreateMiscUtilities();

        public virtual IWicJpgXrEncoder CreateWicJpgXrEncoder() => Factory.CreateWicJpgXrEncoder();

        public virtual IUnbufferedWriterFactory CreateUnbufferedWriterFactory() => Factory.CreateUnbufferedWriterFactory();

        public abstract IZstdFactory CreateZstdFactory();
    }
}
