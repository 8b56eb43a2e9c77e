/*
 * Reports failures while loading a native module and runs cleanup handlers when the process exits
 * or the application domain unloads. The handler exception keeps the primary failure as
 * InnerException and the failure raised while handling it as NestedException, and carries both
 * through serialization and ToString. The uninitializer is a single lock-guarded stack of handlers
 * that its constructor hooks to both shutdown events.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;

namespace b
{
    [Serializable]
    internal class ModuleLoadException : Exception
    {
        /// <summary>
        /// Text used for the message when a second failure occurs while the first one is being
        /// handled.
        /// </summary>
        public const string Nested =
            "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public ModuleLoadException(string message) : base(message)
        {
        }
    }

    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// Fills in type, message, primary exception text and nested exception text, in that order.
        /// </summary>
        private const string formatString =
            "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

        private Exception m_nestedException;

        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info,
            context)
        {
            // Restores the value that GetObjectData stores under the same key, so the two names
            // must stay identical.
            NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
            GC.KeepAlive(this);
        }

        public ModuleLoadExceptionHandlerException(string message,
                                                   Exception innerException,
                                                   Exception nestedException) : base(message, innerException) =>
            this.NestedException = nestedException;

        public Exception NestedException
        {
            get => this.m_nestedException;
            set => this.m_nestedException = value;
        }

        /// <summary>
        /// Uses empty strings for a missing message, inner exception or nested exception, so the
        /// format call always gets four arguments.
        /// </summary>
        public override string ToString()
        {
            var str = this.InnerException is null ? string.Empty : this.InnerException.ToString();
            var string1 = this.NestedException is null ? string.Empty : this.NestedException.ToString();
            var str1 = string.Format(formatString,
                                     (object)this.GetType(), this.Message is null ? (object)string.Empty : (object)this.Message,
                                     str is null ? (object)string.Empty : (object)str, string1 is null ? (object)string.Empty : (object)string1);

            GC.KeepAlive(this);
            return str1;
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("NestedException", (object)this.NestedException, typeof(Exception));
            GC.KeepAlive(this);
        }
    }

    /// <summary>
    /// Built once by the static constructor, together with the lock, before any instance member can
    /// run.
    /// </summary>
    internal class ModuleUninitializer : Stack
    {
        private static object @lock;

        internal static ModuleUninitializer _ModuleUninitializer;

        /// <summary>
        /// Prepares each delegate as it is added, so it can run later during shutdown.
        /// Monitor.Enter sets flag only after the lock is actually taken, which ensures finally
        /// never releases a lock it does not hold.
        /// </summary>
        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            var flag = false;

            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref flag);
                RuntimeHelpers.PrepareDelegate(handler);
                this.Push(handler);
            }
            finally
            {
                if (flag)
                    Monitor.Exit(@lock);
            }
        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
            @lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            // The same handler is attached to both events, so on a shutdown where both fire, the
            // registered handlers can run twice.
            var eventHandler = new EventHandler(this.SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += eventHandler;
            AppDomain.CurrentDomain.ProcessExit += eventHandler;
        }

        /// <summary>
        /// Calls handlers while holding the lock. Stack enumeration starts at the top, so the last
        /// handler added runs first.
        /// </summary>
        [PrePrepareMethod]
        [SecurityCritical]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            var flag = false;

            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref flag);

                var enumerator = this.GetEnumerator();
                while (enumerator.MoveNext())
                    ((EventHandler)enumerator.Current)(source, arguments);
            }
            finally
            {
                if (flag)
                    Monitor.Exit(@lock);
            }
        }
    }
}
