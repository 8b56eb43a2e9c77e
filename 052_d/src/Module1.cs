/*
 * Loads and unloads a mixed native/managed module and sets up its exit-callback lists, with a few
 * small numeric helpers. Before a load, AllocLanguageSupportHandle stores a GC handle in the first
 * eight bytes of the support block, and each stage writes a failure message into it with
 * SetFailureMessage. LoadModuleSafely increments shutdownContextCounter and registers domain
 * shutdown; on failure it undoes the increment through ReleaseOnFailure and throws
 * ModuleLoadException carrying the last stored message. OnDomainUnload runs the exit callback once
 * per guard reset, and the caller that brings the counter to zero unregisters. A reference-counted
 * cookie gates creation of the encoded exit lists.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal static unsafe partial class Module1
{
    private const uint DllProcessDetach = 0;
    private const uint DllProcessAttach = 1;

    /// <summary>
    /// FixedAddressValueType keeps each of these statics at one address for its lifetime, so native
    /// code can hold pointers to them.
    /// </summary>
    [FixedAddressValueType]
    internal static int shutdownGuard;
    [FixedAddressValueType]
    internal static d.Progress pendingProgressA;
    [FixedAddressValueType]
    internal static d.Progress pendingProgressB;
    [FixedAddressValueType]
    internal static int moduleLoaded;
    [FixedAddressValueType]
    internal static bool startupFlagged;
    [FixedAddressValueType]
    internal static d.Progress pendingProgressC;
    [FixedAddressValueType]
    internal static d.Progress pendingProgressD;
    /// <summary>
    /// The list pointers are stored in encoded form by _initatexit_app_domain and must go through
    /// DecodePointer before they are dereferenced.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitend_app_domain;
    [FixedAddressValueType]
    internal static void* appDomainCookie;
    [FixedAddressValueType]
    internal static int cookieNestingCount;
    [FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// Reverses EncodePointer; only values produced by EncodePointer in the same process decode to
    /// the original pointer.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* DecodePointer(void* _Ptr);

    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    public static extern void* EncodePointer(void* _Ptr);

    /// <summary>
    /// Blends a toward b by weight t: t = 0 gives a and t = 1 gives b. For a = 10, b = 20, t = 0.25
    /// the result is 0.75*10 + 0.25*20 = 12.5.
    /// </summary>
    internal static float LerpSingle(float* a, float* b, double t)
    {
        return (float)((1d - t) * *a + *b * t);
    }

    /// <summary>
    /// The double result is truncated, not rounded: a = 10, b = 11, t = 0.5 gives 10.5, which
    /// becomes 10.
    /// </summary>
    internal static uint LerpUInt32(uint* a, uint* b, double t)
    {
        return (uint)((1d - t) * *a + *b * t);
    }

    internal static ushort LerpUInt16(ushort* a, ushort* b, double t)
    {
        // The value is cast through uint before narrowing, so results above the ushort range keep
        // only their low 16 bits.
        return (ushort)(uint)((1d - t) * *a + *b * t);
    }

    internal static byte LerpByte(byte* a, byte* b, double t)
    {
        // Same as LerpUInt16 but narrowed to 8 bits, so 0.5 between 0 and 255 gives 127.5, which
        // becomes 127.
        return (byte)(uint)((1d - t) * *a + *b * t);
    }

    internal static double Abs(double value)
    {
        return Math.Abs(value);
    }

    /// <summary>
    /// This is the gap between 1.0 and the next larger double (2^-52), not double.Epsilon, which is
    /// the smallest positive subnormal.
    /// </summary>
    internal static double DoubleEpsilon()
    {
        return 2.220446049250313e-16;
    }

    internal static float SingleMaxValue()
    {
        return float.MaxValue;
    }

    internal static float SingleMinValue()
    {
        return float.MinValue;
    }

    internal static void ThrowNestedLoadException(Exception innerException, Exception nestedException)
    {
        // The nested exception's message is appended to this text by the exception's constructor,
        // and the primary exception becomes InnerException.
        throw new d.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadException(string errorMessage)
    {
        throw new d.ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
    {
        throw new d.ModuleLoadException(errorMessage, innerException);
    }

    internal static void RegisterUnloadHandler(EventHandler handler)
    {
        d.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        // Managed code is reported unsafe while the native entry point is handling process attach
        // or detach; any other reason value returns true.
        switch (__scrt_native_dllmain_reason)
        {
            case DllProcessDetach:
            case DllProcessAttach:
                return false;
        }

        return true;
    }

    [SecuritySafeCritical]
    internal static int KeepCookieAlive(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ShouldRunShutdown()
    {
        // && binds tighter than ||, so the domain branch needs all three of its conditions, while
        // the process branch needs only its two.
        return IsProcessExitRegistered() && !uninitializerHandlerSet
            || IsDomainExitRegistered() && !appDomainUninitializeHelperSet
               && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsStartupComplete()
    {
        return startupComplete;
    }

    internal static void ResetModuleLoaded()
    {
        moduleLoaded = 0;
    }

    internal static void ResetShutdownGuard()
    {
        shutdownGuard = 0;
    }

    internal static void ResetStartupFlag()
    {
        startupFlagged = false;
    }

    internal static void ResetProgressC()
    {
        pendingProgressC = d.Progress.NotStarted;
    }

    internal static void ResetProgressA()
    {
        pendingProgressA = d.Progress.NotStarted;
    }

    internal static void ResetProgressD()
    {
        pendingProgressD = d.Progress.NotStarted;
    }

    internal static void ResetProgressB()
    {
        pendingProgressB = d.Progress.NotStarted;
    }

    [SecuritySafeCritical]
    internal static void OnAppDomainInitFailed(d.LanguageSupport* languageSupport)
    {
        // The message is stored before RegisterAppShutdown runs, so if that call throws, a caller
        // reading GetFailureMessage reports this stage.
        SetFailureMessage((GcRootString*)languageSupport, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        RegisterAppShutdown();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void RegisterUnloadEvents(d.LanguageSupport* languageSupport)
    {
        SetFailureMessage((GcRootString*)languageSupport, "The C++ module failed to load during registration for the unload events.\n");
        // As in OnAppDomainInitFailed, the message is set first so that a failure inside
        // AddHandler is described by it.
        RegisterUnloadHandler(new EventHandler(OnDomainUnload));
    }

    [SecurityCritical]
    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }

    [SecurityCritical]
    internal static int OnNativeShutdown(void* cookie)
    {
        _exit_callback();
        uninitializerHandlerSet = false;

        // Clearing mustCallCExit after _cexit means a second call to this method skips _cexit
        // unless the flag is set again.
        if (mustCallCExit)
        {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
            mustCallCExit = false;
        }

        appDomainUninitializeHelperSet = false;
        return 0;
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [PrePrepareMethod]
    internal static void OnDomainUnload(object sender, EventArgs e)
    {
        // Interlocked.Exchange lets only the first caller that sees shutdownGuard at 0 run the
        // body; later unload events do nothing until ResetShutdownGuard sets it back to 0.
        if (moduleLoaded != 0 && Interlocked.Exchange(ref shutdownGuard, 1) == 0)
        {
            // The result is read before the callback runs; only the caller whose decrement reaches
            // zero unregisters the domain shutdown.
            bool lastShutdownCaller = Interlocked.Decrement(ref shutdownContextCounter) == 0;

            RunAppExitCallback();
            if (lastShutdownCaller)
            {
                UnregisterOnDomainShutdown();
            }
        }
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void ReleaseOnFailure(d.LanguageSupport* languageSupport, Exception innerException)
    {
        // Mirrors the body of OnDomainUnload without the moduleLoaded and guard checks, to undo
        // the increment made by LoadModuleSafely.
        try
        {
            bool lastShutdownCaller = Interlocked.Decrement(ref shutdownContextCounter) == 0;

            RunAppExitCallback();
            if (lastShutdownCaller)
            {
                UnregisterOnDomainShutdown();
            }
        }
        catch (Exception e)
        {
            // A failure during cleanup is reported together with the load failure that caused it,
            // not instead of it.
            ThrowNestedLoadException(innerException, e);
        }
        catch
        {
            // Catches anything the clause above does not, with no exception object to attach.
            ThrowNestedLoadException(innerException, null);
        }
    }

    [SecurityCritical]
    internal static d.LanguageSupport* AllocLanguageSupportHandle(d.LanguageSupport* languageSupport)
    {
        AllocHandle((GcRootString*)languageSupport);
        return languageSupport;
    }

    [SecurityCritical]
    internal static void FreeLanguageSupportHandle(d.LanguageSupport* languageSupport)
    {
        FreeHandle((GcRootString*)languageSupport);
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void LoadModuleSafely(d.LanguageSupport* languageSupport)
    {
        // Tracks whether the counter was incremented, so the catch clauses undo only an increment
        // that actually happened.
        bool shutdownContextCounterUpdated = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetFailureMessage((GcRootString*)languageSupport, "The C++ module failed to load.\n");

            // The increment is in a finally block of an empty try, so a thread abort cannot land
            // between the increment and the flag assignment.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref shutdownContextCounter);
                shutdownContextCounterUpdated = true;
            }

            RegisterDomainShutdown(languageSupport);
        }
        catch (Exception e)
        {
            // If ReleaseOnFailure throws its nested exception, that propagates and the
            // ThrowModuleLoadException below is not reached.
            if (shutdownContextCounterUpdated)
            {
                ReleaseOnFailure(languageSupport, e);
            }

            // The message read here is whatever was stored last, so a later stage that replaced it
            // is the one reported.
            ThrowModuleLoadException(GetFailureMessage((GcRootString*)languageSupport), e);
        }
        catch
        {
            if (shutdownContextCounterUpdated)
            {
                ReleaseOnFailure(languageSupport, null);
            }

            ThrowModuleLoadException(GetFailureMessage((GcRootString*)languageSupport), null);
        }
    }

    [SecuritySafeCritical]
    internal static string GetFailureMessage(GcRootString* root)
    {
        // The first eight bytes at root hold the IntPtr form of a handle created by AllocHandle;
        // FreeHandle zeroes them, and a zero value is not a valid handle.
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)root));
        return (string)handle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static GcRootString* SetFailureMessage(GcRootString* root, string message)
    {
        // Replacing the handle's target changes what later GetFailureMessage calls return; the
        // same root is returned for chaining.
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)root));
        handle.Target = message;

        return root;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void FreeHandle(GcRootString* root)
    {
        // After Free, the slot is zeroed so the freed handle value is not read again.
        GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(long*)root));
        handle.Free();

        *(long*)root = 0L;
    }

    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static GcRootString* AllocHandle(GcRootString* root)
    {
        // The handle starts with a null target, so GetFailureMessage returns null until
        // SetFailureMessage runs.
        GCHandle handle = GCHandle.Alloc(null);
        *(long*)root = (long)GCHandle.ToIntPtr(handle);

        return root;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static ValueType GetCookieValue()
    {
        // The cookie field holds a handle's IntPtr value; it is returned boxed as a GCHandle, or
        // null when no cookie is stored.
        if (appDomainCookie != null)
        {
            return GCHandle.FromIntPtr(new IntPtr(appDomainCookie));
        }

        return null;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void SetCookieValue(object value)
    {
        // The field is cleared before StoreCookie writes the new value.
        appDomainCookie = null;

        StoreCookie(value);
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasCookie()
    {
        return ReadCookie() != null;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void IncrementCookieCount()
    {
        // The first acquire creates a fresh cookie and resets the count, so after it the count is
        // 1.
        if (!HasCookie())
        {
            SetCookieValue(new object());
            cookieNestingCount = 0;
        }

        cookieNestingCount = cookieNestingCount + 1;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void DecrementCookieCount()
    {
        // Each release lowers the count; two acquires followed by two releases go 1, 2, 1, 0, and
        // the cookie is cleared at 0.
        cookieNestingCount = cookieNestingCount - 1;

        if (cookieNestingCount == 0)
        {
            ClearCookie();
        }
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryAcquireCookie()
    {
        // Returns whether a cookie exists after the increment; the count is raised in either case,
        // so callers pair this with ReleaseCookie.
        IncrementCookieCount();
        return HasCookie();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ReleaseCookie()
    {
        DecrementCookieCount();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static int _initatexit_m()
    {
        int result = 0;
        if (TryAcquireCookie())
        {
            // 256 bytes hold 32 slots of 8 bytes, matching the size recorded below; begin equals
            // end, so the list starts empty.
            IntPtr buffer = Marshal.AllocHGlobal(256);
            moduleExitListBegin = (delegate*<void>*)EncodePointer(buffer.ToPointer());
            moduleExitListEnd = moduleExitListBegin;
            moduleExitListSize = 32ul;
            result = 1;
        }

        // Returns 1 only when a cookie was acquired and the list was created, else 0.
        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static int _initatexit_app_domain()
    {
        if (TryAcquireCookie())
        {
            IntPtr buffer = Marshal.AllocHGlobal(256);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(buffer.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32ul;
        }

        // Unlike _initatexit_m, this returns 1 even when no cookie was acquired and no list was
        // created.
        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(d.ThisModule).Module.ModuleHandle;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
        ModuleHandle module = GetThisModuleHandle();
        // The pointer's numeric value is used as a metadata token in this module, resolved to a
        // method, and replaced by that method's native entry point.
        RuntimeMethodHandle method = module.ResolveMethodHandle((int)(nint)(void*)methodToken);
        IntPtr pointer = method.GetFunctionPointer();
        return (delegate*<void*>)pointer.ToPointer();
    }
}
