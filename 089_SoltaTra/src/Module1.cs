/*
 * Declares native entry points for image decoding, media-handler buffers and colour lookups, C++
 * stream and string primitives, and runtime exception and exit hooks. Alongside them sit small
 * managed helpers that native structs call into. Several helper groups keep a managed object
 * reachable from native memory by storing a GCHandle's IntPtr in the first 8 bytes of a struct: an
 * Alloc method creates the handle with a null target, Set and Get methods replace and read the
 * target, and a Free method releases it and zeroes the slot, so Alloc must come first and Free
 * last. Module startup and shutdown methods share fixed-address statics and the ach counter:
 * initialization increments it inside a finally block, and cleanup or the early unload handler
 * decrements it and calls azp only when it reaches zero.
 */
#define TRACE
internal unsafe partial class Module1{
/// <summary>
/// _OnModuleUnloadAppDomainEarly atomically swaps this from 0 to 1, so only the caller that sees 0
/// does the exit work, and ResetExitSignal puts it back to 0. FixedAddressValueType keeps each of
/// these statics at one address for the life of the domain, so native code may hold pointers to
/// them.
/// </summary>
[System.Runtime.CompilerServices.FixedAddressValueTypeAttribute] internal static int ExitSignal=default(int);
/// <summary>
/// InitProgress, ShutdownProgress, LoadProgress and RegisterProgress are each written in this class
/// only by their matching Reset method, which sets them to NotStarted.
/// </summary>
[System.Runtime.CompilerServices.FixedAddressValueTypeAttribute] internal static b.Progress InitProgress=default(b.Progress);
[System.Runtime.CompilerServices.FixedAddressValueTypeAttribute] internal static b.Progress ShutdownProgress=default(b.Progress);
/// <summary>
/// While this is 0 the early unload handler skips both the ExitSignal exchange and the counter
/// decrement. ResetExitHandlerCount sets it to 0.
/// </summary>
[System.Runtime.CompilerServices.FixedAddressValueTypeAttribute] internal static int ExitHandlerCount;
/// <summary>
/// Cleared to false by ResetManagedStartup.
/// </summary>
[System.Runtime.CompilerServices.FixedAddressValueTypeAttribute] internal static bool IsManagedStartup=default(bool);
[System.Runtime.CompilerServices.FixedAddressValueTypeAttribute] internal static b.Progress LoadProgress=default(b.Progress);
[System.Runtime.CompilerServices.FixedAddressValueTypeAttribute] internal static b.Progress RegisterProgress=default(b.Progress);
/// <summary>
/// _initatexit_app_domain sets both this and __onexitbegin_app_domain to the same encoded pointer
/// to a 256-byte block. Begin equal to end means the list holds no entries yet.
/// </summary>
[System.Runtime.CompilerServices.FixedAddressValueTypeAttribute] internal static delegate*<void>* __onexitend_app_domain;
/// <summary>
/// Read by __sti__JIT_Startup_in__ModuleManagedInit as a GCHandle IntPtr when non-null, and set to
/// null by _AllocJITStartupData before bab runs.
/// </summary>
[System.Runtime.CompilerServices.FixedAddressValueTypeAttribute] internal static void* AppDomainStoredValue;
/// <summary>
/// Nesting depth for startup data. _NestedInitialization resets it to 0 when no data exists and
/// then increments it. _DecrementNestedInitialization calls bad() when it returns to 0, so
/// increments and decrements must be paired.
/// </summary>
[System.Runtime.CompilerServices.FixedAddressValueTypeAttribute] internal static int InitializationDepth;
/// <summary>
/// Set to 32 alongside the 256-byte block; on a 64-bit process, 256 bytes hold 32 function pointers
/// of 8 bytes each.
/// </summary>
[System.Runtime.CompilerServices.FixedAddressValueTypeAttribute] internal static ulong __exit_list_size_app_domain;
/// <summary>
/// Holds the value returned by EncodePointer, not a raw address, so it must pass through
/// DecodePointer before it is dereferenced.
/// </summary>
[System.Runtime.CompilerServices.FixedAddressValueTypeAttribute] internal static delegate*<void>* __onexitbegin_app_domain;
/// <summary>
/// Reverses EncodePointer within the same process. The exit-list fields filled by _initatexit_m and
/// _initatexit_app_domain are encoded, so turning them back into usable addresses requires this
/// call.
/// </summary>
[System.Runtime.InteropServices.DllImportAttribute("KERNEL32.dll", EntryPoint = "DecodePointer")] [System.Security.SecurityCriticalAttribute] [System.Security.SuppressUnmanagedCodeSecurityAttribute] [System.Runtime.ConstrainedExecution.ReliabilityContractAttribute(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
public static extern void* DecodePointer(void* _Ptr);
/// <summary>
/// Both _initatexit methods call this on the AllocHGlobal result and store only the encoded value.
/// </summary>
[System.Runtime.InteropServices.DllImportAttribute("KERNEL32.dll", EntryPoint = "EncodePointer")] [System.Runtime.ConstrainedExecution.ReliabilityContractAttribute(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)] [System.Security.SuppressUnmanagedCodeSecurityAttribute] [System.Security.SecurityCriticalAttribute]
public static extern void* EncodePointer(void* _Ptr);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern ulong fread(void* p0, ulong p1, ulong p2, _iobuf* p3);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void* AllocateBlock(ulong p0);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void delete(void* p0, ulong p1);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void delete(void* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe int fseek(_iobuf* p0, int p1, int p2);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void ThrowLengthError(sbyte* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void ThrowOutOfRange(sbyte* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe int fclose(_iobuf* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe int _wfopen_s(_iobuf** p0, char* p1, char* p2);
/// <summary>
/// Raw allocator behind AllocateBytes for requests under 4096 bytes, and behind the fixed-size
/// reader objects in the two Create methods.
/// </summary>
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void* @new(ulong p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void _invoke_watson(char* p0, char* p1, char* p2, uint p3, ulong p4);
/// <summary>
/// Overlap-safe copy. MoveChars passes a byte count directly, and MoveWideChars passes the char
/// count doubled because each char is 2 bytes.
/// </summary>
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void* memmove(void* p0, void* p1, ulong p2);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void ReleaseBlock(void* p0, ulong p1);
/// <summary>
/// The single-argument form is what FreeNativeBuffer calls with the pointer read from the buffer
/// struct's first field.
/// </summary>
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void ReleaseBlock(void* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void __std_exception_destroy(__std_exception_data* p0);
/// <summary>
/// OpenImageFile rejects FIT_BITMAP images when this returns less than 8.
/// </summary>
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe uint FreeImage_GetBPP(FIBITMAP* p0);
/// <summary>
/// LoadWithFreeImage calls this first, passing 0 as the second argument. It falls back to
/// FreeImage_GetFIFFromFilenameU when the result is FIF_UNKNOWN.
/// </summary>
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe FREE_IMAGE_FORMAT FreeImage_GetFileTypeU(char* p0, int p1);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void TIFFClose(tiff* p0);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe byte* GetBufferData(calnera.mediahandler.DataBuffer* p0);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe ulong GetBufferSize(calnera.mediahandler.DataBuffer* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe uint FreeImage_GetWidth(FIBITMAP* p0);
/// <summary>
/// ReleaseTiffOperations calls this after any unload, whether or not a bitmap was held.
/// </summary>
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern void FreeImage_DeInitialise();
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe int TIFFReadScanline(tiff* p0, void* p1, uint p2, ushort p3);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe byte* FreeImage_GetScanLine(FIBITMAP* p0, int p1);
/// <summary>
/// A non-zero result means the format can be read. When it is 0, LoadWithFreeImage returns null
/// without attempting a load.
/// </summary>
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern int FreeImage_FIFSupportsReading(FREE_IMAGE_FORMAT p0);
/// <summary>
/// Second detection step in LoadWithFreeImage, reached only when detection from the file content
/// gave FIF_UNKNOWN.
/// </summary>
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe FREE_IMAGE_FORMAT FreeImage_GetFIFFromFilenameU(char* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe tiff* TIFFOpenW(char* p0, sbyte* p1);
/// <summary>
/// Applied in place as the last step of OpenImageFile, after the type checks pass.
/// </summary>
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe int FreeImage_FlipVertical(FIBITMAP* p0);
/// <summary>
/// LoadWithFreeImage passes through the detected format and the caller's flag; OpenImageFile always
/// supplies 0.
/// </summary>
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe FIBITMAP* FreeImage_LoadU(FREE_IMAGE_FORMAT p0, char* p1, int p2);
/// <summary>
/// ReleaseTiffOperations calls this only for a non-null bitmap and then nulls the stored pointer,
/// so a second release finds null and unloads nothing.
/// </summary>
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void FreeImage_Unload(FIBITMAP* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe uint FreeImage_GetHeight(FIBITMAP* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe FIBITMAP* FreeImage_AllocateT(FREE_IMAGE_TYPE p0, int p1, int p2, int p3, uint p4, uint p5, uint p6);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern void FreeImage_Initialise(int p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe byte* FreeImage_GetBits(FIBITMAP* p0);
/// <summary>
/// Its result drives the switch in OpenImageFile that accepts or rejects the loaded bitmap.
/// </summary>
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe FREE_IMAGE_TYPE FreeImage_GetImageType(FIBITMAP* p0);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe calnera.mediahandler.DataBuffer* ConstructDataBuffer(calnera.mediahandler.DataBuffer* p0, calnera.mediahandler.PixelType p1);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void DestroyDataBuffer(calnera.mediahandler.DataBuffer* p0);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe uint GetBufferWidth(calnera.mediahandler.DataBuffer* p0);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe calnera.mediahandler.PixelType GetBufferPixelType(calnera.mediahandler.DataBuffer* p0);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe byte* AllocateBufferData(calnera.mediahandler.DataBuffer* p0, uint p1, uint p2, uint p3, calnera.mediahandler.PixelType p4);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe calnera.mediahandler.ColorSettingsLookup* ConstructColorSettingsLookup(calnera.mediahandler.ColorSettingsLookup* p0);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe calnera.mediahandler.ImageReaderScopeInfo* ConstructScopeInfo(calnera.mediahandler.ImageReaderScopeInfo* p0);
/// <summary>
/// DestroyImageReader forwards here after a pointer cast, so an ImageReader is torn down through
/// the MediaReader path.
/// </summary>
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void DestroyMediaReader(calnera.mediahandler.MediaReader* p0);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe calnera.mediahandler.MediaReaderFactory* ConstructMediaReaderFactory(calnera.mediahandler.MediaReaderFactory* p0, calnera.mediahandler.Creator* p1);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void DestroyMediaReaderFactory(calnera.mediahandler.MediaReaderFactory* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void* __RTDynamicCast(void* p0, int p1, void* p2, void* p3, int p4);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern int __CxxQueryExceptionSize();
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe calnera.mediahandler.IntBGRA* ConstructIntBGRA(calnera.mediahandler.IntBGRA* p0, int p1);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe calnera.mediahandler.IntBGRA* ConstructIntBGRA(calnera.mediahandler.IntBGRA* p0);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe calnera.mediahandler.IntBGRA* ResetIntBGRA(calnera.mediahandler.IntBGRA* p0);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe calnera.mediahandler.IntBGRA* ConstructIntBGRA(calnera.mediahandler.IntBGRA* p0, int p1, int p2, int p3);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void SetLookupByteColors(calnera.mediahandler.ColorSettingsLookup* p0, byte p1, byte p2, calnera.mediahandler.IntBGRA p3, calnera.mediahandler.IntBGRA p4);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void SetLookupColors(calnera.mediahandler.ColorSettingsLookup* p0, ushort p1, ushort p2, calnera.mediahandler.IntBGRA p3, calnera.mediahandler.IntBGRA p4);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void SetLookupRange(calnera.mediahandler.ColorSettingsLookup* p0, ushort p1, ushort p2);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void SetLookupLimits(calnera.mediahandler.ColorSettingsLookup* p0, ushort p1, ushort p2);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void SetLookupSingleColor(calnera.mediahandler.ColorSettingsLookup* p0, ushort p1, ushort p2, calnera.mediahandler.IntBGRA p3);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void SetLookupGradient(calnera.mediahandler.ColorSettingsLookup* p0, ushort p1, ushort p2, calnera.mediahandler.IntBGRA p3, calnera.mediahandler.IntBGRA p4);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe int __CxxDetectRethrow(void* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);
/// <summary>
/// Reverses 4-byte elements in the range given by two pointers. ReverseInts uses it because int is
/// 4 bytes.
/// </summary>
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void __std_reverse_trivially_swappable_4(void* p0, void* p1);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void CopyBufferRegion(calnera.mediahandler.DataBuffer* p0, calnera.mediahandler.DataBuffer* p1, calnera.mediahandler.Rect* p2);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute] [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
internal static extern unsafe bool IsStreamGood(std.ios_base* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe int GetStreamState(std.ios_base* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe long StreamWidth(std.ios_base* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe long StreamWidth(std.ios_base* p0, long p1);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void DestroyOutputStream(std.fn* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void DestroyStreamBuffer(std.bs* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void DestroyStreamIos(std.ga* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe std.fn* FlushStream(std.fn* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe std.fn* PutChar(std.fn* p0, sbyte p1);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe std.fn* ConstructOutputStream(std.fn* p0, std.bs* p1, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p2, int p3);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe sbyte* BufferPutBase(std.bs* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void SetPutArea(std.bs* p0, sbyte* p1, sbyte* p2, sbyte* p3);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe sbyte* BufferPutPointer(std.bs* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void SetGetArea(std.bs* p0, sbyte* p1, sbyte* p2, sbyte* p3);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void BumpPutPointer(std.bs* p0, int p1);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe sbyte* BufferPutEnd(std.bs* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe sbyte* BufferGetBegin(std.bs* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe sbyte* BufferGetPointer(std.bs* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe sbyte* BufferGetEnd(std.bs* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe long PutChars(std.bs* p0, sbyte* p1, long p2);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe int PutBufferChar(std.bs* p0, sbyte p1);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe std.ga* ConstructStreamIos(std.ga* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe sbyte WidenChar(std.ga* p0, sbyte p1);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe sbyte FillChar(std.ga* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe std.bs* GetStreamBuffer(std.ga* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void SetStreamState(std.ga* p0, int p1, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool p2);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void FinishOutput(std.fn* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void SetPutArea(std.bs* p0, sbyte* p1, sbyte* p2);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe std.bs* ConstructStreamBuffer(std.bs* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe std.fn* GetTiedStream(std.ga* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe sbyte* BufferCurrent(std.bs* p0);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe uint GetBufferHeight(calnera.mediahandler.DataBuffer* p0);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe ushort GetBufferChannels(calnera.mediahandler.DataBuffer* p0);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe calnera.mediahandler.SparseFileRegion* ConstructSparseFileRegion(calnera.mediahandler.SparseFileRegion* p0);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void DestroySparseFileRegionTransform(calnera.mediahandler.SparseFileRegionTransform* p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe int MultiByteToWideChar(uint p0, uint p1, sbyte* p2, int p3, char* p4, int p5);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern int CurrentExceptionCount();
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern unsafe void* _getFiberPtrId();
/// <summary>
/// _exit_callback_and_cleanup calls this only when acj is set, then immediately marks the native
/// startup state as uninitialized.
/// </summary>
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern void _cexit();
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern void Sleep(uint p0);
[System.Runtime.InteropServices.DllImportAttribute("", EntryPoint = "", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)] [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern void abort();
[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.Unmanaged)] [System.Security.SuppressUnmanagedCodeSecurityAttribute]
internal static extern void __security_init_cookie();
 /// <summary>
 /// Reads the reader pointer as a handle slot and indexes the series list obtained through
 /// GetSeriesList. An index outside 0 to Count-1 makes the List indexer throw
 /// ArgumentOutOfRangeException, and a handle whose target is null causes a NullReferenceException.
 /// </summary>
 internal unsafe static calnera.mediahandler.LeiSeries GetSeriesAt(calnera.mediahandler.AlrinorLCSFileReader* t, int index){ return GetSeriesList((msclr.bl *)t)[index];}
/// <summary>
/// Counts whichever list was last stored through SetSeriesList, so after RemoveUnusableSeries it
/// counts only the series that were kept.
/// </summary>
internal unsafe static int GetSeriesCount(calnera.mediahandler.AlrinorLCSFileReader* t) { return GetSeriesListConst((msclr.bl *)t).Count;}
/// <summary>
/// Returns a multiplier for a length unit name; the factors match converting each unit to
/// micrometres (m 1,000,000, cm 10,000, mm 1,000, nm 0.001). Matching is exact and case-sensitive,
/// so "MM", " mm" and "um" all fall through to 1.0. For example, 2.5 in "mm" times the factor gives
/// 2500.
/// </summary>
internal static double getUnitFactor(string unit) {
			// Null is checked first because calling Equals on a null string reference would throw
			// NullReferenceException.
			if (unit == null)
				return 1.0;
			if (unit.Equals("m"))
				return 1000000.0;
			if (unit.Equals("cm"))
				return 10000.0;
			if (unit.Equals("mm"))
				return 1000.0;
			if (unit.Equals("nm"))
				return 0.001;
			// Any name not listed above returns 1.0, so a caller cannot tell an unrecognised unit
			// from one that needs no scaling.
			return 1.0;
		}
/// <summary>
/// Builds a new list rather than removing entries in place, because the foreach over the live list
/// may not modify it. It keeps series that have at least one image file and are not RGB, in their
/// original order. Example: A with 0 files, B RGB with 4 files and C non-RGB with 3 files yields a
/// list holding only C.
/// </summary>
internal unsafe static void RemoveUnusableSeries(calnera.mediahandler.AlrinorLCSFileReader* t) {
			// Capacity is preset to the current count, the most entries the filtered list can ever
			// hold, so Add never has to grow the backing array.
			System.Collections.Generic.List <calnera.mediahandler.LeiSeries> list =new System.Collections.Generic.List <calnera.mediahandler.LeiSeries>(GetSeriesListConst((msclr.bl *)t).Count);
			foreach (calnera.mediahandler.LeiSeries serie in GetSeriesList((msclr.bl *)t))
			{
				// The && short-circuits, so IsRGB is read only for series that have at least one
				// image file.
				if (serie.ImageFiles.Count > 0 &&
				    !serie.IsRGB)
				{
					list.Add(serie);
				}
			}

			// Replaces the handle's target with the new list. The old list object is left
			// unchanged, and any reference taken from it earlier still sees every series.
			SetSeriesList((msclr.bl *)t, list);
		}
 /// <summary>
 /// Reads the pointer held in the first 8 bytes of t and passes it to ReleaseBlock. The slot in t
 /// is not changed.
 /// </summary>
 internal unsafe static void FreeNativeBuffer(msclr.interop.details.bi* t) { ReleaseBlock(*(void**)t);}
 /// <summary>
 /// Rebuilds the GCHandle from the IntPtr in the first 8 bytes of t and casts its target to string.
 /// A null target returns null, and a target of another type makes the cast throw
 /// InvalidCastException.
 /// </summary>
 [System.Security.SecuritySafeCritical] internal unsafe static string GetStringHandleTarget(msclr.bk* t) { System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.FromIntPtr(new System.IntPtr(*(long*)t)); return (string)handle.Target;}
/// <summary>
/// Changes only the handle's target. The IntPtr in t stays the same, so nothing is allocated or
/// needs freeing, and t is returned so calls can be chained.
/// </summary>
[System.Diagnostics.DebuggerStepThroughAttribute,System.Security.SecurityCriticalAttribute] internal unsafe static msclr.bk* SetStringHandleTarget(msclr.bk* t, string x) { System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.FromIntPtr(new System.IntPtr(*(long*)t)); handle.Target = x; return t;}
/// <summary>
/// Frees the handle, then zeroes the slot. GCHandle.FromIntPtr on that zero throws
/// InvalidOperationException, so any later Get, Set or Free needs a fresh AllocStringHandle first.
/// </summary>
[System.Security.SecurityCriticalAttribute,System.Diagnostics.DebuggerStepThroughAttribute] internal unsafe static void FreeStringHandle(msclr.bk* t) { System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.FromIntPtr(new System.IntPtr(*(long*)t)); handle.Free(); *(long*)t = 0L;}
/// <summary>
/// Allocates a normal, unpinned handle with a null target and writes its IntPtr into the first 8
/// bytes of t. Whatever value the slot held before is overwritten, and SetStringHandleTarget
/// supplies the real target afterwards.
/// </summary>
[System.Security.SecuritySafeCriticalAttribute,System.Diagnostics.DebuggerStepThroughAttribute] internal unsafe static msclr.bk* AllocStringHandle(msclr.bk* t) { *(long*)t = (long)System.Runtime.InteropServices.GCHandle.ToIntPtr(System.Runtime.InteropServices.GCHandle.Alloc(null)); return t;}
 /// <summary>
 /// Same body as GetSeriesList: both decode the same slot and return the live list object, so a
 /// caller can still modify it through either method.
 /// </summary>
 [System.Security.SecuritySafeCritical] internal unsafe static System.Collections.Generic.List<calnera.mediahandler.LeiSeries> GetSeriesListConst(msclr.bl* t) { System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.FromIntPtr(new System.IntPtr(*(long*)t)); return (System.Collections.Generic.List<calnera.mediahandler.LeiSeries>)handle.Target;}
 [System.Security.SecuritySafeCritical] internal unsafe static System.Collections.Generic.List<calnera.mediahandler.LeiSeries> GetSeriesList(msclr.bl* t) { System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.FromIntPtr(new System.IntPtr(*(long*)t)); return (System.Collections.Generic.List<calnera.mediahandler.LeiSeries>)handle.Target;}
[System.Security.SecurityCriticalAttribute,System.Diagnostics.DebuggerStepThroughAttribute] internal unsafe static msclr.bl* SetSeriesList(msclr.bl* t, System.Collections.Generic.List<calnera.mediahandler.LeiSeries> x) { System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.FromIntPtr(new System.IntPtr(*(long*)t)); handle.Target = x; return t;}
/// <summary>
/// Frees the series-list handle and zeroes the slot. After this, GetSeriesAt, GetSeriesCount and
/// RemoveUnusableSeries all fail until AllocSeriesListHandle runs again.
/// </summary>
[System.Diagnostics.DebuggerStepThroughAttribute,System.Security.SecurityCriticalAttribute] internal unsafe static void FreeSeriesListHandle(msclr.bl* t) { System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.FromIntPtr(new System.IntPtr(*(long*)t)); handle.Free(); *(long*)t = 0L;}
/// <summary>
/// Must run before any series-list Get or Set, since those decode whatever IntPtr is in the slot.
/// The list stays null until SetSeriesList stores one.
/// </summary>
[System.Diagnostics.DebuggerStepThroughAttribute,System.Security.SecuritySafeCriticalAttribute] internal unsafe static msclr.bl* AllocSeriesListHandle(msclr.bl* t) { *(long*)t = (long)System.Runtime.InteropServices.GCHandle.ToIntPtr(System.Runtime.InteropServices.GCHandle.Alloc(null)); return t;}
 /// <summary>
 /// Returns afn's result for the same object viewed as another pointer type. OpenImageFile uses it
 /// to put the file name into its exception messages.
 /// </summary>
 internal unsafe static char* GetWideCString(std.be* t) { return afn((std.bq *)t);}
 /// <summary>
 /// These four destroy methods have empty bodies, so calling them in any order, or not at all, has
 /// no effect.
 /// </summary>
 internal unsafe static void DestroyWideAllocator(std.bp* t) {}
 internal unsafe static void DestroyCharAllocator(std.br* t) {}
internal unsafe static void DestroyWideStorage(std.bq._Bxty* t) {}
internal unsafe static void DestroyCharStorage(std.bj._Bxty* t) {}
/// <summary>
/// Adds one slot to the requested capacity, checks the count against the limit (calling adm when
/// above it), allocates two bytes per char and then restores *_Capacity. Example: a capacity of 10
/// becomes 11 chars, AllocateBytes receives 22 bytes, and *_Capacity reads 10 again on return.
/// </summary>
internal unsafe static char* AllocateWideChars(std.bu* _Al, ulong* _Capacity) { *_Capacity = *_Capacity + 1; ulong _Count = *_Capacity; if (_Count > 9223372036854775807ul) { adm();}char* _Ptr = (char*)AllocateBytes(_Count * 2ul);*_Capacity = *_Capacity - 1; return _Ptr;}
/// <summary>
/// Copies the pointer value only; the chars it points to are not copied.
/// </summary>
internal unsafe static void AssignWidePointer(char** _Obj,char** t) { *_Obj = *t;}
/// <summary>
/// Uses the same add-one-then-restore pattern with one byte per char and no limit check: a capacity
/// of 15 requests 16 bytes. A capacity of 0 still requests 1 byte, so the zero-size null case in
/// AllocateBytes is never reached from here.
/// </summary>
internal unsafe static sbyte* AllocateChars(std.bt* _Al, ulong* _Capacity) { *_Capacity = *_Capacity + 1; void* _Ptr = AllocateBytes(*_Capacity);*_Capacity = *_Capacity - 1; return (sbyte*)_Ptr;}
internal unsafe static void AssignCharPointer(sbyte** _Obj,sbyte** t) { *_Obj = *t;}
 /// <summary>
 /// These max-size methods return constants and ignore their argument, so the limit is the same for
 /// every object of a given type.
 /// </summary>
 internal unsafe static ulong WideStringMaxSize(std.be* t) { return 9223372036854775806ul;}
 internal unsafe static ulong StringMaxSize(std.bd* t) { return 9223372036854775807ul;}
 /// <summary>
 /// Copies _Count bytes with memmove, so the ranges may overlap, and returns the destination
 /// _First1.
 /// </summary>
 internal unsafe static sbyte* MoveChars(sbyte* _First1, sbyte* _First2, ulong _Count) { memmove(_First1,_First2, _Count); return _First1;}
internal unsafe static void* AllocateBytes(ulong _Bytes) { if (_Bytes == 0) { return(null);}  if (_Bytes >= 4096) { return agl(_Bytes);}  return @new(_Bytes);}
/// <summary>
/// Ignores the format and writes the message as one trace line. Trace.WriteLine is compiled only
/// when TRACE is defined, which the #define at the top of this file ensures. new string(sbyte*)
/// reads up to the first zero byte using the system code page.
/// </summary>
internal unsafe static void LogFreeImageMessage(FREE_IMAGE_FORMAT fif, sbyte* message) { System.Diagnostics.Trace.WriteLine(new string(message));}
/// <summary>
/// Unloads the bitmap held in the first field of t, if any, and nulls that field.
/// FreeImage_DeInitialise is called in every case, including when t held no bitmap.
/// </summary>
internal unsafe static void ReleaseTiffOperations(AlrinorLCSTiffOperations* t) {FIBITMAP* bitmap=*(FIBITMAP**)t;if (bitmap != null){FreeImage_Unload(bitmap);*(FIBITMAP**)t = null;}FreeImage_DeInitialise();}
 /// <summary>
 /// Detects the format from the file content first and from the file name second. It returns null
 /// when both give FIF_UNKNOWN or when FreeImage cannot read the detected format. Otherwise it
 /// returns FreeImage_LoadU's result as is, which may itself be null.
 /// </summary>
 internal unsafe static FIBITMAP* LoadWithFreeImage(AlrinorLCSTiffOperations* t, char* filename, int flag) { FREE_IMAGE_FORMAT fifid = FreeImage_GetFileTypeU(filename, 0);if (fifid == FREE_IMAGE_FORMAT.FIF_UNKNOWN) {fifid = FreeImage_GetFIFFromFilenameU(filename); if (fifid == FREE_IMAGE_FORMAT.FIF_UNKNOWN) { return null;}}			if (FreeImage_FIFSupportsReading(fifid) != 0)			{				return FreeImage_LoadU(fifid, filename, flag);			}		return null;}
 /// <summary>
 /// Stores the loaded bitmap into the first field of t before any checks, so after an
 /// unsupported-type throw the bitmap is still held and ReleaseTiffOperations can unload it. A null
 /// from LoadWithFreeImage triggers a second attempt through agr with the same name. Only when both
 /// return null does it throw "Can not open" with the file name.
 /// </summary>
 internal unsafe static void OpenImageFile(AlrinorLCSTiffOperations* t, std.be* @file) {FIBITMAP* loaded;char* fileName;fileName = afn((std.bq *)@file); loaded = LoadWithFreeImage(t, fileName, 0);*(FIBITMAP**)t = loaded; if (loaded == null) {fileName = afn((std.bq *)@file); *(FIBITMAP**)t = agr(t, fileName);}if (*(FIBITMAP**)t == null) {throw new System.Exception("Can not open " + new string(GetWideCString(@file)));}FREE_IMAGE_TYPE type = FreeImage_GetImageType(*(FIBITMAP**)t);

			// Accepted types are FIT_BITMAP at 8 bits per pixel or more, plus the 16-bit, 32-bit,
			// float and RGB(A) types listed. FIT_UNKNOWN, FIT_DOUBLE, FIT_COMPLEX and every type
			// not named throw.
			switch (type)
			{
				case FREE_IMAGE_TYPE.FIT_BITMAP:
				{
					// Standard image type: 1, 4, 8, 16, 24, 32 bpp.
					if (FreeImage_GetBPP(*(FIBITMAP**)t) < 8)
					{
						// A 1-bit or 4-bit bitmap throws here, while an 8-bit one reaches the
						// break and passes.
						throw new System.Exception("Unsupported image type found: " + new string(GetWideCString(@file)));
					}
				}
					break;
				case FREE_IMAGE_TYPE.FIT_RGB16:
				case FREE_IMAGE_TYPE.FIT_RGBA16:
				case FREE_IMAGE_TYPE.FIT_RGBAF:
				case FREE_IMAGE_TYPE.FIT_RGBF:
				case FREE_IMAGE_TYPE.FIT_UINT16:
				case FREE_IMAGE_TYPE.FIT_UINT32:
				case FREE_IMAGE_TYPE.FIT_INT16:
				case FREE_IMAGE_TYPE.FIT_INT32:
				case FREE_IMAGE_TYPE.FIT_FLOAT:
					break;
				case FREE_IMAGE_TYPE.FIT_UNKNOWN:		// unknown type
				case FREE_IMAGE_TYPE.FIT_DOUBLE:
				case FREE_IMAGE_TYPE.FIT_COMPLEX:   	// complex number
				// default makes any FREE_IMAGE_TYPE value not named in the cases above throw
				// rather than pass.
				default:
				{
					throw new System.Exception("Unsupported image type found: " + new string(GetWideCString(@file)));
				}
			}
			// The flip runs only after the type check succeeds, so rejected images are never
			// flipped. FreeImage stores scanlines bottom-up, so afterwards FreeImage_GetScanLine
			// at index 0 returns the image's top row.
			FreeImage_FlipVertical(*(FIBITMAP**)t);
		}
/// <summary>
/// Forwards to TidyNodeList by reinterpreting t, so the node list must sit at the start of the
/// object.
/// </summary>
internal unsafe static void DestroyNodeList(std.bf* t) {TidyNodeList((std.bn *)t);}
internal unsafe static void DestroyImageReader(calnera.mediahandler.ImageReader* t) {DestroyMediaReader((calnera.mediahandler.MediaReader *)t);}
 /// <summary>
 /// Returns true for every reader and never reads t, so this check accepts every file.
 /// </summary>
 [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] internal unsafe static bool IsSupported(calnera.mediahandler.AlrinorReader* t) { return true;}
internal unsafe static void DestroyIntegerBuffer(std.dr* t) {aik(t);}
internal unsafe static void TidyNodeList(std.bn* t) {aie((std.bw *)t, (std.bx *)t);}
/// <summary>
/// Self-assignment is caught first so that afr, which runs on t before afs reads _Right, never acts
/// on the source of the copy.
/// </summary>
internal unsafe static std.bd* AssignString(std.bd* t, std.bd* _Right) { if (t == _Right) { return t;}  afr(t); afs(t, _Right); return t;}
internal unsafe static ulong PairVectorMaxSize(std.dq* t) {return 576460752303423487ul;}
/// <summary>
/// Stores ajf's result in the list's first field. InsertNode later reads that same field as the
/// node it passes to ayf.
/// </summary>
internal unsafe static void InitializeNodeList(std.bn* t) {*(void**)t = ajf((std.bx *)t);}
internal unsafe static void CopyConstructWideString(std.be* _Obj, std.be* t) { aff(_Obj, t);}
 internal unsafe static void CopyNodePointer(std.ce** _Obj,std.ce** t) { *_Obj = *t;}
 internal unsafe static ulong NodeListMaxSize(std.bn* t) { return 192153584101141162ul;}
internal unsafe static void StoreNodePointer(std.ce** _Obj,std.ce** t) { *_Obj = *t;}
internal unsafe static calnera.mediahandler.MediaReader* CreateAlrinorReader(calnera.mediahandler.AlrinorReaderFactory* t, std.be* fileName) { calnera.mediahandler.AlrinorReader* reader = null; calnera.mediahandler.AlrinorReader* memory = (calnera.mediahandler.AlrinorReader*) @new(40ul);bool constructed = false;try { if (memory != null) {  reader = ahf(memory);}  constructed = true;} finally { if(!constructed) { delete((void*)memory,40ul);}} ahl(reader, fileName); return (calnera.mediahandler.MediaReader*)reader;}
 internal unsafe static void AssignContentTypeInfo(calnera.mediahandler.ContentTypeInfo** _Obj,calnera.mediahandler.ContentTypeInfo** t) { *_Obj = *t;}
 internal unsafe static ulong IntegerVectorMaxSize(std.ea* t) { return 2305843009213693951ul;}
 /// <summary>
 /// Copies _Count chars, passing memmove a byte count of twice _Count: 5 chars move 10 bytes.
 /// </summary>
 internal unsafe static char* MoveWideChars(char* _First1, char* _First2, ulong _Count) { memmove(_First1,_First2, _Count * 2ul); return _First1;}
 /// <summary>
 /// Compares _Count chars, not bytes, and returns a value less than, equal to or greater than 0, as
 /// wmemcmp does.
 /// </summary>
 internal unsafe static int CompareWideChars(char* _First1, char* _First2, ulong _Count) { return wmemcmp(_First1, _First2, _Count);}
 /// <summary>
 /// Reverses the ints from _First up to, but not including, _Last in place.
 /// </summary>
 internal unsafe static void ReverseInts(int* _First,int* _Last) { __std_reverse_trivially_swappable_4((void*)_First, (void*)_Last);}
 internal unsafe static void DestroyShortVector(std.eg* t) {alk(t);}
 internal unsafe static void DestroyWideVector(std.bm* t) {all(t);}
 internal unsafe static void DestroyPairAllocator(std.ej* t) {}
 internal unsafe static ulong ShortVectorMaxSize(std.eg* t) { return 4611686018427387903ul;}
 internal unsafe static ulong WideVectorMaxSize(std.bm* t) { return 4611686018427387903ul;}
 /// <summary>
 /// Empty body: every level and both strings are discarded.
 /// </summary>
 internal unsafe static void IgnoreLogMessage(mh_log_level A_0, sbyte* A_1, sbyte* A_2) {}
 /// <summary>
 /// Uses the same handle pattern as the string slot, applied to LIFFileHandler. The first 8 bytes
 /// of t hold the GCHandle IntPtr, and the cast throws InvalidCastException if some other type was
 /// stored.
 /// </summary>
 [System.Security.SecuritySafeCriticalAttribute] internal unsafe static SoltaTra.LIF.LIFFileHandler GetFileHandler(msclr.er* t) { System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.FromIntPtr(new System.IntPtr(*(long*)t)); return (SoltaTra.LIF.LIFFileHandler)handle.Target;}
[System.Security.SecurityCriticalAttribute,System.Diagnostics.DebuggerStepThroughAttribute] internal unsafe static msclr.er* SetFileHandler(msclr.er* t, SoltaTra.LIF.LIFFileHandler x) { System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.FromIntPtr(new System.IntPtr(*(long*)t)); handle.Target = x; return t;}
/// <summary>
/// Frees the handle and zeroes the slot, so GetFileHandler afterwards fails in GCHandle.FromIntPtr
/// until AllocFileHandlerHandle runs again.
/// </summary>
[System.Diagnostics.DebuggerStepThroughAttribute,System.Security.SecurityCriticalAttribute] internal unsafe static void FreeFileHandlerHandle(msclr.er* t) { System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.FromIntPtr(new System.IntPtr(*(long*)t)); handle.Free(); *(long*)t = 0L;}
/// <summary>
/// Must run before Get, Set or Free for the file handler. The new handle's target stays null until
/// SetFileHandler stores one.
/// </summary>
[System.Security.SecuritySafeCriticalAttribute,System.Diagnostics.DebuggerStepThroughAttribute] internal unsafe static msclr.er* AllocFileHandlerHandle(msclr.er* t) { *(long*)t = (long)System.Runtime.InteropServices.GCHandle.ToIntPtr(System.Runtime.InteropServices.GCHandle.Alloc(null)); return t;}
 internal unsafe static void DestroyRecordVector(std.bo* t) {anp(t);}
 internal unsafe static void AssignRecordPointer(std.ca** _Obj,std.ca** t) { *_Obj = *t;}
 internal unsafe static void CopyRecordPointer(std.ca** _Obj,std.ca** t) { *_Obj = *t;}
 internal unsafe static void StoreRecordPointer(std.ca** _Obj,std.ca** t) { *_Obj = *t;}
/// <summary>
/// Same ownership rule as CreateAlrinorReader, here with a 16-byte object: memory is freed only if
/// construction throws.
/// </summary>
internal unsafe static calnera.mediahandler.MediaReader* CreateLifReader(SoltaTra.LIF.AlrinorLIFReaderFactory* t, std.be* fileName) { SoltaTra.LIF.AlrinorLIFReader* reader = null; SoltaTra.LIF.AlrinorLIFReader* memory = (SoltaTra.LIF.AlrinorLIFReader*) @new(16ul);bool constructed = false;try { if (memory != null) {  reader = amt(memory);}  constructed = true;} finally { if(!constructed) { delete((void*)memory,16ul);}} amw(reader, fileName); return (calnera.mediahandler.MediaReader*)reader;}
 internal unsafe static void DestroyRefCount(std._Ref_count_base* t) {}
 /// <summary>
 /// Returns null for any type_info, so a caller asking this object for a deleter never receives
 /// one.
 /// </summary>
 internal unsafe static void* GetDeleter(std._Ref_count_base* t, type_info* A_0) { return null;}
/// <summary>
/// All four of these destroy methods tidy through TidyElementList or TidyEntryList by
/// reinterpreting t, so the list must sit at the start of each object.
/// </summary>
internal unsafe static void DestroyEntryListOwner(std.fj* t) {TidyEntryList((std.fv *)t);}
internal unsafe static void DestroyElementListOwner(std.fk* t) {TidyElementList((std.fr *)t);}
internal unsafe static void DestroyElementOrder(omemetadata.OmeXmlElementOrder* t) {TidyElementList((std.fr *)t);}
internal unsafe static void DestroyXmlWriter(omemetadata.OmeXmlWriter* t) {TidyElementList((std.fr *)t);}
internal unsafe static void TidyElementList(std.fr* t) {asa((std.gc *)t, (std.gh *)t);}
internal unsafe static void PushBackString(std.fs* t, std.bd* _Val) { asc(t, _Val);}
internal unsafe static void TidyEntryList(std.fv* t) {ase((std.ge *)t, (std.gj *)t);}
internal unsafe static void DestroyBlockVector(std.fx* t) {asw(t);}
/// <summary>
/// Uses the same self-assignment guard as AssignString, with afp clearing the target before afq
/// copies.
/// </summary>
internal unsafe static std.be* AssignWideString(std.be* t, std.be* _Right) { if (t == _Right) { return t;}  afp(t); afq(t, _Right); return t;}
 /// <summary>
 /// Writes _Pnode into the iterator's first field and returns t; nothing from _Plist is stored in
 /// it.
 /// </summary>
 internal unsafe static std.gn* ConstructElementIterator(std.gn* t, std.gb* _Pnode,std.gc* _Plist) { *(std.gb**)t = _Pnode; return t;}
 internal unsafe static std.go* ConstructEntryIterator(std.go* t, std.gd* _Pnode,std.ge* _Plist) { *(std.gd**)t = _Pnode; return t;}
 internal unsafe static ulong BlockVectorMaxSize(std.fx* t) { return 144115188075855871ul;}
 internal unsafe static ulong IntegerBufferMaxSize(std.dr* t) { return 2305843009213693951ul;}
 internal unsafe static void InitializeElementList(std.fr* t) {*(void**)t = avn((std.gh *)t);}
 internal unsafe static void InitializeEntryList(std.fv* t) {*(void**)t = avo((std.gj *)t);}
 /// <summary>
 /// Destroys the vector the guard points to with all, unless the guard holds null, in which case
 /// nothing happens. The guard's own pointer is not cleared.
 /// </summary>
 internal unsafe static void ReleaseWideVectorGuard(std.gv* t) { std.bm* target=*(std.bm**)t; if (target != null) { all(target);}}
 internal unsafe static ulong RecordVectorMaxSize(std.bo* t) { return 230584300921369395ul;}
 /// <summary>
 /// Maps _Mode through four independent bit tests. Bit 1 clear starts the result at 4, otherwise at
 /// 0; bit 2 clear adds 2; bit 8 adds 8; bit 4 adds 16. Examples: 0 gives 6, 1 gives 2, 2 gives 4,
 /// 3 gives 0, 6 gives 20, 9 gives 10. Any other bits of _Mode do not affect the result.
 /// </summary>
 internal static int TranslateOpenMode(int _Mode) { int _Result = 0;int mode;if ((_Mode & 1) != 0){mode = _Result;}else{mode = 4;}_Result = mode; if ((_Mode & 2) == 0) {_Result = _Result | 2;}if ((_Mode & 8) != 0) {_Result = _Result | 8;}if ((_Mode & 4) != 0) {_Result = _Result | 16;} return _Result;}
 internal unsafe static void AssignElementNode(std.gb** _Obj,std.gb** t) { *_Obj = *t;}
internal unsafe static void CopyConstructString(std.bd* _Obj, std.bd* t) { blm(_Obj, t);}
 internal unsafe static void AssignEntryNode(std.gd** _Obj,std.gd** t) { *_Obj = *t;}
 internal unsafe static void AssignDouble(double* _Obj,double* t) { *_Obj = *t;}
 internal unsafe static ulong ElementListMaxSize(std.fr* t) { return 209622091746699450ul;}
 internal unsafe static ulong ValueVectorMaxSize(std.fs* t) { return 576460752303423487ul;}
 internal unsafe static ulong EntryListMaxSize(std.fv* t) { return 209622091746699450ul;}
 internal unsafe static ulong RecordBufferMaxSize(std.dw* t) { return 230584300921369395ul;}
    internal unsafe static void CopyElementNode(std.gb** _Obj, std.gb** t) { *_Obj = *t;}
    internal unsafe static void CopyEntryNode(std.gd** _Obj, std.gd** t) { *_Obj = *t; }
    /// <summary>
    /// Same null-guarded release as ReleaseWideVectorGuard, using aik, the call
    /// DestroyIntegerBuffer also makes.
    /// </summary>
    internal unsafe static void ReleaseIntegerBufferGuard(std.hd* t) { std.dr* target=*(std.dr**)t; if (target != null) { aik(target);}} 
    /// <summary>
    /// Reads the list's first field as _Pnext and passes it with x to aye, returning aye's node.
    /// InsertNode does the same for node lists through ayf.
    /// </summary>
    internal unsafe static std.gd* InsertEntry(std.fv* t, std.fu* x) { std.gd* _Pnext=*(std.gd**)t; return aye((std.gj*)t, _Pnext,x);} 
    internal unsafe static std.ce* InsertNode(std.bn* t, std.cp* x) { std.ce* _Pnext=*(std.ce**)t; return ayf((std.bx*)t, _Pnext,x);} 
    internal unsafe static void ReleaseBlockVectorGuard(std.hg* t) { std.fx* target=*(std.fx**)t; if (target != null) { asw(target);}} 
    /// <summary>
    /// innerException is the exception that made the load fail, and nestedException is the one
    /// raised while cleaning up after it. _OnModuleCleanup passes them in that order.
    /// </summary>
    internal static void ThrowNestedModuleLoadException(System.Exception innerException, System.Exception nestedException) { throw new b.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException); }
    internal static void ThrowModuleLoadException(string errorMessage) { throw new b.ModuleLoadException(errorMessage); }
    internal static void ThrowModuleLoadException(string errorMessage, System.Exception innerException) { throw new b.ModuleLoadException(errorMessage, innerException); }
    /// <summary>
    /// Adds the handler to the ModuleUninitializer list. _RegisterUnloadHandler uses it to register
    /// _OnModuleUnloadAppDomainEarly.
    /// </summary>
    internal static void RegisterModuleUninitializer(System.EventHandler handler) { b.ModuleUninitializer._ModuleUninitializer.AddHandler(handler); }
    /// <summary>
    /// Returns false when __scrt_native_dllmain_reason is 0 or 1, and true for every other value.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        switch (__scrt_native_dllmain_reason)
        {
        case 0:
        case 1:
            return false;
        }
        return true;
    }
    /// <summary>
    /// Always returns 0 and never reads cookie; the KeepAlive call does not change the result.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static int ReportTerminationState(void* cookie)
    {
        System.GC.KeepAlive(int.MaxValue);
        return 0;
    }
     /// <summary>
     /// Returns true in two cases: ayu() holds while acg is false, or ayv() holds while acm is
     /// false and the native startup state is uninitialized. _exit_callback_and_cleanup clears acg
     /// and acm and can reset that state, so either case can turn true after it runs.
     /// </summary>
     [System.Security.SecuritySafeCritical]
     [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
     internal static bool _IsNativeDllUnloadInProgress()
     {
         return (ayu() && !acg) ||
					(ayv() && !acm && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized);
     }
     /// <summary>
     /// Reports ace as it stands, with no locking.
     /// </summary>
     [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
     internal static bool IsInitComplete()
     {
         return ace;
     }
     /// <summary>
     /// Each Reset method below writes one static back to its starting value and nothing else, so
     /// they may be called in any order.
     /// </summary>
     internal static void ResetExitHandlerCount()
     {
         ExitHandlerCount = 0;
     } 
     internal static void ResetExitSignal()
     {
         ExitSignal = 0;
     } 
     internal static void ResetManagedStartup()
     {
         IsManagedStartup = false;
     } 
     internal static void ResetLoadProgress()
     {
         LoadProgress = b.Progress.NotStarted;
     } 
     internal static void ResetInitProgress()
     {
         InitProgress = b.Progress.NotStarted;
     } 
     internal static void ResetRegisterProgress()
     {
         RegisterProgress = b.Progress.NotStarted;
     } 
     internal static void ResetShutdownProgress()
     {
         ShutdownProgress = b.Progress.NotStarted;
     } 
     /// <summary>
     /// Stores the default-appdomain failure message before ayy runs. If an exception from ayy
     /// reaches the catch in _ModuleManagedInitilization, the ModuleLoadException then carries this
     /// text instead of the generic one.
     /// </summary>
     [System.Security.SecuritySafeCritical]
     internal static void _SetUnmanagedModuleOperation(b.LanguageSupport* languageSupport)
     {
         _SetCustomAttemptedLoad((hn*)languageSupport, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
         ayy();
     }
     /// <summary>
     /// Swaps in the unload-events message, then registers _OnModuleUnloadAppDomainEarly, so a
     /// failure during registration reports that message.
     /// </summary>
     [System.Diagnostics.DebuggerStepThrough]
     [System.Security.SecurityCritical]
     internal static void _RegisterUnloadHandler(b.LanguageSupport* languageSupport)
     {
         _SetCustomAttemptedLoad((hn*)languageSupport, "The C++ module failed to load during registration for the unload events.\n");
         RegisterModuleUninitializer(new System.EventHandler(_OnModuleUnloadAppDomainEarly));
     }
     /// <summary>
     /// Both cleanup paths call this between the ach decrement and the conditional azp.
     /// </summary>
     [System.Security.SecurityCritical]
     internal static void _UnmanagedModuleOperationStart()
     {
         _app_exit_callback();
     }
     /// <summary>
     /// _exit_callback runs first, and then acg is cleared. _cexit runs only if acj was set, after
     /// which the startup state becomes uninitialized and acj is cleared, so a repeat call skips
     /// _cexit. acm is cleared on every call, and 0 is always returned.
     /// </summary>
     [System.Security.SecurityCritical]
     internal static int _exit_callback_and_cleanup(void* cookie)
     {
         _exit_callback();
         acg = false;
     
         if (acj)
         {
             _cexit();
             __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
             acj = false;
         }
     
         acm = false;
         return 0;
     }
     /// <summary>
     /// Does its work at most once until ExitSignal is reset. Interlocked.Exchange returns the old
     /// value, so only the caller that changes 0 to 1 proceeds.
     /// </summary>
     [System.Runtime.ConstrainedExecution.PrePrepareMethod]
     [System.Security.SecurityCritical]
     [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
     internal static void _OnModuleUnloadAppDomainEarly(object sender, System.EventArgs arguments)
     {
         // The && short-circuits, so when ExitHandlerCount is 0 the exchange never runs and
         // ExitSignal stays 0.
         if (ExitHandlerCount != 0 &&
     		System.Threading.Interlocked.Exchange(ref ExitSignal, 1) == 0)
         {
             // The result of the decrement is captured before _UnmanagedModuleOperationStart, so
             // azp follows only when this call took ach to 0. With ach at 1 it becomes 0 and azp
             // runs; with ach at 2 it becomes 1 and azp does not run.
             bool decrementResult = System.Threading.Interlocked.Decrement(ref ach) == 0;
             _UnmanagedModuleOperationStart();
             if (decrementResult)
             {
                 azp();
             }
         }
     } 
     /// <summary>
     /// Runs the same decrement-then-azp sequence as the early unload handler, but without the
     /// ExitSignal gate, on the failed-load path. Any exception here is rethrown as a nested load
     /// exception carrying both the original and the new exception.
     /// </summary>
     [System.Diagnostics.DebuggerStepThrough]
     [System.Security.SecurityCritical]
     [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
     internal static void _OnModuleCleanup(b.LanguageSupport* languageSupport, System.Exception innerException)
     {
         try
         {
             bool decrementResult = System.Threading.Interlocked.Decrement(ref ach) == 0;
             _UnmanagedModuleOperationStart();
             if (decrementResult)
             {
                 azp();
             }
         }
         catch (System.Exception outerException)
         {
             ThrowNestedModuleLoadException(innerException, outerException);
         }
     } 
     /// <summary>
     /// Allocates the message handle slot inside languageSupport and returns the same pointer. It
     /// must run before any _SetCustomAttemptedLoad or _GetCustomAttemptedLoad on that object.
     /// </summary>
     [System.Security.SecurityCritical]
     internal static b.LanguageSupport* _LanguageInit(b.LanguageSupport* languageSupport)
     {
         _MangedModuleAttemptedLoad((hn*)languageSupport);
         return languageSupport;
     } 
     /// <summary>
     /// Frees the message handle and zeroes the slot. After this, _GetCustomAttemptedLoad on the
     /// same object throws until _LanguageInit runs again.
     /// </summary>
     [System.Security.SecurityCritical]
     internal static void _FreeLanguageManagedModuleAttemptedLoad(b.LanguageSupport* languageSupport)
     {
         _FreeLanguageMangedAlocExceptionMsg((hn*)languageSupport);
     }
     /// <summary>
     /// Stores the generic failure message, increments ach, then calls azm. The increment sits in
     /// the finally of an empty try inside a constrained region, which a thread abort cannot
     /// interrupt. loadError is therefore true exactly when ach was incremented.
     /// </summary>
     [System.Diagnostics.DebuggerStepThrough]
     [System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
     [System.Security.SecurityCritical]
     internal static void _ModuleManagedInitilization(b.LanguageSupport* languageSupport)
     {
         bool loadError = false;
         System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
         try
         {
             _SetCustomAttemptedLoad((hn*)languageSupport, "The C++ module failed to load.\n");
     
             System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
     
             try
             {
             }
             finally
             {
                 // The increment and loadError are set together in the same uninterruptible block,
                 // so the catch never sees one without the other.
                 System.Threading.Interlocked.Increment(ref ach);
                 loadError = true;
             }
     
             azm(languageSupport);
         }
         catch (System.Exception innerException)
         {
             // Skipped when the increment never happened, so ach is decremented only to undo this
             // method's own increment. If cleanup itself throws, the nested exception leaves from
             // here and the throw below is not reached.
             if (loadError)
                 _OnModuleCleanup(languageSupport, innerException);
     
             // The message is read at the time of failure, so it is whichever text was stored
             // last. That may be the generic text or one set by _SetUnmanagedModuleOperation or
             // _RegisterUnloadHandler.
             ThrowModuleLoadException(_GetCustomAttemptedLoad((hn*)languageSupport), innerException);
         }
     } 
     /// <summary>
     /// Decodes the GCHandle held in the first 8 bytes of languageSupport and returns its target as
     /// a string. The result is null if no message has been stored since
     /// _MangedModuleAttemptedLoad.
     /// </summary>
     [System.Security.SecuritySafeCritical]
     internal static string _GetCustomAttemptedLoad(hn* languageSupport)
     {
         System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.FromIntPtr(new System.IntPtr(*(long*)languageSupport));
         return (string)handle.Target;
     }
     /// <summary>
     /// Replaces only the handle's target. The slot keeps the same IntPtr, and languageSupport is
     /// returned for chaining.
     /// </summary>
     [System.Diagnostics.DebuggerStepThrough]
     [System.Security.SecurityCritical]
     internal static hn* _SetCustomAttemptedLoad(hn* languageSupport, string value)
     {
         System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.FromIntPtr(new System.IntPtr(*(long*)languageSupport));
         handle.Target = value;
         return languageSupport;
     }
     [System.Diagnostics.DebuggerStepThrough]
     [System.Security.SecurityCritical]
     internal static void _FreeLanguageMangedAlocExceptionMsg(hn* languageSupport)
     {
         System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.FromIntPtr(new System.IntPtr(*(long*)languageSupport));
         handle.Free();
         *(long*)languageSupport = 0L;
     }
     /// <summary>
     /// Writes a new null-target handle into the first 8 bytes of languageSupport.
     /// _SetCustomAttemptedLoad fills in the target later.
     /// </summary>
     [System.Diagnostics.DebuggerStepThrough]
     [System.Security.SecuritySafeCritical]
     internal static hn* _MangedModuleAttemptedLoad(hn* languageSupport)
     {
         *(long*)languageSupport = (long)System.Runtime.InteropServices.GCHandle.ToIntPtr(System.Runtime.InteropServices.GCHandle.Alloc(null));
         return languageSupport;
     }
     /// <summary>
     /// Returns the GCHandle rebuilt from AppDomainStoredValue, boxed as a ValueType. Returns null
     /// when that pointer is null.
     /// </summary>
     [System.Diagnostics.DebuggerStepThrough]
     [System.Security.SecurityCritical]
     internal static System.ValueType __sti__JIT_Startup_in__ModuleManagedInit()
     {
         if (AppDomainStoredValue != null)
         {
             return (System.ValueType) System.Runtime.InteropServices.GCHandle.FromIntPtr(new System.IntPtr(AppDomainStoredValue));
         }
         return null;
     }
     /// <summary>
     /// Clears AppDomainStoredValue before handing value to bab, so
     /// __sti__JIT_Startup_in__ModuleManagedInit returns null until a new pointer is stored.
     /// </summary>
     [System.Diagnostics.DebuggerStepThrough]
     [System.Security.SecurityCritical]
     internal static void _AllocJITStartupData(object value)
     {
         AppDomainStoredValue = null;
         bab(value);
     }
     [System.Security.SecurityCritical]
     [System.Diagnostics.DebuggerStepThrough]
     [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
     internal static bool _HasJITStartupData()
     {
         return bac() != null;
     }
     /// <summary>
     /// Example: with no startup data, the first call allocates a new object, sets the depth to 0
     /// and then raises it to 1. A second call finds the data and raises the depth to 2.
     /// </summary>
     [System.Diagnostics.DebuggerStepThrough]
     [System.Security.SecurityCritical]
     internal static void _NestedInitialization()
     {
         if (!_HasJITStartupData())
         {
             _AllocJITStartupData(new object());
             InitializationDepth = 0;
         }
     
         InitializationDepth++;
     }
     /// <summary>
     /// bad() runs only on the decrement that lands exactly on 0, so each _NestedInitialization
     /// call needs exactly one matching call here.
     /// </summary>
     [System.Diagnostics.DebuggerStepThrough]
     [System.Security.SecurityCritical]
     internal static void _DecrementNestedInitialization()
     {
         InitializationDepth--;
     
         if (InitializationDepth == 0)
             bad();
     }
     /// <summary>
     /// Enters the monitor of bac()'s object. Monitor.Enter throws ArgumentNullException if bac()
     /// returns null, which _TryLockJITStartupData avoids by checking first. The lock must be
     /// released by _UnlockJITStartupData on the same thread, because Monitor.Exit from a thread
     /// that does not own the lock throws SynchronizationLockException.
     /// </summary>
     [System.Security.SecurityCritical]
     [System.Diagnostics.DebuggerStepThrough]
     internal static void _LockJITStartupData()
     {
         System.Threading.Monitor.Enter(bac());
     }
     [System.Security.SecurityCritical]
     [System.Diagnostics.DebuggerStepThrough]
     internal static void _UnlockJITStartupData()
     {
         System.Threading.Monitor.Exit(bac());
     }
     /// <summary>
     /// Returns whether the lock was taken. A false result means no startup data existed and
     /// nothing was locked, so the caller must not unlock.
     /// </summary>
     [System.Security.SecurityCritical]
     [System.Diagnostics.DebuggerStepThrough]
     [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
     internal static bool _TryLockJITStartupData()
     {
         bool result = false;
     
         if (_HasJITStartupData())
         {
             _LockJITStartupData();
             result = true;
         }
     
         return result;
     }
     /// <summary>
     /// Checks for startup data again instead of remembering the lock state, so it pairs correctly
     /// with the lock only if the data still exists when it is called.
     /// </summary>
     [System.Diagnostics.DebuggerStepThrough]
     [System.Security.SecurityCritical]
     [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
     internal static bool _TryUnlockJITStartupData()
     {
         bool result = false;
     
         if (_HasJITStartupData())
         {
             _UnlockJITStartupData();
             result = true;
         }
     
         return result;
     }
     /// <summary>
     /// Enters no monitor. It raises the nesting depth, allocating the data if missing, and then
     /// reports whether data exists. Every call raises the depth, so each one needs a matching
     /// _DecrementAndDeAllocAsNeededJITStartupData.
     /// </summary>
     [System.Security.SecurityCritical]
     [System.Diagnostics.DebuggerStepThrough]
     [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
     internal static bool _LockAndAllocAsNeededJITStartupData()
     {
         _NestedInitialization();
         return _HasJITStartupData();
     }
     [System.Security.SecurityCritical]
     [System.Diagnostics.DebuggerStepThrough]
     internal static void _DecrementAndDeAllocAsNeededJITStartupData()
     {
         _DecrementNestedInitialization();
     }
     /// <summary>
     /// When startup data exists, sets up a 256-byte exit list: its encoded pointer goes into both
     /// acy and adc, and acz is set to 32. Returns 1 on that path and 0 otherwise. The nesting
     /// depth raised by the check stays raised after return.
     /// </summary>
     [System.Security.SecurityCritical]
     [System.Diagnostics.DebuggerStepThrough]
     internal static int _initatexit_m()
     {
         bool safeForManagedCode = true;
         int initializeControlFunctions = 0;
     
         if (_LockAndAllocAsNeededJITStartupData() == safeForManagedCode)
         {
             // AllocHGlobal throws OutOfMemoryException rather than returning null, so no null
             // check is needed before EncodePointer.
             acy = (delegate *<void> *)EncodePointer(System.Runtime.InteropServices.Marshal.AllocHGlobal(256).ToPointer());
             adc = acy;
             acz = 32ul;
     
             initializeControlFunctions = 1;
         }
     
         return initializeControlFunctions;
     }
     /// <summary>
     /// Performs the same setup as _initatexit_m for the app-domain exit-list fields, but returns 1
     /// even when no block was allocated.
     /// </summary>
     [System.Diagnostics.DebuggerStepThrough]
     [System.Security.SecurityCritical]
     internal static int _initatexit_app_domain()
     {
         bool safeForManagedCode = true;
     
         if (_LockAndAllocAsNeededJITStartupData() == safeForManagedCode)
         {
             __onexitbegin_app_domain = (delegate *<void> *)EncodePointer(System.Runtime.InteropServices.Marshal.AllocHGlobal(256).ToPointer());
             __onexitend_app_domain = __onexitbegin_app_domain;
             __exit_list_size_app_domain = 32ul;
         }
     
         return 1;
     }
     /// <summary>
     /// Returns the handle of the module that defines ThisModule, which is where
     /// _GetModuleMethodPtr resolves its tokens.
     /// </summary>
     [System.Diagnostics.DebuggerStepThrough]
     internal static System.ModuleHandle _GetModuleHandle()
     {
         return typeof(b.ThisModule).Module.ModuleHandle;
     }
     /// <summary>
     /// The pointer passed in is never called. Its low 32 bits are read as a metadata token,
     /// resolved to a method of this module, and that method's native entry point is returned.
     /// </summary>
     [System.Security.SecurityCritical]
     [System.Diagnostics.DebuggerStepThrough]
     internal static delegate *<void*> _GetModuleMethodPtr(delegate *<void*> methodToken)
     {
         System.ModuleHandle moduleHandle = _GetModuleHandle();
         // A token that does not name a method in this module makes ResolveMethodHandle throw
         // before any function pointer is produced.
         System.RuntimeMethodHandle methodHandle = moduleHandle.ResolveMethodHandle((int)(nint)methodToken);
         System.IntPtr result = methodHandle.GetFunctionPointer();
         return (delegate *<void*>)result.ToPointer();
     }
}
