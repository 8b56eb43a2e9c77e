/*
 * Defines the exceptions used when a module fails to load, plus a process-wide stack of cleanup
 * handlers. ModuleLoadException carries a message and an optional inner exception. Its subclass
 * also holds a second, nested exception thrown while the first was being handled, and keeps that
 * exception through serialization and in ToString. ModuleUninitializer is a singleton built by its
 * static constructor, which subscribes it to the current domain's DomainUnload and ProcessExit
 * events. AddHandler pushes handlers under a shared lock. When either event fires, the same lock
 * is taken and every stored handler is invoked with that event's arguments.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;

namespace NativeModuleLoading;

[Serializable]
internal class ModuleLoadException : Exception
{
    /// <summary>
    /// Fixed message text for the case where a second exception is thrown after the primary one.
    /// </summary>
    public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

    protected ModuleLoadException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        : base(info, context)
    {
    }

    public ModuleLoadException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    public ModuleLoadException(string message)
        : base(message)
    {
    }
}

[Serializable]
internal class ModuleLoadExceptionHandlerException : ModuleLoadException
{
    /// <summary>
    /// Slot 0 is the exception's type, slot 1 its message, slot 2 the primary (inner) exception
    /// text and slot 3 the nested exception text; each of the last two is framed by start and end
    /// markers.
    /// </summary>
    private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

    private Exception m_nestedException;

    public Exception NestedException
    {
        get
        {
            return m_nestedException;
        }
        set
        {
            m_nestedException = value;
        }
    }

    protected ModuleLoadExceptionHandlerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        : base(info, context)
    {
        // Reads the value stored under the same "NestedException" key that GetObjectData writes,
        // so renaming one key without the other breaks the round trip.
        NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
        GC.KeepAlive(this);
    }

    public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
        : base(message, innerException)
    {
        NestedException = nestedException;
    }

    public override string ToString()
    {
        object[] array = new object[4];
        // A null inner exception, nested exception or message becomes an empty string, so
        // string.Format never receives a null argument.
        object obj = ((InnerException != null) ? InnerException.ToString() : string.Empty);
        string text = ((NestedException != null) ? NestedException.ToString() : string.Empty);
        array[0] = GetType();
        array[1] = ((Message != null) ? Message : string.Empty);
        array[2] = obj;
        array[3] = text;
        string result = string.Format(formatString, array);
        GC.KeepAlive(this);
        return result;
    }

    [SecurityCritical]
    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    {
        // Base data is written first so the standard exception fields are kept; the nested
        // exception is then added under its own key.
        base.GetObjectData(info, context);
        Exception nestedException = NestedException;
        info.AddValue("NestedException", nestedException, typeof(Exception));
        GC.KeepAlive(this);
    }
}

internal class ModuleUninitializer : Stack
{
    /// <summary>
    /// Shared by AddHandler and SingletonDomainUnload, so no handler can be pushed while the stack
    /// is being walked.
    /// </summary>
    private static object @lock;

    internal static ModuleUninitializer _ModuleUninitializer;

    [SecuritySafeCritical]
    internal void AddHandler(EventHandler handler)
    {
        bool lockTaken = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            Monitor.Enter(@lock, ref lockTaken);
            // Prepares the handler ahead of time so it can later run inside the constrained region
            // set up in SingletonDomainUnload.
            RuntimeHelpers.PrepareDelegate(handler);
            Push(handler);
            return;
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(@lock);
            }
        }
    }

    [SecurityCritical]
    static ModuleUninitializer()
    {
        // The lock is created before the singleton, so it already exists once the constructor's
        // event subscriptions can lead into SingletonDomainUnload.
        @lock = new Object();
        _ModuleUninitializer = new ModuleUninitializer();
    }

    [SecuritySafeCritical]
    private ModuleUninitializer()
    {
        EventHandler val = new EventHandler(SingletonDomainUnload);
        // The same delegate is attached to both events and the stack is never popped, so each
        // event that fires runs every stored handler again.
        AppDomain.CurrentDomain.DomainUnload += val;
        AppDomain.CurrentDomain.ProcessExit += val;
    }

    [SecurityCritical]
    [PrePrepareMethod]
    private void SingletonDomainUnload(object source, EventArgs arguments)
    {
        bool lockTaken = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            Monitor.Enter(@lock, ref lockTaken);
            IEnumerator enumerator = GetEnumerator();
            try
            {
                // Stack enumeration starts at the top, so handlers run newest first: push A then
                // B, and B is invoked before A. A handler that throws ends the loop, but the
                // finally blocks still dispose the enumerator and release the lock.
                while (enumerator.MoveNext())
                {
                    ((EventHandler)enumerator.Current).Invoke(source, arguments);
                }
            }
            finally
            {
                IEnumerator enumerator2 = enumerator;
                if (enumerator2 is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(@lock);
            }
        }
    }
}
