/*
 * Holds the module's static state and helpers: extern bindings to HDF5, the C and C++ runtimes,
 * the Windows kernel and media-handler routines; small wrappers that copy, free, size or forward
 * native objects; HDF5 and pixel-buffer helpers; parsing of space-separated text; bit-level double
 * construction; and module load and unload bookkeeping. Most wrappers treat the first 8 bytes of a
 * native object as a pointer, handle or count. Loading goes through bod, which counts each load in
 * aei and turns any failure into a ModuleLoadException; bnz and boa later undo that count and run
 * exit callbacks. A reference-counted lock object (boo, bop, afc) comes into being through the
 * same bou call that _initatexit_m and _initatexit_app_domain make before setting the encoded
 * begin and end pointers of their exit lists.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading;
using System.Diagnostics;
using msclr;
namespace b
{
    internal partial class Module1
    {
        /// <summary>
        /// Once-flag for bnz. Interlocked.Exchange sets it to 1, so only the first unload event
        /// after bnj clears it back to 0 runs the unload body.
        /// </summary>
        [FixedAddressValueType]
        internal static int aea;

        /// <summary>
        /// Progress marker that bnm puts back to NotStarted.
        /// </summary>
        [FixedAddressValueType]
        internal static Progress aec;

        /// <summary>
        /// Progress marker that bno puts back to NotStarted.
        /// </summary>
        [FixedAddressValueType]
        internal static Progress aee;

        /// <summary>
        /// Gate for bnz: while it is 0 the unload handler does nothing. bni sets it to 0.
        /// </summary>
        [FixedAddressValueType]
        internal static int aej;

        /// <summary>
        /// Flag that bnk clears to false.
        /// </summary>
        [FixedAddressValueType]
        internal static bool ael;

        /// <summary>
        /// Progress marker that bnl puts back to NotStarted.
        /// </summary>
        [FixedAddressValueType]
        internal static Progress aem;

        /// <summary>
        /// Progress marker that bnn puts back to NotStarted.
        /// </summary>
        [FixedAddressValueType]
        internal static Progress aeo;

        /// <summary>
        /// End pointer of the app-domain exit list. _initatexit_app_domain sets it equal to the
        /// begin pointer, so the list starts empty.
        /// </summary>
        [FixedAddressValueType]
        internal static unsafe delegate*<void>* __onexitend_app_domain;

        /// <summary>
        /// Raw GCHandle value for the shared lock object. boi rebuilds a GCHandle from it when it
        /// is non-null, and boj clears it before passing a new object to bok.
        /// </summary>
        [FixedAddressValueType]
        internal static unsafe void* afb;

        /// <summary>
        /// Number of outstanding boo references to the lock object. boo resets it to 0 when it
        /// creates the object, and bop calls bom once it falls back to 0.
        /// </summary>
        [FixedAddressValueType]
        internal static int afc;

        /// <summary>
        /// Capacity of the app-domain exit list in slots. It is set to 32 for a 256-byte block,
        /// which 8-byte entries fill exactly.
        /// </summary>
        [FixedAddressValueType]
        internal static ulong __exit_list_size_app_domain;

        /// <summary>
        /// Begin pointer of the app-domain exit list. It is stored as the value EncodePointer
        /// returned, so it must go through DecodePointer before it is dereferenced.
        /// </summary>
        [FixedAddressValueType]
        internal static unsafe delegate*<void>* __onexitbegin_app_domain;
        
        /// <summary>
        /// Windows kernel call that reverses EncodePointer for a value encoded in the same process.
        /// </summary>
        [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        public static extern unsafe void* DecodePointer(void* _Ptr);

        /// <summary>
        /// Windows kernel call that encodes a pointer. The stored result is not a usable address
        /// until DecodePointer reverses it, and the exit-list setup below stores only such encoded
        /// values.
        /// </summary>
        [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        [SecurityCritical]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe void* EncodePointer(void* _Ptr);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int H5open();

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int H5Pget_chunk(long p0, int p1, ulong* p2);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe long H5Screate_simple(int p0, ulong* p1, ulong* p2);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int H5Dclose(long p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int H5Pclose(long p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int H5Sselect_hyperslab(long p0, H5S_seloper_t p1, ulong* p2, ulong* p3, ulong* p4, ulong* p5);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int H5Tclose(long p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int H5Sget_simple_extent_dims(long p0, ulong* p1, ulong* p2);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern long H5Dget_space(long p0);

        /// <summary>
        /// Native deallocation. The two-argument form also receives a byte count.
        /// </summary>
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void delete(void* p0, ulong p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void delete(void* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int H5Sclose(long p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void boy(sbyte* p0);

        /// <summary>
        /// Reads dataset p0 into the memory at p5 using the type and dataspace handles given. HDF5
        /// reports failure as a negative return.
        /// </summary>
        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int H5Dread(long p0, long p1, long p2, long p3, long p4, void* p5);

        /// <summary>
        /// Native allocation that ahg uses for requests of 1 to 4095 bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* @new(ulong p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern long H5Dget_create_plist(long p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern long H5Dget_type(long p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void _invoke_watson(char* p0, char* p1, char* p2, uint p3, ulong p4);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int H5Sget_simple_extent_ndims(long p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int H5Tequal(long p0, long p1);

        /// <summary>
        /// Standard C memmove, which allows overlapping source and destination. ako and asm send
        /// their copies through it.
        /// </summary>
        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* memmove(void* p0, void* p1, ulong p2);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void boz(void* p0, ulong p1);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void __std_exception_destroy(__std_exception_data* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int _wputenv_s(char* p0, char* p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe __std_code_page __std_fs_code_page();

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe ulong __std_system_error_allocate_message(uint p0, sbyte** p1);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sbyte* bpa(int p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int bpb(int p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void bpc(sbyte* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void bpd();

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint GetModuleFileNameW(HINSTANCE__* p0, char* p1, uint p2);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int GetModuleHandleExW(uint p0, char* p1, HINSTANCE__** p2);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe __std_fs_convert_result __std_fs_convert_narrow_to_wide(__std_code_page p0, sbyte* p1, int p2, char* p3, int p4);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void __std_system_error_deallocate_message(sbyte* p0);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe byte* bpe(calnera.mediahandler.DataBuffer* p0, uint p1, uint p2, uint p3, calnera.mediahandler.PixelType p4);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe calnera.mediahandler.SparseFileRegion* amb(calnera.mediahandler.SparseFileRegion* p0);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe calnera.mediahandler.TiledImageInfo* bpf(calnera.mediahandler.TiledImageInfo* p0);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void bpg(calnera.mediahandler.MediaReader* p0);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void bph(calnera.mediahandler.SparseFileRegionTransform* p0);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe calnera.mediahandler.ReadRegionRequest* bpi(calnera.mediahandler.ReadRegionRequest* p0, calnera.mediahandler.ReadImageRequest* p1, calnera.mediahandler.Rect* p2);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe float ceilf(float p0);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe ulong __std_mismatch_8(void* p0, void* p1, ulong p2);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe calnera.mediahandler.MediaReaderFactory* bpj(calnera.mediahandler.MediaReaderFactory* p0, calnera.mediahandler.Creator* p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void bpk(calnera.mediahandler.MediaReaderFactory* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* __RTDynamicCast(void* p0, int p1, void* p2, void* p3, int p4);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int H5LTget_attribute_string(long p0, sbyte* p1, sbyte* p2, sbyte* p3);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int H5LTget_attribute_info(long p0, sbyte* p1, sbyte* p2, ulong* p3, H5T_class_t* p4, ulong* p5);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int H5LTfind_attribute(long p0, sbyte* p1);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

        /// <summary>
        /// Opens a dataset by C-string name. A negative result is an HDF5 failure, and a valid
        /// handle has to be released with H5Dclose.
        /// </summary>
        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe long H5Dopen2(long p0, sbyte* p1, long p2);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int H5LTfind_dataset(long p0, sbyte* p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* bpl(ulong p0);

        /// <summary>
        /// HDF5 returns a positive value when the path exists, zero when it does not and a negative
        /// value on error. asd folds the last two into false.
        /// </summary>
        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int H5LTpath_valid(long p0, sbyte* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern long H5Pcreate(long p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int H5check_version(uint p0, uint p1, uint p2);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int H5Pget_cache(long p0, int* p1, ulong* p2, ulong* p3, double* p4);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int H5Pset_cache(long p0, int p1, ulong p2, ulong p3, double p4);

        /// <summary>
        /// Returns a negative status when closing fails. asb discards this status.
        /// </summary>
        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int H5Fclose(long p0);

        /// <summary>
        /// Opens an HDF5 file by C-string name. A negative handle means failure, and a valid handle
        /// is released through asb.
        /// </summary>
        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe long H5Fopen(sbyte* p0, uint p1, long p2);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void boz(void* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern unsafe bool bpm(std.ios_base* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern unsafe bool bpn(std.ios_base* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int bpo(std.ios_base* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe long bpp(std.ios_base* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe long bpp(std.ios_base* p0, long p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int Native_H5LTget_dataset_info(long p0, sbyte* p1, ulong* p2, H5T_class_t* p3, ulong* p4);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void bpq(std.dz* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe std.ea* bpr(std.ea* p0, ulong p1);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe std.eb* bps(std.eb* p0, int* p1);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void bpt(std.ec* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void bpu(std.ed* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe std.dz* bpv(std.dz* p0, std.ec* p1, int p2);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe std.eb* bps(std.eb* p0, double* p1);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sbyte* bpw(std.ec* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void bpx(std.ec* p0, sbyte* p1, sbyte* p2, sbyte* p3);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sbyte* bpy(std.ec* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void bpz(std.ec* p0, sbyte* p1, sbyte* p2, sbyte* p3);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void bqa(std.ec* p0, int p1);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sbyte* bqb(std.ec* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sbyte* bqc(std.ec* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sbyte* bqd(std.ec* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sbyte* bqe(std.ec* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe long bqf(std.ec* p0, sbyte* p1, long p2);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int bqg(std.ec* p0, sbyte p1);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int bqh(std.ec* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe std.ed* bqi(std.ed* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sbyte bqj(std.ed* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe std.ec* bqk(std.ed* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void bql(std.ed* p0, int p1, [MarshalAs(UnmanagedType.U1)] bool p2);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe std.ea* bqm(std.ea* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void bqn(std.ea* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern unsafe bool bqo(std.eb* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void bpx(std.ec* p0, sbyte* p1, sbyte* p2);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe std.ec* bqp(std.ec* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe std.ea* bqq(std.ed* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sbyte* bqr(std.ec* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int H5Gget_num_objs(long p0, ulong* p1);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int atoi(sbyte* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int __CxxQueryExceptionSize();

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe calnera.mediahandler.ColorSettingValue* bqs(calnera.mediahandler.ColorSettingValue* p0, calnera.mediahandler.ColorSettingType p1, double p2);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe calnera.mediahandler.IntBGRA* bqt(calnera.mediahandler.IntBGRA* p0);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe calnera.mediahandler.IntBGRA* bqu(calnera.mediahandler.IntBGRA* p0, int p1, int p2, int p3);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void bqv(calnera.mediahandler.ColorSettingsBase* p0, calnera.mediahandler.ColorSettingValue* p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint bqw(calnera.mediahandler.DataBuffer* p0);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint bqx(calnera.mediahandler.DataBuffer* p0);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe calnera.mediahandler.PixelType bqy(calnera.mediahandler.DataBuffer* p0);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe byte* bqz(calnera.mediahandler.DataBuffer* p0);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe ulong bra(calnera.mediahandler.DataBuffer* p0);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe calnera.mediahandler.ColorSettingsControlPoints* brb(calnera.mediahandler.ColorSettingsControlPoints* p0);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void brc(calnera.mediahandler.ColorSettingsControlPoints* p0, double p1, double p2, calnera.mediahandler.IntBGRA p3, calnera.mediahandler.IntBGRA p4);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe calnera.mediahandler.ImageReaderScopeInfo* alm(calnera.mediahandler.ImageReaderScopeInfo* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int __CxxDetectRethrow(void* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int H5Gclose(long p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe long _mktime64(tm* p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int brd();

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe long H5Gopen2(long p0, sbyte* p1, long p2);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern double _difftime64(long p0, long p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe calnera.mediahandler.ImageFileAnalyzer* bre(calnera.mediahandler.ImageFileAnalyzer* p0, calnera.mediahandler.Creator* p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void brf(calnera.mediahandler.ImageFileAnalyzer* p0);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern uint brg(uint p0);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern uint brg(ulong p0);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint brg(std._Big_integer_flt* p0);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern uint brh(uint p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe std.ea* bpr(std.ea* p0, uint p1);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe std.ea* bpr(std.ea* p0, int p1);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe sbyte bqj(std.ed* p0, sbyte p1);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe uint bri(calnera.mediahandler.DataBuffer* p0);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe std.fq* brj(calnera.mediahandler.SparseFileRegionTransform* p0);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void brk(calnera.mediahandler.SparseFileRegionTransform* p0, double p1, double p2, double p3, double p4, double p5, double p6);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe std.kh* brl(std.kh* p0, long p1);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern unsafe void* _getFiberPtrId();

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void _cexit();

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void Sleep(uint p0);

        [DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void abort();

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern void __security_init_cookie();

        /// <summary>
        /// Passes the container straight to ago. Unlike agx, it does not first test a stored
        /// pointer for zero.
        /// </summary>
        internal static unsafe void agh(std.ba* m)
        {
            ago(m);
        }

        /// <summary>
        /// Empty body: the argument is never read, so callers may invoke it unconditionally.
        /// </summary>
        internal static unsafe void agj(std.bh* m)
        {
        }

        internal static unsafe void agp(std.bi._Bxty* m)
        {
        }

        /// <summary>
        /// Requests one byte more than *_Capacity while leaving *_Capacity as the caller passed it:
        /// the value is raised by one, handed to ahg and then lowered again. A capacity of 15
        /// therefore asks ahg for 16 bytes, and a capacity of 0 still asks for 1 byte, so ahg's
        /// zero-size null return is not reached from normal counts. _Al is not read.
        /// </summary>
        internal static unsafe sbyte* agv(std.bl* _Al, ulong* _Capacity)
        {
            *(long*)_Capacity = *(long*)_Capacity + 1;
            // The count is read back after the increment, so the extra byte is part of the
            // request. A count of ulong.MaxValue wraps to 0 here, and ahg then returns null.
            void* result = ahg((ulong)(*(long*)_Capacity));
            *(long*)_Capacity = *(long*)_Capacity - 1;
            return (sbyte*)result;
        }

        /// <summary>
        /// Copies only the 8-byte pointer value from m into _Obj. Both then refer to the same
        /// target, which is not duplicated.
        /// </summary>
        internal static unsafe void agw(sbyte** _Obj, sbyte** m)
        {
            *(long*)_Obj = *(long*)m;
        }

        /// <summary>
        /// Releases the object whose address sits in m's first 8 bytes. A zero slot skips the call,
        /// so an empty holder is a no-op, and the slot is not cleared afterwards.
        /// </summary>
        internal static unsafe void agx(std.bz* m)
        {
            ulong num = (ulong)(*(long*)m);
            if (num != 0)
            {
                ago(num);
            }
        }

        /// <summary>
        /// Returns long.MaxValue whatever m is; the argument is never read.
        /// </summary>
        internal static unsafe ulong aha(std.ax* m)
        {
            return 9223372036854775807uL;
        }

        internal static unsafe void* ahg(ulong _Bytes)
        {
            if (_Bytes == 0)
            {
                return null;
            }
            if (_Bytes >= 4096)
            {
                return ahp(_Bytes);
            }
            return @new(_Bytes);
        }

        internal static unsafe void ahh(std.cb* m)
        {
        }

        /// <summary>
        /// Returns a fixed value equal to ulong.MaxValue / 8 with the remainder dropped; m is not
        /// read.
        /// </summary>
        internal static unsafe ulong ahn(std.ba* m)
        {
            return 2305843009213693951uL;
        }

        /// <summary>
        /// Takes a level and two C strings but writes nothing, so every log call sent here is
        /// dropped.
        /// </summary>
        internal static unsafe void ahv(mh_log_level A_0, sbyte* A_1, sbyte* A_2)
        {
        }

        /// <summary>
        /// Hands the message pointer held in m's first 8 bytes to the runtime's deallocation
        /// routine. The slot keeps its old value afterwards.
        /// </summary>
        internal static unsafe void aii(std._System_error_message* m)
        {
            __std_system_error_deallocate_message((sbyte*)(*(long*)m));
        }

        internal static unsafe void aim(std._Generic_error_category* m)
        {
        }

        internal static unsafe void air(std._System_error_category* m)
        {
        }

        /// <summary>
        /// Returns long.MaxValue − 1 regardless of m.
        /// </summary>
        internal static unsafe ulong ajo(std.ay* m)
        {
            return 9223372036854775806uL;
        }

        internal static unsafe void ajw(std.bf* m)
        {
        }

        /// <summary>
        /// Reinterprets m as std.bi and returns whatever char pointer agq produces for it.
        /// </summary>
        internal static unsafe sbyte* ajy(std.ax* m)
        {
            return agq((std.bi*)m);
        }

        internal static unsafe void akj(std.bg._Bxty* m)
        {
        }

        /// <summary>
        /// Copies _Count 2-byte characters, so memmove receives _Count * 2 bytes; for example,
        /// _Count 5 moves 10 bytes. Overlapping ranges are allowed, and the destination is returned
        /// so calls can be chained.
        /// </summary>
        internal static unsafe char* ako(char* _First1, char* _First2, ulong _Count)
        {
            memmove(_First1, _First2, _Count * 2);
            return _First1;
        }

        /// <summary>
        /// Compares _Count wide characters with wmemcmp and returns its result: negative, zero or
        /// positive as the first range orders before, equal to or after the second.
        /// </summary>
        internal static unsafe int akr(char* _First1, char* _First2, ulong _Count)
        {
            return wmemcmp(_First1, _First2, _Count);
        }

        /// <summary>
        /// Wide-character form of agv. The capacity is raised by one slot, checked against a bound,
        /// and then doubled into a byte count because each char takes 2 bytes. A capacity of 7
        /// becomes 8 slots and a 16-byte request, and *_Capacity is back at 7 on return.
        /// </summary>
        internal static unsafe char* akt(std.bm* _Al, ulong* _Capacity)
        {
            *(long*)_Capacity = *(long*)_Capacity + 1;
            ulong num = (ulong)(*(long*)_Capacity);
            // A slot count above long.MaxValue sends control to afo before anything is allocated.
            // At or below that bound, num * 2 still fits in a ulong.
            if (num > 9223372036854775807uL)
            {
                afo();
            }
            void* result = ahg(num * 2);
            *(long*)_Capacity = *(long*)_Capacity - 1;
            return (char*)result;
        }

        internal static unsafe void aku(char** _Obj, char** m)
        {
            *(long*)_Obj = *(long*)m;
        }

        /// <summary>
        /// Treats the image reader as a MediaReader and hands it to bpg.
        /// </summary>
        internal static unsafe void ale(calnera.mediahandler.ImageReader* m)
        {
            bpg((calnera.mediahandler.MediaReader*)m);
        }

        /// <summary>
        /// Reinterprets m as std.fn and forwards it to ami, which in turn passes the same address
        /// under two views to amw.
        /// </summary>
        internal static unsafe void alv(std.fh* m)
        {
            ami((std.fn*)m);
        }

        internal static unsafe void aly(std.fi* m)
        {
            amh((std.fk*)m);
        }

        /// <summary>
        /// Passes one address twice, typed as std.ft and as std.fx, so amv receives both views of
        /// the same object.
        /// </summary>
        internal static unsafe void amh(std.fk* m)
        {
            amv((std.ft*)m, (std.fx*)m);
        }

        internal static unsafe void ami(std.fn* m)
        {
            amw((std.fv*)m, (std.fy*)m);
        }

        internal static unsafe void amj(std.fj* m)
        {
            anj(m);
        }

        internal static unsafe void amk(std.fp* m)
        {
            anm(m);
        }

        internal static unsafe void amn(std.bd* m)
        {
            ano(m);
        }

        internal static unsafe void amp(std.fq* m)
        {
            anr(m);
        }

        internal static unsafe void amr(std.be* m)
        {
            ane((std.bn*)m, (std.bo*)m);
        }

        /// <summary>
        /// Assigns _Right into m and returns m for chaining. The early return on self-assignment
        /// keeps agr from running on m while m is also the source that akn then reads.
        /// </summary>
        internal static unsafe std.ax* ams(std.ax* m, std.ax* _Right)
        {
            if (m == _Right)
            {
                return m;
            }
            agr(m);
            akn(m, _Right);
            return m;
        }

        /// <summary>
        /// Copies m's first 8 bytes into p and returns p, so the caller gets a one-field value in
        /// storage it supplied.
        /// </summary>
        internal static unsafe std.fc* anl(std.fj* m, std.fc* p)
        {
            *(long*)p = *(long*)m;
            return p;
        }

        /// <summary>
        /// Same one-field copy as anl, here from std.bd into std.fd.
        /// </summary>
        internal static unsafe std.fd* anq(std.bd* m, std.fd* p)
        {
            (*(long*)p) = (*(long*)m);
            return p;
        }

        /// <summary>
        /// Overwrites m's first 8-byte field with aph's result for the same object viewed as
        /// std.fx. Whatever the field held before is not released here.
        /// </summary>
        internal static unsafe void aol(std.fk* m)
        {
            *(long*)m = aph((std.fx*)m);
        }

        /// <summary>
        /// Same pattern as aol, storing api's result for m viewed as std.fy.
        /// </summary>
        internal static unsafe void aom(std.fn* m)
        {
            *(long*)m = api((std.fy*)m);
        }

        /// <summary>
        /// A zero first field means there is nothing to release; otherwise that pointer goes to
        /// anj. The field itself is left unchanged.
        /// </summary>
        internal static unsafe void aon(std.gk* m)
        {
            ulong num = (ulong)(*(long*)m);
            if (num != 0)
            {
                anj(num);
            }
        }

        /// <summary>
        /// Same zero-checked release as aon, calling anr.
        /// </summary>
        internal static unsafe void aop(std.gl* m)
        {
            ulong num = (ulong)(*(long*)m);
            if (num != 0)
            {
                anr(num);
            }
        }

        internal static unsafe void aot(std.fs** _Obj, std.fs** m)
        {
            (*(long*)_Obj) = (*(long*)m);
        }

        internal static unsafe void apb(int* _Obj, int* m)
        {
            *_Obj = *m;
        }

        internal static unsafe void ape(std.bs** _Obj, std.bs** m)
        {
            *(long*)_Obj = *(long*)m;
        }

        /// <summary>
        /// Returns a fixed value without reading m. The other one-line methods below that return a
        /// literal behave the same way.
        /// </summary>
        internal static unsafe ulong apo(std.fk* m)
        {
            return 329406144173384850uL;
        }

        internal static unsafe ulong aps(std.fj* m)
        {
            return 576460752303423487uL;
        }

        internal static unsafe ulong apw(std.fg* m)
        {
            return 230584300921369395uL;
        }

        internal static unsafe ulong aqc(std.bd* m)
        {
            return 4611686018427387903uL;
        }

        internal static unsafe ulong aqf(std.fq* m)
        {
            return 2305843009213693951uL;
        }

        internal static unsafe void aqo(std.bs** _Obj, std.bs** m)
        {
            (*(long*)_Obj) = (*(long*)m);
        }

        internal static unsafe void aqq(std.fs** _Obj, std.fs** m)
        {
            (*(long*)_Obj) = (*(long*)m);
        }

        internal static unsafe void aqr(std.fu** _Obj, std.fu** m)
        {
            (*(long*)_Obj) = (*(long*)m);
        }

        internal static unsafe void arc(std.fu** _Obj, std.fu** m)
        {
            (*(long*)_Obj) = (*(long*)m);
        }

        /// <summary>
        /// Reads m's first field as a number and passes it, together with m and p, to arm,
        /// returning arm's pointer.
        /// </summary>
        internal static unsafe std.bs* ard(std.be* m, std.cc* p)
        {
            long num = (*(long*)m);
            return arm((std.bo*)m, num, p);
        }

        internal static unsafe ulong arj(std.fn* m)
        {
            return 288230376151711743uL;
        }

        /// <summary>
        /// Zero-checked release through ano; the first field keeps its value afterwards.
        /// </summary>
        internal static unsafe void arv(std.gv* m)
        {
            ulong num = (ulong)(*(long*)m);
            if (num != 0)
            {
                ano(num);
            }
        }

        /// <summary>
        /// Closes an HDF5 file handle. H5Fclose's status is dropped, so a failed close cannot be
        /// told apart from a successful one.
        /// </summary>
        internal static void asb(long handle)
        {
            H5Fclose(handle);
        }

        /// <summary>
        /// Asks HDF5 whether path names an existing object under handle. Passing true asks the
        /// library to check the object itself and not just the links along the path. The path is
        /// read through agq as a C string. The result is true only for a positive reply, so both
        /// absence (0) and errors (negative) give false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool asd(long handle, std.ax* path)
        {
            sbyte* name = agq((std.bi*)path);
            return H5LTpath_valid(handle, name, p2: true) > 0;
        }

        /// <summary>
        /// Frees the buffer whose address is the holder's first field through the one-argument boz.
        /// The field keeps the old address.
        /// </summary>
        internal static unsafe void ash(msclr.interop.details.hd* m)
        {
            boz((void*)(*(long*)m));
        }

        /// <summary>
        /// Byte form of ako: moves _Count bytes with memmove, allowing overlap, and returns the
        /// destination.
        /// </summary>
        internal static unsafe sbyte* asm(sbyte* _First1, sbyte* _First2, ulong _Count)
        {
            memmove(_First1, _First2, _Count);
            return _First1;
        }

        /// <summary>
        /// Placement form of delete that releases nothing; both pointers and the tag are ignored.
        /// </summary>
        internal static unsafe void delete(void* A_0, void* A_1, c.__clr_placement_new_t A_2)
        {
        }

        /// <summary>
        /// Returns true for any reader passed in, without reading it.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool asr(calnera.HDF5MediaHandler.ImarisReader* m)
        {
            return true;
        }

        /// <summary>
        /// Dispatches on the buffer's pixel type to one routine per element kind: 8-bit, 16-bit,
        /// 32-bit integer and 32-bit float. Each routine receives the raw data pointer from bqz,
        /// cast to that element type, plus the values of bqw and bqx narrowed to int. Pixel types
        /// other than these four fall out of the switch and leave the buffer untouched. Values
        /// above int.MaxValue become negative in the narrowing.
        /// </summary>
        internal static unsafe void flipDataBuffer(calnera.mediahandler.DataBuffer* buffer)
        {
            // bqy is read once; the data pointer and counts are fetched only inside a matching
            // case.
            switch (bqy(buffer))
            {
                case calnera.mediahandler.PixelType.gs8:
                    {
                        ulong num2 = bqx(buffer);
                        ulong num3 = bqw(buffer);
                        // bqx is read first, but bqw's value goes in second place and bqx's in
                        // third; the other three cases keep this same order.
                        ats(bqz(buffer), (int)num3, (int)num2);
                        break;
                    }
                case calnera.mediahandler.PixelType.gs16:
                    {
                        ulong num4 = bqx(buffer);
                        ulong num5 = bqw(buffer);
                        // Same call shape as the 8-bit case, with the byte pointer retyped to
                        // ushort*, so each element spans two bytes.
                        att((ushort*)bqz(buffer), (int)num5, (int)num4);
                        break;
                    }
                case calnera.mediahandler.PixelType.gs32:
                    {
                        ulong num6 = bqx(buffer);
                        ulong num7 = bqw(buffer);
                        // uint* gives four-byte integer elements to atu.
                        atu((uint*)bqz(buffer), (int)num7, (int)num6);
                        break;
                    }
                case calnera.mediahandler.PixelType.gs32f:
                    {
                        ulong num = bqx(buffer);
                        ulong num8 = bqw(buffer);
                        // gs32f also uses four-byte elements but goes to atv as float*, so the
                        // values are treated as floating point and not as integers.
                        atv((float*)bqz(buffer), (int)num8, (int)num);
                        break;
                    }
            }
        }

        internal static unsafe void aty(std.hk* m)
        {
            ava(m);
        }

        internal static unsafe void atz(std.hl* m)
        {
            avb(m);
        }

        /// <summary>
        /// Views the sentry as its _Sentry_base part and forwards it to auv.
        /// </summary>
        internal static unsafe void auj(std.eb.sentry* m)
        {
            auv((std.eb._Sentry_base*)m);
        }

        internal static unsafe void aur(std.hn* m)
        {
            avv(m);
        }

        internal static unsafe void aus(std.hp* m)
        {
            avw(m);
        }

        internal static unsafe void aut(std.hr* m)
        {
            avx(m);
        }

        internal static unsafe void avc(std.ht* m)
        {
            awa(m);
        }

        /// <summary>
        /// Zero-checked release through anm; the field is not cleared.
        /// </summary>
        internal static unsafe void avz(std.hz* m)
        {
            ulong num = (ulong)(*(long*)m);
            if (num != 0)
            {
                anm(num);
            }
        }

        /// <summary>
        /// Overwrites m's first field with apg's result for m viewed as std.bo.
        /// </summary>
        internal static unsafe void awb(std.be* m)
        {
            *(long*)m = apg((std.bo*)m);
        }

        /// <summary>
        /// Translates mode bits into a different flag set, one bit at a time. Bit 1 clear adds 4,
        /// bit 2 clear adds 2, bit 8 adds 8 and bit 4 adds 0x10. All other input bits are ignored.
        /// </summary>
        internal static int awe(int _Mode)
        {
            int num = 0;
            // The value starts at 4 only when bit 1 is clear. Mode 0 becomes 4 here and ends as 6
            // because bit 2 is also clear; mode 1 stays 0 here and ends as 2.
            num = ((_Mode & 1) != 0) ? num : 4;
            // This test adds 2 when bit 2 is absent, so mode 3, which has both bits 1 and 2,
            // returns 0.
            if ((_Mode & 2) == 0)
            {
                num |= 2;
            }
            if ((_Mode & 8) != 0)
            {
                num |= 8;
            }
            // Input bit 4 maps to 0x10, not to 4. Mode 4 therefore gives 4 | 2 | 0x10 = 22, and
            // mode 8 gives 4 | 2 | 8 = 14.
            if ((_Mode & 4) != 0)
            {
                num |= 0x10;
            }
            return num;
        }

        /// <summary>
        /// Forwards both strings to cdv with _Obj first.
        /// </summary>
        internal static unsafe void awm(std.ax* _Obj, std.ax* m)
        {
            cdv(_Obj, m);
        }

        /// <summary>
        /// Zero-checked release through avv; the first field stays as it was.
        /// </summary>
        internal static unsafe void awu(std.ib* m)
        {
            ulong num = (ulong)(*(long*)m);
            if (num != 0)
            {
                avv(num);
            }
        }

        internal static unsafe void awv(std.id* m)
        {
            ulong num = (ulong)(*(long*)m);
            if (num != 0)
            {
                avw(num);
            }
        }

        internal static unsafe void aww(std.ie* m)
        {
            ulong num = (ulong)(*(long*)m);
            if (num != 0)
            {
                avx(num);
            }
        }

        internal static unsafe void awx(std.ig* m)
        {
            ulong num = (ulong)(*(long*)m);
            if (num != 0)
            {
                awa(num);
            }
        }

        internal static unsafe ulong axc(std.hj* m)
        {
            return 15070869341265973uL;
        }

        internal static unsafe ulong axh(std.hk* m)
        {
            return 82351536043346212uL;
        }

        internal static unsafe ulong axm(std.hl* m)
        {
            return 59124179723428050uL;
        }

        internal static unsafe ulong axs(std.fp* m)
        {
            return 82351536043346212uL;
        }

        internal static unsafe void aye(std.ik* m)
        {
        }

        internal static unsafe ulong ayk(std.hn* m)
        {
            return 4611686018427387903uL;
        }

        internal static unsafe ulong ayn(std.hp* m)
        {
            return 4611686018427387903uL;
        }

        internal static unsafe ulong ayq(std.hr* m)
        {
            return 9223372036854775807uL;
        }

        internal static unsafe ulong ayt(std.ht* m)
        {
            return 9223372036854775807uL;
        }

        internal static unsafe void azj(std.il* m)
        {
            ulong num = (ulong)(*(long*)m);
            if (num != 0)
            {
                ava(num);
            }
        }

        internal static unsafe void azk(std.im* m)
        {
            ulong num = (ulong)(*(long*)m);
            if (num != 0)
            {
                avb(num);
            }
        }

        /// <summary>
        /// Returns false for any reader; the reader is not inspected.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool bal(calnera.HDF5MediaHandler.InternalReader* m)
        {
            return false;
        }

        /// <summary>
        /// Leaves regions untouched, so callers get no entries added by this reader.
        /// </summary>
        internal static unsafe void bam(calnera.HDF5MediaHandler.InternalReader* m, std.fg* regions)
        {
        }

        internal static unsafe void bap(std.iz* m)
        {
            bau(m);
        }

        internal static unsafe void bax(std.ja** _Obj, std.ja** m)
        {
            (*(long*)_Obj) = (*(long*)m);
        }

        internal static unsafe ulong bbb(std.iz* m)
        {
            return 153722867280912930uL;
        }

        internal static unsafe void bbc(std.ja** _Obj, std.ja** m)
        {
            (*(long*)_Obj) = (*(long*)m);
        }

        /// <summary>
        /// Takes the index-th space-separated token of arrayString and passes it, with
        /// defaultValue, to bbz for conversion. Null or empty input, and an index past the last
        /// token, return defaultValue unchanged. Splitting on a single space keeps empty tokens, so
        /// "1  2" yields three tokens with an empty one at index 1. For "10 20 30", index 1 passes
        /// "20" and index 3 returns defaultValue.
        /// </summary>
        internal static uint bbx(string arrayString, int index, uint defaultValue)
        {
            string[] array;
            if (String.IsNullOrEmpty(arrayString))
            {
                return defaultValue;
            }
            array = arrayString.Split(' ');
            // Only the upper bound is tested. A negative index reaches array[index] and throws
            // IndexOutOfRangeException.
            if (index >= array.Length)
            {
                return defaultValue;
            }
            return bbz(array[index], defaultValue);
        }

        /// <summary>
        /// Double counterpart of bbx with the same token rules; bcd performs the conversion,
        /// falling back on defaultValue as bbz does.
        /// </summary>
        internal static double bby(string arrayString, int index, double defaultValue)
        {
            string[] array;
            if (String.IsNullOrEmpty(arrayString))
            {
                return defaultValue;
            }
            array = arrayString.Split(' ');
            if (index >= array.Length)
            {
                return defaultValue;
            }
            return bcd(array[index], defaultValue);
        }

        /// <summary>
        /// Builds an IEEE 754 double bit pattern directly from a binary mantissa and exponent and
        /// writes it through _Result. It returns result_out_of_range on overflow, or when the value
        /// shifts down to nothing, and default(errc) otherwise. num, which is 53 minus brg's result
        /// for the mantissa, is the shift applied to the mantissa: left when positive, through bbp
        /// when negative. i = _Initial_exponent − num is the exponent that goes with the shifted
        /// mantissa.
        /// </summary>
        internal static unsafe std.errc bcp(ulong _Initial_mantissa, int _Initial_exponent, [MarshalAs(UnmanagedType.U1)] bool _Is_negative, [MarshalAs(UnmanagedType.U1)] bool _Has_zero_tail, double* _Result)
        {
            std.errc result = default(std.errc);
            int num = 53 - (int)brg(_Initial_mantissa);
            int i = _Initial_exponent - num;
            // An exponent above 1023 cannot be stored. The code writes the pattern with every
            // exponent bit set and a zero fraction, which IEEE 754 reads as infinity, with the
            // sign in bit 63, and reports out of range. With num at 0, an exponent of 1024 lands
            // here.
            if (i > 1023)
            {
                *(long*)_Result = (long)(uint)(_Is_negative ? 1 : 0) << 63 | 9218868437227405312L;
                return std.errc.result_out_of_range;
            }
            ulong num4;
            // Below −1022 the result is subnormal. i is pinned to −1022, so (i + 1022) adds
            // nothing to the exponent field, and the mantissa is moved by _Initial_exponent + 1022
            // instead.
            if (i < -1022)
            {
                i = -1022;
                int num3 = _Initial_exponent + 1022;
                // A negative num3 means a right shift, which bbp performs with _Has_zero_tail
                // passed along. A zero result means the value vanished; that is reported as out of
                // range, while the store below still writes a signed zero.
                if (num3 < 0)
                {
                    ulong num2 = bbp(_Initial_mantissa, (uint)(-num3), _Has_zero_tail);
                    num4 = num2;
                    if (num2 == 0)
                    {
                        result = std.errc.result_out_of_range;
                    }
                }
                else
                {
                    // A non-negative num3 is a plain left shift; for example, an exponent of −1020
                    // gives num3 = 2.
                    num4 = _Initial_mantissa << num3;
                }
            }
            else if (num < 0)
            {
                // The mantissa is wider than 53 bits, so bbp narrows it by −num bits. If the
                // narrowed value exceeds 2^53 − 1 while i is 1023, the carry would push the
                // exponent past the top, so out of range is reported; the bits are still written
                // below.
                num4 = bbp(_Initial_mantissa, (uint)(-num), _Has_zero_tail);
                if (num4 > 9007199254740991 && i == 1023)
                {
                    result = std.errc.result_out_of_range;
                }
            }
            else
            {
                // The mantissa is narrower than 53 bits and moves left by num. For example, brg
                // reporting 50 gives num = 3, and an exponent of 10 then gives i = 7.
                num4 = _Initial_mantissa << num;
            }
            *(long*)_Result = ((uint)(i + 1022) * 4503599627370496L) + (long)num4 | ((long)(uint)(_Is_negative ? 1 : 0) << 63);
            // The pattern stored just above is (i + 1022) * 2^52 + mantissa, with the sign in bit
            // 63. A normalized mantissa carries the 2^52 bit, which adds one to the exponent field
            // and yields the usual bias of 1023. For 1.0, mantissa 2^52 and i = 0 give 1022 * 2^52
            // + 2^52 = 1023 * 2^52.
            return result;
        }

        internal static unsafe ulong bdd(std.gz* m)
        {
            return 2305843009213693951uL;
        }

        internal static unsafe ulong bdh(std.gy* m)
        {
            return 164703072086692425uL;
        }

        internal static unsafe ulong bdl(std.gx* m)
        {
            return 288230376151711743uL;
        }

        /// <summary>
        /// Views m as std.ka and forwards it to bfj, which splits it into two views for bgg.
        /// </summary>
        internal static unsafe void bea(std.jx* m)
        {
            bfj((std.ka*)m);
        }

        internal static unsafe void beb(std.jy* m)
        {
            bfh((std.ke*)m);
        }

        internal static unsafe void bej(std.jz* m)
        {
            bfc((std.ki*)m);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool bek(calnera.HDF5MediaHandler.LuxendoReader* m)
        {
            return false;
        }

        internal static unsafe void bfc(std.ki* m)
        {
            bgb((std.kw*)m, (std.kx*)m);
        }

        internal static unsafe void bfd(std.kg* m)
        {
            bgp(m);
        }

        internal static unsafe void bff(std.kl* m)
        {
            bgq(m);
        }

        internal static unsafe void bfh(std.ke* m)
        {
            bgf((std.kt*)m, (std.kz*)m);
        }

        internal static unsafe void bfj(std.ka* m)
        {
            bgg((std.kq*)m, (std.la*)m);
        }

        /// <summary>
        /// Reads m's first field as a GCHandle and returns its target cast to BigDataViewerXml. A
        /// target of another type makes the cast throw InvalidCastException, and a null target
        /// comes back as null. The handle stays allocated until bfn frees it.
        /// </summary>
        [SecuritySafeCritical]
        internal static unsafe calnera.HDF5MediaHandler.BigDataViewerXml bfm(ko* m)
        {
            return (calnera.HDF5MediaHandler.BigDataViewerXml)((GCHandle)new IntPtr(*(long*)m)).Target;
        }

        /// <summary>
        /// Frees the GCHandle stored in m and zeroes the field, so a later bfm on the same m finds
        /// no handle to convert.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe void bfn(ko* m)
        {
            GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)m);
            gCHandle.Free();
            *(long*)m = 0L;
        }

        internal static unsafe void bfp(std.fg* m)
        {
            bgt(m);
        }

        /// <summary>
        /// Same self-assignment guard as ams, with akk running on m before akl copies from _Right.
        /// Without the guard, akk would run on the very source that akl reads.
        /// </summary>
        internal static unsafe std.ay* cdy(std.ay* m, std.ay* _Right)
        {
            if (m == _Right)
            {
                return m;
            }
            akk(m);
            akl(m, _Right);
            return m;
        }

        /// <summary>
        /// Stores _Parg as the single field of m and returns m; _Pvector is not read. bgr, bii and
        /// bij follow the same pattern for their own element types.
        /// </summary>
        internal static unsafe std.kj* bgo(std.kj* m, calnera.mediahandler.SparseFileRegion* _Parg, std._Container_base0* _Pvector)
        {
            *(long*)m = (long)_Parg;
            return m;
        }

        internal static unsafe std.km* bgr(std.km* m, calnera.HDF5MediaHandler.ViewRegistration* _Parg, std._Container_base0* _Pvector)
        {
            *(long*)m = (long)_Parg;
            return m;
        }

        /// <summary>
        /// Overwrites m's first field with bjt's result for m viewed as std.kx.
        /// </summary>
        internal static unsafe void big(std.ki* m)
        {
            *(long*)m = bjt((std.kx*)m);
        }

        internal static unsafe std.kk* bii(std.kk* m, calnera.HDF5MediaHandler.ViewSetup** _Parg, std._Container_base0* _Pvector)
        {
            *(long*)m = (long)_Parg;
            return m;
        }

        internal static unsafe std.kn* bij(std.kn* m, calnera.HDF5MediaHandler.ViewSetup* _Parg, std._Container_base0* _Pvector)
        {
            *(long*)m = (long)_Parg;
            return m;
        }

        internal static unsafe void bil(std.ke* m)
        {
            *(long*)m = bju((std.kz*)m);
        }

        internal static unsafe void bio(std.ka* m)
        {
            *(long*)m = bjv((std.la*)m);
        }

        internal static unsafe void biv(std.kp** _Obj, std.kp** m)
        {
            (*(long*)_Obj) = (*(long*)m);
        }

        internal static unsafe void bix(std.ks** _Obj, std.ks** m)
        {
            (*(long*)_Obj) = (*(long*)m);
        }

        /// <summary>
        /// Releases _Ptr through ahf with a fixed size of 40 bytes; _Al is not read.
        /// </summary>
        internal static unsafe void bjg(std.kx* _Al, std.li* _Ptr)
        {
            ahf(_Ptr, 40uL);
        }

        internal static unsafe void bjh(std.li** _Obj, std.li** m)
        {
            (*(long*)_Obj) = (*(long*)m);
        }

        internal static unsafe void bji(calnera.HDF5MediaHandler.ViewSetup** _Obj, calnera.HDF5MediaHandler.ViewSetup** m)
        {
            (*(long*)_Obj) = (*(long*)m);
        }

        /// <summary>
        /// Same release as bjg with a fixed size of 48 bytes.
        /// </summary>
        internal static unsafe void bjm(std.kz* _Al, std.ks* _Ptr)
        {
            ahf(_Ptr, 48uL);
        }

        /// <summary>
        /// Same release as bjg with a fixed size of 32 bytes.
        /// </summary>
        internal static unsafe void bjn(std.la* _Al, std.kp* _Ptr)
        {
            ahf(_Ptr, 32uL);
        }

        internal static unsafe void bjo(uint* _Obj, uint* m)
        {
            *_Obj = *m;
        }

        internal static unsafe void bjs(int* _Obj, int* m)
        {
            *_Obj = *m;
        }

        internal static unsafe ulong bkb(std.ki* m)
        {
            return 461168601842738790uL;
        }

        internal static unsafe ulong bkg(std.kg* m)
        {
            return 2305843009213693951uL;
        }

        internal static unsafe ulong bkl(std.kl* m)
        {
            return 768614336404564650uL;
        }

        internal static unsafe ulong bko(std.ke* m)
        {
            return 384307168202282325uL;
        }

        internal static unsafe ulong bkr(std.ka* m)
        {
            return 576460752303423487uL;
        }

        internal static unsafe ulong blb(std.be* m)
        {
            return 192153584101141162uL;
        }

        internal static unsafe void blp(std.li** _Obj, std.li** m)
        {
            (*(long*)_Obj) = (*(long*)m);
        }

        internal static unsafe void blq(std.ks** _Obj, std.ks** m)
        {
            (*(long*)_Obj) = (*(long*)m);
        }

        internal static unsafe void blr(std.kp** _Obj, std.kp** m)
        {
            (*(long*)_Obj) = (*(long*)m);
        }

        /// <summary>
        /// Returns the first double stored at the start of the matrix.
        /// </summary>
        internal static unsafe double bmq(calnera.HDF5MediaHandler.Matrix* m)
        {
            return *(double*)m;
        }

        /// <summary>
        /// Always throws. Both the exception that failed the load and the one raised during cleanup
        /// travel in the new exception, and nestedException may be null.
        /// </summary>
        internal static void bmw(Exception innerException, Exception nestedException)
        {
            throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
        }

        /// <summary>
        /// Always throws ModuleLoadException with the given message.
        /// </summary>
        internal static void bmx(string errorMessage)
        {
            throw new ModuleLoadException(errorMessage);
        }

        /// <summary>
        /// Always throws ModuleLoadException, keeping innerException as the cause.
        /// </summary>
        internal static void bmx(string errorMessage, Exception innerException)
        {
            throw new ModuleLoadException(errorMessage, innerException);
        }

        /// <summary>
        /// Adds handler to the module uninitializer's list; bnu uses it to attach bnz.
        /// </summary>
        internal static void bmy(EventHandler handler)
        {
            ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
        }

        /// <summary>
        /// Reports false when __scrt_native_dllmain_reason is 0 or 1, and true for every other
        /// value.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool __scrt_is_safe_for_managed_code()
        {
            return __scrt_native_dllmain_reason switch
            {
                0 => false, 
                1 => false, 
                _ => true, 
            };
        }

        /// <summary>
        /// Returns 0 without reading cookie.
        /// </summary>
        [SecuritySafeCritical]
        internal static unsafe int bnc(void* cookie)
        {
            GC.KeepAlive(int.MaxValue);
            return 0;
        }

        /// <summary>
        /// True in two cases: bnd() holds and aeh is not set, or bne() holds, aen is not set and
        /// native start-up is still uninitialized. &amp;&amp; binds tighter than ||, so the parts
        /// group exactly as those two cases.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        [SecuritySafeCritical]
        internal static bool bnf()
        {
            return bnd() && !aeh || bne() && !aen && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool bng()
        {
            return aef;
        }

        /// <summary>
        /// Sets aej to 0, which turns bnz into a no-op until aej is set again.
        /// </summary>
        internal static void bni()
        {
            aej = 0;
        }

        /// <summary>
        /// Clearing aea re-arms the once-only exchange in bnz.
        /// </summary>
        internal static void bnj()
        {
            aea = 0;
        }

        internal static void bnk()
        {
            ael = false;
        }

        internal static void bnl()
        {
            aem = Progress.NotStarted;
        }

        internal static void bnm()
        {
            aec = Progress.NotStarted;
        }

        internal static void bnn()
        {
            aeo = Progress.NotStarted;
        }

        internal static void bno()
        {
            aee = Progress.NotStarted;
        }

        /// <summary>
        /// Records the message for this step before calling bnh. If a failure follows, the text
        /// read back through boe names this step.
        /// </summary>
        [SecuritySafeCritical]
        internal static unsafe void bnq(LanguageSupport* m)
        {
            bof((mc*)m, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
            bnh();
        }

        /// <summary>
        /// Stores the message for this step and then attaches bnz through the module uninitializer,
        /// so unload events reach bnz.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe void bnu(LanguageSupport* m)
        {
            bof((mc*)m, "The C++ module failed to load during registration for the unload events.\n");
            bmy(bnz);
        }

        /// <summary>
        /// Runs the app-domain exit callbacks through _app_exit_callback.
        /// </summary>
        [SecurityCritical]
        internal static void bnw()
        {
            _app_exit_callback();
        }

        /// <summary>
        /// Native-side teardown. It runs _exit_callback and clears aeh. If aek is set, it also runs
        /// _cexit, marks native start-up uninitialized and clears aek, so that block runs once per
        /// set. aen is cleared last, and the method always returns 0 without reading cookie.
        /// </summary>
        [SecurityCritical]
        internal static unsafe int bnx(void* cookie)
        {
            _exit_callback();
            aeh = false;
            if (aek)
            {
                _cexit();
                __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
                aek = false;
            }
            aen = false;
            return 0;
        }

        /// <summary>
        /// Unload-event handler. It does nothing unless aej is non-zero, and the exchange on aea
        /// lets only one caller through until bnj resets it. That caller decrements the load count
        /// aei and runs bnw, and it calls bny only when the count reached zero, so only the last
        /// load to leave runs bny.
        /// </summary>
        [SecurityCritical]
        [PrePrepareMethod]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        internal static void bnz(object A_0, EventArgs A_1)
        {
            if (aej != 0 && Interlocked.Exchange(ref aea, 1) == 0)
            {
                // The decrement result is taken before bnw runs, so whether bny runs does not
                // depend on anything bnw changes.
                bool num = Interlocked.Decrement(ref aei) == 0;
                bnw();
                if (num)
                {
                    bny();
                }
            }
        }

        /// <summary>
        /// Undoes bod's increment of aei after a failed load. It runs bnw, and also bny when the
        /// count reaches zero. Anything thrown during this cleanup becomes a
        /// ModuleLoadExceptionHandlerException carrying innerException and the new exception; a
        /// throw that is not an Exception is passed on as null.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        internal static unsafe void boa(LanguageSupport* m, Exception innerException)
        {
            try
            {
                if (Interlocked.Decrement(ref aei) == 0)
                {
                    bnw();
                    bny();
                }
                else
                {
                    bnw();
                }
            }
            catch (Exception nestedException)
            {
                bmw(innerException, nestedException);
            }
            catch
            {
                bmw(innerException, null);
            }
        }

        /// <summary>
        /// Allocates m's message handle with an empty target and returns m. This must come before
        /// bod, boe or bof, all of which read that handle.
        /// </summary>
        [SecurityCritical]
        internal static unsafe LanguageSupport* bob(LanguageSupport* m)
        {
            boh((mc*)m);
            return m;
        }

        /// <summary>
        /// Frees m's message handle through bog; later message reads on m have no handle left.
        /// </summary>
        [SecurityCritical]
        internal static unsafe void boc(LanguageSupport* m)
        {
            bog((mc*)m);
        }

        /// <summary>
        /// Load sequence: store a generic failure message, count the load in aei, then run bnv. Any
        /// failure, CLS-compliant or not, first undoes the count through boa if the count was
        /// taken. It then throws ModuleLoadException with the latest message from boe, so a step
        /// inside bnv that replaced the message decides the reported text.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        internal static unsafe void bod(LanguageSupport* m)
        {
            // Tracks whether aei was incremented, so the catch undoes only a count that really
            // happened.
            bool @volatile = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                bof((mc*)m, "The C++ module failed to load.\n");
                RuntimeHelpers.PrepareConstrainedRegions();
                // The increment and the flag sit in the finally of an empty try within a
                // constrained region, so an asynchronous abort cannot land between them and leave
                // the count and the flag disagreeing.
                try
                {
                }
                finally
                {
                    Interlocked.Increment(ref aei);
                    @volatile = true;
                }
                bnv(m);
            }
            catch (Exception ex)
            {
                if (@volatile)
                {
                    boa(m, ex);
                }
                // bmx always throws, so this catch never returns normally. The message is whatever
                // bof stored last.
                bmx(boe((mc*)m), ex);
            }
            catch
            {
                if (@volatile)
                {
                    boa(m, null);
                }
                bmx(boe((mc*)m), null);
            }
        }

        /// <summary>
        /// Returns the string held by m's GCHandle; this is null until bof stores one.
        /// </summary>
        [SecuritySafeCritical]
        internal static unsafe string boe(mc* m)
        {
            return (string)((GCHandle)new IntPtr(*(long*)m)).Target;
        }

        /// <summary>
        /// Replaces the handle's target with t and returns m; the handle itself stays allocated.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe mc* bof(mc* m, string t)
        {
            GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)m);
            gCHandle.Target = t;
            return m;
        }

        /// <summary>
        /// Frees m's GCHandle and zeroes the field, so each handle is freed through this path at
        /// most once per allocation by boh.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe void bog(mc* m)
        {
            GCHandle gCHandle = (GCHandle)new IntPtr(*(long*)m);
            gCHandle.Free();
            *(long*)m = 0L;
        }

        /// <summary>
        /// Allocates a normal GCHandle with a null target and stores its raw value in m's first 8
        /// bytes; bog must free it later.
        /// </summary>
        [DebuggerStepThrough]
        [SecuritySafeCritical]
        internal static unsafe mc* boh(mc* m)
        {
            *(long*)m = (long)((IntPtr)GCHandle.Alloc(null)).ToPointer();
            return m;
        }

        /// <summary>
        /// Rebuilds the GCHandle from afb and returns it boxed, or returns null when afb is null,
        /// so callers can test for the handle before using it.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe ValueType boi()
        {
            if (afb != null)
            {
                IntPtr intPtr = new IntPtr(afb);
                return (ValueType)GCHandle.FromIntPtr(intPtr);
            }
            return null;
        }

        /// <summary>
        /// Clears afb before passing value on to bok.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe void boj(object value)
        {
            afb = null;
            bok(value);
        }

        /// <summary>
        /// True whenever bol returns an object, meaning the shared lock object exists.
        /// </summary>
        [DebuggerStepThrough]
        [SecurityCritical]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool bon()
        {
            return bol() != null;
        }

        /// <summary>
        /// Takes a reference to the shared lock object. When none exists, a fresh object is
        /// installed through boj and afc restarts at 0. Every call then adds one, so two calls from
        /// scratch leave afc at 2.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static void boo()
        {
            if (!bon())
            {
                boj(new object());
                afc = 0;
            }
            afc++;
        }

        /// <summary>
        /// Releases one reference; bom runs when the count reaches exactly zero. More bop calls
        /// than boo calls drive afc below zero, where bom is not reached again.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static void bop()
        {
            afc--;
            if (afc == 0)
            {
                bom();
            }
        }

        /// <summary>
        /// Blocks until this thread holds the monitor on the lock object. Pair it with bor on the
        /// same thread, since Monitor.Exit throws SynchronizationLockException for a thread that
        /// does not hold the lock.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static void boq()
        {
            Monitor.Enter(bol());
        }

        [SecurityCritical]
        [DebuggerStepThrough]
        internal static void bor()
        {
            Monitor.Exit(bol());
        }

        /// <summary>
        /// Enters the lock only when the object exists and reports whether it did, so the caller
        /// calls bot only in that case.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool bos()
        {
            bool result = false;
            if (bon())
            {
                boq();
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Exits the lock only when the object exists; it returns true when bor ran.
        /// </summary>
        [DebuggerStepThrough]
        [SecurityCritical]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool bot()
        {
            bool result = false;
            if (bon())
            {
                bor();
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Takes a reference through boo and reports whether the lock object exists afterwards.
        /// </summary>
        [DebuggerStepThrough]
        [SecurityCritical]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool bou()
        {
            boo();
            return bon();
        }

        /// <summary>
        /// Releases one reference through bop.
        /// </summary>
        [DebuggerStepThrough]
        [SecurityCritical]
        internal static void bov()
        {
            bop();
        }

        /// <summary>
        /// Sets up the process exit list. After bou reports the lock object, it allocates 256
        /// unmanaged bytes and stores the encoded address as both start (aez) and end (afd), so the
        /// list starts empty. It records 32 slots, which 8-byte entries fill exactly. It returns 1
        /// when set up and 0 when bou reported no lock object. Marshal.AllocHGlobal throws
        /// OutOfMemoryException rather than returning zero.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe int _initatexit_m()
        {
            bool flag = true;
            int num = 0;
            // Comparing with flag is the same as testing bou() for true.
            if (bou() == flag)
            {
                IntPtr intPtr = Marshal.AllocHGlobal(256);
                aez = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
                afd = aez;
                afa = 32uL;
                num = 1;
            }
            return num;
        }

        /// <summary>
        /// Same setup as _initatexit_m, but into the app-domain fields. It returns 1 even when bou
        /// reports no lock object and nothing is allocated.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe int _initatexit_app_domain()
        {
            bool flag = true;
            if (bou() == flag)
            {
                IntPtr intPtr = Marshal.AllocHGlobal(256);
                __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
                __onexitend_app_domain = __onexitbegin_app_domain;
                __exit_list_size_app_domain = 32uL;
            }
            return 1;
        }

        /// <summary>
        /// Handle of the module that defines ThisModule; box resolves method tokens against it.
        /// </summary>
        [DebuggerStepThrough]
        internal static ModuleHandle bow()
        {
            return typeof(ThisModule).Module.ModuleHandle;
        }

        /// <summary>
        /// Reads the incoming pointer value as a metadata method token, truncated to int, resolves
        /// it within this module and returns the native entry point of that method. A value that is
        /// not a method token of this module makes ResolveMethodHandle throw.
        /// </summary>
        [SecurityCritical]
        [DebuggerStepThrough]
        internal static unsafe delegate*<void*> box(delegate*<void*> methodToken)
        {
            return (delegate*<void*>)bow().ResolveMethodHandle((int)(nint)methodToken).GetFunctionPointer().ToPointer();
        }
    }
}
