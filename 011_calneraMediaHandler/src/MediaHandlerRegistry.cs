/*
 * Wraps a native media-handler registry behind managed classes. The constructor loads a helper
 * assembly if its DLL sits beside the executing assembly, creates the native registry for a
 * folder, and initializes it with progress and log callbacks. The query methods pass the registry
 * handle to native calls and send each return code through NativeMethods.Check. Factory handles
 * that come back are wrapped in MediaReaderFactory, and content types are built by copying UTF-8
 * strings out of native structs. MediaReaderFactory wraps one native factory handle and opens
 * image readers, optionally passing key/value properties as a temporary native list of UTF-8
 * strings. Dispose or the finalizer releases the native registry once; WellPlateInfo and
 * WellLocation are plain property holders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Linq;

namespace calnera.MediaHandler
{
    /// <summary>
    /// Plain holder for a plate's grid size and its name and id.
    /// </summary>
    public class WellPlateInfo
    {
        public int Rows { get; set; }
        public int Columns { get; set; }
        public string? Name { get; set; }
        public string? Id { get; set; }
    }

    /// <summary>
    /// Plain holder for a well position, a field index and descriptive strings.
    /// </summary>
    public class WellLocation
    {
        public int Row { get; set; }
        public int Column { get; set; }
        public int FieldIndex { get; set; }

        public string? WellName { get; set; }
        public string? FieldName { get; set; }
        public string? PlateId { get; set; }
        public string? ProjectionType { get; set; }
        public string? ImageType { get; set; }
    }

    public class MediaHandlerRegistry : IMediaHandlerRegistry, IDisposable
    {
        /// <summary>
        /// The delegates passed to native code are kept in static fields so they stay reachable by
        /// the garbage collector while native code may still call them.
        /// </summary>
        private static class CallbackHolder
        {
            public static Callbacks.Progress? ProgressCallback = null;
            public static Callbacks.Log? LogCallback = null;
        }

        private string? m_folder;

        public MediaHandlerRegistry(Callbacks.Log? logCallback, Callbacks.Progress? progressCallback, string? folder = null)
        {
            // With no folder given, the folder is the directory of the executing assembly; if that
            // is also unavailable, an empty string is passed at creation.
            m_folder = folder ?? Directory.GetParent(Assembly.GetExecutingAssembly().Location)?.FullName;

            // pre-load some "static" DLLs to prevent errors when reader DLLs are loaded
            var dependencies = new[]
            {
                "LinearAlgebraFragment"
            };
            // An empty string here makes the existence check below look for the DLL relative to
            // the current directory.
            var main = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;
            foreach (var e in dependencies)
            {
                try
                {
                    // The assembly is loaded by name only when a DLL file of that name is present.
                    // A missing file is skipped silently, and a failed load is caught.
                    if (File.Exists(Path.Combine(main, e) + ".dll")) Assembly.Load(e);
                }
                catch (Exception ex)
                {
                    // The error is logged only when the caller supplied a log callback, because
                    // the no-op fallback is not chosen until later.
                    if (logCallback != null)
                    {
                        logCallback(LogLevel.debug, nameof(MediaHandlerRegistry), $"Error loading MediaHandler dependency {e}. Message: {ex.Message}");
                    }
                }
            }

            // The handle is created before initialization, so it is already assigned even if the
            // Initialize result is reported as a failure.
            Handle = NativeMethods.MediaHandlerRegistry_Create(m_folder ?? string.Empty);
            // No-op fallbacks mean native code always receives a non-null delegate for progress
            // and log.
            Callbacks.Progress progress = progressCallback ?? DismissProgress;
            Callbacks.Log log = logCallback ?? DismissLog;
            CallbackHolder.ProgressCallback = progress;
            CallbackHolder.LogCallback = log;
            NativeMethods.Check(NativeMethods.MediaHandlerRegistry_Initialize(Handle, progress, log));
        }

        public nint Handle { get; private set; }

        // unmanaged callback functions

        static void DismissProgress(long a, long b)
        {
        }

        /// <summary>
        /// Matches the Log delegate shape and discards every message.
        /// </summary>
        static void DismissLog(LogLevel level, string logger, string message)
        {
        }

        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~MediaHandlerRegistry()
        {
            Dispose(false);
        }

        // To detect redundant calls
        private bool m_disposedValue;

        /// <summary>
        /// The m_disposedValue flag guards the release, so the native registry is released at most
        /// once whether cleanup comes from Dispose or the finalizer. Afterwards the handle is zero.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposedValue)
            {
                NativeMethods.MediaHandlerRegistry_Release(Handle);
                Handle = IntPtr.Zero;
                m_disposedValue = true;
            }
        }

        // IDisposable implementation

        /// <inheritdoc/>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Stops the finalizer from running later on an object that is already cleaned up.
            GC.SuppressFinalize(this);
        }

        ///<inheritdoc/>
        public IMediaReaderFactory? GetMediaReaderFactoryId(string id)
        {
            // A zero factory handle means no factory matched the id. That case returns null
            // instead of reaching the wrapper constructor, which throws on zero.
            NativeMethods.Check(NativeMethods.MediaHandlerRegistry_GetMediaReaderFactoryById(Handle, id, out nint factory));
            if (factory != IntPtr.Zero)
            {
                return new MediaReaderFactory(factory);
            }
            return null;
        }

        ///<inheritdoc/>
        public IMediaReaderFactory? GetMediaReaderFactory(string fileName)
        {
            // The native lookup is done by file name; a zero result yields null.
            NativeMethods.Check(NativeMethods.MediaHandlerRegistry_GetMediaReaderFactory(Handle, fileName, out nint factory));
            if (factory != IntPtr.Zero)
            {
                return new MediaReaderFactory(factory);
            }
            return null;
        }

        ///<inheritdoc/>
        public unsafe IMediaReaderFactory? GetMediaReaderFactory(string fileName, IDictionary<string, string>? properties)
        {
            // no props, use regular method
            NativeMethods.mh_rc_t result;
            nint factory;
            HashSet<nint> allocations = new();
            // A null or empty dictionary skips marshalling and uses the plain lookup below.
            if ((properties != null) && (properties.Count > 0))
            {
                // Each entry pairs key i with value i by position in the Keys and Values
                // collections.
                NativeMethods.mh_field_t[] fields = new NativeMethods.mh_field_t[properties.Count];
                for (int i = 0; i < properties.Count; i++)
                {
                    // Each string is copied into CoTaskMem as UTF-8; both addresses are recorded
                    // so the finally block can free them.
                    var k = Utf8Strings.StringToCoTaskMemUTF8(properties.Keys.ElementAt(i));
                    var v = Utf8Strings.StringToCoTaskMemUTF8(properties.Values.ElementAt(i));
                    fields[i].key = (char*)k;
                    fields[i].value = (char*)v;
                    allocations.Add(k);
                    allocations.Add(v);
                }
                try
                {
                    var list = new NativeMethods.mh_property_list_t();
                    // The array is pinned only inside this block, so the native call that reads
                    // the field pointers must happen here.
                    fixed (NativeMethods.mh_field_t* pFields = fields)
                    {
                        list.count = properties.Count;
                        list.fields = pFields;
                        result = NativeMethods.MediaHandlerRegistry_GetMediaReaderFactoryWithProps(Handle, fileName, ref list, out factory);
                    }
                }
                finally
                {
                    // release any resources
                    foreach (var address in allocations)
                    {
                        // Freed after the native call returns or throws, so native code must not
                        // keep the key or value pointers past the call.
                        Marshal.FreeCoTaskMem(address);
                    }
                }
            }
            else
            {
                result = NativeMethods.MediaHandlerRegistry_GetMediaReaderFactory(Handle, fileName, out factory);
            }

            // Both branches reach this point, so one Check covers either native call.
            NativeMethods.Check(result);
            if (factory != IntPtr.Zero)
            {
                return new MediaReaderFactory(factory);
            }
            return null;
        }

        ///<inheritdoc/>
        public bool HasReader(string fileName)
        {
            // Uses the same lookup as GetMediaReaderFactory but only reports whether a factory
            // handle came back.
            NativeMethods.Check(NativeMethods.MediaHandlerRegistry_GetMediaReaderFactory(Handle, fileName, out nint factory));
            return factory != IntPtr.Zero;
        }

        ///<inheritdoc/>
        public unsafe IList<ContentType> GetAllContentTypes(bool enabledOnly)
        {
            // Content types are read one at a time by index, from 0 to count - 1.
            var count = NativeMethods.MediaHandlerRegistry_GetContentTypeCount(Handle);
            var list = new List<ContentType>(count);
            for (int i = 0; i < count; i++)
            {
                NativeMethods.mh_content_type_t contentType = default;
                NativeMethods.Check(NativeMethods.MediaHandlerRegistry_GetContentType(Handle, i, ref contentType));
                // With enabledOnly set, only entries whose hasReader flag is true are kept;
                // otherwise every type is returned.
                if (!enabledOnly || contentType.hasReader)
                {
                    list.Add
                    (
                        new ContentType
                        {
                            Id = Utf8Strings.PtrToStringUTF8(new IntPtr(contentType.id)) ?? string.Empty,
                            Name = Utf8Strings.PtrToStringUTF8(new IntPtr(contentType.name)) ?? string.Empty,
                            Extensions = Utf8Strings.PtrToStringUTF8(new IntPtr(contentType.extensions)) ?? string.Empty,
                            HasReader = contentType.hasReader
                        }
                    );
                }
            }
            return list;
        }

        ///<inheritdoc/>
        public IList<ContentType> GetAllContentTypes(IMediaReaderFactory factory)
        {
            // Lists all content types, then asks native code per type whether the given factory
            // reads it. factory.Id is fetched from native code again for each type.
            return GetAllContentTypes(false).Where((ct) => NativeMethods.MediaHandlerRegistry_HasContentTypeReader(Handle, ct.Id, factory.Id)).ToList();
        }

        ///<inheritdoc/>
        public unsafe ContentType? ResolveContentType(string fileName)
        {
            NativeMethods.mh_content_type_t contentType = default;
            NativeMethods.Check(NativeMethods.MediaHandlerRegistry_ResolveContentType(Handle, fileName, ref contentType));
            // A null id pointer means no content type matched the file name, so null is returned.
            if (contentType.id == null) return null;
            return new ContentType
            {
                Id = Utf8Strings.PtrToStringUTF8(new IntPtr(contentType.id)) ?? string.Empty,
                Name = Utf8Strings.PtrToStringUTF8(new IntPtr(contentType.name)) ?? string.Empty,
                Extensions = Utf8Strings.PtrToStringUTF8(new IntPtr(contentType.extensions)) ?? string.Empty,
                HasReader = contentType.hasReader
            };
        }

        ///<inheritdoc/>
        public IMediaReaderFactory[] GetAllReaders()
        {
            // The count comes back as an out value, and each index is fetched and wrapped. A zero
            // handle at any index would make the wrapper constructor throw.
            NativeMethods.Check(NativeMethods.MediaHandlerRegistry_GetMediaReaderFactoryCount(Handle, out var factories));
            var result = new IMediaReaderFactory[factories];
            for (var i = 0; i < factories; i++)
            {
                NativeMethods.Check(NativeMethods.MediaHandlerRegistry_GetMediaReaderFactoryAt(Handle, i, out nint factory));
                result[i] = new MediaReaderFactory(factory);
            }
            return result;
        }

        ///<inheritdoc/>
        public unsafe IMediaReaderFactory[] GetAllFactories(ContentType contentType)
        {
            // Native code returns a count and a pointer array; entry i is wrapped as factory i.
            NativeMethods.Check(NativeMethods.MediaHandlerRegistry_GetMediaReaderFactories(Handle, contentType.Id, out var count, out var ppFactories));
            var factories = new IMediaReaderFactory[count];
            for (var i = 0; i < count; i++)
            {
                factories[i] = new MediaReaderFactory((nint)ppFactories[i]);
            }
            return factories;
        }

        /// <summary>
        /// Enables each factory whose id is not in the list and disables each one whose id is.
        /// Contains does an exact match.
        /// </summary>
        public void SetIgnoreList(IList<string> factoryIds)
        {
            NativeMethods.Check(NativeMethods.MediaHandlerRegistry_GetMediaReaderFactoryCount(Handle, out var factories));
            for (var i = 0; i < factories; i++)
            {
                // Factories whose lookup does not return Success are skipped without error.
                if(NativeMethods.MediaHandlerRegistry_GetMediaReaderFactoryAt(Handle, i, out var factory) == NativeMethods.mh_rc_t.Success)
                {
                    MediaReaderFactory factoryWrapper = new(factory);
                    factoryWrapper.IsEnabled = !factoryIds.Contains(factoryWrapper.Id);
                }
            }
        }
    }

    // implementation of IMediaReaderFactory
    class MediaReaderFactory : IMediaReaderFactory
    {
        /// <summary>
        /// Native factory handle; this wrapper never releases it.
        /// </summary>
        private nint m_handle;

        public MediaReaderFactory(nint handle)
        {
            // A zero handle is rejected, so every wrapper holds a non-zero handle.
            if (handle == IntPtr.Zero)
            {
                throw new ArgumentNullException(nameof(handle));
            }
            m_handle = handle;
        }

        // IMediaReaderFactory

        ///<inheritdoc/>
        public string Id
        {
            get
            {
                // Each read makes a native call; a null buffer gives an empty string.
                NativeMethods.Check(NativeMethods.MediaReaderFactory_GetId(m_handle, out nint buffer));
                return Utf8Strings.PtrToStringUTF8(buffer) ?? string.Empty;
            }
        }

        ///<inheritdoc/>
        public string Name
        {
            get
            {
                NativeMethods.Check(NativeMethods.MediaReaderFactory_GetName(m_handle, out nint buffer));
                return Utf8Strings.PtrToStringUTF8(buffer) ?? string.Empty;
            }
        }

        ///<inheritdoc/>
        public bool IsEnabled
        {
            get
            {
                // Reads the flag from native state each time, so changes made through another
                // wrapper of the same handle are seen.
                return NativeMethods.MediaReaderFactory_IsEnabled(m_handle);
            }
            set
            {
                // The new state goes straight to the native factory.
                NativeMethods.Check(NativeMethods.MediaReaderFactory_SetEnabled(m_handle, value));
            }
        }

        ///<inheritdoc/>
        public void Close(IImageReader reader)
        {
            // Only ImageReader instances are accepted, because their native handle is what gets
            // closed.
            if (reader is not ImageReader image_reader)
            {
                throw new ArgumentException("reader is of wrong type.");
            }
            NativeMethods.Check(NativeMethods.MediaReaderFactory_Close(m_handle, image_reader.Handle));
        }

        ///<inheritdoc/>
        public IImageReader Open(string filename)
        {
            // Same as opening with no properties, which takes the plain native open path.
            return Open(filename, null);
        }

        ///<inheritdoc/>
        public unsafe IImageReader Open(string filename, IDictionary<string, string>? properties)
        {
            // A null or empty file name is rejected before any native call.
            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentNullException(nameof(filename));
            }

            // if no props, use regular method
            var bHasProperties = (properties != null) && (properties.Count > 0);

            NativeMethods.mh_rc_t result;
            nint reader;
            HashSet<nint> allocations = new();
            if (bHasProperties)
            {
                // Keys and values are paired by position, as in the registry's property lookup.
                NativeMethods.mh_field_t[] fields = new NativeMethods.mh_field_t[properties!.Count];
                for (int i=0; i<properties.Count; i++)
                {
                    var k = Utf8Strings.StringToCoTaskMemUTF8(properties.Keys.ElementAt(i));
                    var v = Utf8Strings.StringToCoTaskMemUTF8(properties.Values.ElementAt(i));
                    fields[i].key = (char*)k;
                    fields[i].value = (char*)v;
                    allocations.Add(k);
                    allocations.Add(v);
                }
                try
                {
                    var list = new NativeMethods.mh_property_list_t();
                    // The pin lasts only for the native open call that reads the fields.
                    fixed (NativeMethods.mh_field_t* pFields = fields)
                    {
                        list.count = properties.Count;
                        list.fields = pFields;
                        result = NativeMethods.MediaReaderFactory_OpenWithProps(m_handle, filename, ref list, out reader);
                    }
                }
                finally
                {
                    // release any resources
                    foreach (var address in allocations)
                    {
                        // The UTF-8 copies are freed whether the open succeeded or threw.
                        Marshal.FreeCoTaskMem(address);
                    }
                }
            }
            else
            {
                result = NativeMethods.MediaReaderFactory_Open(m_handle, filename, out reader);
            }

            NativeMethods.Check(result);
            // The returned reader handle is wrapped; closing it goes through Close on a factory.
            return new ImageReader(reader);
        }

        // Set a callback to open a file
        public void SetOpenCallback(Callbacks.OpenFile callback)
        {
            // The callback is passed to native code; this wrapper keeps no reference to it.
            NativeMethods.Check(NativeMethods.MediaReaderFactory_SetOpenFileCallback(m_handle, callback));
        }

        // Set a callback to close a file
        public void SetReleaseCallback(Callbacks.ReleaseFile callback)
        {
            // As with the open callback, no managed reference is kept here.
            NativeMethods.Check(NativeMethods.MediaReaderFactory_SetReleaseFileCallback(m_handle, callback));
        }

        // Set a reader option
        // @param key Option Name e.g. rod
        // @param value Value
        public void SetOption(string key, string value)
        {
            // Both key and value must be non-empty, and each failure throws ArgumentNullException.
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException(nameof(key));
            }
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException(nameof(value));
            }
            NativeMethods.Check(NativeMethods.MediaReaderFactory_SetOption(m_handle, key, value));
        }
    };
}
